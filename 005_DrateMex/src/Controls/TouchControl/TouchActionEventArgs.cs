/*
 * Declares the touch event handler delegate and the touch phases, from Entered through Cancelled.
 */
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
}
