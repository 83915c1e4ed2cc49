/*
 * Builds a Xamarin.Forms view from compiled XAML, binds it to the given page model, and records
 * the caller's string in a static field.
 */
using DrateMex.POC_Area.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCCockpitDiagnosisPage : ContentView
    {
        /// <summary>
        /// Static, so every instance shares one value and each new view overwrites the one before.
        /// </summary>
        public static string IsFrom = "";

        public TCCCockpitDiagnosisPage(string isFrom, TCCCockpitDiagnosisPageModel viewModel)
        {
            IsFrom = isFrom;
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
