/*
 * Runs the parameterization screen: a carousel of configuration steps with an indicator strip, an
 * overview menu, a hamburger slide menu and a floating action menu. Most ways of leaving the
 * screen (back, cockpit, master overview, recording data or settings) first check whether any step
 * in the shared ParameterConfigurationSingleton has changes. If one does, a confirmation popup is
 * shown, and its close handler removes itself and, on the positive button, discards the edits
 * through DeInit before navigating. OnAppearing binds the view model from BindingContext,
 * subscribes to slide menu events (removed again in OnDisappearing), reattaches step click
 * commands and refreshes the indicators. A static delegate lets other code request that same
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.POC_Area.Pages;
using DrateMex.Services.GenericParameters;
using DrateMex.PageModels;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Controls.FloatingButton;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericParameterizationPage
    {
        /// <summary>
        /// Signature of the static refresh hook: no arguments, no result.
        /// </summary>
        public delegate void RefereshUI();

        GenericParameterizationPageModel _viewModel;
        /// <summary>
        /// Static, so it holds the callback of the most recently constructed page; each new
        /// instance overwrites it in its constructor.
        /// </summary>
        public static RefereshUI RefereshUIDelegate;
        /// <summary>
        /// Resolved once in the constructor through ServiceProvider.
        /// </summary>
        readonly IGenericParametersProvider _genericParametersProvider;

        /// <summary>
        /// Raises OnPropertyChanged only when a different instance is assigned, so reassigning the
        /// same BindingContext on every OnAppearing sends no notification.
        /// </summary>
        GenericParameterizationPageModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (Equals(_viewModel, value)) return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public GenericParameterizationPage()
        {
            // Must run before the next line, because carouselPageIndicators is created by the XAML
            // loading.
            InitializeComponent();
            //To track when user navigates through the indicators
            this.carouselPageIndicators.SelectedPage = new Command<int>(x => OnPageSelected(x));

            // Disable back button on the navigation bar, as it has no utility anymore.
            NavigationPage.SetHasBackButton(this, false);

            // The provider must be registered with ServiceProvider before this page is
            // constructed.
            this._genericParametersProvider = ServiceProvider.Resolve<IGenericParametersProvider>();

            // Points the shared delegate at this instance's refresh logic, replacing any earlier
            // page's callback.
            RefereshUIDelegate = RefereshUICallback;
            // iOS only: keeps the page content inside the safe area.
            On<iOS>().SetUseSafeArea(true);
        }


        /// <summary>
        /// Method called at the onAppearing method the ViewEngine model This method will refresh the error counter UI
        /// </summary>
        private void RefereshUICallback()
        {
            // The work is posted to the main thread so the delegate can be invoked from any
            // thread; it therefore runs after the caller returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                //refresh by resetting the current position to refresh all indicators.
                carouselPageIndicators.RefereshIndicators(carouselPageIndicators.Position);

                //For each ConfigurationStep reset the isDirty property
                foreach (ConfigurationStep configurationStep in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
                {
                    //set to new Dirty State
                    configurationStep.IsDirty = configurationStep.HasChanges;
                }

                //Reset Click Buttons.
                //The click commands are set again on the current configSteps list, so that the overview page can still navigate:
                //After read/write/Pattern selction/Config page back, ViewEngine instance is assigning to parameterConfigSingleton list, But not the configSteps List.
                SetNavigationClick();      
            });
        }

        /// <summary>
        /// Back works in two levels: from a selected step it first returns to the overview with the
        /// title of index 0, and only from the overview does it try to leave the page through
        /// NavigateBack.
        /// </summary>
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            //When System Back Button is pressed show the Main Menu(clickMeToStartDefaults) rather than exiting the application
            if (!ViewModel.ShowOverViewMenu)
            {
                ViewModel.ShowOverViewMenu = true;
                ViewModel.SetTitleOfSelectedPage(0);
            }
            else
            {
                NavigateBack();
            }
        }

        /// <summary>
        /// Called when the user presses the System Back Button.
        /// Expected behavior: Navigate back to previous screen.
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // An open popup takes priority: back closes all popups and hides the menu items
            // instead of navigating.
            if(PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // Not awaited, so the popups are dismissed asynchronously while this method
                // returns.
                PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                return true;
            }
            // Both branches return true, so the platform never performs its own back navigation;
            // leaving the page happens only through Navigation.PopAsync in PopThisPage.
            CustomBackButtonPressed(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Method called when user selects back option and force back user to read data
        /// from device if sensor parameters are changes.
        /// </summary>
        public void NavigateBack()
        {
            // With unsaved changes the page is left only if the user confirms the dialog, handled
            // in ReadPopupPageClosed.
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialog();
            }
            else
            {
                PopThisPage();
            }
        }

        /// <summary>
        /// Return true if any of the configuration step has been modified
        /// </summary>
        /// <returns></returns>
        private Boolean HasUserMadeAnyChanges()
        {
            // A single step with HasChanges is enough; an empty step list yields false.
            var record = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.FirstOrDefault(x => x.HasChanges);
            if (record != null)
                return true;
            return false;
        }

        /// <summary>
        /// Show Popup of clear parameters.
        /// </summary>
        private async void ShowClearDialog()
        {
            // Empty title; the caption and buttons come from the shared dialog template.
            zennetraDialogObject popupObject = GetDialogObject("");
            // The handler removes itself when the popup closes, so each subscription fires at most
            // once.
            popupObject.PopupPageClosed += ReadPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Show Popup of clear parameters.
        /// </summary>
        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            // Same template as the back dialog, with a title that names the master overview as the
            // destination.
            zennetraDialogObject popupObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToMaster);
            popupObject.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Show Popup of clear parameters.
        /// </summary>
        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            // On confirmation this dialog leads to the Bluetooth adapter screen through
            // GoBackToBluetoothConnectionPage.
            zennetraDialogObject popupObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToConnection);
            popupObject.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);

        }

        /// <summary>
        /// Declared with new, so it hides a base member of the same name; a call through a
        /// base-typed reference reaches the base member instead.
        /// </summary>
        public new void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToBluetoothConnectionPage;
            // Only the positive button discards the edits and navigates; cancel leaves the page
            // and its edits as they were.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                this.ViewModel.NavigateToBTAdapterScreen();
            }
        }

        public new void GoBackMasterOverviewPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackMasterOverviewPage;
            // On confirmation the edits are reset before the view model navigates to the master
            // overview.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                this.ViewModel.NavigateBackToMasterOverview();
            }
        }

        /// <summary>
        /// This method returns messageBody dialog object
        /// </summary>
        /// <returns></returns>
        private zennetraDialogObject GetDialogObject(String title)
        {
            // All leave-confirmation dialogs built here share caption, entry flag and OK/Cancel
            // buttons; only the title differs.
            return new zennetraDialogObject
            {
                Title = title,
                Caption = cmnLocalization.pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
            };
        }

        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;
            // A positive result leaves the page through PopThisPage, which resets parameters
            // first.
            if ((sender as zennetraDialogObject).PosResult)
            {
                PopThisPage();
            }
        }

        /// <summary>
        /// async void: DeInit runs synchronously before the pop starts, and callers cannot observe
        /// the pop's completion or its exceptions.
        /// </summary>
        private async void PopThisPage()
        {
            DeInit();
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Hides the menu and then clears every parameter value in the shared singleton, so any
        /// navigation that calls this discards unsaved edits.
        /// </summary>
        private void DeInit()
        {
            HideMenu();
            ParameterConfigurationSingleton.GetInstance().ResetParameterValues();
        }

        public void OnMasterOverviewScreenSelected()
        {
            // Without changes it navigates at once; with changes it waits for the dialog result.
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogWhileGoingToMasterOverViewScreen();
            }
            else
            {
                DeInit();
                this.ViewModel.NavigateBackToMasterOverview();
            }
        }

        /// <summary>
        /// OnPageSelected(0) moves the carousel and indicator to the first step but sets
        /// ShowOverViewMenu to false, so the assignment to true must come after it for the overview
        /// to be shown.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            //Show the indicator view
            HideMenu();
            OnPageSelected(0);
            ViewModel.ShowOverViewMenu = true;
        }

        public void OnCockpitScreenSelected()
        {
            // Same change check as the other exits; the dialog path continues in
            // GoBackToCockpitPage.
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogWhileGoingToCockpit();
            }
            else
            {
                DeInit();
                this.ViewModel.NavigateBackToCockpit();
            }
        }

        private async void ShowClearDialogWhileGoingToCockpit()
        {
            // Empty title, like the plain back dialog.
            zennetraDialogObject popupObject = GetDialogObject("");
            popupObject.PopupPageClosed += GoBackToCockpitPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);
        }

        private void GoBackToCockpitPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToCockpitPage;
            // Only the positive button resets and navigates to the cockpit.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                this.ViewModel.NavigateBackToCockpit();
            }
        }

        public void OnDeviceInfoClicked()
        {
            //Show the indicator view
            HideMenu();
            // No change check: device info is opened with edits left in place.
            this.ViewModel.OnDeviceInfoClicked();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must already be a GenericParameterizationPageModel when the page
            // appears, otherwise this cast throws.
            ViewModel = (GenericParameterizationPageModel)BindingContext;
            // The page's SlideMenu is pointed at the view model's menu, so HideMenu and ShowMenu
            // act on the same instance whose events are subscribed below.
            SlideMenu = ViewModel.SlideMenu;
            // Each subscription here has a matching removal in OnDisappearing, which keeps
            // handlers from being attached twice when the page appears again.
            ViewModel.SlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.SlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            ViewModel.SlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.SlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
            ViewModel.SlideMenu.DisconnectTapped += OnDisconnectClicked;


            //Set the onclick command on the configSteps navigation steps
            SetNavigationClick();

            if (ViewModel.ShowOverViewMenu)
            {
                // When the overview is showing, the title is set to that of index 0.
                ViewModel?.SetTitleOfSelectedPage(0);
            }
            // Runs the same refresh the static delegate triggers; because it is posted to the main
            // thread, it completes after OnAppearing returns.
            RefereshUICallback();

            try
            {
                // Notifies MessagingCenter subscribers on ContentPage with the message
                // "DataLoaded"; any exception is written to the console and swallowed so the page
                // still appears.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            // Removes exactly the handlers added in OnAppearing, using the same view model's
            // SlideMenu.
            ViewModel.SlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.SlideMenu.SubMenuTapped -= OnSubMenuTappedEvent;
            ViewModel.SlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.SlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
            ViewModel.SlideMenu.DisconnectTapped -= OnDisconnectClicked;

            base.OnDisappearing();
        }

        /// <summary>
        /// Each step gets a new Command, and all of them share OnNavigationClicked, which receives
        /// the command parameter.
        /// </summary>
        private void SetNavigationClick()
        {
            foreach (ConfigurationStep configurationStep in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                configurationStep.OnClickedCommand = new Command<object>(OnNavigationClicked);
            }
        }

        private void OnNavigationClicked(object configurationStepId)
        {
            // The parameter is turned into text and parsed as the carousel index, for example 3 or
            // "3" selects index 3; text that is not an integer makes int.Parse throw
            // FormatException.
            OnPageSelected(int.Parse(configurationStepId.ToString()));
        }

        /// <summary>
        /// Handles a position change from the carousel: syncs the indicator and title with the new
        /// position, but leaves ShowOverViewMenu unchanged, unlike the int overload.
        /// </summary>
        private void OnPageSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            this.carouselPageIndicators.Position = e.NewValue;
            ViewModel?.SetTitleOfSelectedPage(e.NewValue);
        }

        /// <summary>
        /// Leaves the overview and moves carousel and indicator to the same index before updating
        /// the title.
        /// </summary>
        private void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.ShowOverViewMenu = false;
            CarouselViewControl.Position = selectedPageIndex;
            this.carouselPageIndicators.Position = selectedPageIndex;
            ViewModel?.SetTitleOfSelectedPage(selectedPageIndex);

        }

        /// <summary>
        /// Toggles the slide menu: hides it if shown, otherwise shows it.
        /// </summary>
        private void OnHamBurgerButtonClicked(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
                return;
            }
            ShowMenu();
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            // Only hides; a tap on the close icon while the menu is hidden does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        private void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();
            // Icon actions are identified by their image file names; names not listed below are
            // ignored, though the menu is still hidden first.
            string clickedEvent = (eventArgs as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>).EventValue;
            switch (clickedEvent)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;
                case "write_from_device.png":
                    this.ViewModel.OnWriteToDeviceClicked();
                    break;
                case "export.png":
                    this.ViewModel.ExportLRPFilesClicked();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Reading only starts after the reset dialog is confirmed when edits exist; without edits
        /// it starts directly.
        /// </summary>
        private void OnReadFromDeviceClicked()
        {
            if (HasUserMadeAnyChanges())
                ShowClearWhileReading();
            else
                this.ViewModel.OnReadFromDeviceClicked();
        }

        private async void ShowClearWhileReading()
        {
            // Built with its own title, message and reset button text rather than the shared
            // GetDialogObject template.
            zennetraDialogObject popupObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgReadFromDeviceTitle,
                Caption = cmnLocalization.pvrResource.DlgReadFromDeviceMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = cmnLocalization.pvrResource.DlgReadFromDeviceReset,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            popupObject.PopupPageClosed += ReadResetPopupClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);
        }


        private void ReadResetPopupClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadResetPopupClosed;
            // Only the reset button starts the read; cancel keeps the current edits.
            if ((sender as zennetraDialogObject).PosResult)
            {
                this.ViewModel.OnReadFromDeviceClicked();
            }
        }

        protected void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Menu entries are identified by string keys; unknown keys do nothing. The recording
            // entries hide the menu here, while cockpit and master overview hide it through DeInit
            // only when they actually navigate.
            string clickedEvent = (eventArgs as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>).EventValue;
            switch (clickedEvent)
            {
                case "cockpit":
                    OnCockpitScreenSelected();
                    break;
                case "master_overview":
                    OnMasterOverviewScreenSelected();
                    break;
                case "device_info":
                    OnDeviceInfoClicked();
                    break;
                case "parameterization":
                    OnParameterizationScreenSelected();
                    break;
                case "recording_data":
                    HideMenu();
                    NavigateToRecordedData();
                    break;
                case "recording_settings":
                    HideMenu();
                    NavigateToRecordingSettings();
                    break;
                default:
                    break;
            }

        }

        // This method handles tap event in submenu e.g. Parameters->Parameter->OverView
        private void OnSubMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();
            // The submenu reports a pair whose int value selects the target.
            Controls.HamburgerSlideMenu.HamburgerEventArgs<KeyValuePair<string, int>> keyValuePair = (eventArgs as Controls.HamburgerSlideMenu.HamburgerEventArgs<KeyValuePair<string, int>>);

            // Value 0 means the overview; the carousel is not moved.
            if (keyValuePair.EventValue.Value == 0)
            {
                ViewModel.ShowOverViewMenu = true;
                ViewModel.SetTitleOfSelectedPage(0);
                return;
            }
            ViewModel.ShowOverViewMenu = false;
            // Submenu values are one-based step numbers, so value 3 selects carousel index 2.
            OnPageSelected(keyValuePair.EventValue.Value - 1);
        }

        /// <summary>
        /// Disconnect asks for confirmation whether or not there are unsaved changes, and its
        /// dialog takes no entry, unlike the leave dialogs.
        /// </summary>
        private async void OnDisconnectClicked(object sender, EventArgs eventArgs)
        {
            HideMenu();
            zennetraDialogObject popupObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            popupObject.PopupPageClosed += DisconnectPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true).ConfigureAwait(true);
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
            // On confirmation the edits are discarded before moving to the Bluetooth adapter
            // screen.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                ViewModel.NavigateToBTAdapterScreen();
            }
        }

        public void NavigateToRecordingSettings()
        {
            // Same change check as the other exits; the dialog path continues in
            // GoToRecordingSettings.
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordingSettings();
            }
            else
            {
                DeInit();
                ViewModel.NavigateToRecordingSettings();
            }
        }

        public void NavigateToRecordedData()
        {
            // Same pattern for recorded data; the dialog path continues in GoToRecordeddata.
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

        private async void ShowClearDialogOnRecordingSettings()
        {
            // Shared template with a title naming the recording settings screen.
            zennetraDialogObject popupObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordingSetting);
            popupObject.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true);
        }

        public new void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            // Only the positive button resets and navigates.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                ViewModel.NavigateToRecordingSettings();
            }
        }

        private async void ShowClearDialogOnRecordedData()
        {
            // Shared template with a title naming the recorded data screen.
            zennetraDialogObject popupObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordedData);
            popupObject.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(popupObject), true);
        }

        public new void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            // Only the positive button resets and navigates.
            if ((sender as zennetraDialogObject).PosResult)
            {
                DeInit();
                ViewModel.NavigateToRecordingData();
            }
        }

        // On Floating Button Click
        private void MenuClicked(object sender, EventArgs e)
        {
            // Hands MenuSelected to the view model as the callback that receives the label of the
            // chosen floating menu item.
            ViewModel.SetFloatingMenu(MenuSelected, FloatingButtonMenu.MenuTypeEnum.PARAMETERIZATION);
        }

        // Set the Selected Action
        private void MenuSelected(string iconTypeId)
        {

            // Actions are matched by exact label text; unmatched labels are ignored. Reading goes
            // through the change check, while writing and exporting are passed straight to the
            // view model.
            switch (iconTypeId)
            {
                case "Read from Device":
                    OnReadFromDeviceClicked();
                    break;
                case "Write to Device":
                    ViewModel.OnWriteToDeviceClicked();
                    break;
                case "Export Parameter file":
                    ViewModel.ExportLRPFilesClicked();
                    break;
                default:
                    break;
            }

        }
    }
}
