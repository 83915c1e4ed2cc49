/*
 * Margins and flags that several pages share for their entries, pickers and progress bars.
 */
using Xamarin.Forms;

namespace DrateMex.Helpers
{
    public static class CustomUserInterfaceHelper
    {
        public static readonly Thickness EntryDefaultMargin = new Thickness(4, 0, 4, 0);
        public static readonly Thickness PickerDefaultMargin = new Thickness(16, 0, 16, 0);
        public static readonly Thickness ProgressBarDefaultMargin = new Thickness(16, 8, 16, 8);
        public static readonly bool PickerSeparatorLineVisible = true;
    }
}
