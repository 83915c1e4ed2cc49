/*
 * Code-behind for the recorded-data screen, which hosts a right-side slide menu and routes menu,
 * back and hamburger taps to its page model. On appearing it takes the page model from the binding
 * context and hands the model a reference to this page. It then builds the slide menu through the
 * model, sends "DataLoaded" and subscribes to the menu's three events, which are unsubscribed
 * again on disappearing. Menu choices close the drawer and then ask the page model to navigate or
 * disconnect.
 */
using System;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordingDataPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        private RecordingDataPageModel _viewModel;

        /// <summary>
        /// Raises a property change only when a different instance is assigned, so setting the same
        /// binding context on each appearance sends no notification.
        /// </summary>
        private RecordingDataPageModel ViewModel
        {
            get => _viewModel;

            set
            {
                if (Equals(_viewModel, value)) return;

                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public RecordingDataPage()
        {
            InitializeComponent();

            // Makes iOS lay out the page content inside the safe-area insets.
            On<iOS>().SetUseSafeArea(true);

            // The system back button is hidden because the title view supplies its own back image
            // wired to CustomBackButtonPressed.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Any exception here, such as a binding context that is not a RecordingDataPageModel,
            // is only written to the console, and the menu handlers after the failing step stay
            // unsubscribed.
            try
            {
                ViewModel = (RecordingDataPageModel)BindingContext;

                ViewModel.IRightSideMasterDetailPage = this;

                //Set the Default Hamburger Menu
                SlideMenu = ViewModel.GetMenu("other", 6);

                MessagingCenter.Send<ContentPage>(this, "DataLoaded");

                // These subscriptions are paired with the matching removals in OnDisappearing, so
                // each handler is attached at most once per visit.
                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.DisconnectTapped += DisconnectedTapped;
                ViewModel.HamburgerSlideMenu.MenuTapped += MenuTapped;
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

        private void MenuTapped(object sender, EventArgs e)
        {
            this.HideMenu();

            // The event args must be HamburgerEventArgs<string>; otherwise the cast yields null
            // and reading EventValue throws.
            var selectedOption = (e as HamburgerEventArgs<string>).EventValue;

            switch (selectedOption)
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
                    ViewModel.NavigateToRecordingSettings();
                    break;
                // This screen's own entry and any unknown value only close the drawer.
                case "recording_data":
                    HideMenu();
                    break;
                default:
                    HideMenu();
                    break;
            }
        }

        private void DisconnectedTapped(object sender, EventArgs e)
        {
            HideMenu();
            ViewModel.OnDisconnectClicked();
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            // Hides only when the drawer is open, so a close tap on a hidden drawer does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            ViewModel.OnBackButtonPressed();
        }

        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        /// <summary>
        /// The interface members from here on have empty bodies, so calls to them change nothing on
        /// this screen.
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
