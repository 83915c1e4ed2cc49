/*
 * Drives a swipeable cockpit carousel. It shows a process-value page, an events page and, when the
 * template-parameters provider supplies one, a diagnosis view, and keeps the title and indicator
 * in step with the visible page. Hamburger menu taps close the drawer and push other page models
 * through FreshMvvm. "Read from device" runs the provider's parameter read on a background task
 * with this instance as the callback target. The provider then calls back through the
 * IParameterValuesReaderAndWriter methods, and FinishedReadingParameterValues rebuilds the
 * carousel on the main thread while keeping the current index. Appearing and disappearing pair up
 * the Bluetooth disconnect handler, IoT event subscription, PV allocation and the process-value
 * update delegate.
 */
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.POC_Area.Pages;
using DrateMex.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ConfigureSSCPage = DrateMex.POC_Area.Pages.ConfigureSSCPage;

namespace DrateMex.POC_Area.PageModels
{
    public class CockpitCarouselPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        private POC_Area.Pages.IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        /// <summary>
        /// Menu handlers and the indicator command dereference this without a null check, so it
        /// must be set before any of them fire. The setter also raises SelectedPageCommand so
        /// bindings fetch the command again.
        /// </summary>
        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get => _iRightSideMasterDetailPage;
            set
            {
                if (Equals(_iRightSideMasterDetailPage, value))
                    return;

                _iRightSideMasterDetailPage = value;
                RaisePropertyChanged("SelectedPageCommand");
                RaisePropertyChanged("IRightSideMasterDetailPage");
            }
        }
        private int PageOffset = 2;
        #region LIFECYCLE
        /// <summary>
        /// Copy of the list given to Init. It is passed unchanged as init data to the
        /// parameterization page.
        /// </summary>
        private List<CockpitProcessValuePage.ProcessParameterModel> ProcessParameterModels;
        /// <summary>
        /// While true, OnMenuTappedEvent ignores every menu entry. ViewIsAppearing clears it each
        /// time the page comes back.
        /// </summary>
        public bool ParameterNavigateLock;
        public static LinkedList<BaseConfigurationCommand> Commands { get; set; } = new LinkedList<BaseConfigurationCommand>();
        /// <summary>
        /// The one process-value page instance. It is kept across carousel rebuilds, and
        /// SetParameterModel updates it in place instead of replacing it.
        /// </summary>
        private CockpitProcessValuePage pvrCockpitProcessValuePage;

        /// <summary>
        /// Attached in ViewIsAppearing and detached in ViewIsDisappearing, so disconnect popups
        /// only appear while this page is visible.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        public CockpitCarouselPageModel() : base()
        {
        }

        /// <summary>
        /// A null initData leaves the carousel unbuilt. A non-null value must be a List of
        /// ProcessParameterModel, because the `as` cast would otherwise pass null into the list
        /// copy constructor, which throws.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                SetupCarouselView(initData as List<CockpitProcessValuePage.ProcessParameterModel>, 0);
            }
        }

        /// <summary>
        /// Page order is fixed: index 0 is process values, 1 is events and 2 is diagnosis, the same
        /// order GetPageTitle maps. currentPage only selects the title and position and does not
        /// limit how many pages are built.
        /// </summary>
        private void SetupCarouselView(List<CockpitProcessValuePage.ProcessParameterModel> processParameterModelList, int currentPage)
        {
            // Shallow copy, so later adds or removes on the caller's list do not change this
            // model's list, but the items are shared.
            ProcessParameterModels = new List<CockpitProcessValuePage.ProcessParameterModel>(processParameterModelList);
            // Cockpit screen pages are created with given source
            pvrCockpitProcessValuePage = new CockpitProcessValuePage(ProcessParameterModels);

            CarouselPages = new ObservableCollection<View>()
                    {
                        pvrCockpitProcessValuePage,
                        new CockpitEventValuePage()
                    };

            // The provider may be unregistered, or may return no view. In either case the carousel
            // holds two pages.
            _diagnosisView = ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>()?.GetDiagnosisView();
            if(_diagnosisView!=default(View))
            {
                CarouselPages.Add(_diagnosisView);
            }

            OnPageSelected(currentPage);
        }

        /// <summary>
        /// Small bindable item with a name and a selection flag. Both setters notify only when the
        /// value actually changes, using ordinal comparison for the name.
        /// </summary>
        public class CockpitScreen : BasePageModel
        {
            private string _cockpitScreenName;
            public string CockpitScreenName
            {
                get => _cockpitScreenName;
                set
                {
                    if (string.Equals(_cockpitScreenName, value, StringComparison.Ordinal))
                        return;
                    _cockpitScreenName = value;
                    RaisePropertyChanged(nameof(CockpitScreenName));
                }
            }
            private bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value)
                        return;

                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        private ObservableCollection<View> _carouselPages;
        public ObservableCollection<View> CarouselPages
        {
            get => _carouselPages;
            set
            {
                // Compares against the current value through the getter, so assigning the same
                // collection instance raises nothing.
                if (Equals(CarouselPages, value))
                    return;

                _carouselPages = value;
                RaisePropertyChanged("CarouselPages");
            }
        }
        private string pageTitle;
        private int _currentPagePosition;
        /// <summary>
        /// Holds Position across the Clear and rebuild in FinishedReadingParameterValues so the
        /// user stays on the same page.
        /// </summary>
        public int _currentPageIndex;
        private View _diagnosisView;

        /// <summary>
        /// Raises both "PageTitle" and "_pageTitle". When set from PageTitle, "PageTitle" is
        /// therefore raised twice.
        /// </summary>
        private string _pageTitle
        {
            get => pageTitle;
            set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                    return;

                pageTitle = value;
                RaisePropertyChanged("PageTitle");
                RaisePropertyChanged("_pageTitle");
            }
        }
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(PageTitle, value, StringComparison.Ordinal))
                    return;

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        public int Position
        {
            get => _currentPagePosition;
            set
            {
                if (_currentPagePosition == value)
                    return;
                _currentPagePosition = value;
                RaisePropertyChanged(nameof(Position));
            }
        }

        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        /// <summary>
        /// Hides the menu items, then updates the position and title. For example, position 1 gives
        /// the events title.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            ShowMenuItems = false;
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
        }

        /// <summary>
        /// Any index other than 0, 1 or 2, including negatives, falls back to the general cockpit
        /// title.
        /// </summary>
        private string GetPageTitle(int currentPosition)
        {
            switch (currentPosition)
            {
                case 0:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtCockpitProcessValuePageTitle;
                case 1:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtCockpitEventsPageTitle;
                case 2:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtCockpitDiagnosisPageTitle;
                default:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtCockpit;
            }
        }

        /// <summary>
        /// A new Command is built on every get. Its handler updates this model first and then tells
        /// the page, so both agree on the selected index.
        /// </summary>
        public Command<int> SelectedPageCommand => new Command<int>(OnIndicatorPageSelected);
        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        #endregion

        #region HAMBURGER_MENU_EVENT_HANDLING
        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        /// <summary>
        /// The event args must be HamburgerEventArgs&lt;string&gt;; anything else makes the `as`
        /// cast null and throws on access. Unknown icon names are ignored.
        /// </summary>
        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            string s = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (s)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;

                case "help":
                    OnHelpClicked();
                    break;
            }
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Checked before the event args are read, so a locked menu ignores every tap,
            // including "cockpit".
            if (ParameterNavigateLock == true)
            {
                return;
            }

            string s = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (s)
            {
                // The cockpit is already showing, so closing the drawer is enough.
                case "cockpit":
                    IRightSideMasterDetailPage.CloseDrawerMenu();
                    break;
                case "device_info":
                    OnInfoButtonClicked();
                    break;
                case "parameterization":
                    OnParameterizationSelected();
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
            }
        }

        // BLOB
        internal async void NavigateToBLOBTransferPage()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Removes any existing BLOB transfer page model from the navigation stack before
            // pushing a new one, so the stack does not gain a second copy.
            CoreMethods.RemoveFromNavigation<DrateMex.PageModels.MultiAdapter.Common.BLOBTransferPageModel>();
            await CoreMethods.PushPageModel<DrateMex.PageModels.MultiAdapter.Common.BLOBTransferPageModel>();
        }

        private void OnInfoButtonClicked()
        {
            // Marshals to the main thread so the drawer close and the push happen on the UI
            // thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                await CoreMethods.PushPageModel<DeviceInfoPageModel>();
            });
        }

        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>();
        }

        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>();
        }

        private void OnMasterOverviewClicked()
        {
            IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
        }

        /// <summary>
        /// Shows a cancellable confirm dialog over the current page. The real disconnect happens
        /// only in DisconnectPopupPageClosed after the positive button.
        /// </summary>
        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            zennetraDialogObject popupDialog = new zennetraDialogObject()
            {
                Title = Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel
            };
            // Subscribed per dialog instance; the closed handler unsubscribes itself.
            popupDialog.PopupPageClosed += DisconnectPopupPageClosed;

            await this.CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(popupDialog)).ConfigureAwait(true);
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            // Unsubscribes first so each dialog triggers this handler once. Cancel (PosResult not
            // true) does nothing more.
            zennetraDialogObject obj = sender as zennetraDialogObject;
            obj.PopupPageClosed -= DisconnectPopupPageClosed;

            // On confirm it drops the master overview from navigation and stops process-value
            // updates. After a 100 ms pause it pops to root if no current page is set, or
            // otherwise pushes the Bluetooth connection page with Flag false.
            if (obj.PosResult == true)
            {
                CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();
                CockpitProcessValuePage.StopProcessValueUpdateDelegate();
                await System.Threading.Tasks.Task.Delay(100);
                if (base.CurrentPage == null)
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }
                else
                {
                    await CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome() { Flag = false });
                }
            }
        }

        private void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.PushPageModel<HelpPageModel>();
        }

        /// <summary>
        /// Clears the static chart data and shows the wait cursor, then runs the read off the UI
        /// thread. The provider reports back through StartedReadingParameterValues,
        /// OnProgressUpdated and FinishedReadingParameterValues on this instance.
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            ConfigureSSCPage._ChartData?.Clear();
            await ShowWaitCursor();
            await Task.Run(() =>
            {
                ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>()?.ReadParameterValues(this);
            });
        }

        public void UpdateChartModel()
        {
            // Unlike other calls here, the provider is resolved without `?.`, so it must be
            // registered.
            SetParameterModel(ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>().GetCockpitParameters());
        }

        private async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<DrateMex.PageModels.MultiAdapter.ParameterizationJSONUIPageModel>(ProcessParameterModels);
        }

        /// <summary>
        /// May be called from the background read task, so the UI work is queued onto the main
        /// thread. The wait popup is hidden before the read dialog opens.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog();
            });
        }

        public void StartedWritingParameterValues()
        {
        }

        public void FinsihedWritingProcessValues()
        {
        }

        public void OnProgressUpdated(int progress)
        {
            // Forwards the provider's progress value to the progress dialog unchanged.
            SetProgressOfProgressDialog(progress);
        }

        public void OnErrorOcurred(ErrorCodes error)
        {
        }
        #endregion

        /// <summary>
        /// Rebuild order: save Position, clear the pages, push the new models into the kept
        /// process-value page, resume fetching and IoT events, then re-add the pages in the same
        /// order. Example: a user on the events page (index 1) is returned to index 1 with the
        /// events title, and the view's indicator is reset to match.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            try
            {
                HideProgressDialog();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _currentPageIndex = Position;
                    CarouselPages.Clear();
                    SetParameterModel(processParameterModels);
                    await HideWaitPopup();
                    CockpitProcessValuePage.IsProcessValueBeingFetched = true;
                    ProcessValueSingleton.Instance.SubscribeToIoTEvents();

                    CarouselPages.Add(pvrCockpitProcessValuePage);
                    CarouselPages.Add(new CockpitEventValuePage());

                    _diagnosisView = ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>()?.GetDiagnosisView();

                    if (_diagnosisView != default(View))
                    {
                        CarouselPages.Add(_diagnosisView);
                    }

                    OnPageSelected(_currentPageIndex);
                    // Reset selected indicator
                    (CurrentPage as POC_Area.Pages.CockpitCarouselPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// The page and its page model keep the full list, but the bound collection holds only
        /// visible entries. For example, 5 models with 2 hidden show 3. The page's BindingContext
        /// must be a CockpitProcessValuePageModel, and InvalidateControls is called last so the
        /// page redraws with the new data.
        /// </summary>
        private void SetParameterModel(List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            pvrCockpitProcessValuePage._ProcessParameterModels = processParameterModels;
            (pvrCockpitProcessValuePage.BindingContext as CockpitProcessValuePageModel).processParameterModelsList = processParameterModels;
            (pvrCockpitProcessValuePage.BindingContext as CockpitProcessValuePageModel).ProcessParameterModels =
              new ObservableCollection<CockpitProcessValuePage.ProcessParameterModel>(processParameterModels.Where(a => a.IsVisible).ToList());
            pvrCockpitProcessValuePage.InvalidateControls();
        }

        /// <summary>
        /// Cancelling a read resumes process-value fetching and IoT events the same way a finished
        /// read does.
        /// </summary>
        protected override void OnReadCancelClicked()
        {
            CockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }

        public void FinsihedWritingParameterValues()
        {
        }

        public delegate void StartProcessValueUpdateDelegate(int timeDelay);
        public delegate void StopProcessValueUpdate();

        private void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        /// <summary>
        /// Undoes ViewIsAppearing: updates stop, the disconnect handler is removed, IoT events are
        /// unsubscribed and the PV page is released before the base handler runs.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CockpitProcessValuePage.StopProcessValueUpdateDelegate();
            Plugin.CrossBluetooth.CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            DeAllocatePV(pvrCockpitProcessValuePage);

            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Unlocks the menu and rebuilds any existing graph points through PieDataPlottingLogic. It
        /// then attaches the disconnect handler, subscribes to IoT events and allocates the PV page
        /// before the base handler runs. Process-value updates start only after
        /// base.ViewIsAppearing.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            ParameterNavigateLock = false;

            if (CockpitProcessValuePage.GraphPoints != null)
            {
                CockpitProcessValuePage.GraphPoints = new List<UIComponent.Shared.Models.LineChartData>(PieDataPlottingLogic.GetParamLineChartData(595, CockpitProcessValuePage.GraphPoints));
            }
            Plugin.CrossBluetooth.CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;

            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            AllocatePV(pvrCockpitProcessValuePage);

            base.ViewIsAppearing(sender, e);

            CockpitProcessValuePage.StartProcessValueDelegate(0);

            // Highlights the cockpit submenu at the current carousel position when the menu
            // exists.
            if (HamburgerSlideMenu != null)
            {
                HamburgerSlideMenu.SetSelectedSubMenu(Position, Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        /// <summary>
        /// async void wrapper so non-async callers can close all popups without awaiting.
        /// </summary>
        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }
    }
}
