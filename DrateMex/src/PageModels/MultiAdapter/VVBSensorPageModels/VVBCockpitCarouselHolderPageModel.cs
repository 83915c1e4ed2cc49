/*
 * Hosts the cockpit carousel of a device screen: a shared process-value page, an events page and,
 * when the template provider supplies one, a diagnosis view. The selected carousel index drives
 * the title, the dashboard flag and the highlighted side-menu entry. Hamburger menu and icon taps
 * become navigation through the drawer page and FreshMvvm core methods. The class also serves as
 * the IParameterValuesReaderAndWriter that receives callbacks when parameter values are read from
 * the device, and it rebuilds the carousel once a read finishes. ViewIsAppearing starts Bluetooth,
 * IoT and process-value updates, and ViewIsDisappearing stops them; Init must run first because it
 * creates the process-value page the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FreshMvvm;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;

using DrateMex.POC_Area.Pages;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Resources.Localization;
using DrateMex.Pages.MultiAdapter.VVBSensorPages;
using DrateMex.PageModels.MultiAdapter.Common;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Extensions;

namespace DrateMex.PageModels.MultiAdapter.VVBSensorPageModels
{
    /// <summary>
    /// Page model behind the cockpit carousel; it keeps one process-value page instance alive
    /// across carousel rebuilds and coordinates it with the drawer (right side master detail) page.
    /// </summary>
    public class VVBCockpitCarouselHolderPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        //
        // Summary:
        //     This delegate is for updating process value page.
        //
        // Returns:
        //    None.
        public delegate void StartProcessValueUpdateDelegate();

        //
        // Summary:
        //     This delegate is for updating process value page.
        //
        // Returns:
        //    None.
        public delegate void StopProcessValueUpdate();

        /// <summary>
        /// Gets or sets the right side master detail page.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage irightSideMasterDetailPage;

        /// <summary>
        /// Gets or sets the right side master detail page.
        /// </summary>
        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return irightSideMasterDetailPage; }
            set
            {
                if (Equals(irightSideMasterDetailPage, value))
                {
                    return;
                }
                irightSideMasterDetailPage = value;
                // SelectedPageCommand is raised as well because its handler forwards the index to
                // this drawer page, and every read of SelectedPageCommand builds a new Command, so
                // bound views pick up a fresh one.
                RaisePropertyChanged("SelectedPageCommand");
                RaisePropertyChanged("IRightSideMasterDetailPage");
            }
        }

        /// <summary>
        /// Copy of the list passed to Init; it stays null when Init receives null, and the
        /// process-value page is then built with null.
        /// </summary>
        List<ProcessParameterModel> _processParameterModels;

        /// <summary>
        /// Attached in ViewIsAppearing and detached in ViewIsDisappearing, so the disconnection
        /// popup only appears while this page is shown.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// The order of the views sets the meaning of each index used by GetPageTitle: 0 is process
        /// values, 1 is events and 2 is the diagnosis view when one exists.
        /// </summary>
        public ObservableCollection<View> CarouselPages
        {
            get { return carouselPages; }
            set
            {
                if (Equals(CarouselPages, value))
                {
                    return;
                }

                carouselPages = value;
                RaisePropertyChanged(nameof(CarouselPages));
            }
        }

        /// <summary>
        /// Private wrapper around the pageTitle field using ordinal comparison; a change notifies
        /// both PageTitle and itself.
        /// </summary>
        string _pageTitle
        {
            get => pageTitle;
            set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(_pageTitle));
            }
        }
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(PageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        const string _diagnosisViewId = "diagnosisView";
        View _diagnosisView;

        private ObservableCollection<View> carouselPages;
        /// <summary>
        /// Holds Position while UpdateView clears and refills CarouselPages, so the same index can
        /// be selected again afterwards.
        /// </summary>
        public int _currentPageIndex;
        private string pageTitle;
        private int _currentPagePosition;
        private bool _showGraphIcon;
        private bool _isDashboard;

        /// <summary>
        /// Index of the selected carousel page, set through OnPageSelected and handed to the
        /// hamburger menu in ViewIsAppearing.
        /// </summary>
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

        public bool ShowGraphIcon
        {
            get => _showGraphIcon;
            set
            {
                if (_showGraphIcon == value)
                    return;
                _showGraphIcon = value;
                RaisePropertyChanged(nameof(ShowGraphIcon));
            }
        }

        /// <summary>
        /// True only while the process-value page at index 0 is selected.
        /// </summary>
        public bool IsDashboard
        {
            get => _isDashboard;
            set
            {
                if (_isDashboard == value)
                    return;
                _isDashboard = value;
                RaisePropertyChanged(nameof(IsDashboard));
            }
        }

        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        private readonly object _lockObject = new object();

        /// <summary>
        /// Created once in Init and reused by every UpdateView rebuild; SetParameterModels,
        /// AllocatePV and DeAllocatePV all act on this same instance.
        /// </summary>
        private VVBCockpitProcessValuePage _pvrVVBCockpitProcessValuePage;

        /// <summary>
        /// Derives all three bindable values from one index; for example, index 2 gives IsDashboard
        /// false, Position 2 and the diagnosis title.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            IsDashboard = currentPosition.Equals(0) ? true : false;
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
        }
        /// <summary>
        /// Any index other than 0 to 2, such as -1 or 3, falls back to the general cockpit text;
        /// index 2 returns the diagnosis title whether or not a diagnosis view was added.
        /// </summary>
        private string GetPageTitle(int currentPosition)
        {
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
        /// initData is expected to be a List&lt;ProcessParameterModel&gt;, and a copy of it is
        /// taken; a non-null value of another type makes the as-cast yield null, and the List
        /// constructor then throws ArgumentNullException.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                _processParameterModels = new List<ProcessParameterModel>((initData as List<ProcessParameterModel>));
            }
            // The page is built before the carousel so that this exact instance sits at index 0.
            _pvrVVBCockpitProcessValuePage = new VVBCockpitProcessValuePage(_processParameterModels);

            CarouselPages = new ObservableCollection<View>()
            {
                _pvrVVBCockpitProcessValuePage,
                new POC_Area.Pages.CockpitEventValuePage()
            };

            // The diagnosis view is optional: a missing provider or a null view leaves the
            // carousel with only two pages.
            _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
            if (_diagnosisView != null)
                CarouselPages.Add(_diagnosisView);
            // Selecting index 0 sets the first title and the dashboard flag before the page is
            // shown.
            OnPageSelected(0);
        }

        public Command<int> SelectedPageCommand
        {
            get
            {
                return new Command<int>(OnIndicatorPageSelected);
            }
        }

        /// <summary>
        /// Updates this model first, then tells the drawer page so its carousel follows;
        /// IRightSideMasterDetailPage must already be set, or the second call throws.
        /// </summary>
        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // The event args must be HamburgerEventArgs<string>; an icon value not listed below is
            // ignored.
            var icon = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (icon)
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
            var menu = (eventArgs as HamburgerEventArgs<string>).EventValue;

            switch (menu)
            {
                // Cockpit is the current screen, so this entry only closes the drawer.
                case "cockpit":
                    IRightSideMasterDetailPage.CloseDrawerMenu();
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
            }
        }

        internal async void NavigateToBLOBTransferPage()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Removes an earlier BLOBTransferPageModel page from the navigation stack before a
            // fresh one is pushed.
            CoreMethods.RemoveFromNavigation<BLOBTransferPageModel>(false);
            await CoreMethods.PushPageModel<BLOBTransferPageModel>(true);
        }
        private void OnInfoButtonClicked()
        {
            // Drawer closing and navigation are queued onto the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
            });
        }

        private void OnMasterOverviewClicked()
        {
            IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
        }

        /// <summary>
        /// Asks for confirmation first; the actual disconnect happens in DisconnectPopupPageClosed,
        /// which is subscribed before the popup is pushed.
        /// </summary>
        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            var dialog = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            dialog.PopupPageClosed += DisconnectPopupPageClosed;

            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            var dialog = sender as zennetraDialogObject;
            // Unsubscribing first ensures the handler runs only once for this dialog object.
            dialog.PopupPageClosed -= DisconnectPopupPageClosed;


            // On confirmation, the master overview is removed from the stack and process-value
            // updates are stopped before any navigation takes place.
            if (dialog.PosResult)
            {
                CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>(false);
                VVBCockpitProcessValuePage.StopProcessValueUpdateDelegate.Invoke();

                await Task.Delay(100);

                // With no current page, the app pops to the root of the main navigation; otherwise
                // it pushes the Bluetooth connection page with Flag false, not modal and animated.
                if (CurrentPage == null)
                {
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }
                else
                {
                    await CoreMethods.PushPageModel<DrateMex.PageModels.cmnPageModels.BTConnectionPageModel>(new ComingFromHome() { Flag = false }, false, true);
                }

            }
        }

        private void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        /// <summary>
        /// Shows the wait cursor, then runs ReadParameterValues on a thread-pool task and passes
        /// this object as the callback receiver whose methods appear below.
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await ShowWaitCursor();

            await Task.Run(() =>
            {
                ServiceProvider.Resolve<ITemplateParametersProvider>()?.ReadParameterValues(this);
            });
        }

        /// <summary>
        /// The whole rebuild is queued onto the main thread; it captures Position, clears the
        /// carousel, refreshes the models, adds the same process page back with a new events page
        /// and a re-resolved diagnosis view, then selects the captured index again in both the
        /// model and the view.
        /// </summary>
        public void UpdateView(List<ProcessParameterModel> models = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                HideProgressDialog();

                _currentPageIndex = Position;
                CarouselPages.Clear();

                SetParameterModels(models);

                CarouselPages.Add(_pvrVVBCockpitProcessValuePage);
                CarouselPages.Add(new POC_Area.Pages.CockpitEventValuePage());

                _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
                if (_diagnosisView != null)
                    CarouselPages.Add(_diagnosisView);

                OnPageSelected(_currentPageIndex);
                (CurrentPage as VVBCockpitCarouselHolderPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);
                await HideWaitPopup();
            });
        }

        /// <summary>
        /// A null argument falls back to the provider's cockpit parameters, and that result must be
        /// non-null or the Where call throws; the page's BindingContext must also be a
        /// VVBCockpitProcessValuePageModel.
        /// </summary>
        public void SetParameterModels(List<ProcessParameterModel> models)
        {
            if (models == null)
            {
                models = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetCockpitParameters();
            }

            _pvrVVBCockpitProcessValuePage._ProcessParameterModels = models;

            (_pvrVVBCockpitProcessValuePage.BindingContext as VVBCockpitProcessValuePageModel).ListProcessDataOut1 = null;
            (_pvrVVBCockpitProcessValuePage.BindingContext as VVBCockpitProcessValuePageModel).ListProcessDataOut2 = null;
            (_pvrVVBCockpitProcessValuePage.BindingContext as VVBCockpitProcessValuePageModel).DefaultProcessParameterModels = models;
            (_pvrVVBCockpitProcessValuePage.BindingContext as VVBCockpitProcessValuePageModel).ProcessParameterModels = new ObservableCollection<ProcessParameterModel>( models.Where(a => a.IsVisible).ToList());
            
        }

        private void UpdateDiagnosisView()
        {
        }

        private async void OnParameterizationSelected()
        {
            try
            {
                // The wait cursor is shown and hidden only on Android.
                if (Device.RuntimePlatform == "Android")
                {
                    await ShowWaitCursor();
                }
                IRightSideMasterDetailPage.CloseDrawerMenu();
                CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>(false);
                await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
                if (Device.RuntimePlatform == "Android")
                {
                    await HideWaitPopup();
                }
            }
            catch (Exception e)
            {
                // Any exception from the navigation steps is only written to the console.
                Console.WriteLine(e); 
            }
        }

        private async void OnSimulationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(true);
        }

        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>(true);
        }

        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>(true);
        }


        public void StartedReadingParameterValues()
        {
            // Once reading starts, the wait popup is swapped for the read-parameters dialog on the
            // main thread, and OnProgressUpdated then feeds that dialog.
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

        private void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        /// <summary>
        /// Reverses the set-up done in ViewIsAppearing: the disconnection handler is detached,
        /// updates are stopped, IoT events are unsubscribed and the process page is released, with
        /// the base call last.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            VVBCockpitProcessValuePage.StopProcessValueUpdateDelegate.Invoke();
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            DeAllocatePV(_pvrVVBCockpitProcessValuePage);
            base.ViewIsDisappearing(sender, e);
        }



        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Existing graph points are replaced by a list that GetParamLineChartData builds from
            // the current DeviceIDInDecimal and those points, and that device's cache is then
            // cleared.
            if (UIComponent.Shared.LR.zennetraLRProcessValueGraph.GraphPoints != null)
            {
                UIComponent.Shared.LR.zennetraLRProcessValueGraph.GraphPoints =
                    new List<UIComponent.Shared.Models.LineChartData>(
                        PieDataPlottingLogic.GetParamLineChartData(Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal, UIComponent.Shared.LR.zennetraLRProcessValueGraph.GraphPoints));

                PieDataPlottingLogic.ClearMOSCacheData(Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal);
            }

            // Events and the process page are set up before the base call; the update loop is
            // started only after it.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            VVBCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            AllocatePV(_pvrVVBCockpitProcessValuePage);
            base.ViewIsAppearing(sender, e);

            VVBCockpitProcessValuePage.StartProcessValueDelegate.Invoke();

            // Highlights the submenu entry for the current Position under the cockpit heading,
            // when a menu exists.
            if (HamburgerSlideMenu != null)
            {
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        public void StartedReadingProcessValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
        }

        public void StartedWritingProcessValues()
        {
        }

        public void FinsihedWritingProcessValues()
        {
        }

        /// <summary>
        /// Progress is applied on the main thread because callbacks may arrive from the worker task
        /// started in OnReadFromDeviceClicked.
        /// </summary>
        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetProgressOfProgressDialog(progress);
            });
        }

        /// <summary>
        /// Closes the wait popup and every open popup first; a null error stops there, ErrorCode 1
        /// shows the nothing-to-write toast, and any other code shows an alert with DlgWriteError
        /// followed by ErroMessage.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            await HideWaitPopup();
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }
            if (error != null)
            {
                if (error.ErrorCode == 1)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        zennetraPopupToastPage popupPage = new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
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
        /// UpdateView only queues the rebuild, so the fetching flag and the IoT subscription are
        /// set right away, before the rebuilt carousel appears.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            UpdateView(processParameterModels);


            VVBCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }
        /// <summary>
        /// Cancelling a read resumes process-value fetching without rebuilding the carousel.
        /// </summary>
        protected override void OnReadCancelClicked()
        {
            VVBCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }

        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }

    }
}
