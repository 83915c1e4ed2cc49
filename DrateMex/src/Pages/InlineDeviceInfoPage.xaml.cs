/*
 * Code-behind for the device information screen. It wires the hamburger slide menu to the page
 * model while the page is visible. When the page appears, it takes the page model from
 * BindingContext, gets the menu from it, subscribes to the menu's close, disconnect and item-tap
 * events, registers itself with the model and sends a "DataLoaded" message. The same events are
 * unsubscribed when the page disappears. Menu taps hide the menu and then hand navigation to the
 * page model.
 */
using System;
using DrateMex.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InlineDeviceInfoPage : Controls.RightSideMasterDetailPage.MenuContainerPage, IRightSideMasterDetailPage
    {
        InlineDeviceInfoPageModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Returning early on an equal value means OnPropertyChanged is raised only on a
                // real change.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }

        InlineDeviceInfoPageModel viewModel;

        // Constructor
        public InlineDeviceInfoPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            // The TitleView draws its own back image wired to CustomBackButtonPressed, so the
            // stock back button is hidden.
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The cast throws if BindingContext is any other type; the catch below then skips
                // every later step, so the menu is never wired.
                ViewModel = (InlineDeviceInfoPageModel)BindingContext;
                SlideMenu = ViewModel.GetMenu("other", 6);
                // These subscriptions run on every appearance, and OnDisappearing removes them so
                // handlers do not pile up.
                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.DisconnectTapped += DisconnectedTapped;
                ViewModel.HamburgerSlideMenu.MenuTapped += MenuTapped;
                // Gives the page model a reference back to this page through the interface.
                ViewModel.IRightSideMasterDetailPage = this;
                // The sender is typed as ContentPage, so subscribers must register with that
                // sender type to receive it.
                MessagingCenter.Send((ContentPage)this, "DataLoaded");
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        protected override void OnDisappearing()
        {
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= DisconnectedTapped;
            ViewModel.HamburgerSlideMenu.MenuTapped -= MenuTapped;
            base.OnDisappearing();
        }

        // Menu tapped event method
        void MenuTapped(object sender, EventArgs e)
        {
            HideMenu();
            // Assumes the menu always raises HamburgerEventArgs<string>; any other EventArgs would
            // throw here.
            var eventVal = ((Controls.HamburgerSlideMenu.HamburgerEventArgs<string>)e).EventValue;
            switch (eventVal)
            {
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                case "adapter_info":
                    ViewModel.NavigateToAdapterInfo();
                    break;
                // This is the current page, so no navigation happens and the menu only closes.
                case "device_info":
                    HideMenu();
                    break;
                case "recording_settings":
                    ViewModel.NavigateToRecordingSettings();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordedData();
                    break;
                default:
                    HideMenu();
                    break;
            }
        }

        // Disconnected event method
        private void DisconnectedTapped(object sender, EventArgs e)
        {
            HideMenu();
            ViewModel.OnDisconnectClicked();
        }

        // Event for closing the drawer
        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        // Back button tapped event method
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            ViewModel.OnBackButtonPressed();
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            // Toggles the menu: opens it when hidden, closes it when shown.
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        // For closing drawer menu
        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        /// <summary>
        /// These interface members do nothing on this page.
        /// </summary>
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
    }
}
