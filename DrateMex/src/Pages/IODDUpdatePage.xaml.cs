/*
 * Handles the catalogue page's custom back arrow: it hides the stock back button, keeps content
 * inside the iOS safe area, and announces leaving before closing the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IODDUpdatePage : ContentPage
    {
        public IODDUpdatePage()
        {
            InitializeComponent();
            // Hidden so that only the title view's tapped arrow shows as a back control.
            NavigationPage.SetHasBackButton(this, false);
            this.On<iOS>().SetUseSafeArea(true);
        }
        public async void CustomBackButtonPressed(System.Object sender, System.EventArgs e)
        {
            // Sent before popping, so subscribers are told while this page is still on the
            // navigation stack.
            MessagingCenter.Send(new Classes.Messages.IODDUpdatePageBackPressedMessage(), Classes.Constants.MessagingKeyIODDUpdatePageBackPressedMessage);
            await Navigation.PopAsync();
        }
    }
}
