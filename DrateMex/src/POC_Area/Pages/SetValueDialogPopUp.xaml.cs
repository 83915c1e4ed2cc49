/*
 * Displays a popup page whose XAML bindings read from the dialog object given to its constructor.
 */
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetValueDialogPopUp : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public SetValueDialogPopUp(DrateMex.Pages.zennetraDialogObject ifmdialogObject) {
            this.InitializeComponent();
            // Assigned after InitializeComponent, so the loaded XAML bindings resolve against this
            // dialog object.
            this.BindingContext = ifmdialogObject;
        }
    }
}
