/*
 * Drives a cockpit screen whose carousel shows a process-value page, an events page and, when the
 * template provider supplies one, a diagnosis view. Init builds the carousel. UpdateView rebuilds
 * it on the main thread after a parameter read and keeps the current position. Hamburger menu and
 * icon taps are matched on their string values and turned into drawer, dialog and navigation
 * actions, with ParameterNavigateLock guarding the menu. For a device read, the page model passes
 * itself to the template provider and gets progress, completion and errors back through its
 * reader/writer callbacks. ViewIsAppearing and ViewIsDisappearing pair up the Bluetooth disconnect
 * handler, the IoT event subscription and the process-value updates.
 */
using Plugin.CrossBluetooth;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.POC_Area;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using DrateMex.PageModels;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using DrateMex.Resources.Localization;
using DrateMex.Pages.MultiAdapter.TNSensorPages;
using UIComponent.Shared.Common;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using DrateMex.Controls.HamburgerSlideMenu;
using PlugCommandApi.Classes.BTPlug;

namespace DrateMex.PageModels.MultiAdapter.TNSensorPageModels
{
    /// <summary>
    ///  TNCockpitCarouselHolderPageModel
    /// </summary>
    public class TNCockpitCarouselHolderPageModel : DrateMex.Classes.BasePageModel,
        DrateMex.Classes.ParameterizationConfiguration.IParameterValuesReaderAndWriter
    {
        /// <summary>
        /// Tag written to the ClassId of the diagnosis view whenever that view is added to the
        /// carousel.
        /// </summary>
        private string _diagnosisViewId = "diagnosisView";
        #region Properties
        private POC_Area.Pages.IRightSideMasterDetailPage iRightSideMasterDetailPage;
        /// <summary>
        /// Besides its own change, the setter raises a change for SelectedPageCommand so bindings
        /// read it again; that getter returns a new Command on every read.
        /// </summary>
        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage { get { return iRightSideMasterDetailPage; } set { if (Equals(iRightSideMasterDetailPage, value)) { return; } iRightSideMasterDetailPage = value; RaisePropertyChanged(nameof(SelectedPageCommand)); RaisePropertyChanged(nameof(IRightSideMasterDetailPage)); } }
        /// <summary>
        /// Copy of the list passed to Init; it is handed to the process-value page when that page
        /// is created.
        /// </summary>
        List<POC_Area.PageModels.CockpitProcessValuePage.ProcessParameterModel> ProcessParameterModels;
        /// <summary>
        /// Set while a menu action runs so that further menu taps are ignored; ViewIsAppearing
        /// clears it.
        /// </summary>
        public bool ParameterNavigateLock = false;
        private readonly object _lockObject = new();

        /// <summary>
        /// The handler is attached in ViewIsAppearing and detached in ViewIsDisappearing, so it
        /// only reacts while this view is showing.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        #endregion
        #region Variables
        #region PublicVariables
        private ObservableCollection<View> carouselPages;
        /// <summary>
        /// Carousel items in index order: 0 process values, 1 events, 2 diagnosis when present;
        /// GetPageTitle uses the same order.
        /// </summary>
        public ObservableCollection<View> CarouselPages { get { return carouselPages; } set { if (Equals(CarouselPages, value)) { return; } carouselPages = value; RaisePropertyChanged(nameof(CarouselPages)); } }
        /// <summary>
        /// Holds Position across the carousel rebuild in UpdateView so the same page can be
        /// selected again after the pages are cleared and re-added.
        /// </summary>
        public int _currentPageIndex = default;

        private string pageTitle = default;
        private string _pageTitle { get { return pageTitle; } set { if (string.Equals(pageTitle, value, StringComparison.Ordinal)) { return; } pageTitle = value; RaisePropertyChanged(nameof(PageTitle)); RaisePropertyChanged(nameof(_pageTitle)); } }
        /// <summary>
        /// Public title bound by the view; it stores through _pageTitle, which skips equal values
        /// by ordinal comparison.
        /// </summary>
        public string PageTitle { get { return _pageTitle; } set { if (string.Equals(PageTitle, value, StringComparison.Ordinal)) { return; } _pageTitle = value; base.RaisePropertyChanged(nameof(PageTitle)); } }
        private View _diagnosisView = default;
        private int _currentPagePosition;
        /// <summary>
        /// Index of the carousel page on screen; OnPageSelected sets it and ViewIsAppearing uses it
        /// to mark the matching hamburger submenu.
        /// </summary>
        public int Position { get { return _currentPagePosition; } set { if (_currentPagePosition == value) { return; } _currentPagePosition = value; base.RaisePropertyChanged(nameof(Position)); } }
        #endregion
        #region privateVariables
        /// <summary>
        /// Created once in Init and reused by UpdateView, while the events page is recreated on
        /// each rebuild.
        /// </summary>
        DrateMex.Pages.MultiAdapter.TNSensorPages.TNCockpitProcessValuePage pvrTNCockpitProcessValuePage;
        /// <summary>
        /// Diagnosis Model
        /// </summary>
        TNCockpitDiagnosisPageModel diagnosisPageModel;
        #endregion
        #endregion
        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(base.CurrentPage, NavigateDelegate.MasterOverview);
        }

        #region PageSelectAndTitleUpdateLogic
        /// <summary>
        /// Hides the menu items, then records the position and sets its title; for example,
        /// position 1 gives the events title.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            ShowMenuItems = false;
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
        }

        private string GetPageTitle(int currentPosition)
        {
            // Indices follow the CarouselPages order; any other value, such as 3 or -1, falls back
            // to the generic cockpit title.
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
        #endregion
        #region EventOverride
        public override void Init(object initData)
        {
            base.Init(initData);
            // The list is copied with new(...), so later changes to the caller's list don't reach
            // this page model.
            if (initData!=null)
            {
                ProcessParameterModels =new(initData as List<ProcessParameterModel>);  
            }

            pvrTNCockpitProcessValuePage = new(ProcessParameterModels);
            diagnosisPageModel = new TNCockpitDiagnosisPageModel(false);
            // The first two pages are always added; the diagnosis view is appended only if the
            // provider is registered and returns one.
            CarouselPages = new ObservableCollection<View>() { pvrTNCockpitProcessValuePage, new CockpitEventValuePage() };
            _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
            if (_diagnosisView != null)
            {
                _diagnosisView.ClassId = _diagnosisViewId;
                CarouselPages.Add(_diagnosisView);

            }
            // Starts on the first page so that Position and PageTitle match the carousel.
            OnPageSelected(0);
        }

        private void UpdateDiagnosisView()
        {
        }

        /// <summary>
        /// Bound to the page indicator; each read returns a new Command.
        /// </summary>
        public Command<int> SelectedPageCommand => new Command<int>(OnIndicatorPageSelected);

        private void OnIndicatorPageSelected(int index)
        {
            // Updates this page model first, then tells the master-detail page, so both end up on
            // the same index.
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // The event args are expected to be HamburgerEventArgs<string>; values that match no
            // case are ignored.
            var eventValue = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (eventValue)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;
                case "help":
                    OnHelpClicked();
                    break;
                default:
                    break;
            }
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Taps that arrive while an earlier menu action is still running are dropped.
            if (ParameterNavigateLock)
                return;
            ParameterNavigateLock = true;
            var eventValue = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (eventValue)
            {
                case "cockpit":
                    {
                        IRightSideMasterDetailPage.CloseDrawerMenu();
                        // Closing the drawer leaves this page on screen, so the lock is released
                        // here; cases that navigate away leave it set until ViewIsAppearing runs
                        // again.
                        ParameterNavigateLock = false;
                        break;
                    }
                case "device_info":
                    {
                        OnInfoButtonClicked();
                        break;
                    }
                case "parameterization":
                    {
                        OnParameterizationSelected();
                        break;
                    }
                case "simulation":
                    {
                        OnSimulationSelected();
                        // Simulation only closes the drawer, so the lock is released at once.
                        ParameterNavigateLock = false;
                        break;
                    }
                case "recording_data":
                    {
                        NavigateToRecordingData();
                        break;
                    }

                case "recording_settings":
                    {
                        NavigateToRecordingSettings();
                        break;
                    }

                case "master_overview":
                    {
                        OnMasterOverviewClicked();
                        break;
                    }
                case "blob":
                    {
                        NavigateToBLOBTransferPage();
                        break;
                    }
            }
        }

        private void OnInfoButtonClicked()
        {
            // Runs on the main thread because it closes the drawer and pushes a page.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
            });
        }

        private void OnMasterOverviewClicked()
        {
            IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
        }

        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            zennetraDialogObject dialogObject = new()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // The handler detaches itself when the dialog closes, so the dialog object no longer
            // holds a reference to this page model.
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(CurrentPage.Navigation, new DialogPopupPage(dialogObject)).ConfigureAwait(true);
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            zennetraDialogObject dialogObject = sender as zennetraDialogObject;
            dialogObject.PopupPageClosed -= DisconnectPopupPageClosed;
            // Cancel leaves the connection and the navigation stack untouched.
            if (!dialogObject.PosResult)
            {
                return;
            }

            // Removes the master overview from the stack and stops process-value updates, then
            // waits 100 ms before navigating.
            CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>(false);
            DrateMex.Pages.MultiAdapter.TNSensorPages.TNCockpitProcessValuePage.StopProcessValueUpdateDelegate.Invoke();
            await Task.Delay(100);
            // With no current page the app pops to its root; otherwise it pushes the Bluetooth
            // connection page with Flag set to false.
            if (CurrentPage == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                //Go back to home page
                await CoreMethods.PushPageModel<cmnPageModels.BTConnectionPageModel>(new Classes.ComingFromHome() { Flag = false }, false, true);
            }

        }

        private void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }


        public async void OnReadFromDeviceClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await ShowWaitCursor();

            await Task.Run(() =>
            {
                // The read runs on a worker thread. This page model is passed as the
                // IParameterValuesReaderAndWriter, so the provider can report progress, results
                // and errors through the callback methods below.
                ServiceProvider.Resolve<ITemplateParametersProvider>()?.ReadParameterValues(this);


            });
        }

        /// <summary>
        /// Updates Cockpit View and it's tabs with all parameter values.
        /// </summary>
        /// <param name="models">Process parameter models to rebind.</param>
        public void UpdateView(List<ProcessParameterModel> models = default)
        {
            // The whole rebuild runs on the main thread because it edits the bound CarouselPages
            // collection and the page itself.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                HideProgressDialog();
                // The position is saved before Clear so the same page can be selected again; for
                // example, a read started from the diagnosis page returns to index 2.
                _currentPageIndex = Position;
                CarouselPages.Clear();

                // Models are set before the process-value page is added back, so that page returns
                // showing the new values.
                SetParameterModel(models);
                CarouselPages.Add(pvrTNCockpitProcessValuePage);
                CarouselPages.Add(new CockpitEventValuePage());

                _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
                if (_diagnosisView != null)
                {
                    _diagnosisView.ClassId = _diagnosisViewId;
                    CarouselPages.Add(_diagnosisView);
                }

                // Moves both the page model and the CarouselView to the saved index; the cast
                // expects CurrentPage to be a TNCockpitCarouselHolderPage.
                OnPageSelected(_currentPageIndex);
                (CurrentPage as TNCockpitCarouselHolderPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);


                await HideWaitPopup();
            });
        }

        /// <summary>
        /// Sets Parameter models
        /// </summary>
        /// <param name="models">List of ParameterModels</param>
        public void SetParameterModel(List<ProcessParameterModel> models)
        {
            // A null list, such as the default from UpdateView, is replaced by the provider's
            // cockpit parameters.
            if (models == null)
            {
                models = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetCockpitParameters();
            }

            // The page and its model keep the full list, while the bound collection gets only the
            // visible entries; for example, 5 models with 2 not visible show 3 rows.
            pvrTNCockpitProcessValuePage._ProcessParameterModels = models;
            (pvrTNCockpitProcessValuePage.BindingContext as TNCockpitProcessValuePageModel)._processParameterModels = models;
            (pvrTNCockpitProcessValuePage.BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels = new ObservableCollection<ProcessParameterModel>((models.Where((ProcessParameterModel a) => { return a.IsVisible; }).ToList()));
        }

        private async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Removes an earlier parameterization page from the stack before pushing a fresh one.
            CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>(false);
            await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
        }
        private void OnSimulationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }
        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>(true);
        }
        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>(true);
        }

        public async void NavigateToBLOBTransferPage()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<PageModels.MultiAdapter.Common.BLOBTransferPageModel>(true);
        }

        #endregion
        #region ParameterReadingFunctions

        public void StartedReadingParameterValues()
        {
            // On the main thread, hides the wait popup shown by OnReadFromDeviceClicked and opens
            // the read-parameters dialog.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog(false);
            });
            System.Console.WriteLine("Started reading parameter values");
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

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Undoes each subscription made in ViewIsAppearing, so repeated appear and disappear
            // cycles do not stack handlers.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            TNCockpitProcessValuePage.StopProcessValueUpdateDelegate.Invoke();
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            DeAllocatePV(pvrTNCockpitProcessValuePage);
            base.ViewIsDisappearing(sender, e);
        }
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Releases the menu lock set by OnMenuTappedEvent when navigation comes back to this
            // page.
            ParameterNavigateLock = false;
            // When graph points exist, they are rebuilt from the TN device's plotting data, and
            // that device's cache is then cleared.
            if (zennetraGraphBase.GraphPoints != null)
            {
                zennetraGraphBase.GraphPoints = new(Classes.PieDataPlottingLogic.GetParamLineChartData(Classes.Constants.TN_DEVICE_ID, zennetraGraphBase.GraphPoints));
                Classes.PieDataPlottingLogic.ClearMOSCacheData(Classes.Constants.TN_DEVICE_ID);
            }
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            AllocatePV(pvrTNCockpitProcessValuePage);
            base.ViewIsAppearing(sender, e);
            // Process-value updates start only after the subscriptions, the PV allocation and the
            // base appearance have run.
            TNCockpitProcessValuePage.StartProcessValueDelegate.Invoke();

            if (HamburgerSlideMenu != null)
            {
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
            }

        }

        public void StartedReadingProcessValues()
        {
        }

        public void StartedWritingProcessValues()
        {
        }

        public void FinsihedWritingProcessValues()
        {
        }

        public void OnProgressUpdated(int progress)
        {
            // Progress can arrive from the read's worker thread, so the dialog is updated on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetProgressOfProgressDialog(progress);
            });
        }

        public async void OnErrorOcurred(ErrorCodes error)
        {
            // Clears the wait popup and any popups still open before reporting the error.
            await HideWaitPopup();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync(true);
            if (error != null)
            {
                // Error code 1 shows an error toast with the nothing-to-write message; any other
                // code shows an alert with the write error and the error's message.
                if (error.ErrorCode == 1)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        zennetraPopupToastPage zennetraPopupToastPage = new(cmnLocalization.pvrResource.dlgNothingToWriteError, Pages.ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(zennetraPopupToastPage, true);
                    });
                else
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading, cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage, cmnLocalization.pvrResource.CmnDlgOK, cmnLocalization.pvrResource.CmnDlgCancel);
                    });
            }
        }

        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            // Rebuilds the carousel with the models that were read, then resumes process-value
            // fetching and the IoT event subscription.
            UpdateView(processParameterModels);
            TNCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            Classes.ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }
        protected override void OnReadCancelClicked()
        {
            // Cancelling a read resumes process-value fetching and IoT events in the same way,
            // without rebuilding the view.
            TNCockpitProcessValuePage.IsProcessValueBeingFetched = true;
            Classes.ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }
        #endregion

        public delegate void StartProcessValueUpdateDelegate();
        public delegate void StopProcessValueUpdate();

        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }
    }
}
