/*
 * Shows the diagnosis view bound to the given page model, whose rows, reset-button flag and reset
 * command the XAML reads.
 */
using DrateMex.POC_Area.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitDiagnosisPage : ContentView
    {
        public CockpitDiagnosisPage(CockpitDiagnosisPageModel cockpitDiagnosisPageModel)
        {
            InitializeComponent();

            base.BindingContext  = cockpitDiagnosisPageModel;
        }
    }
}
