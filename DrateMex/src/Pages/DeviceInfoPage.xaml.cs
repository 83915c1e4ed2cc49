/*
 * Code-behind for a device-info page. It picks a slide-out hamburger menu based on the connected
 * device's ID and routes that menu's tap events to handlers. Each handler hides the menu and
 * passes the choice to the page model. OnAppearing takes the model from BindingContext, gives it a
 * reference to this page, picks the menu, sends "DataLoaded" and subscribes the handlers.
 * OnDisappearing removes the same five handlers, so the two lists must stay in step.
 */
using System;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels;
using DrateMex.Services.TemplateParameters;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using Xamarin.Forms.Xaml;
using TemplateParameters = DrateMex.Services.TemplateParameters;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Backing field for ViewModel, filled from BindingContext each time the page appears.
        /// </summary>
        DeviceInfoPageModel _deviceInfoPageModel;

        DeviceInfoPageModel ViewModel
        {
            get => _deviceInfoPageModel;
            set
            {
                // Assigning the same model again returns early, so a property change is raised
                // only when the model actually changes.
                if (Equals(_deviceInfoPageModel, value))
                    return;
                _deviceInfoPageModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Resolved once from the service locator when the page is constructed.
        /// </summary>
        private readonly ITemplateParametersProvider _templateParametersProvider;

        public DeviceInfoPage()
        {
            InitializeComponent();
            // The navigation bar's own back button is hidden on this page.
            NavigationPage.SetHasBackButton(this, false);
            // On iOS, page content is kept inside the safe area.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            _templateParametersProvider = Services.ServiceProvider.Resolve<TemplateParameters.ITemplateParametersProvider>();
        }

        protected override void OnAppearing()
        {
            // The as-cast gives null when BindingContext is not a DeviceInfoPageModel; then no
            // menu is built and no handlers are attached.
            ViewModel = BindingContext as DeviceInfoPageModel;
            if (ViewModel != null)
            {
                ViewModel.IRightSideMasterDetailPage = this;
                // The device ID decides the menu. The MVQ device ID gets "mvq_101" with 3, devices
                // that have a simulation menu get "tcc_231" with 3, and every other device gets
                // "other" with 5.
                if (ProcessValueParser.DeviceIDInDecimal == Constants.MVQ_DEVICE_ID)
                {
                    SlideMenu = ViewModel.GetMenu("mvq_101", 3);
                }
                else if (Util.DoesDeviceContainSimulationMenu(ProcessValueParser.DeviceIDInDecimal))
                {
                    SlideMenu = ViewModel.GetMenu("tcc_231", 3);
                }
                else
                {
                    SlideMenu = ViewModel.GetMenu("other", 5);
                }
                try
                {
                    // Sent with ContentPage as the sender type, so subscribers must register for
                    // ContentPage to receive it.
                    MessagingCenter.Send<ContentPage>(this, "DataLoaded");
                    // Handlers are attached on every appearance and removed in OnDisappearing;
                    // without that removal, returning to the page would attach them again and each
                    // tap would fire more than once.
                    ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                    ViewModel.HamburgerSlideMenu.SubMenuTapped += SubMenuTapped;
                    ViewModel.HamburgerSlideMenu.DisconnectTapped += DisconnectedTapped;
                    ViewModel.HamburgerSlideMenu.MenuTapped += MenuTapped;
                    ViewModel.HamburgerSlideMenu.IconHolderTapped += IconHolderTapped;
                }
                catch (Exception ex)
                {
                    // Failures while sending or subscribing are only written to the console, and
                    // the page stays open.
                    System.Console.WriteLine(ex.Message);
                }
            }
        }
        protected override void OnDisappearing()
        {
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped -= SubMenuTapped;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= DisconnectedTapped;
            ViewModel.HamburgerSlideMenu.MenuTapped -= MenuTapped;
            ViewModel.HamburgerSlideMenu.IconHolderTapped -= IconHolderTapped;
            base.OnDisappearing();
        }

        private void IconHolderTapped(object sender, EventArgs e)
        {
            HideMenu();
            ViewModel.GetValuesFromIODDParser();
        }

        private void MenuTapped(object sender, EventArgs e)
        {
            HideMenu();
            // Main menu taps carry a string key, which the switch below maps to a page-model
            // navigation call.
            var eventArgsValue = (e as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>).EventValue;
            switch (eventArgsValue)
            {
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                // "device_info" is this page, so the menu is only closed.
                case "device_info":
                    HideMenu();
                    break;
                case "parameterization":
                    ViewModel.OnParameterizationSelected();
                    break;
                case "simulation":
                    ViewModel.OnSimulationSelected();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordingData();
                    break;
                case "recording_settings":
                    ViewModel.NavigateToRecordingSettings();
                    break;
                case "blob":
                    HideMenu();
                    ViewModel.NavigateToBLOBTransferPage();
                    break;
                // Unrecognised keys only close the menu.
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

        private void SubMenuTapped(object sender, EventArgs e)
        {
            HideMenu();
            // Submenu taps carry a string/int pair; only the int Value is passed on as the page
            // index.
            var eventArgsValue = (e as Controls.HamburgerSlideMenu.HamburgerEventArgs<System.Collections.Generic.KeyValuePair<string, int>>);
            OnPageSelected(eventArgsValue.EventValue.Value);
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            // Hides the drawer only if it is open, so a close tap on a hidden drawer does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }
        /// <summary>
        /// Toggles the drawer: opens it when hidden and closes it when shown.
        /// </summary>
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

        public void OnParameterizationScreenSelected()
        {

        }

        public void OnMasterOverviewScreenSelected()
        {

        }

        public void OnCockpitScreenSelected()
        {

        }

        public void OnSimulationScreenSelected()
        {

        }
        public void OnDeviceInfoClicked()
        {
        }

        /// <summary>
        /// Same guard as CloseDrawer, exposed publicly so other code can close the drawer.
        /// </summary>
        public void CloseDrawerMenu()
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        public void OnPageSelected(int selectedPageIndex)
        {
        }

        public void NavigateToHelpScreen()
        {
        }

        public void NavigateAdapterList()
        {
        }

        public void OnReadFromDeviceClicked()
        {
        }

        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {

        }

        public void OnProcessScreenSelected()
        {
        }

        public void OnEventsScreenSelected()
        {
        }

        public void OnDeviceInfoSelected()
        {
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // This page sits on top of the stack, so Count - 2 is the page directly beneath it.
            Page previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            // When the page beneath is Parameterization or Simulation, the model navigates to that
            // screen instead of a plain pop. For example, a ClassId of "Simulation" calls
            // OnSimulationSelected.
            if (previousPage != null && !string.IsNullOrEmpty(previousPage.ClassId) && previousPage.ClassId.Equals("Parameterization"))
            {
                ViewModel.OnParameterizationSelected();
            }
            else if (previousPage != null && !string.IsNullOrEmpty(previousPage.ClassId) && previousPage.ClassId.Equals("Simulation"))
            {
                ViewModel.OnSimulationSelected();
            }
            else
            {
                // Any other previous page, including one with no ClassId, is reached by popping
                // this page.
                await Navigation.PopAsync();
            }
        }
    }
}
