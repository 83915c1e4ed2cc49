/*
 * Drives a page that refreshes, imports or deletes a local IODD catalogue, and exposes enable
 * flags and a last-updated text for the view to bind to. An update first passes a tap guard, an
 * Android storage-permission check and a connectivity check. It then pushes a progress popup, and
 * the popup's Appearing event starts the download: on Android through a download helper, on iOS by
 * sending a message that carries the updater. The IODDCatalogueUpdater singleton holds the
 * progress dialog and the in-progress and cancel flags, which many handlers here read and reset.
 * Message subscriptions made while the view is visible report completion, failure, cancel and
 * back-press. Deletion asks for confirmation in a popup, then removes catalogue folders and resets
 * stored settings.
 */
namespace DrateMex.PageModels
{
    using DrateMex.Classes;
    using DrateMex.Classes.IODDDownload;
    using DrateMex.Classes.Messages;
    using DrateMex.Classes.Permission;
    using DrateMex.Models;
    using DrateMex.Pages;
    using DrateMex.Resources.Localization;
    using Plugin.Connectivity;
    using Plugin.Connectivity.Abstractions;
    using Rg.Plugins.Popup.Extensions;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using static DrateMex.Classes.IODDDownload.IODDCatalogueDownloadHelper;

    public class IODDUpdatePageModel : BasePageModel
    {
        #region Private and Constants fields

        public static UrlMaker urlMaker = new UrlMaker();
        /// <summary>
        /// Tap lock shared by the update and delete flows. DisableMultiClick sets it and
        /// TimerElapsed clears it, so while it is true a second tap on either button is ignored.
        /// </summary>
        private bool _lockCommand = false;
        Command _updateIoddCommand;
        Command _importIoddCommand;
        Command _deleteIoddCommand;
        string _lastUpdatedDate;
        bool _importEnabled;
        bool _updateEnabled;
        bool _deleteiodcatalogueEnabled;
        /// <summary>
        /// Assigned the singleton in the constructor. Flags and the dialog set on it here are the
        /// same ones the download helper and the iOS handler see.
        /// </summary>
        IODDCatalogueUpdater _iODDCatalogueUpdater;
        /// <summary>
        /// Filled only in DeleteIoddCatalogue, from the database, just before its fields are reset
        /// and written back.
        /// </summary>
        private AppSettings appSettings;
        /// <summary>
        /// Starts false. It becomes true once an update gets past its checks, or once a delete
        /// finishes.
        /// </summary>
        bool _isLabelVisible = false;

        #endregion Private and Constants fields

        #region Properties

        /// <summary>
        /// Like every property below, the setter returns early when the value is unchanged, so
        /// bindings get no redundant PropertyChanged.
        /// </summary>
        public bool IsLabelVisible
        {
            get { return _isLabelVisible; }
            set
            {
                if (_isLabelVisible == value)
                {
                    return;
                }

                _isLabelVisible = value;
                RaisePropertyChanged("IsLabelVisible");
            }
        }

        /// <summary>
        /// The last updated date.
        /// </summary>
        public string LastUpdatedDate
        {
            get
            {
                return _lastUpdatedDate;
            }

            set
            {
                // Ordinal comparison is exact and culture-free. Setting null over null counts as
                // equal and raises nothing.
                if (string.Equals(_lastUpdatedDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastUpdatedDate = value;
                RaisePropertyChanged("LastUpdatedDate");
            }
        }

        /// <summary>
        /// The Update IODD Command.
        /// </summary>
        public Command UpdateIoddCommand
        {
            get
            {
                return _updateIoddCommand;
            }

            set
            {
                // object.Equals also handles a null field or null value without throwing.
                if (object.Equals(this._updateIoddCommand, value))
                {
                    return;
                }

                this._updateIoddCommand = value;
                this.RaisePropertyChanged("UpdateIoddCommand");
            }
        }

        /// <summary>
        /// The Import IODD Command.
        /// </summary>
        public Command ImportIoddCommand
        {
            get
            {
                return _importIoddCommand;
            }

            set
            {
                if (object.Equals(this._importIoddCommand, value))
                {
                    return;
                }

                this._importIoddCommand = value;
                this.RaisePropertyChanged("ImportIoddCommand");
            }
        }

        /// <summary>
        /// The Delete IODD Command.
        /// </summary>
        public Command DeleteIoddCommand
        {
            get
            {
                return _deleteIoddCommand;
            }

            set
            {
                if (object.Equals(this._deleteIoddCommand, value))
                {
                    return;
                }

                this._deleteIoddCommand = value;
                this.RaisePropertyChanged("DeleteIoddCommand");
            }
        }

        /// <summary>
        /// The update enabled.
        /// </summary>
        public bool UpdateEnabled
        {
            get { return _updateEnabled; }
            set
            {
                if (_updateEnabled == value)
                {
                    return;
                }

                this._updateEnabled = value;
                this.RaisePropertyChanged("UpdateEnabled");
            }
        }

        /// <summary>
        /// The import enabled.
        /// </summary>
        public bool ImportEnabled
        {
            get { return _importEnabled; }
            set
            {
                if (_importEnabled == value)
                {
                    return;
                }

                this._importEnabled = value;
                this.RaisePropertyChanged("ImportEnabled");
            }
        }

        /// <summary>
        /// The Delete iod catalogue enabled.
        /// </summary>
        public bool DeleteIODDCatalogueEnabled
        {
            get { return _deleteiodcatalogueEnabled; }
            set
            {
                if (_deleteiodcatalogueEnabled == value)
                {
                    return;
                }

                this._deleteiodcatalogueEnabled = value;
                this.RaisePropertyChanged("DeleteIODDCatalogueEnabled");
            }
        }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only captures the shared updater. Commands, flags and the first subscription are set up
        /// in Init.
        /// </summary>
        public IODDUpdatePageModel()
        {
            _iODDCatalogueUpdater = IODDCatalogueUpdater.Instance;
        }

        /// <summary>
        /// Blanks the back-button title, builds the three commands and starts with all three
        /// buttons enabled. It also subscribes to failure messages before the view first appears.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this.CurrentPage, "");
            UpdateIoddCommand = new Command(this.UpdateIoddCatalogueCommandExecuted);
            ImportIoddCommand = new Command(this.ImportIodd);
            DeleteIoddCommand = new Command(this.DeleteIoddCataloguePopup);
            UpdateEnabled = true;
            ImportEnabled = true;
            DeleteIODDCatalogueEnabled = true;
            MessagingCenter.Subscribe<DrateMex.Classes.Messages.ShowFailedMessageAndCloseProgressBarMessage>(this, Classes.Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage, ShowFailedMessageAndCloseProgressBarExecuted);
        }

        /// <summary>
        /// Runs through the tap guard, then shows an OK/Cancel confirmation. The deletion itself
        /// happens in DeleteIoddCatalogue when the popup closes. Exceptions are logged with the
        /// class and method name.
        /// </summary>
        private async void DeleteIoddCataloguePopup(object obj)
        {
            try
            {
                if (this.DisableMultiClick())
                    return;
                var popupDialogObject = new zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.DlgDeleteIODDCatalogueMessage,
                    IsCancelAvailable = true,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
                };
                // DeleteIoddCatalogue detaches this handler itself, so one dialog object triggers
                // at most one delete.
                popupDialogObject.PopupPageClosed += DeleteIoddCatalogue;
                var popupPage = new zennetraPopupPage(popupDialogObject);
                await this.CurrentPage.Navigation.PushPopupAsync(popupPage);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        #endregion Constructor

        #region Overrides

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Loads the date text each time the page shows.
            LastUpdatedDate = _iODDCatalogueUpdater.GetLastUpdatedInfo(false);
            // Drops the failure subscription made in Init before subscribing again below, so two
            // registrations for this subscriber and key are not stacked.
            MessagingCenter.Unsubscribe<ShowFailedMessageAndCloseProgressBarMessage>(this, Classes.Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage);
            // subscribing for the cancel button in update IODD pagemodel flow
            MessagingCenter.Subscribe<DrateMex.Classes.Messages.IODDUpdatePageCancelMessage>(this, Classes.Constants.MessagingKeyIODDUpdatePageCancel, OnCancellingIODDUpdate);
            // Every subscription here is undone in ViewIsDisappearing, so messages sent while the
            // page is hidden do not reach these handlers.
            MessagingCenter.Subscribe<IODDUpdatePageBackPressedMessage>(this, Classes.Constants.MessagingKeyIODDUpdatePageBackPressedMessage,
                this.UpdateIODDCatalogueBackPressedReceived);
            MessagingCenter.Subscribe<ShowFailedMessageAndCloseProgressBarMessage>(this, Classes.Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage, ShowFailedMessageAndCloseProgressBarExecuted);
            MessagingCenter.Subscribe<ShowMessageAndCloseProgressMessage>(this, Classes.Constants.MessagingkeyShowMessageAndCloseProgressMessage, ShowMessageAndCloseProgressMessageExecuted);
            MessagingCenter.Subscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Classes.Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage, IODDDownloadCloseProgressUpdateStatusMessageExecuted);
            // Paired with the removal in ViewIsDisappearing. Without that pairing, each
            // reappearance would add another handler.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<DrateMex.Classes.Messages.IODDUpdatePageCancelMessage>(this, Classes.Constants.MessagingKeyIODDUpdatePageCancel);
            MessagingCenter.Unsubscribe<IODDUpdatePageBackPressedMessage>(this, Classes.Constants.MessagingKeyIODDUpdatePageBackPressedMessage);
            MessagingCenter.Unsubscribe<ShowFailedMessageAndCloseProgressBarMessage>(this, Classes.Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage);
            MessagingCenter.Unsubscribe<ShowMessageAndCloseProgressMessage>(this, Classes.Constants.MessagingkeyShowMessageAndCloseProgressMessage);
            MessagingCenter.Unsubscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Classes.Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage);
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
            // The base call comes only after all handlers are detached.
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Acts only when the plugin reports no connection or IsInternetAvailable returns false. It
        /// then closes any progress popup and tells the user to connect, even if no download is
        /// running.
        /// </summary>
        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                CloseProgress();
                await HideWaitPopup().ConfigureAwait(true);
                await ShowMessage(cmnLocalization.pvrResource.DlgConnectInternet, string.Empty);
            }
        }
        #endregion Overrides

        #region Command Executed

        private void ImportIodd()
        {
            this.CoreMethods.PushPageModel<IODDImportPageModel>(true);
        }

        /// <summary>
        /// Disables all three buttons, then checks permission (Android only) and connectivity.
        /// Every early return re-enables the buttons and hides the wait popup, so the page is never
        /// left locked. On success the buttons stay disabled until _progressDialog_Appearing turns
        /// them back on.
        /// </summary>
        private async void UpdateIoddCatalogueCommandExecuted(object obj)
        {
            if (this.DisableMultiClick())
                return;
            UpdateEnabled = false;
            ImportEnabled = false;
            DeleteIODDCatalogueEnabled = false;
            await ShowWaitCursor().ConfigureAwait(true);
            if (Device.RuntimePlatform == "Android")
            {
                PermissionService permissionService = new PermissionService();
                if (!await permissionService.CheckforStoragePermission().ConfigureAwait(true))
                {
                    UpdateEnabled = true;
                    ImportEnabled = true;
                    DeleteIODDCatalogueEnabled = true;
                    await HideWaitPopup().ConfigureAwait(true);
                    return;
                }
            }
            
            // Both checks must pass. A connected network without working internet still counts as
            // offline.
            if (!CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                UpdateEnabled = true;
                ImportEnabled = true;
                DeleteIODDCatalogueEnabled = true;
                await HideWaitPopup().ConfigureAwait(true);
                await ShowMessage(cmnLocalization.pvrResource.DlgConnectInternet, string.Empty);
                return;
            }
                      
            IsLabelVisible = true;
            await HideWaitPopup().ConfigureAwait(true);
            // The download does not start here. It starts when the progress popup raises
            // Appearing.
            OpenProgressBar();
        }

        /// <summary>
        /// Builds a fresh progress page on each update and stores it on the shared updater, so
        /// CloseProgress and the updater reach the same instance.
        /// </summary>
        private async void OpenProgressBar()
        {
            try
            {
                _iODDCatalogueUpdater._progressDialog = new zennetraPopupProgressPage(
                                cmnLocalization.pvrResource.CmnDownloading,
                                cmnLocalization.pvrResource.DlgLoadingIODDCatalogue,
                                cmnLocalization.pvrResource.CmnDlgCancel,
                                cmnLocalization.pvrResource.DlgFetchingDeviceList,
                                "");

                // Cancel goes through _OnCancelButtonClicked, which hides the wait popup before
                // forwarding to the updater.
                _iODDCatalogueUpdater._progressDialog.OnActionButtonClicked += _OnCancelButtonClicked;
                _iODDCatalogueUpdater._progressDialog.Appearing += _progressDialog_Appearing;
                await this.CurrentPage.Navigation.PushPopupAsync(_iODDCatalogueUpdater._progressDialog, true).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "OpenProgressBar");
            }
        }

        private async void _OnCancelButtonClicked(object sender, EventArgs e)
        {
            await HideWaitPopup().ConfigureAwait(true);
            _iODDCatalogueUpdater.OnCancelButtonClicked(sender, e);
        }

        /// <summary>
        /// Appearing can fire more than once for a popup. Checking _isDownloadingInProgress means
        /// only the first appearance starts a download, until CloseProgress clears the flag. The
        /// cancel flag and percentage are reset before each new run.
        /// </summary>
        private async void _progressDialog_Appearing(object sender, EventArgs e)
        {
            if (!_iODDCatalogueUpdater._isDownloadingInProgress)
            {
                /// Download IODDCatalogue fil
                _iODDCatalogueUpdater._isDownloadingInProgress = true;
                _iODDCatalogueUpdater._isDownloadingCancellationRequested = false;
                _iODDCatalogueUpdater.lpercent = 0;
                if (Device.RuntimePlatform == "Android")
                {
                    IODDCatalogueDownloadHelper downloadHelper = new IODDCatalogueDownloadHelper();
                    // On Android this awaits the whole download, so the date refresh and the
                    // re-enabling below happen after it finishes.
                    await downloadHelper.DownloadIODDs(new CancellationTokenSource().Token, _iODDCatalogueUpdater).ConfigureAwait(true);
                    LastUpdatedDate = _iODDCatalogueUpdater.GetLastUpdatedInfo(true);
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the download is handed off through this message, so the buttons below
                    // are re-enabled right away, not after the download.
                    MessagingCenter.Send<StartDownloadingTaskMessage>(new StartDownloadingTaskMessage
                    {
                        iODDCatalogueUpdater = _iODDCatalogueUpdater,
                    }, Classes.Constants.MessagingkeyStartDownloadingTaskMessage);
                }

                // Also reached on other platforms, where nothing is started but the buttons are
                // still restored.
                UpdateEnabled = true;
                ImportEnabled = true;
                DeleteIODDCatalogueEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the main thread. The progress popup always closes, but the completion alert
        /// shows only when no cancel was requested and the stored percentage is exactly 100. A run
        /// that stops at, say, 80 just refreshes the date.
        /// </summary>
        private async void IODDDownloadCloseProgressUpdateStatusMessageExecuted(DrateMex.Classes.Messages.IODDDownloadCloseProgressUpdateStatusMessage sender)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                CloseProgress();
                if (!IODDCatalogueUpdater.Instance._isDownloadingCancellationRequested && IODDCatalogueUpdater.Instance.GetLastUpdatedPercentage() == 100)
                {
                    await HideWaitPopup().ConfigureAwait(true);
                    await Application.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.DlgIODDDownloadCompleted, cmnLocalization.pvrResource.CmnDlgOK).ConfigureAwait(true);
                }

                LastUpdatedDate = _iODDCatalogueUpdater.GetLastUpdatedInfo(true);
            });
        }

        private void ShowMessageAndCloseProgressMessageExecuted(DrateMex.Classes.Messages.ShowMessageAndCloseProgressMessage sender)
        {
            ShowMessageAndCloseProgress(sender.message, "");
        }

        private void ShowFailedMessageAndCloseProgressBarExecuted(DrateMex.Classes.Messages.ShowFailedMessageAndCloseProgressBarMessage sender)
        {
            ShowFailedMessageAndCloseProgressBar();
        }

        /// <summary>
        /// Refreshes the date, then picks the error text: the generic failure message, or the
        /// connect-internet message when offline. A user-requested cancel closes the popups without
        /// showing any message.
        /// </summary>
        private async void ShowFailedMessageAndCloseProgressBar()
        {
            LastUpdatedDate = _iODDCatalogueUpdater.GetLastUpdatedInfo(true);
            var errorMessage = cmnLocalization.pvrResource.DlgIODDDownloadFail;
            if (!CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
                errorMessage = cmnLocalization.pvrResource.DlgConnectInternet;

            if (_iODDCatalogueUpdater._isDownloadingCancellationRequested)
            {
                try
                {
                    CloseProgress();
                    await HideWaitPopup().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, "ShowFailedMessageAndCloseProgressBar");
                }
            }
            else
            {
                ShowMessageAndCloseProgress(errorMessage, "");
            }

        }

        /// <summary>
        /// Does nothing when no progress page was ever created. Otherwise it posts to the main
        /// thread, so the in-progress flag is still set when this method returns. Both cancel
        /// handlers are removed before closing, and removing a handler that was never attached has
        /// no effect.
        /// </summary>
        private void CloseProgress()
        {
            if (_iODDCatalogueUpdater._progressDialog != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing this lets the next popup's Appearing start a new download.
                    _iODDCatalogueUpdater._isDownloadingInProgress = false;
                    _iODDCatalogueUpdater._progressDialog.OnActionButtonClicked -= _iODDCatalogueUpdater.OnCancelButtonClicked;
                    _iODDCatalogueUpdater._progressDialog.OnActionButtonClicked -= _OnCancelButtonClicked;
                    _iODDCatalogueUpdater._progressDialog.Close();
                });
            }
        }

        /// <summary>
        /// Closes the progress popup and hides the wait popup before showing the message, so the
        /// message does not open underneath them.
        /// </summary>
        private async void ShowMessageAndCloseProgress(string title, string text = "")
        {
            try
            {
                CloseProgress();
                await HideWaitPopup().ConfigureAwait(true);
                ShowMessage(title, text);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowMessageAndCloseProgress");
            }
        }
        /// <summary>
        /// A blank or whitespace title shows nothing. A blank text picks the one-argument dialog
        /// constructor. The popup is posted to the main thread, so awaiting this method does not
        /// wait for the popup to appear.
        /// </summary>
        private async Task ShowMessage(string title, string text = "")
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        var popupDialogObject = (string.IsNullOrWhiteSpace(text)) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                        await this.CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(popupDialogObject));
                    }
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowMessage");
            }
        }

        #endregion Command Executed

        #region Other methods
        /// <summary>
        /// Returns true while locked, meaning the caller should drop the tap. Otherwise it locks
        /// and arms a one-shot timer of App.BouncePreventionTime milliseconds. For example, a
        /// delete tap that lands before the timer fires after an update tap is ignored.
        /// </summary>
        private bool DisableMultiClick()
        {
            if (_lockCommand)
                return true;

            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false tells Device.StartTimer not to repeat.
            return false;
        }

        /// <summary>
        /// Closes the popups before asking the updater to cancel, so leaving the page does not
        /// leave a progress popup open.
        /// </summary>
        private async void UpdateIODDCatalogueBackPressedReceived(DrateMex.Classes.Messages.IODDUpdatePageBackPressedMessage obj)
        {
            CloseProgress();
            await HideWaitPopup().ConfigureAwait(true);
            _iODDCatalogueUpdater.CancelDownloading();
        }

        /// <summary>
        /// Runs when the confirmation closes. It returns at once unless OK was chosen, and a tap
        /// inside the lock window is also dropped. The remaining steps mirror the update flow:
        /// disable the buttons, check permission on Android, delete the folders, reset the
        /// settings, then re-enable and confirm.
        /// </summary>
        private async void DeleteIoddCatalogue(object sender, EventArgs e)
        {
            zennetraDialogObject pdo = sender as zennetraDialogObject;
            pdo.PopupPageClosed -= DeleteIoddCatalogue;

            if (!pdo.PosResult)
                return;
            if (this.DisableMultiClick())
                return;

            UpdateEnabled = false;
            ImportEnabled = false;
            DeleteIODDCatalogueEnabled = false;
            await ShowWaitCursor().ConfigureAwait(true);
            if (Device.RuntimePlatform == "Android")
            {
                PermissionService permissionService = new PermissionService();
                if (!await permissionService.CheckforStoragePermission().ConfigureAwait(true))
                {
                    UpdateEnabled = true;
                    ImportEnabled = true;
                    DeleteIODDCatalogueEnabled = true;
                    await HideWaitPopup().ConfigureAwait(true);
                    return;
                }
            }

            // The catalogue and zip folders are removed only when the QuickLook folder exists.
            // Otherwise nothing on disk is touched, but the settings are still reset.
            if (new DirectoryInfo(App.DirectoryService.zennetraQuickLookPath()).Exists)
            {
                DirectoryInfo destinationDirectoryInfo = new DirectoryInfo(App.IODDCataloguePath);
                if (destinationDirectoryInfo.Exists)
                {
                    // true deletes the folder's contents recursively, not just an empty folder.
                    destinationDirectoryInfo.Delete(true);
                }

                DirectoryInfo zipDirectoryInfo = new DirectoryInfo(App.DirectoryService.zipLocationPath());
                if (zipDirectoryInfo.Exists)
                {
                    zipDirectoryInfo.Delete(true);
                }
            }

            // If no settings row is found, the field resets are skipped and appSettings is written
            // back as it was returned.
            appSettings = App.Database.GetAppSettings();
            if (appSettings != null)
            {
                appSettings.SuccessfulDownloadPercent = 0;
                // Stored as two-digit day, two-digit month and four-digit year, the same format
                // used for the label below.
                appSettings.LastIODDUpdateDate = DateTime.Now.ToString("dd-MM-yyyy");
                appSettings.LastWLANConnectionName = string.Empty;
            }

            await App.Database.SetAppSettings(appSettings);
            IsLabelVisible = true;
            LastUpdatedDate = DateTime.Now.ToString("dd-MM-yyyy");
            // Removes the stored download-progress entry, so later reads start from an empty
            // state.
            ExtensionMethodHelper.RemoveKeyFromApplicationProperties("IoddSuccessfulDownloadInfo");
            UpdateEnabled = true;
            ImportEnabled = true;
            DeleteIODDCatalogueEnabled = true;
            await HideWaitPopup().ConfigureAwait(true);
            await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.CmnDeleteIODDConfirmationMessage);
        }

        /// <summary>
        /// Restores the text from the updater's LastUpdatedDate field, not from GetLastUpdatedInfo.
        /// </summary>
        private void OnCancellingIODDUpdate(DrateMex.Classes.Messages.IODDUpdatePageCancelMessage arg1)
        {
            LastUpdatedDate = _iODDCatalogueUpdater.LastUpdatedDate;
        }

        
        #endregion Other methods
    }
}
