/*
 * Hosts the cockpit carousel: a process-value page, an events page and, when the template
 * parameters provider supplies one, a diagnosis view, with the carousel position driving the page
 * title. Init builds the pages and selects index 0, and tray taps are passed on to the right-side
 * master detail page so both sides show the same index. Hamburger menu codes are dispatched to
 * navigation handlers behind ParameterNavigateLock, which ViewIsAppearing resets. A parameter read
 * runs on a background task with this object as the IParameterValuesReaderAndWriter target, and
 * FinishedReadingParameterValues rebuilds the carousel on the main thread through UpdateView.
 * ViewIsAppearing and ViewIsDisappearing pair the Bluetooth-disconnect, IoT and process-value
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Pages.MultiAdapter.LRSensorPages;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using UIComponent.Shared.Models;
using Xamarin.Forms;
using UIComponent.Shared.LR;
using DrateMex.PageModels;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using System.Collections.ObjectModel;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Classes.BTPlug.ProcessValueParser;

namespace DrateMex.PageModels.MultiAdapter.LRSensorPageModels
{
    /// <summary>
    /// Implements IParameterValuesReaderAndWriter so it can be handed to ReadParameterValues and
    /// receive the read, progress and error callbacks below.
    /// </summary>
    public class LRCockpitCarouselHolderPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        #region Data members.

        /// <summary>
        /// Menu, tray and dialog handlers call through this reference directly, so it is expected
        /// to be assigned before any of them fire.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage _iRightSideMasterDetailPage;

        /// <summary>
        /// Defines the right side master deatil page
        /// </summary>
        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage {
			get {
				return _iRightSideMasterDetailPage;	
			}
			set {
				// Same instance means nothing changed, so no notifications are raised.
				if(Equals(_iRightSideMasterDetailPage, value)) {
					return;
				}
				_iRightSideMasterDetailPage = value;
				//to raise property changed event to invoke the command
				RaisePropertyChanged(nameof(SelectedPageCommand));
				RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
			}
		}
        #region parameter navigate
        string _diagnosisViewId = "diagnosisView";
        /// <summary>
        /// Copy of the list passed to Init; the process value page is constructed with it.
        /// </summary>
        private List<ProcessParameterModel> _processParameterModels;
        /// <summary>
        /// Locks the parameter navigate.
        /// </summary>
        public bool ParameterNavigateLock;
        #endregion

        #region View Model

        /// <summary>
        /// Backing store for CarouselPages; Init replaces it, UpdateView clears and refills the
        /// same collection.
        /// </summary>
        private ObservableCollection<View> _carouselPages;
        private string __pageTitle;
        #endregion

        #endregion

        #region handlers

        /// <summary>
        /// Triggers when the device disconnects.
        /// This is used to dismiss the popup pages when device gets disconnected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">The event args.</param>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            // Only subscribed between ViewIsAppearing and ViewIsDisappearing, so the popup is
            // shown only while this page is visible.
            await ShowDisconnectionPopup();
        }

        #endregion
        #region Delegates

        public delegate void StartProcessValueUpdateDelegate();


        public delegate void StopProcessValueUpdate();

        #endregion
        /// <summary>
        /// Gets or sets the list of carousel pages of the dialog.
        /// </summary>
        public ObservableCollection<View> CarouselPages
        {
            set
            {
                // Compares against the current collection through the getter; assigning the same
                // instance raises no change.
                if (Equals(CarouselPages, value))
                {
                    return;
                }
                _carouselPages = value;
                RaisePropertyChanged(nameof(CarouselPages));
            }

            get
            {
                return _carouselPages;
            }
        }

        #region properties

        /// <summary>
        /// Private wrapper over __pageTitle that also raises PageTitle, so PageTitle bindings
        /// refresh whichever setter is used.
        /// </summary>
        private string _pageTitle
        {
            set
            {
                if (string.Equals(__pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                __pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(_pageTitle));
            }

            get
            {
                return __pageTitle;
            }
        }


        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                // Ordinal comparison; an identical title raises nothing.
                if (string.Equals(PageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        /// <summary>
        /// Backs Position, the carousel index set by OnPageSelected.
        /// </summary>
        private int _currentPagePosition;
        /// <summary>
        /// Snapshot of Position that UpdateView takes before clearing the carousel, used to return
        /// to the same page after the rebuild.
        /// </summary>
        public int _currentPageIndex;
        public int Position
        {
            get => _currentPagePosition;

            set
            {

                if (_currentPagePosition == value)
                {
                    return;
                }

                _currentPagePosition = value;
                RaisePropertyChanged(nameof(Position));
            }

        }
        private Xamarin.Forms.View _diagnosisView;
        private LRCockpitProcessValuePage _pvrLRCockpitProcessValuePage;

        #endregion

        #region Command Handlers

        /// <summary>
        /// To Navigate to the master overview screen
        /// </summary>
        public void NavigateToMasterOverviewScreen()
        {
            // Routes through the base navigation helper with the MasterOverview target, starting
            // from the page currently shown.
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);

        }

        /// <summary>
        /// Invokes on carousel page selected
        /// </summary>
        /// <param name="currentPosition">The current position of the carousel page</param>
        public void OnPageSelected(int currentPosition)
        {
            //Make toggle button in title bar invisible.
            ShowMenuItems = false;
            //Update current page position.
            Position = currentPosition;

            //Update the title.
            PageTitle = GetPageTitle(currentPosition);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Gets the page text.
        /// </summary>
        /// <returns>The page text.</returns>
        /// <param name="currentPosition">Current position.</param>
        private string GetPageTitle(int currentPosition)
        {
           
            // Indexes follow the order pages are added in Init and UpdateView: 0 process values, 1
            // events, 2 diagnosis. Any other value, such as 3 or -1, falls back to the generic
            // cockpit title.
            switch (currentPosition)
            {
                case 0:
                    return cmnLocalization.pvrResource.TxtCockpitProcessValuePageTitle;

                case 1:
                    return cmnLocalization.pvrResource.TxtCockpitEventsPageTitle;

                case 2:
                    return cmnLocalization.pvrResource.TxtCockpitDiagnosisPageTitle;

                default:
                    return cmnLocalization.pvrResource.TxtCockpit;
            }
        }

        /// <summary>
        /// FreshMVVM's Init method.
        /// Use this method instead of Constructor.
        /// </summary>
        /// <param name="initData"></param>
        public override void Init(object initData)
        {
            // Base initialisation runs first, before the carousel is built.
            base.Init(initData);

            // initData is expected to be a List<ProcessParameterModel>. It is copied, so later
            // changes to the caller's list do not reach this model; when it is null the field
            // keeps its previous value.
            if (initData != null)
            {
                _processParameterModels = new List<ProcessParameterModel>((initData as List<ProcessParameterModel>));
            }
            //Assigns the carousel pages. The order in which it is being added is extremely important.
            //When we use GetCarouselpage by index we get the pages accordingly.
            _pvrLRCockpitProcessValuePage = new LRCockpitProcessValuePage(_processParameterModels);

            // Process value page first and events page second, matching the titles chosen in
            // GetPageTitle.
            CarouselPages = new ObservableCollection<View>
            {
                _pvrLRCockpitProcessValuePage,
                new CockpitEventValuePage()
            };
            // The provider may be unresolved or may return no view; in either case the carousel
            // keeps only two pages.
            _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?
                   .GetDiagnosisView();

            if (_diagnosisView != null)
            {
                CarouselPages.Add(_diagnosisView);
            }
            // Selects page 0 so Position, the title and the hidden menu items start in a known
            // state.
            OnPageSelected(0);
        }

        /// <summary>
        /// Invokes when a page is selected.
        /// </summary>
        /// <value>The selected page command.</value>
        public Command<int> SelectedPageCommand
        {
            get
            {
                // Returns a new Command on each get, always bound to OnIndicatorPageSelected.
                return new Command<int>(OnIndicatorPageSelected);
            }
        }

        /// <summary>
        /// Invokes when a tray item is selected.
        /// </summary>
        /// <param name="index"></param>
        private void OnIndicatorPageSelected(int index)
        {
            // Updates the local position and title first.
            OnPageSelected(index);
            // Then tells the master detail page to show the same index, keeping both in step.
            IRightSideMasterDetailPage.OnPageSelected(index);
        }
        #endregion

        #region Overrides

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // Icon codes are image or keyword strings; codes other than the two below are ignored.
            string code = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (code)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;

                case "help":
                    OnHelpClicked();
                    break;
            }
        }

        private readonly object _lockObject = new object();
        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Blocks repeated taps while a navigation is in progress. For example, tapping
            // "parameterization" twice quickly pushes once, because the second tap sees the lock
            // set. "cockpit" and unknown codes navigate nowhere, so they release the lock at once.
            // The other codes leave it set until ViewIsAppearing clears it when this page returns.
            if (!ParameterNavigateLock)
            {
                ParameterNavigateLock = true;
                string code = (eventArgs as HamburgerEventArgs<string>).EventValue;
                switch (code)
                {
                    case "cockpit":
                        IRightSideMasterDetailPage.CloseDrawerMenu();
                        ParameterNavigateLock = false;
                        break;
                    case "device_info":
                        OnInfoButtonClicked();
                        break;

                    case "parameterization":
                        OnParameterizationSelected();
                        break;

                    case "simulation":
                        OnSimulationSelected();
                        break;

                    case "recording_data":
                        NavigateToRecordingData();
                        break;

                    case "recording_settings":
                        NavigateToRecordingSettings();
                        break;

                    case "master_overview":
                        OnMasterOverviewClicked();
                        break;

                    case "blob":
                        NavigateToBLOBTransferPage();
                        break;

                    default:
                        ParameterNavigateLock = false;
                        break;
                }
            }
        }

        /// <summary>
        /// OnInfo Button Clicked
        /// </summary>
        void OnInfoButtonClicked()
        {
            // Drawer close and page push are queued on the UI thread together.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();

                await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
            });
        }

        /// <summary>
        /// on MasterOverview Clicked has called when 
        /// selected on topbar navigates back.
        /// </summary>
        void OnMasterOverviewClicked()
        {
            // The master detail page performs the actual switch to the overview.
            IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
        }

        /// <summary>
        /// Asks the user to confirm disconnecting from the device.
        /// </summary>
        async void OnDisconnectClicked()
        {
            //Close drawer menu.
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Confirmation dialog with a cancel button and no text entry. The outcome is read from
            // PosResult in DisconnectPopupPageClosed.
            zennetraDialogObject dialogObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // Subscribed per dialog; the handler detaches itself when it runs.
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            // ConfigureAwait(true) resumes on the captured UI context after the popup is pushed.
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
        }

        /// <summary>
        /// On Close the pop when it get closed
        /// </summary>
        /// <returns>The popup page closed.</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            // The sender is the dialog object that raised PopupPageClosed.
            var DialogObject = sender as zennetraDialogObject;
            // Detaching here means the handler runs once for each dialog shown.
            DialogObject.PopupPageClosed -= DisconnectPopupPageClosed;
            // Only the positive button disconnects. It removes the master overview page model from
            // navigation, stops process value updates and waits 100 ms before navigating away.
            if (DialogObject.PosResult)
            {
                CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();
                LRCockpitProcessValuePage.StopProcessValueUpdateDelegate();
                await Task.Delay(100);

                // With no current page, the app pops to the root of the main page. Otherwise the
                // Bluetooth connection page is pushed non-modally, animated, with Flag false.
                if (CurrentPage == null)
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }
                else
                {
                    await CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome() { Flag = false }, false, true);
                }
            }

        }

        /// <summary>
        /// On Help  Clicked
        /// </summary>
        void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // The push is started without being awaited.
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        /// <summary>
        /// Whent he user taps on the readfrom device item on top menu bar
        /// Need to read parameters
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {

            IRightSideMasterDetailPage.CloseDrawerMenu();

            // The wait cursor is awaited before the read starts, so it is up while the background
            // work runs.
            await ShowWaitCursor();
            await Task.Run(() =>
            {
                // Runs on the thread pool and passes this object as the callback target, so the
                // reader and writer callbacks may arrive off the UI thread.
                ServiceProvider.Resolve<ITemplateParametersProvider>()?.ReadParameterValues(this);
            });

        }

        /// <summary>
        /// Invokes this method when paraments read for the device(from parameter button click or by connect)
        /// This method will update the Cockpit page view model and display the 
        /// process valuese.
        /// </summary>
        public void UpdateView(List<ProcessParameterModel> models = null)
        {
            // Marshalled to the UI thread because the carousel and bound view models are changed
            // here.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                // Position is saved before the carousel is cleared. For example, a user on the
                // events page (1) comes back to index 1 after the rebuild.
                _currentPageIndex = Position;
                HideProgressDialog();
                CarouselPages.Clear();
                // Loads the new parameter models into the existing process value page before it is
                // re-added.
                SetParameterModel(models);
                // Process value fetching and IoT subscriptions are resumed as part of the rebuild.
                LRCockpitProcessValuePage.IsProcessValueBeingFetched = true;
                ProcessValueSingleton.Instance.SubscribeToIoTEvents();
                // The same process value page instance is re-added, while the events page and
                // diagnosis view are created fresh in the same order as Init.
                CarouselPages.Add(_pvrLRCockpitProcessValuePage);
                CarouselPages.Add(new CockpitEventValuePage());
                _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?
                    .GetDiagnosisView();

                if (_diagnosisView != null)
                {
                    CarouselPages.Add(_diagnosisView);
                }

                // Restores the saved index, then moves the page's carousel view to that index as
                // well.
                OnPageSelected(_currentPageIndex);

                (CurrentPage as LRCockpitCarouselHolderPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);
            });

        }
        /// <summary>
        /// With null models, the cockpit parameters from the template parameters provider are used
        /// instead.
        /// </summary>
        public void SetParameterModel(List<ProcessParameterModel> models)
        {

            if (models == null)
            {
                models = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetCockpitParameters();
            }

            // The page receives the full list, but its view model receives only models with
            // IsVisible set. For example, 5 models with 2 hidden give 3 rows. InvalidateControls
            // then redraws the page.
            _pvrLRCockpitProcessValuePage._ProcessParameterModels = models;
            (_pvrLRCockpitProcessValuePage.BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(
            models.Where(a => a.IsVisible).ToList());
            _pvrLRCockpitProcessValuePage.InvalidateControls();
        }

        private void UpdateDiagnosisView()
        {

        }

        private async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Any existing parameterization page model is removed before pushing, so only one sits
            // in the navigation stack.
            CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>();
            await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
        }

        /// <summary>
        /// Called when a particular tab is selected.
        /// </summary>
        private async void OnSimulationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Pushed modally, like the other drawer destinations.
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(true);
        }

        /// <summary>
        /// Navigates to Recording Data Page
        /// </summary>
        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(true);
        }

        /// <summary>
        /// Navigates to recording settings page
        /// </summary>
        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(true);
           
        }

        /// <summary>
        /// Navigates to BLOB Transfer page
        /// </summary>
        public async void NavigateToBLOBTransferPage()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
           
            await CoreMethods.PushPageModel<BLOBTransferPageModel>(true);
        }

        #endregion

        #region Frammework Methods

        /// <summary>
        /// Read callback: swaps the wait popup for the read-parameters dialog on the UI thread. The
        /// console line is written on the calling thread.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog(false);
            });
            Console.WriteLine("Started reading parameter values");
        }

        public void StartedWritingParameterValues()
        {

        }

        public void FinishedReadingParameterValues(string isFor)
        {

        }

        public void FinsihedWritingParameterValues()
        {
        }
        /// <summary>
        /// Private shortcut to the master detail page's drawer close.
        /// </summary>
        private void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Teardown in order: detach the disconnect handler, stop process value updates,
        /// unsubscribe from IoT events, then release the process value page. ViewIsAppearing undoes
        /// each step.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            LRCockpitProcessValuePage.StopProcessValueUpdateDelegate();
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            DeAllocatePV(_pvrLRCockpitProcessValuePage);
            base.ViewIsDisappearing(sender, e);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Returning to this page ends any navigation the menu started, so menu taps are
            // accepted again.
            ParameterNavigateLock = false;

            // When the graph holds points, they are rebuilt from the line chart data cached for
            // the current device id, and that cache is then cleared.
            if (zennetraLRProcessValueGraph.GraphPoints != null)
            {
                zennetraLRProcessValueGraph.GraphPoints = new List<LineChartData>(
                PieDataPlottingLogic.GetParamLineChartData(ProcessValueParser.DeviceIDInDecimal,
                                           zennetraLRProcessValueGraph.GraphPoints));
                PieDataPlottingLogic.ClearMOSCacheData(ProcessValueParser.DeviceIDInDecimal);
            }
            // Re-attached on every appearance; the matching removal in ViewIsDisappearing keeps a
            // single subscription.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            LRCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            AllocatePV(_pvrLRCockpitProcessValuePage);
            base.ViewIsAppearing(sender, e);
            // Process value updates are started only after the base appearing logic has run.
            LRCockpitProcessValuePage.StartProcessValueDelegate();

            // Highlights the carousel's current position in the cockpit section of the slide menu.
            if (HamburgerSlideMenu != null)
            {
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
            }

        }
        #endregion

        #region IParameterValuesReaderAndWriter members

        public void StartedReadingProcessValues()
        {
            // The wait cursor is shown on the UI thread, as this callback may arrive from the
            // background read.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
        }
        /// <summary>
        /// Will be invoked when  writing process value to device is started.
        /// </summary>
        public void StartedWritingProcessValues()
        {
        }

        public void FinsihedWritingProcessValues()
        {

        }

        public void OnProgressUpdated(int progress)
        {
            // Progress values are marshalled to the UI thread before the dialog is updated.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetProgressOfProgressDialog(progress);
            });
        }

        /// <summary>
        /// Hides the wait popup and pops any open popups first, so the error message is not stacked
        /// behind them.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            await HideWaitPopup();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync();
            if (error != null)
            {
                // Error code 1 shows a "nothing to write" toast. Any other code shows an alert
                // with the write error text and the error's message appended.
                if (error.ErrorCode == 1)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var popup = new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(popup);
                    });
                }


                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading, cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage, cmnLocalization.pvrResource.CmnDlgOK, cmnLocalization.pvrResource.CmnDlgCancel);
                    });
                }
            }
        }

        /// <summary>
        /// Invokes this method when paraments read for the device(from parameter button click or by connect)
        /// This method will update the Cockpit page view model and display the 
        /// process valuese.
        /// </summary>
        /// 
        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            // UpdateView only queues the rebuild on the UI thread. The next two lines run
            // immediately on the calling thread, and UpdateView sets the same flag and
            // subscription again when it runs.
            UpdateView(processParameterModels);
            LRCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }
        protected override void OnReadCancelClicked()
        {
            // A cancelled read resumes process value fetching and IoT events, as a finished read
            // does.
            LRCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }
        #endregion
        /// <summary>
        /// Closes all BTPopups.
        /// </summary>
        public async void HideAllPopUps()
        {
            //If any popups are there, dismiss them.
            await HideAllCurrentPopups();
        }
    }
}
