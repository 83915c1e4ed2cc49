/*
 * Backs a page that lets the user download recorded data from a connected Bluetooth plug or erase
 * the plug's stored data. Both buttons pass through a timer-based debounce. Erasing shows a wait
 * popup, sends the erase command on a background task, then hides the popup and reports success or
 * failure in a dialog on the main thread. Loading checks storage permission on Android, then runs
 * the download helper there, or sends a messaging-center message on iOS. While the view is visible
 * it listens for Bluetooth-disconnection and back-press messages, which close popups, cancel a
 * running download and can return to the root page.
 */
using System;
using System.Threading;
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Classes.Messages;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using PlugCommandApi;
using Plugin.Permissions.Abstractions;
using TimeSpan=System.TimeSpan;
using System.Threading.Tasks;
using DrateMex.Classes.RecordingClasses;
using Newtonsoft.Json;
using DrateMex.Models;
using PlugCommandApi.Classes.BTPlug;
using Plugin.Permissions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace DrateMex.PageModels
{
    public class PlugFileOpsPageModel : BasePageModel
    {
        /// <summary>
        /// Keeps repeated disconnection messages from stacking dialogs; set when the dialog is
        /// pushed and cleared when it closes.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        private string _sniffedStorage = "";

        /// <summary>
        /// Per-instance parser used to decompress the header in DecodeStoredDataInfo; its progress
        /// event is unhooked when the view disappears.
        /// </summary>
        private BtPlugFileParser _btPlugFileParser = new BtPlugFileParser();
        private byte _tempData;
        private byte[] _pageData;
        private ushort _receivedPageNr;
        private ushort _nrBytesInPage;
        private uint _receivedNrBytesOverall;
        private uint _receivedBytes;
        private ushort _receivedPageCRC;

        /// <summary>
        /// The wait popup currently shown, or null; ShowWaitCursor pushes one only when this is
        /// null, and HideWaitPopup resets it after removal.
        /// </summary>
        zennetraPopupWaitPage _wait;
        /// <summary>
        /// True while the debounce window opened by DisableMultiClick is running; TimerElapsed
        /// clears it.
        /// </summary>
        private bool _lockCommand;
        /// <summary>
        /// Static, so it is shared by every instance of this page model; progress updates are
        /// applied only while it is non-null.
        /// </summary>
        private static zennetraPopupProgressPage _progressDialog;
        private static double _loadPercent;

        #region -- Public properties --

        private Command loadPlugFileCommand;

        public Command LoadPlugFileCommand
        {
            get => loadPlugFileCommand;
            set
            {
                // Skips the change notification when the same command object is assigned again.
                if (Equals(loadPlugFileCommand, value)) return;
                loadPlugFileCommand = value;
                RaisePropertyChanged("LoadPlugFileCommand");
            }
        }

        private Command clearPlugFileCommand;

        public Command ClearPlugFileCommand
        {
            get => clearPlugFileCommand;
            set
            {
                if (Equals(clearPlugFileCommand, value)) return;
                clearPlugFileCommand = value;
                RaisePropertyChanged("ClearPlugFileCommand");
            }
        }

        private bool _loadPlugFileEnabled;

        public bool LoadPlugFileEnabled
        {
            get => _loadPlugFileEnabled;
            set
            {
                if (_loadPlugFileEnabled == value) return;
                _loadPlugFileEnabled = value;
                RaisePropertyChanged("LoadPlugFileEnabled");
            }
        }

        private bool _clearPlugFileEnabled;

        public bool ClearPlugFileEnabled
        {
            get => _clearPlugFileEnabled;
            set
            {
                if (_clearPlugFileEnabled == value) return;
                _clearPlugFileEnabled = value;
                RaisePropertyChanged("ClearPlugFileEnabled");
            }
        }

        private string _plugName;
        public string PlugName
        {
            get => _plugName;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new name
                // and raises a notification.
                if (string.Equals(_plugName, value, StringComparison.Ordinal)) return;
                _plugName = value;
                RaisePropertyChanged("PlugName");
            }
        }

        public static double progressPerSector;
        private static StorageState _storageState;

        /// <summary>
        /// Wires both commands and enables both buttons; the plug name is read from shared app
        /// state once, at construction.
        /// </summary>
        public PlugFileOpsPageModel()
        {
            LoadPlugFileCommand = new Command(LoadPlugFileCommandExecuted);
            ClearPlugFileCommand = new Command(ClearPlugFileCommandExecuted);
            LoadPlugFileEnabled = true;
            ClearPlugFileEnabled = true;
            PlugName = App.CommonStates.SelectedConnectionFullPlugName;
        }

        #endregion

        #region -- Private properties --

        private void ClearPlugFileCommandExecuted(object obj)
        {
            // A click inside the debounce window is dropped; otherwise the erase starts at once,
            // with no confirmation step.
            if (DisableMultiClick()) return;
            ResetPlugFile();
        }

        /// <summary>
        /// Erases only when the shared stored-data status says the plug has data, and picks the
        /// dialog text to match: the cleared message then, the no-file message otherwise.
        /// </summary>
        private void ValidateToClearPlugFile()
        {
            string text = cmnLocalization.pvrResource.DlgPlugFileCleared;

            if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.PlugHasData)
            {
                ResetPlugFile();
            }
            else
            {
                text = cmnLocalization.pvrResource.DlgNoFileAvailable;
            }

            var dialogObject = new zennetraDialogObject("", text, cmnLocalization.pvrResource.CmnDlgOK);
            dialogObject.IsCancelAvailable = false;
            dialogObject.IsPosButtonIsDefault = true;
            // Popup navigation has to run on the UI thread; once the user presses OK, every open
            // popup, this dialog included, is removed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject), true);
                await dialogObject.WaitForUserInput();
                if (dialogObject.PosResult)
                {
                    await this.PopAllPopupAsync(true); ;
                }
            });
        }

        /// <summary>
        /// Shows the wait popup, then sends the erase command on a thread-pool task so the
        /// synchronous SendCommand call stays off the UI thread; the response handler hides the
        /// popup and reports the outcome.
        /// </summary>
        private void ResetPlugFile()
        {
            try
            {
                ShowWaitCursor();
                Task.Run(() =>
                {
                    try
                    {
                        var response = PlugCommandApi.PlugCommandApi.GetInstance()
                            .SendCommand(PlugCommandApi.Enums.BtPlugCommandEnum.APP_CMD_PLUG_ERASE, 0);
                        // Runs on the background task; the handler posts its own UI work to the
                        // main thread.
                        ResetPlugFileCommandResponseReceived(response);
                    }
                    catch (Exception ex)
                    {
                        // The wait popup is removed even when the command throws, so the page is
                        // not left blocked.
                        HideWaitPopup();
                        ExtensionMethodHelper.WriteExceptionToConsole(ex, false,
                            "ResetPlugFile");
                    }
                });
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the task are handled by the inner catch, so this one
                // only sees failures while showing the wait popup or starting the task.
                HideWaitPopup();
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "ResetPlugFile");
            }
        }

        private void ResetPlugFileCommandResponseReceived(CommandResponseEventArgs response)
        {
            HideWaitPopup();

            try
            {
                // A null response and a response flagged with an error both count as a failed
                // write.
                string message = response != null && !response.HasError ? cmnLocalization.pvrResource.DlgPlugFileCleared : cmnLocalization.pvrResource.DlgWriteToDeviceFailure;

                var dialogObject = new zennetraDialogObject("", message, cmnLocalization.pvrResource.CmnDlgOK);
                dialogObject.IsCancelAvailable = false;
                dialogObject.IsPosButtonIsDefault = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject), true);
                    await dialogObject.WaitForUserInput();
                    if (dialogObject.PosResult)
                    {
                        await this.PopAllPopupAsync(true);
                    }
                });
            }
            catch (Exception e)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "ResetPlugFileCommandResponseReceived");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Blanks the back-button title shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
        }
        
         protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Removes the subscriptions made in ViewIsAppearing under the same keys, so messages
            // are ignored while the page is hidden and later appearances do not add duplicate
            // handlers.
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected");
            MessagingCenter.Unsubscribe<PlugFilePageBackPressedMessage>(this, "PlugFilePageBackPressedMessage");
            if (_btPlugFileParser != null)
            {
                _btPlugFileParser.LoadingFileProgressChanged -=
                    LoadingFileProgressChanged;
            }
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Progress can be reported off the UI thread, so the update is posted to the main thread;
        /// the other two SetProgress arguments are passed as -1.
        /// </summary>
        private void LoadingFileProgressChanged(object sender, FileLoadingInfo e)
        {
            if (e != null && _progressDialog != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _progressDialog.SetProgress(e.ProgressPercentage, -1, -1);
                    // A blank progress message keeps the previous title.
                    if (!string.IsNullOrWhiteSpace(e.ProgressMessage))
                    {
                        _progressDialog.ProgressBarTitle = e.ProgressMessage;
                    }
                });
            }
        }

        #endregion


        #region -- Command declarations --

        /// <summary>
        /// The permission check runs before the debounce, so a click inside the debounce window can
        /// still prompt for storage permission.
        /// </summary>
        private async void LoadPlugFileCommandExecuted()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                PermissionStatus StoragePermissionStatus =
                    await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (StoragePermissionStatus != PermissionStatus.Granted)
                {
                    var dictionary = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    // If the request result has no storage entry, the earlier status is kept and
                    // the denial message is shown.
                    if (dictionary.ContainsKey(Permission.Storage))
                    {
                        StoragePermissionStatus = dictionary[Permission.Storage];
                    }
                }

                if (StoragePermissionStatus != PermissionStatus.Granted)
                {
                    await ShowMessage(cmnLocalization.pvrResource.DlgStorageAccessDeniedForExport);
                    return;
                }
            }

            if (DisableMultiClick()) return;

            // On Android the download and decompression are awaited on a thread-pool task; the
            // token comes from a new source that this method never cancels, while back presses
            // cancel FetchingRecordedDataHelper.cancellationTokenSource instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                FetchingRecordedDataHelper fetchingRecordedDataHelper = new FetchingRecordedDataHelper();
                await Task.Run(async () =>
                {
                    await fetchingRecordedDataHelper.DownloadAndDecompressRecordedData(new CancellationTokenSource().Token);
                });
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the work is handed off by message to whatever subscribes on that key.
                MessagingCenter.Send(new StartDownloadAndFetchRecordedDataMessage(), Constants.MessagingKeyStartDownloadAndFetchRecordedDataMessage);
            }
        }

        /// <summary>
        /// Shows nothing when the title is blank; a blank text selects the title-only dialog
        /// constructor.
        /// </summary>
        private async Task ShowMessage(string title, string text = "")
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    zennetraDialogObject d = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(d), true);
                }
            }
            catch (Exception e)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(e, false, "ShowMessage");
            }
        }

        /// <summary>
        /// Returns true when a click should be ignored. The first call locks and starts a one-shot
        /// timer of App.BouncePreventionTime milliseconds; with 500, a second click 200 ms later is
        /// rejected, and one at 600 ms goes through.
        /// </summary>
        private bool DisableMultiClick()
        {
            if (_lockCommand) return true;
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false tells Device.StartTimer not to fire again.
            return false;
        }

        /// <summary>
        /// Closes popups first, returns to the root page only if a Bluetooth disconnection was
        /// flagged, clearing the flag so this happens once, and finally cancels any download
        /// running under the helper's shared cancellation source.
        /// </summary>
        private async void PlugFilePageBackPressedMessageReceived(PlugFilePageBackPressedMessage obj)
        {
            try
            {
                await this.PopAllPopupAsync(true);

                if (StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated) 
                {
                    StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                    await CurrentPage.Navigation.PopToRootAsync();
                }
                if (FetchingRecordedDataHelper.cancellationTokenSource != null)
                {
                    FetchingRecordedDataHelper.cancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "PlugFilePageBackPressedMessageReceived");
            }
        }

        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            // Further disconnection messages are ignored while the dialog is open; the page
            // returns to root only after the user closes it.
            if (_bluetoothDisconnectionPopupShown) return;
            _bluetoothDisconnectionPopupShown = true;
            await this.PopAllPopupAsync(true);

            var dialogObject = new zennetraDialogObject()
            {
                Caption = cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
            };
            dialogObject.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject), true);
        }

        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            // Both flags are reset before the sender check, so a later disconnection can show a
            // dialog again even if the sender has an unexpected type.
            _bluetoothDisconnectionPopupShown = false;
            StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
            var o = sender as zennetraDialogObject;
            if (o == null) return;
            // Detaches itself so this handler does not run again for the same dialog object.
            o.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
            await CurrentPage.Navigation.PopToRootAsync();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Subscribed on every appearance and removed on every disappearance, keeping exactly
            // one handler per key while visible.
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected", BluetoothDisconnectionMessageReceived);
            MessagingCenter.Subscribe<PlugFilePageBackPressedMessage>(this, "PlugFilePageBackPressedMessage", PlugFilePageBackPressedMessageReceived);
        }

        #endregion

        #region -- Clear Plug file methods --

        /// <summary>
        /// Parses a JSON reply whose data value converts to bytes. Byte 0 is the status; when it
        /// reports data, bytes 1-4 are a big-endian data size and bytes 5-6 a big-endian sector
        /// count, and the header is then decompressed from the same bytes. Example: bytes 1-4 of 00
        /// 01 02 03 give 0x00010203 = 66051, and bytes 5-6 of 00 10 give 16 sectors.
        /// </summary>
        public CommandResponseEventArgs DecodeStoredDataInfo(string jsonResponse)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(jsonResponse))
                {
                    jsonResponse.WriteCustomLogsToConsole("DecodeStoredDataInfo");
                }
                var jsonData = JsonConvert.DeserializeObject<JsonResponse>(jsonResponse);
                // Deserializing a JSON null literal yields null here, which becomes a null result.
                if (jsonData == null)
                    return null;
                byte[] dataBytes = jsonData.data.value.ToByteArray();
                // The status is set even when there is no data, so later checks such as
                // ValidateToClearPlugFile see the fresh value.
                BtPlugFileParser.StoredDataInfoInstance.Status = (PlugRecordingParametersEnum)dataBytes[0];
                if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.PlugHasData)
                {
                    BtPlugFileParser.StoredDataInfoInstance.DataSize = (UInt32)((dataBytes[1] << 24) + (dataBytes[2] << 16) + (dataBytes[3] << 8) + dataBytes[4]);
                    BtPlugFileParser.StoredDataInfoInstance.SectorCount = (UInt16)((dataBytes[5] << 8) + dataBytes[6]);
                    _btPlugFileParser.DecompressHeader(dataBytes);
                }

                // Returns the parser's shared HeaderData whatever the status, tagged as header
                // content.
                return new CommandResponseEventArgs()
                {
                    Content = BtPlugFileParser.HeaderData,
                    ContentType = PlugCommandApi.Enums.EventContentType.Header
                };
            }
            catch (Exception e)
            {
                // Any exception, including malformed JSON or too few bytes for the indices above,
                // is logged and turns into a null return.
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "DecodeStoredDataInfo");
            }

            return null;
        }
        #endregion

        /// <summary>
        /// async void, so callers carry on before the push finishes; _wait is set before the push,
        /// so a second call made meanwhile does not push another popup.
        /// </summary>
        private async void ShowWaitCursor()
        {
            try
            {
                if (_wait == null)
                {
                    _wait = new zennetraPopupWaitPage();
                    await PopupNavigation.Instance.PushAsync(_wait, true);
                }
            }
            catch (Exception e)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "ShowWaitCursor");
            }
        }

        private void HideWaitPopup()
        {
            try
            {
                if (_wait != null)
                {
                    // Removal is posted to the main thread, and _wait is cleared only once removal
                    // completes, so a ShowWaitCursor call in between sees the old popup and pushes
                    // nothing.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.RemovePopupPageAsync(_wait, true);
                        _wait = null;
                    });
                }
            }
            catch (Exception e)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(e, false,
                    "HideWaitPopup");
            }
        }
    }
}
