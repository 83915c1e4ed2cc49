/*
 * Shows a popup dialog bound to the passed dialog object, and gives it a grey background when
 * IsEntryAffordable is set.
 */
using DrateMex.Pages;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogPopupPage : PopupPage
    {
        public DialogPopupPage(zennetraDialogObject ifmdialogObject)
        {
            InitializeComponent();

            // When the flag is false, the popup keeps the background set by its XAML or by
            // PopupPage.
            if (ifmdialogObject.IsEntryAffordable)
            {
                BackgroundColor = Color.FromHex("#646464");
            }

            BindingContext = ifmdialogObject;
        }
    }
}
