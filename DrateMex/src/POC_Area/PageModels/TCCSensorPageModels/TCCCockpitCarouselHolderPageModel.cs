/*
 * Drives a cockpit screen that shows TCC sensor pages in a carousel: a process value page, an
 * events page and, when the template parameters provider supplies one, a diagnosis view. Init
 * builds the pages from the passed process parameter list, and OnPageSelected keeps Position and
 * PageTitle in step with the carousel and the right side master-detail page. Hamburger menu and
 * icon taps close the drawer and push other page models, and ParameterNavigateLock blocks further
 * menu actions until the view appears again or the cockpit item is chosen. Reading from the device
 * hands this object to the provider as its callback target, and the finish callback rebuilds the
 * carousel with the new values and returns to the earlier page. Appearing and disappearing start
 * and stop process value updates, IoT event subscriptions and the Bluetooth disconnect handler, so
 * Init must run before the view first appears.
 */
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes.ProcessValueProvider;
using System;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCCockpitCarouselHolderPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        /// <summary>
        /// Must be assigned before any menu, icon or indicator handler runs, because those handlers
        /// call it directly.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage _rightSideMasterDetailPage;

        private List<ProcessParameterModel> ProcessParameterModels = new List<ProcessParameterModel>();
        /// <summary>
        /// Set at the start of OnMenuTappedEvent and cleared only by the cockpit item and by
        /// ViewIsAppearing, so taps made after a navigation has begun are ignored.
        /// </summary>
        public bool ParameterNavigateLock;
        private View _diagnosisView;
        /// <summary>
        /// Holds Position while FinishedReadingParameterValues clears and refills CarouselPages,
        /// and is then used to return to that page.
        /// </summary>
        public int _currentPageIndex;

        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return this._rightSideMasterDetailPage; }
            set
            {
                if (object.Equals(this._rightSideMasterDetailPage, value)) return;
                this._rightSideMasterDetailPage = value;
                // SelectedPageCommand is also announced because its handler forwards each
                // selection to this page.
                RaisePropertyChanged(nameof(SelectedPageCommand));
                this.RaisePropertyChanged(nameof(IRightSideMasterDetailPage));

            }
        }
        public TCCCockpitCarouselHolderPageModel()
        {


        }
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
            return;
        }

        private ObservableCollection<ContentView> _carouselPages;

        public ObservableCollection<ContentView> CarouselPages
        {
            get => _carouselPages;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same collection again raises nothing.
                if (object.Equals(CarouselPages, value)) return;
                _carouselPages = value;
                this.RaisePropertyChanged();
            }
        }

        string _pageTitleText;

        /// <summary>
        /// Private backing property. A change notifies both PageTitle and its own name, so bindings
        /// to either one refresh.
        /// </summary>
        private string _pageTitle
        {

            get { return _pageTitleText; }
            set
            {
                if (string.Equals(_pageTitleText, value)) return;
                _pageTitleText = value;
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(_pageTitle));
            }
        }

        public string PageTitle
        {

            get { return _pageTitle; }
            set
            {
                if (string.Equals(PageTitle, value)) return;
                _pageTitle = value;
                this.RaisePropertyChanged();
            }
        }
        int _currentPagePosition;

        public int Position
        {
            get => _currentPagePosition;
            set
            {
                if (_currentPagePosition == value) return;
                _currentPagePosition = value;
                this.RaisePropertyChanged();
            }
        }

        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        public void OnPageSelected(int currentPosition)
        {
            // Any open menu items are hidden before the page switch, and the title then follows
            // the new position.
            ShowMenuItems = false;
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
        }

        private string GetPageTitle(int currentPosition)
        {

            // Positions match the order in which Init adds pages: 0 is process values, 1 is events
            // and 2 is diagnosis. Any other value, such as 3, gets the generic cockpit title.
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



        private TCCCockpitProcessValuePage _pvrTCCCockpitProcessValuePage;
        private TCCCockpitDiagnosisPageModel diagnosisPageModel;
        public override void Init(object initData)
        {
            base.Init(initData);


            // initData must be null or a List<ProcessParameterModel>. The list is copied, so later
            // changes to the caller's list do not reach this model; with null, the empty list from
            // the field initializer is kept.
            if (initData != null)
                ProcessParameterModels = new List<ProcessParameterModel>(initData as List<ProcessParameterModel>);
            // This page instance is kept and reused by FinishedReadingParameterValues and by the
            // appear and disappear handlers, which allocate and release it.
            _pvrTCCCockpitProcessValuePage = new TCCCockpitProcessValuePage(ProcessParameterModels);
            diagnosisPageModel = new TCCCockpitDiagnosisPageModel();
            CarouselPages = new ObservableCollection<ContentView>()
            {
                _pvrTCCCockpitProcessValuePage,
                new CockpitEventValuePage(),
            };

            // add diagnosis page
            _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
            // The diagnosis page is added only when the provider is registered and returns a view,
            // so the carousel holds two or three pages.
            if (_diagnosisView != null)
            {
                CarouselPages.Add(new ContentView() { Content = _diagnosisView });
            }

            // Selecting position 0 here sets the initial title.
            OnPageSelected(0);
        }

        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public Command<int> SelectedPageCommand => new Command<int>(OnIndicatorPageSelected);

        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            // Keeps the master-detail page's own selection in step with this model.
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        protected override void OnDisconnectButtonTappedEvent(object sender, System.EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void OnIconHolderTappedEvent(object sender, System.EventArgs eventArgs)
        {
            var iconName = (eventArgs as HamburgerEventArgs<string>).EventValue;
            // Only these two icon names trigger an action; any other icon is ignored.
            switch (iconName)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;
                case "help":
                    OnHelpClicked();
                    break;
            }
        }

        protected override void OnMenuTappedEvent(object sender, System.EventArgs eventArgs)
        {
            if (!ParameterNavigateLock)
            {
                // The lock is taken before the item is matched. Only the cockpit branch releases
                // it here, since that item stays on this page.
                ParameterNavigateLock = true;
                var menuItem = (eventArgs as HamburgerEventArgs<string>).EventValue;

                if (menuItem == "cockpit")
                {
                    IRightSideMasterDetailPage.CloseDrawerMenu();
                    ParameterNavigateLock = false;

                }
                else if (menuItem == "device_info")
                {

                    OnInfoButtonClicked();

                }
                else if (menuItem == "parameterization")
                {
                    OnParameterizationSelected();
                }
                else if (menuItem == "simulation")
                {
                    OnSimulationSelected();
                }
                else if (menuItem == "recording_data")
                {
                    NavigateToRecordingData();
                }
                else if (menuItem == "recording_settings")
                {
                    NavigateToRecordingSettings();
                }

                else if (menuItem == "master_overview")
                {
                    OnMasterOverviewClicked();
                }
                else if (menuItem == "blob")
                {
                    NavigateToBLOBTransferPage();
                }
                
            }
        }



        private void OnInfoButtonClicked()
        {

            // Closing the drawer and pushing the device info page both run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                await CoreMethods.PushPageModel<DrateMex.PageModels.DeviceInfoPageModel>(true);

            });
        }
        private void OnMasterOverviewClicked()
        {
            IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
        }

        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();

            // The dialog asks for confirmation, offers a cancel option and takes no text entry.
            zennetraDialogObject zennetraDialogObject = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
            };

            // The handler is attached before the popup is pushed, so the close result reaches
            // DisconnectPopupPageClosed.
            zennetraDialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(
                    new DialogPopupPage(zennetraDialogObject), true)
                    .ConfigureAwait(true);
        }
        private async void DisconnectPopupPageClosed(object sender, System.EventArgs e)
        {

            var dialogObject = sender as zennetraDialogObject;
            // Detached first, so one dialog object triggers this handler at most once.
            dialogObject.PopupPageClosed -= DisconnectPopupPageClosed;
            if (dialogObject.PosResult)
            {
                // On confirmation, the master overview page model is removed from navigation and
                // the shared process value updates are stopped before navigating away, with a 100
                // ms pause in between.
                CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();

                TCCCockpitProcessValuePage.StopProcessValueUpdateDelegate();
                await Task.Delay(100);

                // Without a current page, the app's main navigation is popped to its root;
                // otherwise the Bluetooth connection page is pushed with Flag false.
                if (CurrentPage == null)
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }

                else
                {
                    await CoreMethods.PushPageModel<BTConnectionPageModel>(new DrateMex.Classes.ComingFromHome() { Flag = false });
                }
            }


        }




        // Displaying help page

        private void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.PushPageModel<HelpPageModel>();
        }

        // Read values from the device
        public async void OnReadFromDeviceClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await ShowWaitCursor();
            // Process value fetching is paused for the read and resumed by
            // FinishedReadingParameterValues or OnReadCancelClicked.
            TCCCockpitProcessValuePage.IsProcessValueBeingFetched = false;
            await Task.Run(() =>
            {
                // The read runs on a thread pool thread and receives this object as its
                // IParameterValuesReaderAndWriter, so progress and completion come back through
                // the methods below.
                ServiceProvider.Resolve<ITemplateParametersProvider>()?.ReadParameterValues(this);
            });
           
        }

        public void UpdateChartModel()
        {
            // Refreshes the process value page from the provider's current cockpit parameters
            // instead of from the list passed to Init.
            UpdateValueOnAppearing(ServiceProvider.Resolve<ITemplateParametersProvider>().GetCockpitParameters());

        }

        private async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // The parameterization page receives the list from Init, while the simulation page
            // below receives this model itself.
            await CoreMethods.PushPageModel<DrateMex.PageModels.MultiAdapter.ParameterizationJSONUIPageModel>(ProcessParameterModels);
        }

        private async void OnSimulationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(this);
        }



        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();


            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(true);
        }

        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();


            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(true);
        }
        public async void NavigateToBLOBTransferPage()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();

            await CoreMethods.PushPageModel<BLOBTransferPageModel>(true);
        }

        public void StartedReadingParameterValues()
        {
            // The read is started from Task.Run, so the popup work is marshalled to the main
            // thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog(false);

            });

        }

        public void StartedWritingParameterValues()
        {
        }

        public void FinishedReadingParameterValues(string isFor,List<ProcessParameterModel> processParameterModels)
        {

            // The progress dialog is hidden on the calling thread; the carousel rebuild below runs
            // on the main thread.
            HideProgressDialog();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Position is saved before the pages are cleared, so the same page can be shown
                // again after the rebuild.
                _currentPageIndex = Position;

                CarouselPages.Clear();
                UpdateValueOnAppearing(processParameterModels);


                // The existing process value page is re-added with its new data, while the events
                // page and the diagnosis view are created again.
                CarouselPages.Add(_pvrTCCCockpitProcessValuePage);
                CarouselPages.Add(new CockpitEventValuePage());
                _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
                if (_diagnosisView != null)
                {
                    CarouselPages.Add(new ContentView() { Content = _diagnosisView });

                }
                // The restored index is applied both to this model and to the carousel view;
                // CurrentPage must be a TCCCockpitCarouselHolderPage at this point.
                OnPageSelected(_currentPageIndex);
                (CurrentPage as TCCCockpitCarouselHolderPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);
                await HideWaitPopup();
                // Fetching and IoT events resume only after the rebuild and the popup hiding have
                // finished.
                TCCCockpitProcessValuePage.IsProcessValueBeingFetched = true;

                ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            });


        }

        private void UpdateValueOnAppearing(List<ProcessParameterModel> processParameterModels)
        {
            // The full list goes to the page and to its page model's private copy, while the bound
            // collection holds only models with IsVisible set; for example, five models with two
            // hidden show three.
            _pvrTCCCockpitProcessValuePage._ProcessParameterModels = processParameterModels;
            (_pvrTCCCockpitProcessValuePage.BindingContext as TCCCockpitProcessValuePageModel)._processParameterModels = processParameterModels;
            (_pvrTCCCockpitProcessValuePage.BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(processParameterModels.Where(a => a.IsVisible).ToList());
            _pvrTCCCockpitProcessValuePage._ProcessParameterModels = processParameterModels;
            // Redraws the page's controls from the new lists.
            _pvrTCCCockpitProcessValuePage.InvalidateControls();

        }

        protected override void OnReadCancelClicked()
        {

            // Cancelling a read resumes fetching and IoT events just as a completed read does, but
            // does not rebuild the carousel.
            TCCCockpitProcessValuePage.IsProcessValueBeingFetched = true;

            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }

        public void FinsihedWritingParameterValues()
        {

        }

        public void OnProgressUpdated(int progress)
        {
            // Progress is forwarded unchanged to the inherited progress dialog.
            SetProgressOfProgressDialog(progress);
        }

        public void OnErrorOcurred(ErrorCodes error)
        {

        }
        public delegate void StartProcessValueUpdateDelegate();
        public delegate void StopProcessValueUpdate();

        private void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();

        }

        protected override void ViewIsDisappearing(object sender, System.EventArgs e)
        {
            // The disconnect handler is active only while this view is shown.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            TCCCockpitProcessValuePage.StopProcessValueUpdateDelegate();
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();

            DeAllocatePV(_pvrTCCCockpitProcessValuePage);
            // The shared graph points are cleared, so the chart starts empty when the view appears
            // again.
            TCCCockpitProcessValuePage.GraphPoints.Clear();
            base.ViewIsDisappearing(sender, e);

        }

        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            // Reappearing releases the menu lock taken before the last navigation.
            ParameterNavigateLock = false;
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            // AllocatePV runs before the base handler and before updates start, and pairs with
            // DeAllocatePV when the view disappears.
            AllocatePV(_pvrTCCCockpitProcessValuePage);
            base.ViewIsAppearing(sender, e);
            TCCCockpitProcessValuePage.StartProcessValueDelegate();

            // The slide menu's sub-item is highlighted to match the current carousel position.
            if (HamburgerSlideMenu != null)
            { 
                
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
            }


        }

        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }



    }
}
