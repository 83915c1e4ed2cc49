/*
 * Page model behind a cockpit carousel that shows process values, events and an optional diagnosis
 * view for a connected device. Init points the generic parameter provider at the current device
 * and then builds the carousel views and matching menu entries, depending on whether the adapter
 * is Bluetooth or USB. Page swipes and indicator taps keep Position, PageTitle and the IsSelected
 * flags of CockpitScreens in step by index. Hamburger taps either start a parameter read or push
 * other page models, and ParameterNavigateLock blocks repeated taps until the page appears again.
 * A read runs the provider on a background thread with this object as its callback, which shows a
 * progress popup, updates it and removes it on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.Pages.GenericProcessValue;
using DrateMex.POC_Area.PageModels.GenericProcessValuePageModels;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using static DrateMex.POC_Area.Pages.IRightSideGenericMasterDetailPage;
using System.Reactive.Subjects;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Services.GenericParameters;
using System.Linq;
using DrateMex.Controls;
using DrateMex.Helpers;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.Resources.Localization.cmnLocalization;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Services;

namespace DrateMex.POC_Area.PageModels
{
    /// <summary>
    /// Implements IParameterValuesReaderAndWriter so the provider can report read progress back
    /// through the callback methods at the end of the class.
    /// </summary>
    public class GenericCockpitCarouselPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        public View diagnosisView;
        private zennetraPopupProgressPage _progressDialog;
        public delegate void SubscribeEvents();
        public delegate void UnsubscribeEvents();
        public delegate void StopProcessValueUpdate();
        /// <summary>
        /// Set on the first accepted menu tap so further taps are ignored while a navigation runs.
        /// ViewIsAppearing clears it, and the "cockpit" entry clears it at once.
        /// </summary>
        public bool ParameterNavigateLock = false;
        /// <summary>
        /// Static, so every instance shares it. ViewIsDisappearing sets it to true whenever this
        /// page leaves the screen.
        /// </summary>
        public static bool IsCommingFromCarouselPage { get; set; }

        IRightSideGenericMasterDetailPage _rightSideMasterDetailPage;
        public IRightSideGenericMasterDetailPage IRightSideMasterDetailPage
        {
            get { return _rightSideMasterDetailPage; }
            set
            {
                if (Equals(_rightSideMasterDetailPage, value))
                {
                    return;
                }

                _rightSideMasterDetailPage = value;

                // SelectedPageCommand is raised as well because its getter builds a new Command on
                // each read, so bindings fetch it again after the master-detail page changes.
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        List<View> _carouselPages;
        public List<View> CarouselPages
        {
            get { return _carouselPages; }
            set
            {
                if (Equals(CarouselPages, value))
                {
                    return;
                }

                _carouselPages = value;

                RaisePropertyChanged(nameof(CarouselPages));
            }
        }

        private string _pageTitleValue;
        int _currentPagePosition;
        private readonly IGenericParametersProvider _genericParametersProvider;
        /// <summary>
        /// Private backing property. Its setter raises PageTitle itself, so a change made through
        /// PageTitle raises that notification twice.
        /// </summary>
        private string _pageTitle
        {
            get { return _pageTitleValue; }

            set
            {
                if (string.Equals(_pageTitleValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitleValue = value;

                RaisePropertyChanged(nameof(PageTitle));
                RaisePropertyChanged(nameof(_pageTitle));
            }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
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

        /// <summary>
        /// Zero-based carousel index: 0 is process values, 1 is events, and 2 is diagnosis when
        /// that view exists.
        /// </summary>
        public int Position
        {
            get { return _currentPagePosition; }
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

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            CloseDrawerMenu(null);
            var icon_url = eventArgs as HamburgerEventArgs<string>;
            // Only the read-from-device icon starts an action. Any other icon only closes the
            // drawer.
            if (icon_url.EventValue == "read_from_device.png")
            {
                OnReadFromDeviceClicked();
            }
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // With the lock held, taps are dropped until ViewIsAppearing releases it on return
            // from the pushed page.
            if (!ParameterNavigateLock)
            {
                ParameterNavigateLock = true;
                string menuName = (eventArgs as HamburgerEventArgs<string>).EventValue;
                switch (menuName)
                {
                    case "cockpit":
                        // The cockpit is already on screen, so nothing navigates away. The lock
                        // has to be released here, or the menu would stay dead until the page
                        // reappears.
                        IRightSideMasterDetailPage.CloseDrawerMenu();
                        ParameterNavigateLock = false;
                        break;
                    case "device_info":
                        NavigateToDeviceInfo();
                        break;
                    case "parameterization":
                        NavigateToParameterization();
                        break;
                    case "recording_data":
                        NavigateToRecordedData();
                        break;
                    case "recording_settings":
                        NavigateToRecordingSettings();
                        break;
                    case "master_overview":
                        NavigateToMasterOverview();
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor first, then runs the read on the thread pool so the UI thread is
        /// not blocked. Progress and completion arrive later through StartedReadingParameterValues,
        /// OnProgressUpdated and FinishedReadingParameterValues.
        /// </summary>
        public async void OnReadFromDeviceClicked()
        {
            await ShowWaitCursor();

            await Task.Run(() =>
            {
                _genericParametersProvider.ReadParameterValues(this);
            });
        }

        private async void OnDisconnectClicked()
        {
            try
            {
                CloseDrawerMenu(null);

                // Only Bluetooth connections take the disconnect path. For any other adapter the
                // call only closes the drawer.
                if (App.CommonStates.SelectedConnection.AdapterType == PlugType.BT)
                {

                    //Remove the Master OVerview from Navigation if it exists
                    CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();

                    await Task.Delay(200);

                    if (App.CommonStates.SelectedConnection != null)
                    {
                        await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
                    }

                    // With no current page the stack is popped to the root. Otherwise the
                    // Bluetooth connection page is pushed with Flag set to false.
                    if (CurrentPage == null)
                    {
                        await Application.Current.MainPage.Navigation.PopToRootAsync();
                    }
                    else
                    {
                        await CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome() { Flag = false });
                    }

                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, because an exception escaping an async
                // void method is raised on the synchronization context and can end the app.
                e.WriteExceptionToConsole(false, GetType().Name + " - " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

        }

        private async void NavigateToRecordedData()
        {
            CloseDrawerMenu(null);

            // The init data is the string "true", as for the recording settings and device info
            // pages.
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>("true");

        }

        private async void NavigateToRecordingSettings()
        {
            try
            {
                CloseDrawerMenu(null);

                await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>("true");
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, GetType().Name + " - " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private async void NavigateToParameterization()
        {
            CloseDrawerMenu(null);

            // Over Bluetooth the process value events are unsubscribed before the push.
            // ViewIsDisappearing also calls UnsubscribeEvents when the page leaves.
            if (App.CommonStates.SelectedConnection.AdapterType == PlugType.BT)
            {
                GenericCockpitProcessValuePageModel.UnsubscribeEvents();
            }

            // The parameterization page receives a bool true, not the string form used by the
            // other pushes.
            await CoreMethods.PushPageModel<GenericParameterizationPageModel>(true);
        }

        private void NavigateToDeviceInfo()
        {
            // Runs on the main thread because it pushes a page. For a non-Bluetooth adapter
            // nothing is pushed, and ParameterNavigateLock stays set until ViewIsAppearing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                CloseDrawerMenu(null);

                if (App.CommonStates.SelectedConnection.AdapterType == PlugType.BT)
                {
                    await CoreMethods.PushPageModel<global::DrateMex.PageModels.DeviceInfoPageModel>("true");
                }

            });
        }

        private void NavigateToMasterOverview()
        {
            CloseDrawerMenu(null);

            NavigateToSpecificPage(CurrentPage, 2);
        }




        /// <summary>
        /// FreshMvvm resolves the provider from its IoC container when it creates this page model.
        /// </summary>
        public GenericCockpitCarouselPageModel(IGenericParametersProvider genericParametersProvider)
        {
            _genericParametersProvider = genericParametersProvider;
        }


        public override void Init(object initData)
        {
            base.Init(initData);

            // The port defaults to 0 when no init data is given. Any other init data must be a
            // boxed int, or the cast throws InvalidCastException. For example, initData 2 gives
            // portNo 2.
            int portNo = 0;

            if (initData != null)
            {
                portNo = (int)initData;
            }

            // The device on the chosen port, for the parameters read from it.
            _genericParametersProvider.InitDeviceDetails(DrateMex.Classes.BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal.ToString(), DrateMex.Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal.ToString(), null, cmnLocalization.pvrResource.Culture?.Name);

            // Bluetooth builds both the carousel views and the menu entries. USB builds only the
            // menu entries, so CarouselPages stays null. Other adapter types build neither.
            if (App.CommonStates.SelectedConnection.AdapterType == PlugType.BT)
            {
                InitializeMultiHamburgerMenu(portNo);
            }
            else if (App.CommonStates.SelectedConnection.AdapterType == PlugType.USB)
            {
                InitializeInlineHamburgerMenu();
            }

            // The initial title is the process values title, matching Position 0.
            PageTitle = cmnLocalization.pvrResource.TxtCockpitProcessValuePageTitle;
        }

        private void InitializeInlineHamburgerMenu()
        {
            // Two entries, with the first one marked selected to match the starting position.
            CockpitScreens = new List<CockpitScreen> {
                new CockpitScreen
                   {
                       CockpitScreenName = cmnLocalization.pvrResource.DlgProcessValues,
                       IsSelected = true
                   },
                   new CockpitScreen
                   {
                       CockpitScreenName = cmnLocalization.pvrResource.DlgEventsAvailableTitle,
                       IsSelected = false
                   }
            };
        }

        private void InitializeMultiHamburgerMenu(int portNo)
        {
            // The order of these views must match the order of CockpitScreens and the cases in
            // GetPageTitle, because all three are addressed by the same index.
            CarouselPages = new List<View>
                {
                    new GenericCockpitProcessValuePage
                    {
                        BindingContext = new GenericCockpitProcessValuePageModel()
                    },
                    new GenericCockpitEventsPage
                    {
                        BindingContext = new GenericCockpitEventsPageModel()
                    }
                };

            CockpitScreens = new List<CockpitScreen> {
                new CockpitScreen
                {
                    CockpitScreenName = cmnLocalization.pvrResource.TxtCockpitMenuProcessValues,
                    IsSelected = true
                },
                new CockpitScreen
                {
                    CockpitScreenName = cmnLocalization.pvrResource.TxtCockpitMenuEvents,
                    IsSelected = false
                }
                };
            // The provider may return no diagnosis view. In that case the carousel and the menu
            // both have two entries, and index 2 does not exist.
            diagnosisView = _genericParametersProvider.GetDiagnosisView();       //Diag
            if (diagnosisView != null)
            {
                CarouselPages.Add(diagnosisView);
                CockpitScreens.Add(new CockpitScreen
                {
                    CockpitScreenName = cmnLocalization.pvrResource.TxtCockpitMenuDiagnosis,
                    IsSelected = false
                });
            }
        }

        void CloseDrawerMenu(object obj)
        {
            // Every menu action calls this first so the drawer is closed before a page is pushed
            // or the carousel moves.
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Unsubscribing here pairs with the += in ViewIsAppearing. Without it, each appearance
            // would add another handler and show the disconnection popup once per handler.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            base.ViewIsDisappearing(sender, e);
            IsCommingFromCarouselPage = true;
            GenericCockpitProcessValuePageModel.UnsubscribeEvents();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Released on every appearance, so returning from any pushed page enables the menu
            // again.
            ParameterNavigateLock = false;
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            base.ViewIsAppearing(sender, e);
            GenericCockpitProcessValuePageModel.SubscribeEvents();

            // Restores the highlighted submenu entry to the carousel position kept while the page
            // was away.
            if(HamburgerSlideMenu != null)
            {
                HamburgerSlideMenu.SetSelectedSubMenu(Position, cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Example: a swipe to index 1 sets Position to 1, sets the title to the events page title,
        /// and marks only CockpitScreens[1] as selected.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
            OnCockPitScreenSelected(currentPosition);
        }

        /// <summary>
        /// Index 2 is the diagnosis title. Any index outside 0 to 2 falls back to the plain cockpit
        /// text.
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
        /// A fresh Command is created on every get, which is why the setters raise
        /// SelectedPageCommand to refresh bindings.
        /// </summary>
        public Command<int> SelectedPageCommand { get => new Command<int>(OnIndicatorPageSelected); }

        /// <summary>
        /// An indicator tap first updates this model and then tells the master-detail page to show
        /// the same index, so both sides agree.
        /// </summary>
        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        List<CockpitScreen> _cockpitScreens;
        /// <summary>
        /// Derives from BasePageModel to use its RaisePropertyChanged, so each menu entry's name
        /// and selection update in the view.
        /// </summary>
        public class CockpitScreen : BasePageModel
        {
            string _cockpitScreenName;
            public string CockpitScreenName
            {
                get { return _cockpitScreenName; }
                set
                {
                    if (string.Equals(_cockpitScreenName, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _cockpitScreenName = value;

                    RaisePropertyChanged(nameof(CockpitScreenName));
                }
            }

            private bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected == value)
                    {
                        return;
                    }

                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public List<CockpitScreen> CockpitScreens
        {
            get { return _cockpitScreens; }
            set
            {
                if (Equals(CockpitScreens, value))
                {
                    return;
                }

                _cockpitScreens = value;

                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(CockpitScreens));
            }
        }


        /// <summary>
        /// Clears every flag and then sets one, so exactly one entry ends up selected. The index
        /// must be below CockpitScreens.Count, or the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void OnCockPitScreenSelected(int selectedScreenIndex)
        {
            foreach (var cockpitScreen in CockpitScreens)
            {
                cockpitScreen.IsSelected = false;
            }
            CockpitScreens[selectedScreenIndex].IsSelected = true;
        }

        private async void ShowReadParametersDialog()
        {
            // Kept in a field so OnProgressUpdated can reach the dialog later from the provider's
            // callbacks.
            _progressDialog = new zennetraPopupProgressPage("", cmnLocalization.pvrResource.DlgReadFromDevice, cmnLocalization.pvrResource.CmnDlgCancel, "","");
            _progressDialog.OnActionButtonClicked += OnCancleButtonClicked;
            await PopupNavigation.Instance.PushAsync(_progressDialog, true);
        }

        /// <summary>
        /// Cancel disposes the provider and resets the shared parameter configuration. It pops only
        /// when a popup is on the stack, so an empty stack is never popped.
        /// </summary>
        private async void OnCancleButtonClicked(object sender, EventArgs e)
        {
            _genericParametersProvider.Dispose();
            ParameterConfigurationSingleton.GetInstance().ResetValues();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Called by the provider from the background thread started in OnReadFromDeviceClicked.
        /// The popup work is therefore posted to the main thread, where the wait cursor is replaced
        /// by the progress dialog.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                ShowReadParametersDialog();

            });

            Console.WriteLine("Started reading parameter values");
        }

        public void StartedWritingParameterValues()
        {
            throw new NotSupportedException();
        }

        public void FinishedReadingParameterValues(string isFor, List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                // The dialog may already be gone after a cancel, so it is popped only when the
                // stack still holds a popup.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync();
                }

            });
        }

        public void FinsihedWritingParameterValues()
        {
            throw new NotSupportedException();
        }

        public void OnProgressUpdated(int progress)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The null-conditional covers progress reported before the posted action in
                // StartedReadingParameterValues has created the dialog. The two other arguments
                // are passed as -1.
                _progressDialog?.SetProgress(progress, -1, -1);
            });
        }

        public void OnErrorOcurred(ErrorCodes error)
        {
            throw new NotSupportedException();
        }
    }
}
