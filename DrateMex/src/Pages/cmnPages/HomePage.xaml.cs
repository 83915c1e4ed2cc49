/*
 * Handles the start page's own events: each time the page appears it loads the themed product
 * image, a back press closes an open popup instead of leaving the page, and taps on the main
 * layout are counted so that every sixth tap toggles mocked Bluetooth (and with it the mock
 * configuration of the scan page and the mock client). The menu and connect
 * actions run through bound commands.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FreshMvvm;
using DrateMex.Classes.Messages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Plugin.CrossBluetooth;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Counts taps since the last toggle; it is reset on the sixth tap, so the mode flips at
        /// taps 6, 12, 18 and so on.
        /// </summary>
        private int _tapcount;

        public HomePage()
        {
            InitializeComponent();
        }

        void ZennetraButton_Released(object sender, EventArgs e)
        {
            System.Console.WriteLine("Released fired from xaml.cs");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, so it reads the current App.ThemedIconPath.
            BackgroundImage.Source = ImageSource.FromResource(App.ThemedIconPath + ".product.png");
        }

        protected override bool OnBackButtonPressed()
        {
            // With a popup open, back closes it and sends a notice; returning true stops the page
            // itself from navigating back.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                PopupNavigation.Instance.PopAsync();
                MessagingCenter.Send<HomeTabBackPressedMessage>(new HomeTabBackPressedMessage(), "HomeTabBackPressedMessage");
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            _tapcount++;

            if (_tapcount == 6)
            {
                CrossBluetooth.UseMock = !CrossBluetooth.UseMock;
                // Mock mode shows the mock configuration on the scan page and starts the mock
                // client, as the configuration's switch does.
                if (CrossBluetooth.UseMock)
                {
                    App.ShowMockApiSettings = true;
                    System.Threading.Tasks.Task.Run(() => MockApiClientLib.MockApiClient.Instance.Initialize());
                }
                _tapcount = 0;
            }
        }
    }
}
