/*
 * Progress bar that the platform renderer draws in the app's colours and height.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CustomProgressBar : ProgressBar
    {
    }
}
