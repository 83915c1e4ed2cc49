/*
 * Declares the touch event handler delegate, the touch phases from Entered through Cancelled, and
 * the arguments of a touch: its phase and where it happened.
 */
using System;
using Xamarin.Forms;

namespace DrateMex.Controls.TouchControl
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type, Point location)
        {
            Type = type;
            Location = location;
        }

        public TouchActionType Type { get; }

        public Point Location { get; }
    }
}
