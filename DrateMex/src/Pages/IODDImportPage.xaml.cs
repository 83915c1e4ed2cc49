/*
 * Code-behind for an IODD import page. It replaces the default back button with its own handler.
 * That handler broadcasts ImportIoddOnlineBackPressedMessage and then pops the page. While the
 * page is shown, it listens for FocusOnVendorIdEntryMessage so other code can focus the vendor id
 * entry. Switch toggles are passed to the page model.
 */
using System;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Controls;
using DrateMex.Converters;
using DrateMex.Helpers;
using DrateMex.Pages.Common;
using DrateMex.PageModels;
using DrateMex.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Plugin.FilePicker;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IODDImportPage : ContentPage
    {
        public IODDImportPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);

            // Unsubscribing first means the page never holds two subscriptions, which would run
            // the focus handler twice per message.
            MessagingCenter.Unsubscribe<FocusOnVendorIdEntryMessage>(this,
                nameof(FocusOnVendorIdEntryMessage));
            MessagingCenter.Subscribe<FocusOnVendorIdEntryMessage>(this,
                nameof(FocusOnVendorIdEntryMessage), FocusOnVendorIdEntryMessageExecuted);
        }

        private async void FocusOnVendorIdEntryMessageExecuted(FocusOnVendorIdEntryMessage sender)
        {
            // Focus is requested 500 ms after the message arrives, not at once.
            await Task.Delay(500);
            ZennetraEntryVendorId.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is renewed here because OnDisappearing drops it, so a page shown
            // again would otherwise ignore focus requests.
            MessagingCenter.Unsubscribe<FocusOnVendorIdEntryMessage>(this,
                nameof(FocusOnVendorIdEntryMessage));
            MessagingCenter.Subscribe<FocusOnVendorIdEntryMessage>(this,
                nameof(FocusOnVendorIdEntryMessage), FocusOnVendorIdEntryMessageExecuted);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<FocusOnVendorIdEntryMessage>(this,
                nameof(FocusOnVendorIdEntryMessage));
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // The message goes out before the pop, while this page is still on the navigation
            // stack.
            MessagingCenter.Send<ImportIoddOnlineBackPressedMessage>(new ImportIoddOnlineBackPressedMessage(), nameof(ImportIoddOnlineBackPressedMessage));
            await Navigation.PopAsync();
        }

        /// <summary>
        /// If BindingContext is not an IODDImportPageModel, the toggle is ignored.
        /// </summary>
        void CustomSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as IODDImportPageModel)?.InputTypeSwitchToggled( e.Value);
        }      
    }
}
