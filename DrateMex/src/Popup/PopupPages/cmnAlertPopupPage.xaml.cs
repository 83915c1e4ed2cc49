/*
 * Code-behind for the alert popup: loads its XAML layout, then binds it to a page model built from
 * the given alert.
 */
using DrateMex.Popup.PopupPageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Popup.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class cmnAlertPopupPage : PopupPage
    {
        public cmnAlertPopupPage(Models.Alert alert)
        {
            InitializeComponent();
            // The title, message, button and tap-command bindings in the XAML all resolve against
            // this model.
            BindingContext = new AlertPopupPageModel(alert);
        }
    }
}
