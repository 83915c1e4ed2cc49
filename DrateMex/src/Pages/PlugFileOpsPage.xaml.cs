/*
 * Loads the compiled page layout and intercepts the back button to broadcast a message before
 * deciding whether navigation goes ahead.
 */
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlugFileOpsPage : ContentPage
    {
        public PlugFileOpsPage()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send(new PlugFilePageBackPressedMessage { }, "PlugFilePageBackPressedMessage");
            // Returning true cancels the back navigation while the disconnection flag is set; the
            // message above is sent either way.
            return StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated || base.OnBackButtonPressed();
        }
    }
}
