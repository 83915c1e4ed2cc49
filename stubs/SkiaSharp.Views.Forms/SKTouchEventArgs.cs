// Stand-in for SkiaSharp.Views.Forms.SKTouchEventArgs / SKTouchAction: one touch on a canvas view, in canvas pixels.
using System;

namespace SkiaSharp.Views.Forms
{
    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction actionType, SKPoint location)
        {
            ActionType = actionType;
            Location = location;
        }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }

        public bool Handled { get; set; }
    }
}
