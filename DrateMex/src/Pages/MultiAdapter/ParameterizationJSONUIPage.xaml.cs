/*
 * Code-behind for a parameter-editing screen: a carousel of parameter pages with page indicators,
 * an overview pane, a slide-out menu and a floating menu, all driven by the device DTO that the
 * template parameters provider supplies. When the page appears it takes its page model from the
 * BindingContext, subscribes to menu, messaging and process-value events, and redraws validation
 * and overview state through RefereshUICallback, which is also exposed through a static delegate.
 * Every navigation away from the page first checks the menu DTOs for unsaved changes and, if there
 * are any, asks for confirmation in a popup dialog. Before leaving, DeInit hides the menu and
 * resets the provider's parameter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls.FloatingButton;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Models;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static DrateMex.Pages.GenericParameterizationPage;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DrateMex.Pages.MultiAdapter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterizationJSONUIPage : MenuContainerPage
    {
        private ParameterizationJSONUIPageModel _viewModel;

        /// <summary>
        /// Skips the assignment and OnPropertyChanged when the new model equals the current one, so
        /// binding the same model on every OnAppearing raises no change notification.
        /// </summary>
        private ParameterizationJSONUIPageModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (Equals(_viewModel, value))
                    return;

                _viewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Static entry point for redrawing this page from elsewhere. The constructor points it at
        /// the newest instance's callback, so the page constructed last receives every invocation.
        /// </summary>
        public static RefereshUI RefereshUIDelegate;
        private readonly ITemplateParametersProvider _templateParametersProvider;

        public ParameterizationJSONUIPage()
        {
            InitializeComponent();
            // The indicator control's page selection is routed through the same int overload of
            // OnPageSelected that menu clicks use, so the carousel, the indicators, the title and
            // the overview flag stay in step.
            carouselPageIndicators.SelectedPage = new Command<int>(x =>
            {
                OnPageSelected(x);
            });
            NavigationPage.SetHasBackButton(this, false);
            Page.SetUseSafeArea(On<iOS>(), true);

            RefereshUIDelegate = RefereshUICallback;
            _templateParametersProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
        }

        /// <summary>
        /// Rebuilds the visible state from the device DTO on the main thread: indicators, overview
        /// content, invalid flags, overview tiles, property-change notifications and click
        /// commands. It is called from OnAppearing and through RefereshUIDelegate. Exceptions are
        /// written to the console and not rethrown.
        /// </summary>
        private void RefereshUICallback()
        {
            try
            {
                lock (TemplateParametersProvider.ParameterReadLock)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        carouselPageIndicators.RefereshIndicators(carouselPageIndicators.Position);

                        // Before OnAppearing has assigned a model, only the indicators are
                        // refreshed and everything below is skipped.
                        if (ViewModel != null)
                        {
                            OverviewContentView.Content = new ScrollView { Content = ViewModel.OverviewStackLayout };

                            // Invalid flags are recomputed only when the provider reports at least
                            // one page with errors. When there are none, the flags keep whatever
                            // values they already had.
                            if (_templateParametersProvider.GetErroneousParametersPageIndices().Count > 0)
                            {
                                ViewModel?.ShowWarningCallBack_Invoked(true);

                                foreach (var parameterMenu in _templateParametersProvider.GetDeviceDto()
                                    ?.ParametersMenuDtos)
                                {
                                    parameterMenu.IsInvalid = parameterMenu.HasValidationError;
                                }

                                // An overview tile takes its invalid state from the menu DTO with
                                // the same Id. If no menu DTOs exist it uses its own
                                // HasValidationError, and if no DTO matches its Id it counts as
                                // valid.
                                foreach (var parameterMenu in _templateParametersProvider.GetDeviceDto()?.OverviewTiles)
                                {
                                    if (_templateParametersProvider.GetDeviceDto()
                                        .ParametersMenuDtos == null)
                                        parameterMenu.IsInvalid = parameterMenu.HasValidationError;
                                    else
                                    {
                                        var parameterDto = _templateParametersProvider.GetDeviceDto()
                                            .ParametersMenuDtos
                                            .Where(a => a.Id == parameterMenu.Id).FirstOrDefault();
                                        parameterMenu.IsInvalid = parameterDto != null
                                            ? parameterDto.HasValidationError
                                            : false;
                                    }
                                }
                            }

                            if (ViewModel.ShowOverViewMenu)
                            {
                                ViewModel.UpdateOverviewTiles();
                            }

                            // Only parameters with no ReferenceParameter that are not labels raise
                            // a change on their data model here. Referenced parameters are
                            // notified separately in the next loop.
                            if (_templateParametersProvider.GetDeviceDto()?.ParametersMenuDtos != null)
                            foreach (var parameterDto in _templateParametersProvider.GetDeviceDto()
                                ?.ParametersMenuDtos)
                            {
                                foreach (var param in parameterDto.ParameterDtos)
                                {
                                    if (string.IsNullOrEmpty(param.ReferenceParameter) && !param.IsLabel)
                                    {
                                        param.ReferencedDataModel.RaisePropertyChange();
                                    }
                                }
                            }

                            if (_templateParametersProvider.GetDeviceDto()?.ReferencedParameters != null)
                            foreach (var param in _templateParametersProvider.GetDeviceDto()?.ReferencedParameters)
                            {
                                param.ReferencedDataModel.RaisePropertyChange();
                            }

                            // Click commands are assigned again on every refresh, so new menu DTOs
                            // or tiles in the device DTO also navigate.
                            SetNavigationClick();
                        }

                    });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The BindingContext must be a ParameterizationJSONUIPageModel. Any other type
                // makes the cast throw, and the exception is caught below, which leaves the rest
                // of the setup undone.
                ViewModel = (ParameterizationJSONUIPageModel)BindingContext;
                SlideMenu = ViewModel.SlideMenu;
                // Live process values are listened for only when the configuration flag requires
                // them. OnDisappearing removes the handler unconditionally, which is harmless
                // because removing an unsubscribed handler from a C# event does nothing.
                if (ParameterConfigurationSingleton.IsPVRequiredInParameter)
                {
                    ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
                }

                // These five menu subscriptions are paired with the removals in OnDisappearing, so
                // handlers do not pile up each time the page appears again.
                ViewModel.SlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.SlideMenu.MenuTapped += OnMenuTappedEvent;
                ViewModel.SlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
                ViewModel.SlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
                ViewModel.SlideMenu.DisconnectTapped += OnDisconnectClicked;
                // Refreshes synchronously once the model and menu are wired. The body is queued on
                // the main thread, so it runs after OnAppearing returns.
                RefereshUICallback();

                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
                // Other code can freeze or release carousel swiping by sending these messages, for
                // example while an input control is active.
                MessagingCenter.Subscribe<string>(this, "Stop Scroll", StopScroll);
                MessagingCenter.Subscribe<string>(this, "Start Scroll", StartScroll);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void StopScroll(string obj)
        {
            CarouselViewControl.IsSwipeEnabled= false;
        }

        private void StartScroll(string obj)
        {
            CarouselViewControl.IsSwipeEnabled= true;
        }

        protected override void OnDisappearing()
        {
            ViewModel.SlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.SlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.SlideMenu.SubMenuTapped -= OnSubMenuTappedEvent;
            ViewModel.SlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
            ViewModel.SlideMenu.DisconnectTapped -= OnDisconnectClicked;

            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            MessagingCenter.Unsubscribe<string>(this, "Stop Scroll");
            MessagingCenter.Unsubscribe<string>(this, "Start Scroll");
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles raw process data pushed by the process-value singleton. The hex response is
        /// decoded into value DTOs for the current vendor and device in the current UI culture. The
        /// first value is appended to the shared pie-chart data list, and the value at the
        /// process-value parameter's Index is written to that parameter's data model. Only the code
        /// after decoding sits inside the try block.
        /// </summary>
        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            var processDataEventArgs = eventArgs as ProcessValueEventArgs;

            var pvDtoList = ProcessValueParser.ServiceIoddProcessItems
                .GetProcessValuesFromProcessDataInHexValue(processDataEventArgs.ResponseData,
                    ProcessValueParser.VendorIDInDecimal.ToString(),
                    ProcessValueParser.DeviceIDInDecimal.ToString(), string.Empty,
                    cmnLocalization.pvrResource.Culture.Name,
                    ServiceProvider.Resolve<ITemplateParametersProvider>()?
                        .GetDeviceParametersDtos());

            try
            {
                if (pvDtoList != null && pvDtoList.Count > 0)
                {
                    // The shared list is created on first use. Each response adds one entry
                    // holding the device id and the first decoded value.
                    if (PieDataPlottingLogic._parameterProcessData == null)
                        PieDataPlottingLogic._parameterProcessData = new List<CockpitProcessData>();
                    PieDataPlottingLogic._parameterProcessData.Add(new Models.CockpitProcessData
                    {
                        DeviceId = ProcessValueParser.DeviceIDInDecimal,
                        ProcessValue = pvDtoList[0].Value.Value.ToString()
                    });

                    var pvElementParameterDto = ServiceProvider.Resolve<ITemplateParametersProvider>()
                        .GetDeviceDto().ProcessValueParameter;
                    if (pvElementParameterDto != null)
                    {
                        // ReferencedDataModel.Index selects which decoded entry belongs to the
                        // process-value parameter. For example, with Index 2 the third DTO's Value
                        // is stored as a string.
                        var pvElementValue = pvDtoList[pvElementParameterDto.ReferencedDataModel.Index].Value.ToString();
                        pvElementParameterDto.ReferencedDataModel.ProcessValue = pvElementValue;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e?.Message);
            }

        }

        /// <summary>
        /// This is a two-level back. From a parameter page it returns to the overview and sets the
        /// title for page 0. From the overview it leaves the page, with the unsaved-changes check
        /// in NavigateBack.
        /// </summary>
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            if (ViewModel.ShowOverViewMenu != true)
            {
                ViewModel.ShowOverViewMenu = true;
                ViewModel.SetTitleOfSelectedPage(0);
            }
            else
            {
                NavigateBack();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Always returns true, so the system back action is consumed. Open popups are closed
            // first, and the custom back logic runs only when none are open.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync();
                ViewModel.ShowMenuItems = false;
                return true;
            }
            ViewModel.HideAllPopUps();
            CustomBackButtonPressed(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Leaves immediately when there are no dirty changes. Otherwise the confirmation dialog's
        /// OK button leads to the same PopThisPage through ReadPopupPageClosed.
        /// </summary>
        public void NavigateBack()
        {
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
        /// True when at least one parameter menu DTO reports a dirty change. When the provider or
        /// the device DTO is null, the null-conditional chain yields null and the result is false.
        /// </summary>
        private bool HasUserMadeAnyChanges()
        {
            return _templateParametersProvider?.GetDeviceDto()?.ParametersMenuDtos
                       .FirstOrDefault(x => x.ContainsDirtyChange) != null;
        }

        /// <summary>
        /// Each Show…Dialog method uses the same pattern: build the standard dialog with its own
        /// title, attach a one-shot close handler, then push the popup. The handler runs the
        /// matching navigation only when the user confirms.
        /// </summary>
        private async void ShowClearDialog()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToCockpit);
            dialog.PopupPageClosed += ReadPopupPageClosed;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToMaster);
            dialog.PopupPageClosed += GoBackMasterOverviewPage;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToConnection);
            dialog.PopupPageClosed += GoBackToBluetoothConnectionPage;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Detaches itself first so that a reused dialog object cannot trigger the navigation
        /// twice. A negative result leaves the user on the page with the edits kept.
        /// </summary>
        public void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToBluetoothConnectionPage;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        public void GoBackMasterOverviewPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackMasterOverviewPage;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            DeInit();
            ViewModel.NavigateBackToMasterOverview();
        }

        /// <summary>
        /// Builds the shared OK/Cancel confirmation used for every navigation that would discard
        /// edits. Only the title differs between callers, and the caption is always the go-back
        /// message.
        /// </summary>
        private zennetraDialogObject GetDialogObject(string title)
        {
            return new zennetraDialogObject()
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
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            PopThisPage();
        }

        private void PopThisPage()
        {
            DeInit();
            ViewModel.PopViewModel();
        }

        /// <summary>
        /// Must run before every navigation away: it closes the slide menu and resets the device
        /// DTO's parameter values in the provider, discarding the edits.
        /// </summary>
        private void DeInit()
        {
            HideMenu();
            ServiceProvider.Resolve<ITemplateParametersProvider>().ResetDeviceDtoParameterValues();
        }

        #region Navigation Events

        public void OnMasterOverviewScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogWhileGoingToMasterOverViewScreen();
            }
            else
            {
                DeInit();
                ViewModel.NavigateBackToMasterOverview();
            }
        }

        /// <summary>
        /// Stays on this page: it only closes the menu and shows the overview titled for page 0, so
        /// no change check is needed.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            HideMenu();
            ViewModel.ShowOverViewMenu = true;
            ViewModel.SetTitleOfSelectedPage(0);
        }

        public void OnSimulationScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnSimulationClick();
            }
            else
            {

                DeInit();
                ViewModel.NavigateToSimulation();
            }
        }

        private async void ShowClearDialogOnSimulationClick()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackSimulation);
            dialog.PopupPageClosed += GoToSimulationPage;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true);
        }

        public void GoToSimulationPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToSimulationPage;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            NavToSimulation();
        }

        private void NavToSimulation()
        {
            DeInit();
            ViewModel.NavigateToSimulation();
        }

        /// <summary>
        /// Reuses ShowClearDialog, whose confirmation leads to PopThisPage and the page model's
        /// PopViewModel. NavigateBackToCockpit is reached only when there are no unsaved changes.
        /// </summary>
        public void OnCockpitScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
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
            HideMenu();
            ViewModel.OnDeviceInfoClicked();
        }
        #endregion

        /// <summary>
        /// Connects every menu DTO and overview tile to OnNavigationClicked. The command parameter
        /// is expected to be the Id of a parameter menu.
        /// </summary>
        private void SetNavigationClick()
        {
            foreach (var parameterDto in _templateParametersProvider?.GetDeviceDto()?.ParametersMenuDtos)
            {
                parameterDto.OnClickedCommand = new Command<object>((o => OnNavigationClicked(o)));
            }

            foreach (var parameterMenu in _templateParametersProvider?.GetDeviceDto()?.OverviewTiles)
            {
                parameterMenu.OnClickedCommand = new Command<object>((o => OnNavigationClicked(o)));
            }
        }

        /// <summary>
        /// Looks up the menu DTO whose Id equals the parameter's string form and selects the
        /// carousel page at that DTO's position in the list. For example, the third DTO in
        /// ParametersMenuDtos opens page 2. Unknown Ids do nothing.
        /// </summary>
        private void OnNavigationClicked(object parameterDto)
        {
            if (parameterDto != null)
            {
                var currentParameter =
                    _templateParametersProvider?.GetDeviceDto()?.ParametersMenuDtos.Find(x =>
                        x.Id.Equals(parameterDto.ToString()));
                if (currentParameter != null)
                {
                    var index = _templateParametersProvider?.GetDeviceDto()?.ParametersMenuDtos.IndexOf(currentParameter);
                    OnPageSelected(int.Parse(index.HasValue ? index.ToString() : null));
                }
            }
        }

        /// <summary>
        /// Handles a swipe reported by the carousel: it keeps the indicators and the title in line
        /// with the new position and hides the menu items. The overview flag is not changed.
        /// </summary>
        private void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.ShowMenuItems = false;
                    carouselPageIndicators.Position = e.NewValue;

                    ViewModel?.SetTitleOfSelectedPage(e.NewValue);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Moves the carousel and the indicators at once, then waits 500 ms before hiding the
        /// overview and the menu items and setting the title. Being async void, it returns to the
        /// caller before those last steps run.
        /// </summary>
        private async void OnPageSelected(int selectedPageIndex)
        {
            CarouselViewControl.Position = selectedPageIndex;
            carouselPageIndicators.Position = selectedPageIndex;
            await Task.Delay(500);
            ViewModel.ShowOverViewMenu = false;
            ViewModel.ShowMenuItems = false;
            ViewModel.SetTitleOfSelectedPage(selectedPageIndex);

        }
        private void OnHamBurgerButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Acts as a toggle, so one button both opens and closes the slide menu.
                if (SlideMenu.IsShown)
                {
                    HideMenu();
                }
                else
                {
                    ShowMenu();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            try
            {
                if (SlideMenu.IsShown)
                {
                    HideMenu();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Sub-menu values are offset by one: 0 means the overview, and n means carousel page n −
        /// 1. For example, a value of 3 opens page 2.
        /// </summary>
        private void OnSubMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();
            var tappedMenuItem = (eventArgs as HamburgerEventArgs<KeyValuePair<string, int>>);
            if (tappedMenuItem.EventValue.Value == 0)
            {
                ViewModel.ShowOverViewMenu = true;
                ViewModel.SetTitleOfSelectedPage(0);
            }
            else
            {
                ViewModel.ShowOverViewMenu = false;
                OnPageSelected(tappedMenuItem.EventValue.Value - 1);
            }
        }

        /// <summary>
        /// Dispatches slide-menu entries by string key, and unknown keys are ignored. Some cases
        /// close the menu here, while the others close it inside the called method or its DeInit.
        /// </summary>
        protected void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            switch ((eventArgs as HamburgerEventArgs<String>).EventValue)
            {
                case "cockpit":
                    {
                        OnCockpitScreenSelected();
                        break;
                    }

                case "master_overview":
                    {
                        OnMasterOverviewScreenSelected();
                        break;
                    }

                case "device_info":
                    {
                        OnDeviceInfoClicked();
                        break;
                    }

                case "simulation":
                    {
                        HideMenu();
                        OnSimulationScreenSelected();
                        break;
                    }

                case "parameterization":
                    {
                        OnParameterizationScreenSelected();
                        break;
                    }

                case "recording_data":
                    {
                        HideMenu();
                        NavigateToRecordedData();
                        break;
                    }

                case "recording_settings":
                    {
                        HideMenu();
                        NavigateToRecordingSettings();
                        break;
                    }

                case "blob":
                    {
                        HideMenu();
                        ViewModel.NavigateToBLOBTransferPage();
                        break;
                    }
            }
        }

        /// <summary>
        /// The menu is closed before the action runs. Icons are told apart by their image file
        /// name, and names with no case do nothing.
        /// </summary>
        private void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();

            var tappedHamburgerIconType = (eventArgs as HamburgerEventArgs<String>).EventValue;

            switch (tappedHamburgerIconType)
            {
                case "read_from_device.png":
                    {
                        OnReadFromDeviceSelected();
                        break;
                    }

                case "write_from_device.png":
                    {
                        ViewModel.OnWriteToDeviceClicked();
                        break;
                    }
                case "export.png":
                    {
                        ViewModel.ExportLRPFilesClicked();
                        break;
                    }
            }
        }

        /// <summary>
        /// Always asks before disconnecting. The caption switches to the unsaved-changes message
        /// when any menu DTO is dirty.
        /// </summary>
        private async void OnDisconnectClicked(object sender, EventArgs eventArgs)
        {
            HideMenu();

            zennetraDialogObject dialog = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = HasUserMadeAnyChanges()
                    ? cmnLocalization.pvrResource.DlgDisconnectMessageUnsaved
                    : cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
            };

            dialog.PopupPageClosed += DisconnectPopupPageClosed;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        #region Operation based events
        /// <summary>
        /// Reading from the device would overwrite edited values, so with dirty changes the read
        /// runs only after the user confirms in ChangesLostDialog. Unlike navigation, this path
        /// does not call DeInit.
        /// </summary>
        public void OnReadFromDeviceSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                ChangesLostDialog();
            }
            else
            {
                // Normal Case
                ViewModel.OnReadFromDeviceClicked();
            }
        }

        private async void ChangesLostDialog()
        {
            zennetraDialogObject dialog = GetDialogObject(cmnLocalization.pvrResource.DlgReadFromDeviceTitle);
            dialog.PopupPageClosed += ChangesLostPopupPageClosed;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        private void ChangesLostPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ChangesLostPopupPageClosed;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            ViewModel.OnReadFromDeviceClicked();
        }

        /// <summary>
        /// This check uses BasePageModel.HasUserMadeAnyChanges for the TEMPLATE flow rather than
        /// this page's menu-DTO check, which NavigateToRecordedData uses.
        /// </summary>
        public void NavigateToRecordingSettings()
        {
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

        private async void ShowClearDialogOnRecordingSettings()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordingSetting);
            dialog.PopupPageClosed += GoToRecordingSettings;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true);
        }

        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            DeInit();
            ViewModel.NavigateToRecordingSettings();
        }

        private async void ShowClearDialogOnRecordedData()
        {
            var dialog = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordedData);
            dialog.PopupPageClosed += GoToRecordeddata;

            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true);
        }

        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            if (!(sender as zennetraDialogObject).PosResult)
                return;

            DeInit();
            ViewModel.NavigateToRecordingData();
        }
        #endregion
        /// <summary>
        /// Position in the erroneous-page list for the warning icon. It advances by one per tap and
        /// is reset when no errors remain.
        /// </summary>
        int _currentErrorIndex = 0;

        /// <summary>
        /// Cycles through the pages that contain errors on successive taps. For example, with
        /// erroneous pages [3, 7]: the first tap opens page 3 and sets the counter to 1, the second
        /// opens 7 and sets it to 2, and the third sees 2 ≥ 2, opens page 3 again and sets the
        /// counter back to 1.
        /// </summary>
        void WarningIcon_Tapped(object sender, EventArgs e)
        {
            var erroneousIndices = _templateParametersProvider.GetErroneousParametersPageIndices();
            if (erroneousIndices.Count > 0)
            {
                var currentErroneousPage = 0;
                if (_currentErrorIndex >= erroneousIndices.Count)
                {
                    _currentErrorIndex = 1;
                    currentErroneousPage = 0;
                }
                else
                {
                    currentErroneousPage = _currentErrorIndex;
                    _currentErrorIndex++;
                }

                OnPageSelected(erroneousIndices[currentErroneousPage]);
            }
            else
            {
                _currentErrorIndex = 0;
            }
        }

        /// <summary>
        /// Opens the floating menu in its parameterization variant, with MenuSelected as the
        /// callback for the chosen entry.
        /// </summary>
        void MenuClicked(object sender, EventArgs e)
        {
            ViewModel.SetFloatingMenu(MenuSelected, FloatingButtonMenu.MenuTypeEnum.PARAMETERIZATION);
        }

        /// <summary>
        /// Maps the floating menu's labels to the same actions as the slide-menu icons, including
        /// the unsaved-changes check before a read. Labels that match no case are ignored.
        /// </summary>
        void MenuSelected(string iconTypeId)
        {
            switch (iconTypeId)
            {
                case "Read from Device":
                    OnReadFromDeviceSelected();
                    break;
                case "Write to Device":
                    ViewModel.OnWriteToDeviceClicked();
                    break;
                case "Export Parameter file":
                    ViewModel.ExportLRPFilesClicked();
                    break;
            }
        }
    }
}
