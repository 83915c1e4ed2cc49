/*
 * Backs a cockpit page whose carousel shows several views and keeps the carousel position, page
 * title and the highlighted entry in a right-side drawer menu in step with each other. For a Hart
 * adapter, Init builds two views, process values and events, and a matching CockpitScreens list in
 * the same order, so one index addresses the view, its title and its screen entry. The drawer
 * commands first close the drawer through IRightSideMasterDetailPage, which must be set before any
 * of them run, and then push another page model. Disconnecting asks for confirmation in a popup
 * before the Bluetooth link is dropped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using DrateMex.Classes;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using Xamarin.Forms;

using IRightSideMasterDetailPage = DrateMex.Pages.IRightSideMasterDetailPage;

namespace DrateMex.PageModels
{
    public class CockpitCarouselPageModel : BasePageModel
    {
        public delegate void StopProcessValueUpdate();
        public delegate void UnsubscribeEvents();

        /// <summary>
        /// Static, so it outlives this instance; it is set to true each time the carousel
        /// disappears and is not reset in this class.
        /// </summary>
        public static bool IsCommingFromCarouselPage { get; set; } = false;

        #region Class and Public Variables

        private IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        private List<View> _carouselPages;
        private string _pageTname;
        private int _currentPagePosition;

        /// <summary>
        /// Setting the drawer page also raises change notifications for the drawer commands, so
        /// bound views read their getters again once the drawer they act on is known.
        /// </summary>
        public IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get => this._iRightSideMasterDetailPage;
            set
            {
                if (Equals(this._iRightSideMasterDetailPage, value))
                    return;
                _iRightSideMasterDetailPage = value;
                RaisePropertyChanged(nameof(CloseDrawerMenuCommand));
                RaisePropertyChanged(nameof(OnCockPitScreenSelectedCommand));
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        public List<View> CarouselPages
        {
            get => _carouselPages;
            set
            {
                if (Equals(CarouselPages, value))
                    return;
                _carouselPages = value;
                RaisePropertyChanged(nameof(CarouselPages));
            }
        }

        /// <summary>
        /// Private wrapper over _pageTname that PageTitle reads and writes; it raises notifications
        /// for both names, so a change to PageTitle raises PageTitle twice.
        /// </summary>
        private string _pageTitle
        {
            get => this._pageTname;
            set
            {
                if (string.Equals(_pageTname, value, StringComparison.Ordinal))
                    return;
                _pageTname = value;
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
                    return;

                _pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        /// <summary>
        /// Index of the visible carousel view; the same index is used in CockpitScreens and
        /// GetPageTitle.
        /// </summary>
        public int Position {
            get => _currentPagePosition;
            set
            {
                if (this._currentPagePosition == value)
                    return;

                _currentPagePosition = value;
                RaisePropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Each of these getters builds a new Command on every read, bound to an instance method,
        /// so nothing is cached between reads.
        /// </summary>
        public ICommand CloseDrawerMenuCommand
        {
            get { return new Command(CloseDrawerMenu); }
        }

        public ICommand OnCockPitScreenSelectedCommand
        {
            get { return new Command<CockpitScreen>(OnCockPitScreenSelected); }
        }

        public ICommand OnAdapterInfoSelectedCommand
        {
            get { return new Command(NaviagteToAdapterInfo); }
        }

        public ICommand OnDeviceInfoSelectedCommand
        {
            get { return new Command(NavigateToDeviceInfo); }
        }

        public ICommand OnRecordingSelectedCommand
        {
            get { return new Command(NavigateToRecordingSettings); }
        }

        public ICommand OnRecordedDataSelectedCommand
        {
            get { return new Command(NavigateToRecordedData); }
        }

        public ICommand OnDisconnectClickedCommand
        {
            get { return new Command(OnDisconnectClicked); }
        }

        public Command<int> SelectedPageCommand
        {
            get { return new Command<int>(OnIndicatorPageSelected); }
        }

        #endregion

        #region Action Section

        #region Disconneting Section
        /// <summary>
        /// Only opens the confirmation dialog; the disconnect itself happens in
        /// DisconnectPopupPageClosed once the popup closes.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            var dialogObject = new zennetraDialogObject()
            {
                Title = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel
            };

            // The handler is attached before the popup is pushed, and DisconnectPopupPageClosed
            // removes it again, so each dialog raises it once.
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(CurrentPage.Navigation,
                    new DialogPopupPage(dialogObject)).ConfigureAwait(true);
        }

        //Disconnect popup event
        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                // The drawer is closed whichever button was chosen, before the result is checked.
                CloseDrawerMenu(null);

                zennetraDialogObject dialogObj = sender as zennetraDialogObject;
                dialogObj.PopupPageClosed -= DisconnectPopupPageClosed;

                // PosResult false means the cancel button closed the dialog, and nothing more is
                // done.
                if (!dialogObj.PosResult)
                    return;

                // With no selected connection the page navigates away without disconnecting; for a
                // Hart connection it announces that the carousel is going away, awaits the
                // disconnect and then navigates. A selected connection of any other adapter type
                // leaves the page in place.
                if (App.CommonStates.SelectedConnection == null || App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.Hart)
                {
                    if (App.CommonStates.SelectedConnection != null)
                    {
                        MessagingCenter.Send("true", "InlineCarouselPageDisappearing");
                        await Plugin.CrossBluetooth.CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection).ConfigureAwait(true);
                    }
                    NavigateToSpecificPage(CurrentPage, 1);
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }


        #endregion



        #region Recorded Data section

        //Recorded data Navigation command event
        public async void NavigateToRecordedData()
        {
            CloseDrawerMenu(null);
            // Removes pages of this model from the navigation stack before pushing, so the stack
            // keeps no second copy of the recorded-data page.
            CoreMethods.RemoveFromNavigation<RecordingDataPageModel>(true);

            await CoreMethods.PushPageModel<RecordingDataPageModel>();
        }

        //Recording Settings Navigation command event
        public async void NavigateToRecordingSettings()
        {
            try
            {
                CloseDrawerMenu(null);
                // The settings page is pushed only when CheckforIODDFileDownload reports true.
                if (await CheckforIODDFileDownload())
                {
                    await CoreMethods.PushPageModel<RecordingSettingsPageModel>();
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        #endregion

        public async void NaviagteToAdapterInfo()
        {
            CloseDrawerMenu(null);
            // The disappearing message goes out before the push, so its subscribers react before
            // the adapter info page is shown.
            MessagingCenter.Send("true", "InlineCarouselPageDisappearing");
            await CoreMethods.PushPageModel<AdapterInfoPageModel>();
        }

        public async void NavigateToDeviceInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<InlineDeviceInfoPageModel>();
        }

        #endregion
        public CockpitCarouselPageModel()
        {

        }

        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                int position = (int)initData;
            }

            // Only a Hart adapter gets carousel views and screen entries; for any other type
            // CarouselPages and CockpitScreens stay unset by this method.
            if (App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.Hart)
            {
                InitializeInlineCockpitPage();
            }

            PageTitle = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgProcessValues;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            IsCommingFromCarouselPage = true;
            // The DeviceDisconnected handler is removed here and added again in ViewIsAppearing;
            // without the removal every appearance would add another handler and one disconnection
            // would open several popups.
            Plugin.CrossBluetooth.CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            MessagingCenter.Send("true", "InlineCarouselPageDisappearing");
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            Plugin.CrossBluetooth.CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            MessagingCenter.Send("true", "InlineCarouselPageAppearing");

            MenuItemModel item = HamburgerSlideMenu.SetSelectedSubMenu(Position, $"{DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit}");
        }
        private void InitializeInlineCockpitPage()
        {
            // The view models are created directly here rather than through page navigation; the
            // order of the views must match CockpitScreens and the cases in GetPageTitle.
            CarouselPages = new List<View>()
            {
                new CockpitProcessValuePage() { BindingContext = new BT_Inline.PageModels.CockpitProcessValuePageModel()},
                new CockpitEventsPage() { BindingContext = new AvailableEventsPageModel() }
            };

            // The first entry starts selected because the carousel opens at position 0.
            CockpitScreens = new List<CockpitScreen>
            {
                new CockpitScreen
                {
                    CockpitScreenName = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgProcessValues,
                    IsSelected = true
                },
                new CockpitScreen
                {
                    CockpitScreenName = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgEventsAvailableTitle,
                    IsSelected = false
                }

            };
        }

        /// <summary>
        /// Takes an unused object parameter so the method fits the Command constructor; it needs
        /// IRightSideMasterDetailPage to be set.
        /// </summary>
        private void CloseDrawerMenu(object obj)
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Called with the new carousel index; for example, index 1 sets Position to 1, the title
        /// to the events title and selects the second screen entry while clearing the first.
        /// </summary>
        public void OnPageSelected(int currentPosition)
        {
            Position = currentPosition;
            PageTitle = GetPageTitle(currentPosition);
            OnCockPitScreenSelected(currentPosition);
        }

        /// <summary>
        /// Updates this model first, then passes the same index to the drawer page.
        /// </summary>
        private void OnIndicatorPageSelected(int index)
        {
            OnPageSelected(index);
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        private string GetPageTitle(int currentPosition)
        {
            // Indexes 0 and 1 match the two carousel views built for Hart; 2 gives the device info
            // title and any other value falls back to the cockpit title.
            switch (currentPosition)
            {
                case 0:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgProcessValues;
                case 1:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgEventsAvailableTitle;
                case 2:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtDeviceInfo;
                default:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit;
            }
        }

        /// <summary>
        /// OnCockpit Screen selected
        /// </summary>
        /// <param name="selectedScreenIndex"></param>
        public void OnCockPitScreenSelected(int selectedScreenIndex)
        {
            // Every entry is cleared before one is set, so exactly one entry ends up selected;
            // selectedScreenIndex must lie within CockpitScreens, which for the Hart list means 0
            // or 1.
            foreach (var screenItem in CockpitScreens)
            {
                screenItem.IsSelected = false;
            }
            CockpitScreens[selectedScreenIndex].IsSelected = true;
        }

        private void OnCockPitScreenSelected(CockpitScreen selectedCockpitScreen)
        {
            // The command parameter must be an item of CockpitScreens; IndexOf returns -1 for
            // anything else and the indexing below would throw.
            int index = CockpitScreens.IndexOf(selectedCockpitScreen);
            foreach (var screenItem in CockpitScreens)
            {
                screenItem.IsSelected = false;
            }
            CockpitScreens[index].IsSelected = true;
            // Unlike OnPageSelected, this overload leaves Position and PageTitle unchanged and
            // only informs the drawer page of the index.
            IRightSideMasterDetailPage.OnPageSelected(index);
        }

        #region Class and public property declarations
        private List<CockpitScreen> _cockpitScreens;
        public List<CockpitScreen> CockpitScreens
        {
            get => this._cockpitScreens;
            set
            {
                if (Equals(this._cockpitScreens, value))
                    return;
                _cockpitScreens = value;
                RaisePropertyChanged(nameof(OnCockPitScreenSelectedCommand));
                RaisePropertyChanged(nameof(SelectedPageCommand));
                RaisePropertyChanged(nameof(CockpitScreens));
            }
        }

        /// <summary>
        /// One entry per carousel view, holding its display name and whether it is the selected
        /// one; it derives from BasePageModel to raise change notifications for both properties.
        /// </summary>
        public class CockpitScreen : BasePageModel
        {
            private string _cockpitScreenName;
            private bool _isSelected;

            public string CockpitScreenName
            {
                get => this._cockpitScreenName;
                set
                {
                    if (string.Equals(_cockpitScreenName, value, StringComparison.Ordinal))
                        return;

                    _cockpitScreenName = value;
                    RaisePropertyChanged(nameof(CockpitScreenName));
                }
            }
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
        #endregion
    }
}
