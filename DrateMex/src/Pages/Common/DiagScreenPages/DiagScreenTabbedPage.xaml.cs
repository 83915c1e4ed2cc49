/*
 * Tabbed page whose tabs come from compiled XAML; each time it leaves the screen it calls the
 * static BaseContentPage.ClearBluetoothEvent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.Common.DiagScreenPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagScreenTabbedPage : TabbedPage
    {
        public DiagScreenTabbedPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs after the base handler on every disappearance, including navigation to another
            // page, not only when this page is closed.
            BaseContentPage.ClearBluetoothEvent();
        }
    }
}
