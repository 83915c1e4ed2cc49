/*
 * Switch that the platform renderer draws in the app's colours.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CustomSwitch : Switch
    {
    }
}
