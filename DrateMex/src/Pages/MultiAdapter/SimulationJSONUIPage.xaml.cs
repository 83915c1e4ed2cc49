/*
 * Code-behind for the simulation page: it adopts its binding context as the page model, wires the
 * slide-out menu's events while the page is visible, and routes title-bar, hardware-back, menu,
 * icon and floating-button actions to page-model navigation. Before most exits it asks the
 * template parameters provider whether the simulation menu holds dirty changes and, if so, pushes
 * a confirmation popup instead of navigating. Each popup's PopupPageClosed handler detaches itself
 * and continues only when PosResult is true. Continuing means DeInit (hide menu, reset simulated
 * values) followed by the page-model call, and every handler relies on OnAppearing having set
 * ViewModel first.
 */
using System;
using System.Diagnostics;
using DrateMex.Classes;
using DrateMex.Controls.FloatingButton;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.POC_Area.Pages;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using pvrResource = DrateMex.Resources.Localization.cmnLocalization.pvrResource;
namespace DrateMex.Pages.MultiAdapter
{
    /// <summary>
    /// Generic Process Value Screen
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimulationJSONUIPage : MenuContainerPage
    {
        /// <summary>
        /// Generic Process Value PageModel.
        /// </summary>
        private SimulationJSONUIPageModel _viewModel;



        /// <summary>
        /// The refrersh header 
        /// </summary>
        public static GenericParameterizationPage.RefereshUI RefereshUIDelegate;

        // to have back button behavior refer screen behavior.md file
        private readonly ITemplateParametersProvider _templateParametersProvider;

        /// <summary>
        /// The view model.
        /// </summary>
        private SimulationJSONUIPageModel ViewModel
        {
            // Backing field read directly; the page model is assigned only in OnAppearing, so it
            // is null before the first appearance.
            get => _viewModel;
            set
            {
                // Reassigning the same page model on a later appearance returns here and raises no
                // property change.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Generic  Process Value Page Constructor
        /// </summary>
        public SimulationJSONUIPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // The static field is overwritten by each new page, so it always points at the
            // callback of the most recently constructed instance.
            RefereshUIDelegate = RefereshUICallback;
            // Resolved once and shared by the dirty-change check and DeInit; the menu handler
            // resolves the provider again on its own.
            _templateParametersProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
        }

        /// <summary>
        /// Posts its work to the UI thread with Device.BeginInvokeOnMainThread; it is called from
        /// OnAppearing and may also be invoked through RefereshUIDelegate.
        /// </summary>
        private void RefereshUICallback()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }

        #region EventHandler

        /// <summary>
        /// Executes when view is appearing before the UI is loaded.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cast throws if the binding context is not a SimulationJSONUIPageModel, and every
            // later handler depends on this assignment.
            ViewModel = (SimulationJSONUIPageModel)this.BindingContext;
            // The page model's menu is cast to SlideMenuView so the base page's ShowMenu and
            // HideMenu act on the same instance whose events are wired below.
            this.SlideMenu = ViewModel.SlideMenu;
            // Handlers are attached on every appearance; OnDisappearing removes the same four, so
            // a page that reappears never receives duplicate events.
            ViewModel.SlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.SlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.SlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
            ViewModel.SlideMenu.DisconnectTapped += OnDisconnectClicked;
            RefereshUICallback();
            try
            {// For loader testing! It stops the activity indicator
                // Sends "DataLoaded" with this page as sender; any exception thrown by a
                // subscriber is only written to the console.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// While disappeare deinit the event 
        /// </summary>
        protected override void OnDisappearing()
        {
            // Detaches from the same SlideMenu object wired in OnAppearing, before the base class
            // runs its own disappearing logic.
            ViewModel.SlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.SlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.SlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
            ViewModel.SlideMenu.DisconnectTapped -= OnDisconnectClicked;
            base.OnDisappearing();
        }

        /// <summary>
        /// Only add the basic code needed but no action will be taken here. for back button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // The title-bar back image and the hardware back button both end here, so both get the
            // same dirty-change prompt.
            NavigateBack();
        }

        /// <summary>
        /// Executes on back button, this event is for hardware back button
        /// Sets hascustombackbutton to true so that imagebutton event is not fired as it is already getting 
        /// handled by this event itself
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // While any popup is open, hardware back closes all popups and hides the floating menu
            // items instead of leaving the page.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                //Pop popup page
                _ = PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                // Returning true stops the platform from popping the page itself; navigation is
                // left entirely to this class.
                return true;
            }

            // With no popup open, hardware back behaves exactly like a tap on the title-bar back
            // image.
            CustomBackButtonPressed(this, new EventArgs());
            return true;
        }
        #endregion


        #region Back Navigation Button

        /// <summary>
        /// Navigates back to Cockpit
        /// </summary>
        public void NavigateBack()
        {
            // to have back button behavior refer screen behavior.md file

            if (HasUserMadeAnyChanges())
            {
                ShowClearDialog();
            }
            else
            {
                PopThisPage();
            }
        }

        private bool HasUserMadeAnyChanges()
        {
            // If the provider or its device DTO is null, the comparison with true yields false, so
            // navigation proceeds without any dialog.
            return _templateParametersProvider?.GetDeviceDto()?.SimulationMenu.ContainsDirtyChange == true;
        }

        /// <summary>
        /// displays wanring message as what are the changed lost while doing navigate back
        /// </summary>
        private async void ShowClearDialog()
        {
            // Only the title differs between the confirmation dialogs; the caption and the OK and
            // Cancel texts come from GetDialogObject.
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgGoBackToCockpit);
            // The handler is attached before the popup is pushed so the close event is never
            // missed.
            dialogObject.PopupPageClosed += ReadPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject),
                true).ConfigureAwait(true);
        }

        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgGoBackToMaster);
            dialogObject.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
        }

        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgGoBackToConnection);
            dialogObject.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Reached after the Bluetooth-disconnection dialog closes; it detaches itself so one
        /// dialog triggers at most one navigation.
        /// </summary>
        public void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                GoBackToBluetoothConnectionPage;

            // Cancel leaves the page and the simulated values untouched.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }


            // Values are reset and the menu is hidden before leaving, so the adapter screen never
            // sees pending simulated values.
            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        public void GoBackMasterOverviewPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                GoBackMasterOverviewPage;

            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }


            DeInit();
            ViewModel.NavigateBackToMasterOverview();
        }

        private zennetraDialogObject GetDialogObject(string title)
        {
            // Shared template for the dirty-change prompts: a title from the caller, a common
            // warning caption, and both OK and Cancel enabled.
            return new zennetraDialogObject
            {
                Title = title,
                Caption = pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = pvrResource.CmnDlgOK,
                NegButtonText = pvrResource.CmnDlgCancel
            };
        }

        /// <summary>
        /// to check the user whether wants to go back while doing any changes on parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                ReadPopupPageClosed;

            // Only the positive result pops the page; cancelling keeps the user here with changes
            // intact.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            PopThisPage();
        }

        /// <summary>
        /// Single exit used by back navigation: DeInit runs first, then the page model pops itself.
        /// </summary>
        private void PopThisPage()
        {
            DeInit();
            ViewModel.PopViewModel();
        }

        private void DeInit()
        {
            // Hides the slide menu and discards all simulated parameter values; every confirmed
            // exit path calls this before navigating.
            this.HideMenu();
            _templateParametersProvider.ResetSimulationDeviceDtoParameterValues();
        }

        #endregion

        #region Floating Navigation Methods        

        /// <summary>
        /// Navigates to content of GenericProcessValue
        /// </summary>
        public void OnMasterOverviewScreenSelected()
        {
            // For example, with ContainsDirtyChange true, the master overview entry shows
            // DlgGoBackToMaster and waits; with it false it resets and navigates at once.
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogWhileGoingToMasterOverViewScreen();
            }
            else
            {
                this.DeInit();
                ViewModel.NavigateBackToMasterOverview();
            }
        }

        /// <summary>
        /// Navigates to Parameter Page.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            // Goes to parameterization without a dirty check or DeInit; when reached from the
            // menu, the menu handler has already reset the simulated values.
            this.HideMenu();
            ViewModel?.NavigateToParameterization();
        }

        /// <summary>
        /// Navigates to cockpit content
        /// </summary>
        public void OnCockpitScreenSelected()
        {

            if (HasUserMadeAnyChanges())
            {
                // Reuses the back-navigation dialog, so a confirmed choice pops this page rather
                // than calling NavigateBackToCockpit.
                ShowClearDialog();
            }
            else
            {
                DeInit();
                ViewModel.NavigateBackToCockpit();
            }
        }

        public void OnDeviceInfoClicked()
        {
            this.HideMenu();
            ViewModel.OnDeviceInfoClicked();
        }

        /// <summary>
        /// Hamburger Menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnHamBurgerButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Toggles the slide menu; any exception from the menu is only logged to the
                // console.
                if (this.SlideMenu.IsShown)
                {
                    this.HideMenu();
                }
                else
                {
                    this.ShowMenu();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Closes drawer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CloseDrawer(object? sender, EventArgs e)
        {
            try
            {
                // Hides only when the menu is currently shown, so a close tap on an already hidden
                // menu does nothing.
                if (this.SlideMenu.IsShown)
                {
                    this.HideMenu();
                }
            }
            catch(Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        protected void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // The event value is the menu key string; an event carrying other argument types makes
            // this cast null and the access throws.
            var menuName = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (menuName)
            {
                // Cockpit and master overview run their own dirty-change check, which resets the
                // simulated values on leaving; for the other keys they are reset here.
                case "cockpit":
                    OnCockpitScreenSelected();
                    break;
                case "master_overview":
                    OnMasterOverviewScreenSelected();
                    break;
                case "device_info":
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetSimulationDeviceDtoParameterValues();
                    OnDeviceInfoClicked();
                    break;
                // Already on the simulation page, so the menu is just closed and nothing is reset.
                case "simulation":
                    this.HideMenu();
                    break;
                case "parameterization":
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetSimulationDeviceDtoParameterValues();
                    OnParameterizationScreenSelected();
                    break;
                case "recording_data":
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetSimulationDeviceDtoParameterValues();
                    this.HideMenu();
                    ViewModel.NavigateToRecordingData();
                    break;
                case "recording_settings":
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetSimulationDeviceDtoParameterValues();
                    this.HideMenu();
                    ViewModel.NavigateToRecordingSettings();
                    break;
                case "blob":
                    ServiceProvider.Resolve<ITemplateParametersProvider>().ResetSimulationDeviceDtoParameterValues();
                    this.HideMenu();
                    ViewModel.NavigateToBLOBTransferPage();
                    // Keys not listed here fall through and leave the menu open.
                    break;
            }

        }
        #endregion

        private void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // The menu is hidden before either action so any following popup appears over the
            // page.
            this.HideMenu();
            var hamburgerEvent = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (hamburgerEvent)
            {
                // Icon keys are image file names; read goes through the dirty-change check, while
                // write calls the page model directly.
                case "read_from_device.png":
                    OnReadFromDeviceSelected();
                    break;
                case "write_from_device.png":
                    ViewModel.OnWriteToDeviceClicked();
                    break;
            }
        }

        /// <summary>
        /// The disconnect prompt is always shown, whether or not simulated values are dirty, and
        /// uses IsEntryAffordable false.
        /// </summary>
        private async void OnDisconnectClicked(object sender, EventArgs eventArgs)
        {
            this.HideMenu();
            var dialogObject = new zennetraDialogObject
            {
                Title = pvrResource.DlgDisconnectTitle,
                Caption = pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = pvrResource.DlgDisconnectButton,
                NegButtonText = pvrResource.CmnDlgCancel
            };

            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;

            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            // On confirm, values are reset and the page model navigates to the Bluetooth adapter
            // screen; cancel does nothing.
            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        public void OnReadFromDeviceSelected()
        {
            // Reading from the device would replace the simulated values, so dirty changes first
            // trigger the DlgReadFromDeviceTitle prompt.
            if (HasUserMadeAnyChanges())
            {
                ChangesLostDialog();
            }
            else
            {
                ViewModel.OnReadFromDeviceClicked();
            }
        }

        private async void ChangesLostDialog()
        {
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgReadFromDeviceTitle);
            dialogObject.PopupPageClosed += ChangesLostPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject),
                true).ConfigureAwait(true);
        }

        private void ChangesLostPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                ChangesLostPopupPageClosed;

            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            // The page stays open after confirmation, so only the page-model read runs and DeInit
            // is not called.
            ViewModel.OnReadFromDeviceClicked();
        }

        /// <summary>
        /// Executes on Recording Settings
        /// </summary>
        public void NavigateToRecordingSettings()
        {
            // Uses the static BasePageModel check for the TEMPLATE flow rather than this page's
            // own provider check.
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.TEMPLATE))
            {
                ShowClearDialogOnRecordingSettings();
            }
            else
            {
                DeInit();
                ViewModel.NavigateToRecordingSettings();
            }

        }
        /// <summary>
        /// Executes on Recording Data
        /// </summary>
        public void NavigateToRecordedData()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordedData();
            }
            else
            {
                DeInit();
                ViewModel.NavigateToRecordingData();
            }

        }
        /// <summary>
        /// Same pattern as the other prompts; the positive result leads to GoToRecordingSettings.
        /// </summary>
        private async void ShowClearDialogOnRecordingSettings()
        {
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgGoToRecordingSetting);
            dialogObject.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject), true);
        }

        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                GoToRecordingSettings;

            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            // Confirmed: reset and hide the menu, then open recording settings.
            DeInit();
            ViewModel.NavigateToRecordingSettings();
        }
        private async void ShowClearDialogOnRecordedData()
        {
            zennetraDialogObject dialogObject = GetDialogObject(pvrResource.DlgGoToRecordedData);
            dialogObject.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(
                new DialogPopupPage(dialogObject), true);
        }

        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -=
                GoToRecordeddata;

            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            // Confirmed: reset and hide the menu, then open recorded data.
            DeInit();
            ViewModel.NavigateToRecordingData();

        }
        private void MenuClicked(object sender, EventArgs e)
        {
            // Passes MenuSelected as the callback together with the SIMULATION menu type to the
            // floating button menu.
            ViewModel.SetFloatingMenu(MenuSelected,FloatingButtonMenu.MenuTypeEnum.SIMULATION);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Keys are display strings from the floating menu; here read and write both call the
            // page model directly, with no dirty-change prompt.
            switch (iconTypeId)
            {
                case "Read from Device":
                    ViewModel.OnReadFromDeviceClicked();
                    break;
                case "Write to Device":
                    ViewModel.OnWriteToDeviceClicked();
                    break;
            }
        }
    }
}
