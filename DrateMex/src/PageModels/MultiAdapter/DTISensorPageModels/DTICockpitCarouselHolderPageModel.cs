/*
 * Backs a cockpit screen whose carousel shows a process value page, an event page and, when the
 * template parameters provider supplies one, a diagnosis view. Selecting a carousel index updates
 * the dashboard flag, the position and the localized title, and forwards the selection to the
 * right side master detail page. Hamburger menu taps route to navigation handlers, guarded by
 * ParameterNavigateLock so that only one navigation starts per tap. As the reader and writer
 * callback target, it starts parameter reads on a background task and rebuilds the carousel on the
 * main thread when the read finishes, keeping the current index. Bluetooth disconnect and IoT
 * event subscriptions, plus the process value allocation, are attached in ViewIsAppearing and
 * released in ViewIsDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using ProcessValueProvider = DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Pages.MultiAdapter.DTISensorPages;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DrateMex.PageModels.MultiAdapter.DTISensorPageModels
{
    /// <summary>
    /// OnReadFromDeviceClicked passes this instance to the provider, so the interface callbacks
    /// below report read progress, completion and errors back here, possibly from a background
    /// thread.
    /// </summary>
    public class DTICockpitCarouselHolderPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        private readonly string _diagnosisViewId = "diagnosisView";

        private readonly object _lockObject = new object();

        /// <summary>
        /// Target of every drawer close and page selection made by this model; handlers call it
        /// without a null check, so it must be assigned before any menu or indicator tap.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage _RightSideMasterDetailPage;

        private List<ProcessParameterModel> _processParameterModels;
        /// <summary>
        /// Set to true when a menu item starts a navigation, so further taps are ignored until
        /// ViewIsAppearing clears it; the "cockpit" and unknown cases clear it at once because they
        /// do not navigate.
        /// </summary>
        public bool ParameterNavigateLock;

        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return _RightSideMasterDetailPage; }
            set
            {
                if (Equals(_RightSideMasterDetailPage, value)) return;
                _RightSideMasterDetailPage = value;
                // SelectedPageCommand forwards selections to this page, so bindings are told to
                // fetch the command again whenever the page changes.
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        /// <summary>
        /// Attached only while the view is visible, so the disconnection popup appears only on this
        /// screen.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender,
            Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        private ObservableCollection<View> _carouselPages;

        /// <summary>
        /// Item order defines the index meaning used by GetPageTitle: 0 is process values, 1 is
        /// events, 2 is the optional diagnosis view.
        /// </summary>
        public ObservableCollection<View> CarouselPages
        {
            get => _carouselPages;
            set
            {
                if (Equals(CarouselPages, value)) return;
                _carouselPages = value;
                RaisePropertyChanged(nameof(CarouselPages));
            }
        }


        /// <summary>
        /// Stores the title in _tempPageTitle; the public PageTitle setter writes through here, so
        /// both names raise change notifications.
        /// </summary>
        private string _pageTitle
        {
            get => _tempPageTitle;
            set
            {
                if (string.Equals(_tempPageTitle, value, StringComparison.Ordinal))
                    return;
                _tempPageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(_pageTitle));
            }
        }

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                if (string.Equals(PageTitle, value, StringComparison.Ordinal)) return;
                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        private int _currentPagePosition;

        /// <summary>
        /// Carousel index of the shown page; UpdateView restores it after a rebuild, and
        /// ViewIsAppearing uses it to highlight the hamburger submenu.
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

        private bool _isDashboard;

        public bool IsDashboard
        {
            get => _isDashboard;
            set
            {
                if (_isDashboard == value) return;
                _isDashboard = value;
                RaisePropertyChanged(nameof(IsDashboard));
            }
        }

        private DTICockpitProcessValuePage _pvrDTICockpitProcessValuePage;

        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        /// <summary>
        /// For example, index 2 gives IsDashboard false, Position 2 and the diagnosis title; only
        /// index 0 counts as the dashboard.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            IsDashboard = currentPosition.Equals(0);
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
        }

        private string GetPageTitle(int currentPosition)
        {
            // The cases follow the CarouselPages order; any other index, such as 3 or -1, falls
            // back to the generic cockpit title.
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
        /// initData is expected to be a List&lt;ProcessParameterModel&gt; and is copied into a new
        /// list; when it is null, the field keeps its earlier value, which is null on first use.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
                _processParameterModels =
                    new List<ProcessParameterModel>(
                        initData as List<ProcessParameterModel>);
            _pvrDTICockpitProcessValuePage = new DTICockpitProcessValuePage(_processParameterModels);
            CarouselPages = new ObservableCollection<View>
            {
                _pvrDTICockpitProcessValuePage,
                new CockpitEventValuePage()
            };
            // The diagnosis view is optional: an unresolved provider or a null view leaves only
            // two pages, so index 2 then does not exist.
            var view = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
            if (view != null)
                CarouselPages.Add(view);
            // Always opens on the process value page, setting the dashboard flag and its title.
            OnPageSelected(0);
        }

        private string _tempPageTitle;

        /// <summary>
        /// A new Command is built on each read; the int parameter is the carousel index chosen on
        /// the indicator.
        /// </summary>
        public Command<int> SelectedPageCommand
        {
            get { return new Command<int>(OnIndicatorPageSelected); }
        }

        /// <summary>
        /// Updates this model first, then mirrors the same index on the master detail page.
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
            // The cast requires HamburgerEventArgs<string>; EventValue identifies the tapped icon,
            // and unmatched values are ignored.
            switch (((HamburgerEventArgs<string>) eventArgs).EventValue)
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
            if (ParameterNavigateLock == false)
            {
                ParameterNavigateLock = true;
                switch (((HamburgerEventArgs<string>) eventArgs).EventValue)
                {
                    case "device_info":
                        OnInfoButtonClicked();
                        break;
                    case "parameterization":
                        OnParameterizationSelected();
                        break;
                    case "simulation":
                        OnSimulationSelected();
                        break;
                    case "cockpit":
                        // Cockpit is the current screen, so the drawer just closes and the lock is
                        // released with no navigation.
                        IRightSideMasterDetailPage.CloseDrawerMenu();
                        ParameterNavigateLock = false;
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
                    default:
                        ParameterNavigateLock = false;
                        break;
                }
            }
        }

        private void OnInfoButtonClicked()
        {
            // Dispatched to the main thread because closing the drawer and pushing a page touch
            // the UI.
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

        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Confirmation dialog for disconnecting; the closed handler is attached before the
            // popup is pushed, so the result is always seen.
            var dialogObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;

            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
        }

        /// <summary>
        /// Detaches itself so each dialog is handled once. On confirm it removes the master
        /// overview page model from the stack and waits 100 ms. It then either pops to the root
        /// when no current page remains or pushes the Bluetooth connection page with Flag false.
        /// Cancel does nothing.
        /// </summary>
        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            var dialogObject = sender as zennetraDialogObject;
            dialogObject.PopupPageClosed -= DisconnectPopupPageClosed;
            if (dialogObject.PosResult)
            {
                CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();
                await Task.Delay(100);
                if (CurrentPage == null)
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                else
                    await CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome {Flag = false}, false, true);
            }
        }

        private void OnHelpClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        /// <summary>
        /// Shows the wait cursor, then runs the provider read on the thread pool with this model as
        /// the callback target; the callbacks therefore dispatch UI work themselves.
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

        public void OnWriteFromDeviceClicked()
        {
            // Writing is delegated to the model bound to the process value page.
            var model = _pvrDTICockpitProcessValuePage.BindingContext as DTICockpitProcessValuePageModel;
            model.WriteFunction();
        }

        /// <summary>
        /// Rebuilds the whole carousel on the main thread. Position is saved into _currentPageIndex
        /// before Clear so the same index can be selected again afterwards.
        /// </summary>
        public void UpdateView(List<ProcessParameterModel> models = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                HideProgressDialog();
                _currentPageIndex = Position;
                HideProgressDialog();
                CarouselPages.Clear();
                // Called with null after a read, so the provider's current cockpit parameters are
                // loaded.
                if (models == null)
                    models = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetCockpitParameters();

                // The page keeps the full list, while its model shows only visible entries; for
                // example, 5 models with 2 hidden show 3 rows.
                _pvrDTICockpitProcessValuePage._ProcessParameterModels = models;
                (_pvrDTICockpitProcessValuePage.BindingContext as DTICockpitProcessValuePageModel)
                    .ProcessParameterModels = new ObservableCollection<ProcessParameterModel>((models).Where(a =>
                        a.IsVisible)
                    .ToList());
                CarouselPages.Add(_pvrDTICockpitProcessValuePage);
                // The event page is created again on each rebuild, and the diagnosis view is
                // fetched again, so it may appear or disappear between rebuilds.
                CarouselPages.Add(new CockpitEventValuePage());
                _diagnosisView = ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDiagnosisView();
                if (_diagnosisView != null)
                    CarouselPages.Add(_diagnosisView);
                // Restores the title and flags first, then moves the hosting page's carousel view
                // to the saved index.
                OnPageSelected(_currentPageIndex);
                (this.CurrentPage as DTICockpitCarouselHolderPage).SetCurrentCarouselViewCurrentIndex(_currentPageIndex);
            });
        }

        private View _diagnosisView;

        /// <summary>
        /// Index saved by UpdateView before clearing the carousel and reused to restore the
        /// selection.
        /// </summary>
        public int _currentPageIndex;

        private void UpdateDiagnosisView()
        {
        }

        /// <summary>
        /// Removes any existing parameterization page model before pushing, so the stack holds at
        /// most one instance.
        /// </summary>
        private async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>();
            await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
        }

        private async void OnSimulationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(true);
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


        /// <summary>
        /// Sent by the provider when the read begins: the wait popup is swapped for the read
        /// parameters dialog on the main thread.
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

        /// <summary>
        /// Interface callbacks that this screen does not react to.
        /// </summary>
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
        /// Mirrors ViewIsAppearing in reverse: detaches the disconnect handler, stops IoT events
        /// and releases the process value page's allocation.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected -=
                CrossBluetooth_DeviceDisconnected;

            ProcessValueProvider.ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            DeAllocatePV(_pvrDTICockpitProcessValuePage);
            base.ViewIsDisappearing(sender, e);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Cleared here so the menu works again after returning from a page that a menu tap
            // opened.
            ParameterNavigateLock = false;
            CrossBluetooth.DeviceDisconnected +=
                CrossBluetooth_DeviceDisconnected;
            ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            AllocatePV(_pvrDTICockpitProcessValuePage);
            base.ViewIsAppearing(sender, e);
            // Highlights the submenu entry at the current carousel index under the cockpit menu
            // item.
            if (HamburgerSlideMenu != null)
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
        }

        /// <summary>
        /// Only shows the wait cursor, dispatched to the main thread.
        /// </summary>
        public void StartedReadingProcessValues()
        {
            Device.BeginInvokeOnMainThread(async () => { await ShowWaitCursor(); });
        }

        public void StartedWritingProcessValues()
        {
        }

        public void FinsihedWritingProcessValues()
        {
        }

        /// <summary>
        /// Forwards read progress to the progress dialog on the main thread.
        /// </summary>
        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() => { SetProgressOfProgressDialog(progress); });
        }

        /// <summary>
        /// Closes the wait popup and every open popup before reporting. ErrorCode 1 shows a
        /// "nothing to write" toast, and any other code shows an alert with the error message
        /// appended. A null error only closes the popups.
        /// </summary>
        public async void OnErrorOcurred(ErrorCodes error)
        {
            await HideWaitPopup();
            if (PopupNavigation.Instance.PopupStack.Count > 0) await PopupNavigation.Instance.PopAllAsync(true);
            if (error != null)
            {
                if (error.ErrorCode == 1)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var popup = new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError,
                            ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    });
                else
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading,
                            cmnLocalization.pvrResource.DlgWriteError + " " + error.ErroMessage,
                            cmnLocalization.pvrResource.CmnDlgOK,
                            cmnLocalization.pvrResource.CmnDlgCancel);
                    });
            }
        }

        /// <summary>
        /// The passed list is not used: UpdateView(null) reloads the cockpit parameters from the
        /// provider, then IoT events are subscribed again.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor,
            List<ProcessParameterModel> processParameterModels)
        {
            UpdateView(null);
            ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }

        /// <summary>
        /// Cancelling a read also subscribes to IoT events again, as a finished read does.
        /// </summary>
        protected override void OnReadCancelClicked()
        {
            ProcessValueProvider.ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }

        /// <summary>
        /// Closes every popup currently shown through the base helper.
        /// </summary>
        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }
    }
}
