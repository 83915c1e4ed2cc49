/*
 * Drives the home screen around the shared IODD catalogue updater. Each time the page appears, it
 * disconnects any selected Bluetooth connection and subscribes to download-outcome, back-press and
 * connectivity events. It also offers the catalogue download when IoddSuccessfulDownloadHelper
 * reports the check box unchecked. Accepting the offer passes permission and internet checks,
 * marks the updater as downloading and opens a progress popup. Android then runs the download in
 * place, while iOS hands the updater on by message. Outcome messages close the popup via
 * CloseProgress and show a result dialog. _lockCommand, reset on each appearance, blocks repeated
 * navigation from the scan button and the hover menu.
 */
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Controls.HoverMenu;
using DrateMex.Models;
using DrateMex.Pages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using DrateMex.Resources.Localization.cmnLocalization;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;
using Plugin.CrossBluetooth;
using Plugin.Permissions.Abstractions;
using DrateMex.Classes.Permission;
using DrateMex.Classes.IODDDownload;
using System.Threading;
using System.Linq;

namespace DrateMex.PageModels.cmnPageModels
{
    public class HomePageModel : DrateMex.Classes.BasePageModel
    {
        double _listHeight;
        public double ListHeight
        {
            get
            {
                return _listHeight;
            }
            set
            {
                if (_listHeight == value)
                    return;

               
                    _listHeight = value;
                    RaisePropertyChanged("ListHeight");
                
            }
        }

        string _connectButtonCaption;
        public string ConnectButtonCaption
        {
            get
            {
                return _connectButtonCaption;
            }
            set
            {
                // Ordinal comparison means a caption that differs only in case still counts as a
                // change and notifies the view.
                if (string.Equals(_connectButtonCaption, value, StringComparison.Ordinal))
                    return;
                _connectButtonCaption = value;
                RaisePropertyChanged("ConnectButtonCaption");
            }
        }

        Command _scanBLuetoothAdapterCommand;
        public Command ScanBLuetoothAdapterCommand
        {
            get
            {
                return _scanBLuetoothAdapterCommand;
            }
            set
            {
                if (object.Equals(_scanBLuetoothAdapterCommand, value))
                    return;

                _scanBLuetoothAdapterCommand = value;
                RaisePropertyChanged("ScanBLuetoothAdapterCommand");
            }
        }

        /// <summary>
        /// Taken when the scan button or a hover menu item starts navigation. It is cleared when
        /// the page appears again, when the "never downloaded" dialog closes, and when the scan
        /// handler throws.
        /// </summary>
        bool _lockCommand;
        AppSettings _appSettings;
        /// <summary>
        /// Holds the object from IODDCatalogueUpdater.Instance. Download state
        /// (_isDownloadingInProgress, the cancellation flag, _progressDialog, lpercent) lives on
        /// this object rather than on the page model.
        /// </summary>
        IODDCatalogueUpdater iODDCatalogueUpdater;
        /// <summary>
        /// One prompt object per page model. Its PopupPageClosed handler is attached just before
        /// the popup is pushed and detached first thing in the handler, so each showing fires the
        /// handler once.
        /// </summary>
        private zennetraDialogObject _zennetraDialogObject = new zennetraDialogObject()
        {
            Caption = pvrResource.DlgLoadIODDCatalogue,
            IsCancelAvailable = true,
            PosButtonText = pvrResource.CmnDlgYes,
            NegButtonText = pvrResource.CmnDlgNo
        };
    
        public HomePageModel()
        {
            iODDCatalogueUpdater = IODDCatalogueUpdater.Instance;
            // Command does not await the async void handler; its exceptions are handled inside the
            // handler itself.
            ScanBLuetoothAdapterCommand = new Command(ScanBTAdapterCommandClicked);
        }      

        void GoTostorageDataPage()
        {
            this.CoreMethods.PushPageModel<StorageDataPageModel>(true);
        }

        void GoToInfoPage()
        {
            this.CoreMethods.PushPageModel<InfoPageModel>(true);
        }

        void GoToIODDPage()
        {
            this.CoreMethods.PushPageModel<IODDUpdatePageModel>(true);
        }

        void GoToSettingpage()
        {
            this.CoreMethods.PushPageModel<SettingsPageModel>(true);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this.CurrentPage, "");

        }
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Re-enables navigation when the user comes back from a page pushed by the scan button
            // or the hover menu.
            _lockCommand = false;
            if (App.CommonStates.SelectedConnection!=null)
            {
                // The disconnect is not awaited, so it continues while the subscriptions below are
                // set up.
                CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
            }
            CheckIfIoddIsPresent();
            bool isCheckBoxChecked = IoddSuccessfulDownloadHelper.CheckIfcheckBoxChecked();
            // Removes any earlier subscription by this instance before it is added again below, so
            // a second appearance without a disappearance does not stack handlers for the back
            // press.
            MessagingCenter.Unsubscribe<HomeTabBackPressedMessage>(this, "HomeTabBackPressedMessage");
            MessagingCenter.Subscribe<ShowFailedMessageAndCloseProgressBarMessage>(this, Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage, ShowFailedMessageAndCloseProgressBarExecuted);
            MessagingCenter.Subscribe<ShowMessageAndCloseProgressMessage>(this, Constants.MessagingkeyShowMessageAndCloseProgressMessage, ShowMessageAndCloseProgressMessageExecuted);
            MessagingCenter.Subscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage, IODDDownloadCloseProgressUpdateStatusMessageExecuted);
            MessagingCenter.Subscribe<HomeTabBackPressedMessage>(this, "HomeTabBackPressedMessage", HomeTabBackPressedMessageReceived);
            MessagingCenter.Subscribe<IODDUpdatePageCancelMessage>(this, Constants.MessagingKeyIODDUpdatePageCancel, OnCancellingIODDUpdate);
           // Paired with the removal in ViewIsDisappearing; without that removal the handler would
           // keep firing after the page is hidden.
           Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            // The download offer depends only on the check-box state, not on the result of
            // CheckIfIoddIsPresent above.
            if (!isCheckBoxChecked)
            {
                ShowDownLoadCatalogueConfirmationMessage();
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Unsubscribe<ShowFailedMessageAndCloseProgressBarMessage>(this, Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage);
            MessagingCenter.Unsubscribe<ShowMessageAndCloseProgressMessage>(this, Constants.MessagingkeyShowMessageAndCloseProgressMessage);
            MessagingCenter.Unsubscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage);
            MessagingCenter.Unsubscribe<IODDUpdatePageCancelMessage>(this, Constants.MessagingKeyIODDUpdatePageCancel);
            MessagingCenter.Unsubscribe<HomeTabBackPressedMessage>(this, "HomeTabBackPressedMessage");
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }

        /// <summary>
        /// Acts only on loss of connectivity, meaning the plugin reports no connection or
        /// InternetConnection.IsInternetAvailable fails. In that case it closes the progress popup
        /// and the wait popup and asks the user to connect. Regaining the connection does nothing,
        /// and the updater's cancellation flag is left untouched.
        /// </summary>
        private async void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                CloseProgress();
                await HideWaitPopup().ConfigureAwait(true);
                await ShowMessage(pvrResource.DlgConnectInternet,string.Empty);

            }
        }



        private void HomeTabBackPressedMessageReceived(HomeTabBackPressedMessage sender)
        {
            // The popup is closed from here, and the updater is also asked to stop its download.
            CloseProgress();
            iODDCatalogueUpdater.CancelDownloading();
        }

        private async void ShowDownLoadCatalogueConfirmationMessage()
        {
            try
            {              

                // App.isCatalogueDownloadDialoguePushed is app-wide and is set before the push.
                // Nothing in this file clears it, so this code offers the download at most once
                // per app run, even if the page appears many times.
                if (!App.isCatalogueDownloadDialoguePushed)
                {
                    App.isCatalogueDownloadDialoguePushed = true;
                    _zennetraDialogObject.PopupPageClosed += DownloadCatalogueConfirmationPopUpClosed;
                    await CurrentPage.Navigation.PushPopupAsync(new IODDPopupPage(_zennetraDialogObject), true);
                }
            }
            catch(Exception ex)
            {
                ex.Message.WriteCustomLogsToConsole("ShowDownLoadCatalogueConfirmationMessage");
            }
        }

        /// <summary>
        /// Detaches itself first so a later showing of the same dialog object does not call it
        /// twice.
        /// </summary>
        private void DownloadCatalogueConfirmationPopUpClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DownloadCatalogueConfirmationPopUpClosed;
            // No or cancel records the current date on the settings object as two-digit day,
            // two-digit month and four-digit year separated by dashes, and does not start a
            // download.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                _appSettings = App.Database.GetAppSettings();
                _appSettings.LastIODDUpdateDate = DateTime.Now.ToString("dd-MM-yyyy");
                return;
            }
            // Only the positive answer reaches the download path.
            UpdateIoddCatalogueCommandExecuted();
        }

        /// <summary>
        /// The checks run in order: storage permission, then connectivity. A failure in either
        /// returns before any updater flag changes, so an aborted start leaves the updater idle.
        /// </summary>
        private async void UpdateIoddCatalogueCommandExecuted()
        {
            PermissionService permissionObj = new PermissionService();            
            if (!await permissionObj.CheckforStoragePermission())
            {               
                return;
            }
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                await ShowMessage(pvrResource.DlgConnectInternet);
                return;
            }        
            iODDCatalogueUpdater._isDownloadingInProgress = true;
            // Clearing an earlier cancellation matters here:
            // IODDDownloadCloseProgressUpdateStatusMessageExecuted shows the completion alert only
            // while this flag is false.
            iODDCatalogueUpdater._isDownloadingCancellationRequested = false;

            OpenProgressBar();
        }

        private async void OpenProgressBar()
        {
            try
            {
                // The popup is stored on the updater so that CloseProgress and the updater's own
                // cancel handling reach the same instance.
                iODDCatalogueUpdater._progressDialog = new zennetraPopupProgressPage(pvrResource.CmnDownloading, pvrResource.DlgLoadingIODDCatalogue,
                                                                                pvrResource.CmnDlgCancel, pvrResource.DlgFetchingDeviceList, string.Empty);

                // The cancel button is routed to the updater. CloseProgress detaches this handler
                // before closing the popup.
                iODDCatalogueUpdater._progressDialog.OnActionButtonClicked += iODDCatalogueUpdater.OnCancelButtonClicked;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(iODDCatalogueUpdater._progressDialog, true);

                // Resets the progress value to 0 for this run before any download starts.
                iODDCatalogueUpdater.lpercent = 0;
                if (Device.RuntimePlatform == Device.Android)
                {
                    IODDCatalogueDownloadHelper helper = new IODDCatalogueDownloadHelper();

                    CancellationTokenSource ts = new CancellationTokenSource();
                    CancellationToken ct = ts.Token;
                    // On Android the download runs inside this method and receives the shared
                    // updater. Any exception it throws is caught and logged below.
                    await helper.DownloadIODDs(ct, iODDCatalogueUpdater);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the method only sends the updater in a message and returns. The
                    // download is started by whichever handler subscribes to
                    // Constants.MessagingkeyStartDownloadingTaskMessage.
                    MessagingCenter.Send<StartDownloadingTaskMessage>(new StartDownloadingTaskMessage() { iODDCatalogueUpdater = this.iODDCatalogueUpdater }, Constants.MessagingkeyStartDownloadingTaskMessage);
                }
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"OpenProgressBar");
            }
        }

        private void ShowFailedMessageAndCloseProgressBarExecuted(ShowFailedMessageAndCloseProgressBarMessage sender)
        {
            ShowFailedMessageAndCloseProgressBar();
        }

        private void ShowMessageAndCloseProgressMessageExecuted(ShowMessageAndCloseProgressMessage sender)
        {
            ShowMessageAndCloseProgress(sender.message);
        }
        /// <summary>
        /// The work is posted to the main thread because it closes a popup and shows an alert. The
        /// completion alert needs both no cancellation and a last percentage of exactly 100. For
        /// example, a run that stopped at 97 closes its popup and shows nothing.
        /// </summary>
        private void IODDDownloadCloseProgressUpdateStatusMessageExecuted(IODDDownloadCloseProgressUpdateStatusMessage sender)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                CloseProgress();
                IODDCatalogueUpdater.Instance._isDownloadingInProgress = false;
               
                if (!IODDCatalogueUpdater.Instance._isDownloadingCancellationRequested && iODDCatalogueUpdater.GetLastUpdatedPercentage() == 100)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(pvrResource.CmnAppName, pvrResource.DlgIODDDownloadCompleted, pvrResource.CmnDlgOK);
                }
            });
        }

        /// <summary>
        /// The failure text is replaced by the connect-internet text when offline. If the user had
        /// cancelled, the popup is only closed and no message appears.
        /// </summary>
        private void ShowFailedMessageAndCloseProgressBar()
        {
            string message = pvrResource.DlgIODDDownloadFail;
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                message = pvrResource.DlgConnectInternet;
            }
            if (iODDCatalogueUpdater._isDownloadingCancellationRequested)
            {
                try
                {
                    CloseProgress();
                }
                catch(Exception ex)
                {
                    ex.WriteExceptionToConsole(false,"ShowFailedMessageAndCloseProgressBar");
                }
            }
            else
                ShowMessageAndCloseProgress(message);
        }

        /// <summary>
        /// Both the popup close and the message dialog are posted to the main thread, so this
        /// method can be called from a background download callback.
        /// </summary>
        private async void ShowMessageAndCloseProgress(string title, string text = "")
        {
            try
            {
                CloseProgress();
                Device.BeginInvokeOnMainThread(async () => await ShowMessage(title, text));
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"ShowMessageAndCloseProgress");
            }
        }

        private void CloseProgress()
        {
            // Does nothing when no progress popup has been created yet. Otherwise it detaches the
            // cancel handler before closing, so the closed popup no longer reaches the updater.
            if (iODDCatalogueUpdater._progressDialog != null)
                Device.BeginInvokeOnMainThread(() =>
                {
                    iODDCatalogueUpdater._progressDialog.OnActionButtonClicked -= iODDCatalogueUpdater.OnCancelButtonClicked;
                    iODDCatalogueUpdater._progressDialog.Close();
                });
        }

        /// <summary>
        /// Shows nothing for a null or blank title. A blank text gives a title-only dialog;
        /// otherwise the dialog shows both title and text. Failures are logged by message only.
        /// </summary>
        private async Task ShowMessageDialog(string title, string text = "")
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    zennetraDialogObject dialogObj = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObj), true);
                }
            }
            catch(Exception ex)
            {
                ex.Message.WriteCustomLogsToConsole("ShowMessageDialog");
            }
        }
        /// <summary>
        /// Same rules as ShowMessageDialog: a blank title shows nothing and a blank text gives a
        /// title-only dialog. Failures are logged with the full exception.
        /// </summary>
        private async Task ShowMessage(string title, string text = "")
        {
            try
            { 
            if (!string.IsNullOrWhiteSpace(title))
            {
                zennetraDialogObject dialogObj = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObj), true);
            }
            }
           catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"ShowMessage");
            }
        }
        private async void ScanBTAdapterCommandClicked()
        {
            try
            {
                // Internet is required only when CrossBluetooth.UseMock is on. The permission
                // checks below run in every mode.
                if (CrossBluetooth.UseMock)
                {
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
                    {
                        await ShowMessage(pvrResource.DlgConnectInternet);
                        return;
                    }
                }
                PermissionService permissionObj = new PermissionService();
                if (!await permissionObj.CheckforLocationPermission())
                {
                    return;
                }
                if (!await permissionObj.CheckforStoragePermission())
                {
                    return;
                }
                // The lock is checked after the permission prompts, so those prompts can still
                // appear while a navigation is pending.
                if (_lockCommand)
                {
                    return;
                }
                _lockCommand = true;
                // Passes ComingFromHome with Flag true as init data and pushes non-modally with
                // animation. The lock stays taken until the page appears again.
                await CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome() { Flag = true }, false, true);
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"ScanBTAdapterCommandClicked");
                // Releasing the lock after a failure lets the user try the scan again without
                // leaving the page.
                _lockCommand = false;
            }
        }


        /// <summary>
        /// Returns true as soon as one recorded download still has its IODD file present. It
        /// returns false for an empty record list, for no file found, or for any exception.
        /// </summary>
        private bool CheckIfIoddIsPresent()
        {
            try
            {
                List<IoddSuccessfulDownloadInfo> iODDSuccessfuldownloadInfo = IoddSuccessfulDownloadHelper.GetIoddSuccessfulDownloadInfos();
                if (iODDSuccessfuldownloadInfo.Any())
                {                  
                    foreach(var info in iODDSuccessfuldownloadInfo)
                    {
                            if (IoddSuccessfulDownloadHelper.CheckIfIODDFilePresent(info))
                            {
                                return true;
                            }
                    }
                    
                 
                }                
            
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"CheckIfIoddIsPresent");
            }
            return false;
        }

        private async void ShowMessageToDownloadIodd()
        {
            try
            {
                // A single OK button is offered; DownloadIoddPopupPageClosed handles the close,
                // whatever way it happens.
                zennetraDialogObject dialogObj = new zennetraDialogObject() { Caption = pvrResource.DlgIoddNeverDownloaded, PosButtonText = pvrResource.CmnDlgOK };
                dialogObj.PopupPageClosed += DownloadIoddPopupPageClosed;
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObj), true);
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"ShowMessageToDownloadIodd");
            }

        }

        private void OnCancellingIODDUpdate(IODDUpdatePageCancelMessage arg1)
        {
        }

        /// <summary>
        /// Clears the lock, then asks the shell to switch to the files tab. After a 500 ms wait it
        /// sends SwitchToIoddUpdatePage. FilesPageModel handles that message only while its page is
        /// appearing, so the second message has an effect only if the tab switch has shown that
        /// page within the wait.
        /// </summary>
        private async void DownloadIoddPopupPageClosed(object sender, EventArgs e)
        {
           
            _lockCommand = false;
            try
            {
                zennetraDialogObject modelObj = sender as zennetraDialogObject;
                if (modelObj == null)
                    return;
                modelObj.PopupPageClosed -= DownloadIoddPopupPageClosed;

                MessagingCenter.Send<SwitchToFilesTabMessage>(new SwitchToFilesTabMessage(), "SwitchToFilesTab");

                await Task.Delay(500);

                MessagingCenter.Send<SwitchToIoddUpdatePageMessage>(new SwitchToIoddUpdatePageMessage(), "SwitchToIoddUpdatePage");
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"DownloadIoddPopupPageClosed");
            }
        }

        public Command OnThreeDotIconClickedCommand
        {
            get
            {
                // A new Command is created on every read of this property.
                return new Command(OnMenuItemClicked);
            }
        }

        private void OnMenuItemClicked()
        {
            // A fresh menu with four entries is built on every tap. Its item command routes each
            // choice to OnItemViewClicked.
            HoverMenuView hoverMenuView = new HoverMenuView();
            List<HoverMenuItem> list = new List<HoverMenuItem>()
            {
                new HoverMenuItem(){ MenuItemName = pvrResource.DlgUpdateIODDTitle, MenuItemId = HoverMenuItem.MenuItems.IODD},
                new HoverMenuItem(){ MenuItemName = pvrResource.DlgStorageDataTitle, MenuItemId = HoverMenuItem.MenuItems.STORAGE_DATA},
                new HoverMenuItem(){ MenuItemName = pvrResource.DlgSettings, MenuItemId = HoverMenuItem.MenuItems.SETTINGS },
                new HoverMenuItem(){ MenuItemName = pvrResource.DlgInfo, MenuItemId = HoverMenuItem.MenuItems.INFO }
            };
            hoverMenuView.HoverMenuItemList = list;
            hoverMenuView.OnItemClickedCommand = OnMenuItemClickedCommand;
            hoverMenuView.Show();
        }
        public Command OnMenuItemClickedCommand
        {
            get
            {
                return new Command<HoverMenuItem>(OnItemViewClicked);
            }
        }


        /// <summary>
        /// Ignored while locked. Any click, including an unknown id that pushes nothing, takes the
        /// lock, which stays until the page appears again.
        /// </summary>
        private void OnItemViewClicked(HoverMenuItem menuItem)
        {
            if (_lockCommand)
            {
                return;
            }
            switch (menuItem.MenuItemId)
            {
                case HoverMenuItem.MenuItems.IODD:
                    GoToIODDPage();
                    break;
                case HoverMenuItem.MenuItems.STORAGE_DATA:
                    GoTostorageDataPage();
                    break;
                case HoverMenuItem.MenuItems.SETTINGS:
                    GoToSettingpage();
                    break;
                case HoverMenuItem.MenuItems.INFO:
                    GoToInfoPage();
                    break;
                default:
                    break;
            }
            _lockCommand = true;
        }
    }
}
