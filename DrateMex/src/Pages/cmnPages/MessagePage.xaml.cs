/*
 * Code-behind for a page that hides the default back button and returns through its own handler.
 * It also passes two switch toggles to the MessagePageModel held in BindingContext.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        public MessagePage()
        {
            InitializeComponent();

            // With the stock back button hidden, CustomBackButtonPressed is the way back.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Manually controlled back button. Default turned off
        /// </summary>
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // Pops this page, so it only works when the page was pushed onto a navigation stack.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// If BindingContext is not a MessagePageModel, the null-conditional call skips the update
        /// and the toggle is ignored.
        /// </summary>
        private void IODDCatalogueSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as PageModels.cmnPageModels.MessagePageModel)?.ResetIODDCatalogueSetting(e.Value);
        }

        private void NewFirmwareSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as PageModels.cmnPageModels.MessagePageModel)?.ResetNewFirmwareSetting(e.Value);
        }
    }
}
