/*
 * Builds the read-only device information page from its XAML; the constructor sets no
 * BindingContext, so the bound labels fill only once one is assigned from outside.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericDeviceInfoPage : ContentPage
    {
        public GenericDeviceInfoPage()
        {
            // Creates the labels from the compiled XAML, so it must run before any element is
            // used.
            InitializeComponent();
        }
    }
}
