/*
 * Backs the recording settings screen: the constructor fills the rate and time pickers with unit
 * names, and each time the page appears it takes its page model from the BindingContext, registers
 * itself with it as the right-side menu host, builds the slide menu and subscribes to that menu's
 * events. OnDisappearing removes the same three handlers, so the page must appear before it
 * disappears. Menu taps close the menu and pass a string key to the matching navigation call on
 * the page model.
 */
using DrateMex.Classes.Messages;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels;
using DrateMex.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace DrateMex.Pages
{
    public partial class RecordingSettingsPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        private RecordingSettingsPageModel viewModel;

        private RecordingSettingsPageModel ViewModel 
        {
            get { return viewModel; }
            // Raises PropertyChanged only when a different instance is assigned, so setting the
            // same model again notifies nothing.
            set
            {
                if (Equals(viewModel, value))
                    return;
                viewModel = value;
                this.OnPropertyChanged(nameof(ViewModel));
            }
        }
        public RecordingSettingsPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            NavigationPage.SetHasBackButton(this, false);

            // Units are added in the order the collection yields them, so a picker's selected
            // index is the position of that unit in the list.
            foreach (string key in Classes.Util.SampleRateUnits)
                dlgRatePicker.Items.Add(key);

            foreach (string key in Classes.Util.SampleTimeUnits)
                dlgTimePicker.Items.Add(key);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // If BindingContext is not a RecordingSettingsPageModel, the cast throws, and the
                // catch below only logs it, so the menu is not built and no handlers are attached.
                ViewModel = (RecordingSettingsPageModel)BindingContext;
                ViewModel.IRightSideMasterDetailPage = this;
                SlideMenu = this.ViewModel.GetMenu("other", 6);

                // Sent after the menu is built, so any subscriber to "DataLoaded" from a
                // ContentPage runs with SlideMenu already set.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");

                // Attached on every appearance; the matching removals in OnDisappearing keep a
                // page that appears again from running each handler twice.
                this.ViewModel.HamburgerSlideMenu.CloseIconTapped += this.CloseDrawer;
                this.ViewModel.HamburgerSlideMenu.DisconnectTapped += this.DisconnectedTapped;
                this.ViewModel.HamburgerSlideMenu.MenuTapped += this.MenuTapped;
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }
        protected override void OnDisappearing()
        {
            this.ViewModel.HamburgerSlideMenu.CloseIconTapped -= this.CloseDrawer;
            this.ViewModel.HamburgerSlideMenu.DisconnectTapped -= this.DisconnectedTapped;
            this.ViewModel.HamburgerSlideMenu.MenuTapped -= this.MenuTapped;
            base.OnDisappearing();
        }

        void MenuTapped(object sender, EventArgs e)
        {
            this.HideMenu();
            // The tapped item's string value picks the action; "recording_settings" is this page,
            // so it and any unknown key only close the menu.
            switch ((e as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>).EventValue)
            {
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                case "adapter_info":
                    ViewModel.NavigateToAdapterInfo();
                    break;
                case "device_info":
                    ViewModel.NavigateToDeviceInfo();
                    break;
                case "recording_settings":
                    this.HideMenu();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordedData();
                    break;
                default:
                    this.HideMenu();
                    break;
            }
        }

        void DisconnectedTapped(object sender, EventArgs e)
        {
            this.HideMenu();
            ViewModel.OnDisconnectClicked();
        }

        /// <summary>
        /// Toggles the slide menu on its current IsShown state.
        /// </summary>
        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!this.SlideMenu.IsShown)
            {
                this.ShowMenu();
            }
            else
            {
                this.HideMenu();
            }
        }
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            this.ViewModel.OnBackButtonPressed();
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            if (this.SlideMenu.IsShown)
            {
                this.HideMenu();
            }
        }

        public void CloseDrawerMenu()
        {
            this.HideMenu();
        }

        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
        }

        public void NavigateAdapterList()
        {
        }

        public void NavigateToHelpScreen()
        {
        }

        public void OnDeviceInfoSelected()
        {
        }

        public void OnEventsScreenSelected()
        {
        }

        public void OnPageSelected(int selectedPageIndex)
        {
        }

        public void OnProcessScreenSelected()
        {
        }

        public void OnReadFromDeviceClicked()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send(new PlugRecordingPageBackPressedMessage(), nameof(PlugRecordingPageBackPressedMessage));
            // Returning true marks the back press as handled, so while the disconnection-message
            // flag is set the default back navigation does not run; the message above is sent
            // either way.
            return Classes.StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated || base.OnBackButtonPressed();
        }
    }
}
