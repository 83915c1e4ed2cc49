/*
 * Setup step of the TCC parameterization carousel: FOU2, P-n and LED mode of the temperature sensor,
 * edited on its ConfigureTCCPageModel, and the Lo/Hi memories shown.
 */
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCParameterizationSetupPage : ContentView
    {
        public TCCParameterizationSetupPage(ConfigureTCCPageModel pvrConfigureTCCPageModel)
        {
            InitializeComponent();
            BindingContext = pvrConfigureTCCPageModel;
        }
    }
}
