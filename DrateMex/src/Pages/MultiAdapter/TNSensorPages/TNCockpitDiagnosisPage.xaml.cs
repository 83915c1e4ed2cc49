/*
 * Shows a sensor's diagnosis list, storing the caller tag in a shared static field and binding the
 * given page model after the XAML loads.
 */
using DrateMex.PageModels.MultiAdapter.TNSensorPageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.MultiAdapter.TNSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TNCockpitDiagnosisPage : ContentView
    {
        /// <summary>
        /// Static, so each new instance overwrites the value for all instances.
        /// </summary>
        public static string IsFrom = "";

        public TNCockpitDiagnosisPage(string isFrom, TNCockpitDiagnosisPageModel viewModel)
        {
            IsFrom = isFrom;
            this.InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
