/*
 * Drives the recorded-data screen, whose commands either download recorded data from the connected
 * plug or clear the plug's event log. Both paths are debounced by DisableMultiClick, first read
 * the plug's recording state through PlugCommandApi on a background thread, and stop with a dialog
 * while the plug is recording. Loading checks storage permission on Android and runs
 * FetchingRecordedDataHelper there, while on iOS it only sends a start message. ViewIsAppearing
 * and ViewIsDisappearing attach and detach the Bluetooth disconnection handlers in pairs, and the
 * disconnection popups return navigation to the root. The drawer commands close the right-side
 * drawer and push other page models.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Classes.Messages;
using DrateMex.Classes.Permission;
using DrateMex.Classes.RecordingClasses;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using PlugCommandApi;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Enums;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    public class RecordingDataPageModel : BasePageModel
    {
        #region declaration

        /// <summary>
        /// Set while the Bluetooth-disconnected popup is open so repeated messages do not stack
        /// popups; cleared when that popup closes.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        /// <summary>
        /// ViewIsDisappearing detaches the progress handler from this parser when it is set.
        /// </summary>
        private BtPlugFileParser _btPlugFileParser;
        /// <summary>
        /// Debounce flag owned by DisableMultiClick and cleared by TimerElapsed.
        /// </summary>
        private bool _lockCommand;

        /// <summary>
        /// Static, so it is shared by every instance; progress updates are skipped while it is
        /// null.
        /// </summary>
        private static Pages.zennetraPopupProgressPage _progressDialog;
        private static double _loadPercent;

        Command _loadPlugFileCommand;
        public Command LoadPlugFileCommand
        {
            get => _loadPlugFileCommand;
            set
            {
                if (Equals(_loadPlugFileCommand, value))
                    return;
                _loadPlugFileCommand = value;
                RaisePropertyChanged(nameof(LoadPlugFileCommand));
            }
        }

        Command _clearPlugFileCommand;
        public Command ClearPlugFileCommand
        {
            get => _clearPlugFileCommand;
            set
            {
                if (Equals(_clearPlugFileCommand, value))
                    return;
                _clearPlugFileCommand = value;
                RaisePropertyChanged(nameof(ClearPlugFileCommand));
            }
        }

        bool _loadPlugFileEnabled;
        public bool LoadPlugFileEnabled
        {
            get => _loadPlugFileEnabled;
            set
            {
                if (_loadPlugFileEnabled == value)
                    return;
                _loadPlugFileEnabled = value;
                RaisePropertyChanged(nameof(LoadPlugFileEnabled));
            }
        }

        bool _clearPlugFileEnabled;
        public bool ClearPlugFileEnabled
        {
            get => _clearPlugFileEnabled;
            set
            {
                if (_clearPlugFileEnabled == value)
                    return;
                _clearPlugFileEnabled = value;
                RaisePropertyChanged(nameof(ClearPlugFileEnabled));
            }
        }

        string _plugName;
        public string PlugName
        {
            get => _plugName;
            set
            {
                if (string.Equals(_plugName, value, StringComparison.Ordinal))
                    return;
                _plugName = value;
                RaisePropertyChanged(nameof(PlugName));
            }
        }

        public static double progressPerSector = 0;

        Pages.IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        public Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get => _iRightSideMasterDetailPage;
            set
            {
                if (Equals(_iRightSideMasterDetailPage, value))
                    return;
                _iRightSideMasterDetailPage = value;
                // CloseDrawerMenuCommand calls into this page, so bindings are told to re-read the
                // command as well.
                RaisePropertyChanged(nameof(CloseDrawerMenuCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }
        #endregion

        #region commands 
        /// <summary>
        /// Each getter returns a new Command instance on every read.
        /// </summary>
        public ICommand CloseDrawerMenuCommand => new Command(CloseDrawerMenu);
        public ICommand OnAdapterInfoSelectedCommand => new Command(NavigateToAdapterInfo);
        public ICommand OnRecordingSelectedCommand => new Command(NavigateToRecordingSettings);
        public ICommand OnDeviceInfoSelectedCommand => new Command(NavigateToDeviceInfo);
        public ICommand OnDisconnectClickedCommand => new Command(OnDisconnectClicked);
        public ICommand OnCockPitScreenSelectedCommand => new Command(OnCockPitScreenSelected);

        #endregion

        #region constructor

        public RecordingDataPageModel()
        {
            LoadPlugFileCommand = new Command(LoadPlugFileCommandExecuted);
            ClearPlugFileCommand = new Command(ClearPlugFileCommandExecuted);

            LoadPlugFileEnabled = true;
            ClearPlugFileEnabled = true;
            // Read once at construction; later changes to the selected connection are not
            // reflected here.
            PlugName = App.CommonStates.SelectedConnectionFullPlugName;
        }
        #endregion

        #region methods

        public override void Init(object initData)
        {
            base.Init(initData);
            //to trim back button navigationPage title
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Must stay paired with the removal in ViewIsDisappearing; appearing twice without
            // disappearing would attach the handler twice.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            //for android whenever we are back from fetch and display page we need to unsubscribe the main onBackButtonPressed event handler so we sub the back button pressed message here
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected", BluetoothDisconnectionMessageReceived);
            // The key is the message type's name, so senders must use the same string for this
            // subscription to fire.
            MessagingCenter.Subscribe<PlugFilePageBackPressedMessage>(this, nameof(PlugFilePageBackPressedMessage), PlugFilePageBackPressedMessageReceived);
            

            // Marks this screen's entry as selected in the slide menu each time the page appears.
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.DlgRecordedData);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            //unsubscribe the event handler
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected");
            MessagingCenter.Unsubscribe<PlugFilePageBackPressedMessage>(this, nameof(PlugFilePageBackPressedMessage));
            //unsubscribe the parser event handlers
            if (_btPlugFileParser != null)
                _btPlugFileParser.LoadingFileProgressChanged -= LoadingFileProgressChanged;
        }

        /// <summary>
        /// This method is executed when a reset command is sent
        /// </summary>
        /// <param name="obj"></param>
        private void ClearPlugFileCommandExecuted(object obj)
        {
            // ResetPlugFile is async void, so this returns before the reset finishes; the debounce
            // covers only the click window.
            if (DisableMultiClick()) return;
            ResetPlugFile();
        }

        /// <summary>
        /// Written by both the reset and load flows from a background thread; it is only updated
        /// when a response arrives, otherwise the last value read is kept.
        /// </summary>
        PlugRecordingParametersEnum _currentPlugRecordingState;

        /// <summary>
        /// This method reset the plug file
        /// <see cref="CommandResponseEventArgs"/>
        /// </summary>
        private async void ResetPlugFile()
        {
            try
            {
                //show the please wait cursor
                await ShowWaitCursor().ConfigureAwait(true);

                // SendCommand is called inside Task.Run so the exchange with the plug runs off the
                // UI thread; ConfigureAwait(true) resumes on the captured context for the UI calls
                // that follow.
                await Task.Run(() =>
                {
                    var response = PlugCommandApi.PlugCommandApi.GetInstance()
                        .SendCommand(
                            BtPlugCommandEnum.Btc_getStartStopRecording);

                    if (response != null)
                    {
                        _currentPlugRecordingState = (PlugRecordingParametersEnum)response.Content;
                        string message = $"Plug recording state GetStartStopRecording : {_currentPlugRecordingState}";
                        message.WriteCustomLogsToConsole(nameof(ResetPlugFile));
                    }
                }).ConfigureAwait(true);
                // While the plug is recording, the wait indicator is hidden and the reset is
                // refused; no reset command is sent.
                if (_currentPlugRecordingState == PlugRecordingParametersEnum.Recording)
                {
                    //hide the wait indicator
                    await HideWaitPopup().ConfigureAwait(true);
                    await ShowMessageDialog(cmnLocalization.pvrResource.TxtRecordingInProgress)
                        .ConfigureAwait(true);
                    return;
                }

                // Waits one second between the state query and the reset command.
                await Task.Delay(1000).ConfigureAwait(true);

                CommandResponseEventArgs resetResponse = null;
                await Task.Run(() =>
                {
                    resetResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(
                        BtPlugCommandEnum.Btc_resetPlugEventLog);
                }).ConfigureAwait(true);

                await HideWaitPopup().ConfigureAwait(true);
                // A null response and a response with HasError both show the write-failure dialog;
                // only an error-free response reports the log as cleared.
                await ShowMessageDialog(resetResponse != null && !resetResponse.HasError ? cmnLocalization.pvrResource.DlgPlugFileCleared : cmnLocalization.pvrResource.DlgWriteToDeviceFailure)
                    .ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Hides the wait indicator on failure as well, so it does not stay on screen after
                // an exception.
                await HideWaitPopup().ConfigureAwait(true);
                e.WriteExceptionToConsole(false, nameof(ResetPlugFile));
            }
        }

        /// <summary>
        /// Awaiting this does not wait for the popup: the push is queued to the main thread and the
        /// method completes at once. Blank or null messages show nothing.
        /// </summary>
        private async Task ShowMessageDialog(string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(message))
                    return;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var dialogObj = new Pages.zennetraDialogObject(message);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(
                        new Pages.zennetraPopupPage(dialogObj), true).ConfigureAwait(true);
                });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(ShowMessageDialog));
            }
        }

        /// <summary>
        /// Raised by the file parser, possibly off the UI thread, so dialog updates are marshalled
        /// to the main thread.
        /// </summary>
        private void LoadingFileProgressChanged(object sender, FileLoadingInfo e)
        {
            try
            {
                if (e != null && _progressDialog != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _progressDialog.SetProgress(e.ProgressPercentage, -1, -1);
                        // A blank message keeps the previous title, so only the percentage
                        // changes.
                        if (!string.IsNullOrWhiteSpace(e.ProgressMessage))
                        {
                            _progressDialog.ProgressBarTitle = e.ProgressMessage;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        /// <summary>
        /// This method is executed when a load command is sent.
        /// </summary>
        private async void LoadPlugFileCommandExecuted()
        {
            try
            {
                if (DisableMultiClick()) return;

                // On Android a denied storage permission ends the load without any message.
                if (Device.RuntimePlatform == Device.Android)
                {
                    PermissionService permissionService = new PermissionService();
                    // Calling external storage permission
                    var permission = await permissionService.CheckforStoragePermission().ConfigureAwait(true);
                    if (!permission)
                    {
                        return;
                    }
                }

                await Task.Run(() =>
                {
                    var response = PlugCommandApi.PlugCommandApi.GetInstance()
                        .SendCommand(
                            BtPlugCommandEnum.Btc_getStartStopRecording);

                    if (response != null)
                    {
                        _currentPlugRecordingState = (PlugRecordingParametersEnum)response.Content;
                        string message = $"Plug recording state GetStartStopRecording : {_currentPlugRecordingState}";
                        message.WriteCustomLogsToConsole(nameof(LoadPlugFileCommandExecuted));
                    }
                }).ConfigureAwait(true);

                // Unlike the reset flow, no wait indicator is shown here, so the dialog is the
                // only feedback.
                if (_currentPlugRecordingState == PlugRecordingParametersEnum.Recording)
                {
                    await ShowMessageDialog(cmnLocalization.pvrResource.TxtRecordingInProgress)
                        .ConfigureAwait(true);
                    return;
                }

                // Same one-second pause as in the reset flow before the data transfer starts.
                await Task.Delay(1000).ConfigureAwait(true);

                if (Device.RuntimePlatform == Device.Android)
                {
                    var fetchingRecordedDataHelper = new FetchingRecordedDataHelper();

                    // The async lambda is awaited through Task.Run, so this method resumes only
                    // after the download and decompression finish.
                    await Task.Run(async () =>
                    {
                        // download the recorded zip data from th plug
                        await fetchingRecordedDataHelper.DownloadAndDecompressRecordedData(new CancellationTokenSource().Token)
                            .ConfigureAwait(true);

                    }).ConfigureAwait(true);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the work happens in whoever subscribes to this message key; this
                    // method returns right after sending. Platforms other than Android and iOS do
                    // nothing after the delay.
                    MessagingCenter.Send(new StartDownloadAndFetchRecordedDataMessage(),
                        Classes.Constants.MessagingKeyStartDownloadAndFetchRecordedDataMessage);
                }

            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(true,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        /// <summary>
        /// This method is to prevent multiple clicks on a button
        /// </summary>
        /// <returns>boolean</returns>
        [SuppressMessage("Design", "SCS0005:Weak random number generator."), SuppressMessage("Major Code Smell", "S3776:Property `_lockCommand` is reset by method `TimerElapsed`")]
        private bool DisableMultiClick()
        {
            // Returns true while locked, so callers return without acting. Example: with
            // App.BouncePreventionTime at 500, taps within 500 ms of an accepted tap are ignored.
            if (_lockCommand)
                return true;

            _lockCommand = true;
            // TimeSpan takes milliseconds as its last argument, so the lock lasts
            // App.BouncePreventionTime milliseconds.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false stops Device.StartTimer from repeating, so each lock is released
            // exactly once.
            return false;
        }

        private async void PlugFilePageBackPressedMessageReceived(PlugFilePageBackPressedMessage obj)
        {
            try
            {
                // Popups are dismissed before any navigation so none are left above the root page.
                await this.PopAllPopupAsync(true);
                if (StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated)
                {
                    // The flag is cleared before navigating, so a disconnection leads back to the
                    // root only once.
                    StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                    await CurrentPage.Navigation.PopToRootAsync();                    
                }

                // to cancel all background tasks
                if (FetchingRecordedDataHelper.cancellationTokenSource != null)
                {
                    // Cancels the helper's shared static token source when one exists, stopping
                    // background fetch work that observes it.
                    FetchingRecordedDataHelper.cancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(PlugFilePageBackPressedMessageReceived));
            }
        }

        /// <summary>
        /// This method subscribes to the BluetoothDisconnectionMessageReceived to show the popup and clear the logs
        /// </summary>
        /// <param name="obj">BluetoothDisconnectionMessage</param>
        /// <see cref="BluetoothDisconnectionMessage"/>
        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            try
            {
                if (_bluetoothDisconnectionPopupShown)
                    return;
                //make _bluetoothDisconnectionPopupShown as true to avoid multiple popup of same type
                _bluetoothDisconnectionPopupShown = true;
                // Dismisses other popups so the disconnection notice is the only one on screen.
                await this.PopAllPopupAsync(true);
                var dialogObj = new Pages.zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
                };
                // Removed again in the closed handler once the popup is dismissed.
                dialogObj.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
                await CurrentPage.Navigation.PushPopupAsync(new Pages.zennetraPopupPage(dialogObj), true);
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(true,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        /// <summary>
        /// This method will handle the popup button pressed events from the user.
        /// </summary>
        /// <param name="sender">null</param>
        /// <param name="e">null</param>
        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                //as soon as user navigates back on popup page make _bluetoothDisconnectionPopupShown as false to allow popup again
                _bluetoothDisconnectionPopupShown = false;
                // Both flags are reset before the sender check, so they clear even when the sender
                // is not a dialog object; in that case the method returns without unsubscribing or
                // navigating.
                StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                var dialog = sender as Pages.zennetraDialogObject;
                if (dialog is null)
                    return;
                dialog.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
                await CurrentPage.Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }




        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            // The event arguments are not used; every disconnect event goes to the same popup.
            await ShowDisconnectionPopup();
        }

        public async void OnDisconnectClicked()
        {
            var dialogObj = new Pages.zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // DisconnectPopupPageClosed removes this handler when the dialog closes.
            dialogObj.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialogObj), true)
                .ConfigureAwait(true);
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                // The drawer closes whichever button the user pressed.
                CloseDrawerMenu(null);

                //cast object to page
                var dialog = sender as Pages.zennetraDialogObject;
                if (dialog != null) dialog.PopupPageClosed -= DisconnectPopupPageClosed;

                //if popup action is cancel return
                if (!dialog.PosResult)
                    return;

                // Disconnecting and navigating happen only when no connection is selected or the
                // connection is BLE; for other adapter types a confirmed dialog changes nothing
                // further here.
                if (App.CommonStates.SelectedConnection == null || App.CommonStates.SelectedConnection.AdapterType == PlugType.Ble)
                {
                    if (App.CommonStates.SelectedConnection != null)
                    {
                        await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
                    }

                    NavigateToSpecificPage(CurrentPage, 1);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        public void CloseDrawerMenu(object obj)
        {
            // Precondition: IRightSideMasterDetailPage must be set; otherwise this throws, and so
            // do all the navigation commands that call it first.
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        public async void OnCockPitScreenSelected()
        {
            CloseDrawerMenu(null);
            // Removes any cockpit page already in the navigation stack before pushing a new one,
            // so only the newest remains.
            CoreMethods.RemoveFromNavigation<CockpitCarouselPageModel>();
            await CoreMethods.PushPageModel<CockpitCarouselPageModel>();
        }

        public async void NavigateToDeviceInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<InlineDeviceInfoPageModel>();
        }

        public async void NavigateToRecordingSettings()
        {
            try
            {
                CloseDrawerMenu(null);

                // Pushes the settings page only when CheckforIODDFileDownload returns true.
                if (await CheckforIODDFileDownload())
                {
                    await CoreMethods.PushPageModel<RecordingSettingsPageModel>();
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false,
                    $"{GetType().Name} - {MethodBase.GetCurrentMethod().Name}");
            }
        }

        public async void NavigateToAdapterInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<AdapterInfoPageModel>();
        }

        public void OnBackButtonPressed()
        {
            // Back navigation goes through NavigateToSpecificPage rather than a plain pop.
            NavigateToSpecificPage(CurrentPage, 2);
        }
        #endregion
    }
}
