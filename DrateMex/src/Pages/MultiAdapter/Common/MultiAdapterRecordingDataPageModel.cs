/*
 * Reads and clears the data recorded on a connected multi adapter by sending queued commands and
 * matching the responses that come back. When the page appears it subscribes to the queue's
 * CommandResponseReceived event, filtered to the ids in _commandIdsToListen, and asks for the
 * record status. HandleObserverResponse removes each answered id and dispatches on it. A finished
 * record lets loading fetch device info, sizes and data info; the data-info answer starts chunked
 * blob reads whose bytes are gathered and then decoded by MultiRecordedDataHelper. The pending-id
 * list is shared between threads and guarded by the static _lock.
 */
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Classes.Permission;
using DrateMex.Classes.RecordingClasses;
using DrateMex.Classes;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.POC_Area.PageModels;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.Resources.Localization;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Classes.Models.IoTCore.Response;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.CrossBluetooth;
using Plugin.CrossLogger;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;

namespace DrateMex.Pages.MultiAdapter.Common
{
    public class MultiAdapterRecordingDataPageModel : BasePageModel
    {
        /// <summary>
        /// Set from Init and passed as "True"/"False" to several pushed pages; it also chooses the
        /// generic branch in NavigateToParameterization. Change notification fires only when the
        /// value really changes.
        /// </summary>
        public bool IsFromGenericDashboard
        {
            get => _IsFromGenericDashboard;
            set
            {
                if (_IsFromGenericDashboard == value)
                {
                    return;
                }

                _IsFromGenericDashboard = value;
                RaisePropertyChanged();
            }
        }
        #region IOLink Required Parameters
        /// <summary>
        /// These ids are also the switch keys in HandleObserverResponse. QueueCommand hands back
        /// the id it was given, so responses are matched by these constants, not by a per-request
        /// number.
        /// </summary>
        private const int ADAPTER_FIRMWARE_VERSION = 102;
        private const int ADAPTER_SERIAL_NUMBER = 103;
        private const int ADAPTER_NAME = 104;
        private const int ADAPTER_VENDOR = 105;
        private const int VENDOR_TEXT = 106;
        private const int ADAPTER_PRODUCTNAME = 107;
        private const int ADAPTER_PRODUCTEXT = 108;
        private const int ADAPTER_HARDWARE_VERSION = 109;
        private const int RECORD_RESET = 155;
        private const int RECORD_STATUS = 154;
        private const int RECORD_BLOB_SIZE = 150;
        private const int RECORD_BLOB_CHUNK_SIZE = 151;
        private const int RECORD_BLOB_GET_DATA = 152;
        private const int RECORD_DATA_INFO = 153;
        /// <summary>
        /// ProcessRecordStatus compares these status strings exactly, with case-sensitive ordinal
        /// equality.
        /// </summary>
        private const string RECORDAVAILABLE = "finished";
        private const string RECORDINGINPROGRESS = "running";

        /// <summary>
        /// Taken from the RECORD_BLOB_CHUNK_SIZE response and used as both the length and the step
        /// of each blob request.
        /// </summary>
        private ushort _chunk_size;
        /// <summary>
        /// Total recorded byte count from the RECORD_BLOB_SIZE response; the blob loop requests
        /// chunks until its position reaches this value.
        /// </summary>
        private uint _recorded_flash_size;
        /// <summary>
        /// Holds the base64 payload of the latest blob chunk until Combine appends it and empties
        /// this field.
        /// </summary>
        private string _saved_data = "";
        private string _saved_data_info = "";
        /// <summary>
        /// Both flags are written only by ProcessRecordStatus and ResetSuccess, and are read by the
        /// load and clear commands.
        /// </summary>
        private bool _newRecordAvailable = false;
        private bool _isRecordingInProgress = false;
        /// <summary>
        /// Taken from the ADAPTER_NAME response and passed to DecodeData together with
        /// PlugParameters.
        /// </summary>
        private string _adapter_Name = string.Empty;
        /// <summary>
        /// Filled one field at a time by the device-info responses before decoding starts.
        /// </summary>
        public PLUG_PARAMETERS PlugParameters = new PLUG_PARAMETERS();
        #endregion

        /// <summary>
        /// Decoded bytes of every chunk, in the order their responses were handled.
        /// ProcessGetRecordedData empties it before a new read.
        /// </summary>
        List<byte> _savedDataArray = new List<byte>();
        /// <summary>
        /// Ids still awaiting a response. It can hold the same id several times, one
        /// RECORD_BLOB_GET_DATA entry per chunk, and each response removes a single entry. A count
        /// of zero therefore means the whole batch has been answered.
        /// </summary>
        List<int> _commandIdsToListen = new List<int>();
        MultiRecordedDataHelper _multiRecordedDataHelper = null;

        /// <summary>
        /// Static, so it is shared by every instance of this page model.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// Debounce flag for the button commands, set by DisableMultiClick and cleared by
        /// TimerElapsed.
        /// </summary>
        bool _lockCommand = false;
        bool _IsFromGenericDashboard;

        /// <summary>
        /// A string argument of "true" in any letter case sets the dashboard flag and any other
        /// string clears it. A non-string argument leaves the flag unchanged. The commands are
        /// created here, so they exist before the view binds to them.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData is string)
            {
                IsFromGenericDashboard = ((string)initData).Equals("true", StringComparison.InvariantCultureIgnoreCase) ? true : false;
            }
            InitializeButtonCommands();
        }

        void InitializeButtonCommands()
        {
            LoadPlugFileCommand = new Command(LoadPlugFileCommandExecuted);
            ClearPlugFileCommand = new Command(ClearPlugFileCommandExecuted);
        }

        Command _loadPlugFileCommand;
        public Command LoadPlugFileCommand
        {
            get { return _loadPlugFileCommand; }
            set
            {
                if (object.Equals(_loadPlugFileCommand, value))
                {
                    return;
                }

                _loadPlugFileCommand = value;
                RaisePropertyChanged();
            }
        }


        Command _clearPlugFileCommand;
        public Command ClearPlugFileCommand
        {
            get { return _clearPlugFileCommand; }
            set
            {
                if (object.Equals(_clearPlugFileCommand, value))
                {
                    return;
                }

                _clearPlugFileCommand = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// The status request queued first is answered later through HandleObserverResponse. The
        /// branches below therefore read flags left by an earlier status response, such as the one
        /// requested when the page appeared.
        /// </summary>
        async void LoadPlugFileCommandExecuted()
        {

            try
            {
                if (DisableMultiClick())
                    return;

                {
                    // If the location permission check fails, the method returns without a
                    // message.
                    PermissionService service = new PermissionService();
                    var iscanAccess = await service.CheckforLocationPermission();
                    if (!iscanAccess)
                        return;
                }

                QueueRecordingStatusCommand();
                if (_newRecordAvailable)
                {
                    QueueSetRecordingSettingsCommands();

                }
                else
                {
                    if (_isRecordingInProgress)
                    {
                        await ShowMessageDialog(cmnLocalization.pvrResource.TxtRecordingInProgress);
                    }
                    else
                    {
                        await ShowMessageDialog(cmnLocalization.pvrResource.DlgNoFileAvailable);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception shows the generic read-error dialog and is then written to the
                // console with the class and method name.
                await ShowMessageDialog(cmnLocalization.pvrResource.TxtErrorReadingBTAdaptorRecordedData);
                ex.WriteExceptionToConsole(true, this.GetType().Name + " - " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

        }

        public async void NavigateToManagePasswordPage()
        {
            await this.CoreMethods.PushPageModel<MultiAdapterManagePasswordPageModel>(true);
        }

        /// <summary>
        /// Any existing settings page is removed first, so the stack keeps a single instance; the
        /// dashboard flag is sent as bool.ToString(), i.e. "True" or "False".
        /// </summary>
        public async void NavigateToRecordingSettings()
        {
            this.CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>(false);
            await this.CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(IsFromGenericDashboard.ToString(), false, true);
        }

        public async void NavigateToBLOBTransferPage()
        {
            this.CoreMethods.RemoveFromNavigation<BLOBTransferPageModel>(false);
            await this.CoreMethods.PushPageModel<BLOBTransferPageModel>(IsFromGenericDashboard.ToString(), false, true);
        }

        public void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        public async void NavigateToAdaptorInfoPage()
        {
            await this.CoreMethods.PushPageModel<POC_Area.PageModels.MultiAdapterInfoPageModel>(true);
        }

        public async void NavigateToAdapterUpdate()
        {
            await this.CoreMethods.PushPageModel<MultiAdapterUpdatePageModel>(true);
        }

        /// <summary>
        /// Shows nothing when the title is blank, and uses the title-only dialog when the text is
        /// blank. Exceptions are logged, not rethrown.
        /// </summary>
        async Task ShowMessage(string title, string text = "")
        {

            try
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    zennetraDialogObject dialogObject = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);

                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject)).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowMessage");
            }
        }

        /// <summary>
        /// The first call sets the flag, starts a one-shot timer of App.BouncePreventionTime
        /// milliseconds and returns false. Calls made before the timer fires return true, so the
        /// caller ignores those taps.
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
            // Returning false stops Device.StartTimer from repeating the callback.
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// The id is added under the lock so that the subscription filter, which reads the list
        /// under the same lock, never sees it half-updated.
        /// </summary>
        private void QueueRecordingStatusCommand()
        {
            lock (_lock)
            {
                int commandId = QueueCommand(RECORD_STATUS, "RecordStatusGet", "/multi_adapter/record/status/getdata");
                _commandIdsToListen.Add(commandId);
                CrossLogger.Current.Error($"########################## MultiAdapterRecordingDataPageModel QueueRecordingStatusCommand: {_commandIdsToListen.Count}  ##########################");
            }
        }

        /// <summary>
        /// Queues eleven reads. Device info comes first, then blob size and chunk size, then data
        /// info. The data-info handler starts the blob loop, which uses the size and chunk size, so
        /// it is queued after them. Every id is added before any response can be filtered, because
        /// the whole block holds the lock.
        /// </summary>
        private void QueueSetRecordingSettingsCommands()
        {
            lock (_lock)
            {
                int commandId = QueueCommand(ADAPTER_FIRMWARE_VERSION, "getadapterfirmwareversion", "/multi_adapter/deviceinfo/swrevision/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_SERIAL_NUMBER, "getadapterserialnumber", "/multi_adapter/deviceinfo/serialnumber/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_NAME, "GetBluetoothName", "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_VENDOR, "getadaptervendor", "/multi_adapter/deviceinfo/vendor/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(VENDOR_TEXT, "getadaptervendortext", "/multi_adapter/deviceinfo/vendortext/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_PRODUCTNAME, "getadapterproductname", "/multi_adapter/deviceinfo/productname/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_PRODUCTEXT, "getadapterproducttext", "/multi_adapter/deviceinfo/producttext/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(ADAPTER_HARDWARE_VERSION, "getadapterhwrevision", "/multi_adapter/deviceinfo/hwrevision/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(RECORD_BLOB_SIZE, "RecordBlobSizeGet", "/multi_adapter/record/recorded_data/size/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(RECORD_BLOB_CHUNK_SIZE, "RecordBlobChunksizeGet", "/multi_adapter/record/recorded_data/chunksize/getdata");
                _commandIdsToListen.Add(commandId);
                commandId = QueueCommand(RECORD_DATA_INFO, "RecordGetDataInfo", "/multi_adapter/record/recorded_data_info/getdata");
                _commandIdsToListen.Add(commandId);

                CrossLogger.Current.Error($"########################## MultiAdapterRecordingDataPageModel QueueSetRecordingSettingsCommands: {_commandIdsToListen.Count}  ##########################");
            }


        }

        /// <summary>
        /// Created once per appearance by AddQueueSubscription and disposed and nulled in
        /// ViewIsDisappearing, so the next appearance subscribes again.
        /// </summary>
        IDisposable _commandSubscription;

        private void AddQueueSubscription()
        {
            try
            {
                // Only the value handler does any work; the error and completion handlers are
                // empty.
                var observer = Observer.Create<IoTCommandResponseEventArgs>(
                    (result) =>
                    {
                        HandleObserverResponse(result);
                    },
                    (onerror) =>
                    {
                    },
                    () =>
                    {
                    });

                // This guard makes repeated calls, such as the retry in ProcessRecordStatus, reuse
                // the existing subscription instead of adding a second one.
                if (_commandSubscription == null)
                {
                    // Only responses whose id is currently pending pass the filter. ObserveOn
                    // moves handling onto a new thread, so HandleObserverResponse runs off the
                    // thread that raised the event.
                    _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                     .Where(x => { lock (_lock) { return _commandIdsToListen.Contains(x.EventArgs.CommandId); } })
                     .Select(x => x.EventArgs)

                     .ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
                }

            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "AddQueueSubscription");
            }
        }
        /// <summary>
        /// Removes one pending entry for the answered id and then reads the string "value" field.
        /// That value is null when the content is not a JObject or the field is missing. The value
        /// is stored or processed according to the id, and the wait popup is hidden once nothing is
        /// pending.
        /// </summary>
        async void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            string value = string.Empty;
            lock (_lock)
            {
                if (_commandIdsToListen.Count > 0 && _commandIdsToListen.Contains(result.CommandId))
                {
                    _commandIdsToListen.Remove(result.CommandId);
                }
            }
            value = (result.Content as JObject)?.Value<string>("value");
            switch (result.CommandId)
            {
                case ADAPTER_FIRMWARE_VERSION:
                    {
                        PlugParameters.Firmware_Revision = value;
                        break;
                    }
                case ADAPTER_SERIAL_NUMBER:
                    {
                        PlugParameters.SerialNumber = value;
                        break;
                    }
                case ADAPTER_NAME:
                    {
                        PlugParameters.PlugName = value;
                        _adapter_Name = value;
                        break;
                    }
                case ADAPTER_VENDOR:
                    {
                        PlugParameters.VendorName = value;
                        break;
                    }
                case VENDOR_TEXT:
                    {
                        PlugParameters.VendorText = value;
                        break;
                    }
                case ADAPTER_PRODUCTNAME:
                    {
                        PlugParameters.ProductName = value;
                        break;
                    }
                case ADAPTER_PRODUCTEXT:
                    {
                        PlugParameters.ProductText = value;
                        break;
                    }
                case ADAPTER_HARDWARE_VERSION:
                    {
                        PlugParameters.Hardware_Revision = value;
                        break;
                    }
                case RECORD_STATUS:
                    {

                        ProcessRecordStatus(value);

                        break;
                    }
                case RECORD_BLOB_SIZE:
                    {
                        // Convert.ToUInt32 returns 0 for a null string, so a missing value sets
                        // the size to zero.
                        _recorded_flash_size = Convert.ToUInt32(value);
                        break;
                    }
                case RECORD_BLOB_CHUNK_SIZE:
                    {
                        _chunk_size = Convert.ToUInt16(value);
                        break;
                    }
                case RECORD_DATA_INFO:
                    {
                        // This response is the trigger for fetching the blob chunks.
                        _saved_data_info = value;
                        ProcessGetRecordedData();
                        break;
                    }
                case RECORD_BLOB_GET_DATA:
                    {
                        // Blob chunks carry their payload in a "data" field instead of "value".
                        _saved_data = (result.Content as JObject)?.Value<string>("data");

                        AllDataFetched();
                        break;
                    }
                case RECORD_RESET:
                    {
                        // Only a response code of 200 counts as a successful reset; any other code
                        // shows the write-failure dialog.
                        if (result.ResponseCode == 200)
                            ResetSuccess();
                        else
                            await ShowMessageDialog(cmnLocalization.pvrResource.DlgWriteToDeviceFailure);

                        break;
                    }
            }
            // This check runs outside the lock, after the dispatch above, which may itself have
            // queued new ids, as the data-info case does.
            if (_commandIdsToListen.Count == 0)
                await HideWaitPopup();

        }
        /// <summary>
        /// With a URL, the request is sent to that URL. Without one, an IO-Link read for
        /// App.SelectedPortNumber with the given index and subindex is built instead. Data is
        /// wrapped as an anonymous object with a single "data" property. The return value is the id
        /// passed in.
        /// </summary>
        private int QueueCommand(int commandId, string commandName, string url = "", object data = null, int index = 0, int subIndex = 0)
        {
            IoTCoreRequest iocoreRequest = new IoTCoreRequest();

            if (!String.IsNullOrEmpty(url))
            {
                iocoreRequest.Url = url;
            }
            else
            {
                iocoreRequest = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);
            }


            iocoreRequest.CommandId = commandId;
            iocoreRequest.CommandName = commandName;
            if (data != null)
                iocoreRequest.Data = new { data };
            iocoreRequest.SendCommand(false);
            return iocoreRequest.CommandId;
        }

        #region "Plug Recording Api calls methods"
        /// <summary>
        /// "finished" marks a record as available and "running" marks recording in progress. Any
        /// other non-empty status clears only the available flag. An empty or null status re-queues
        /// the status request, so polling continues until a non-empty answer arrives.
        /// </summary>
        private void ProcessRecordStatus(string response)
        {
            if (!string.IsNullOrEmpty(response))
            {
                if (response.Equals(RECORDAVAILABLE))
                {
                    _newRecordAvailable = true;
                    _isRecordingInProgress = false;
                }
                else if (response.Equals(RECORDINGINPROGRESS))
                {
                    _isRecordingInProgress = true;
                    _newRecordAvailable = false;
                }
                else
                {
                    _newRecordAvailable = false;
                }
            }
            else
            {
                Task.Delay(1200);
                AddQueueSubscription();
                QueueRecordingStatusCommand();
            }

        }
        /// <summary>
        /// Each chunk response appends its decoded bytes. Only when no ids of any kind remain
        /// pending is progress set to 31 and decoding started. With three chunks, the third
        /// response empties the list and triggers decoding.
        /// </summary>
        private void AllDataFetched()
        {
            try
            {
                Combine(System.Convert.FromBase64String(_saved_data));

                if (_commandIdsToListen.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MultiRecordedDataHelper._progressDialog.SetProgress(31, -1, -1); ;
                    });
                    ProcessRecordedData();


                }
            }
            catch (Exception ex)
            {
                CrossLogger.Current.Log(ex);
            }
        }
        /// <summary>
        /// Appends the chunk to the shared byte buffer and clears the base64 field ready for the
        /// next chunk.
        /// </summary>
        private void Combine(byte[] chunkarray)
        {
            try
            {
                List<byte> strArray = new List<byte>(chunkarray);
                _savedDataArray.AddRange(strArray);
                _saved_data = "";

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues every chunk request at once instead of waiting for each answer, and moves
        /// progress from 1 toward 30 while queuing. With a size of 30000 and a chunk size of 100,
        /// loopCount is 300 and the step is 10, so 11 and 21 are shown. With a size of 1000 and a
        /// chunk size of 100, the step is 10/30 = 0 and progress stays at 1. A size of 250 with a
        /// chunk size of 100 queues positions 0, 100 and 200, each of length 100.
        /// </summary>
        private async void ProcessGetRecordedData()
        {
            try
            {
                _savedDataArray.Clear();
                _multiRecordedDataHelper = new MultiRecordedDataHelper();
                await _multiRecordedDataHelper.ShowProgressDialog();

                Device.BeginInvokeOnMainThread(() =>
                {
                    MultiRecordedDataHelper._progressDialog.SetProgress(1, -1, -1);
                });
                int loopCount = (int)_recorded_flash_size / _chunk_size;
                int percentComplete = loopCount / 30;
                int lastpercent = 1;
                for (uint i = 0; i < _recorded_flash_size;)
                {
                    JSONRequestBlobGet getSize = new JSONRequestBlobGet();
                    getSize.length = _chunk_size;
                    getSize.pos = i;
                    lastpercent = lastpercent + percentComplete;
                    if (lastpercent <= 30)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MultiRecordedDataHelper._progressDialog.SetProgress(lastpercent, -1, -1); ;
                        });

                    lock (_lock)
                    {
                        int commandId = QueueCommand(RECORD_BLOB_GET_DATA, "RecordBlobGetBlobdata", "/multi_adapter/record/recorded_data/getblobdata", getSize);
                        _commandIdsToListen.Add(commandId);
                    }
                    i += getSize.length;
                }
            }
            catch (Exception ex)
            {
                // If anything throws, the progress dialog is hidden and the exception is logged;
                // no message is shown.
                await _multiRecordedDataHelper.HideProgressDialog();
                CrossLogger.Current.Log(ex);
            }
        }

        /// <summary>
        /// Passes the data info, adapter name, gathered bytes and device parameters to DecodeData.
        /// A false result or an exception shows the read-error dialog.
        /// </summary>
        private async void ProcessRecordedData()
        {

            try
            {
                if (!await _multiRecordedDataHelper.DecodeData(_saved_data_info, _adapter_Name, _savedDataArray.ToArray(), PlugParameters))
                {
                    await ShowMessageDialog(cmnLocalization.pvrResource.TxtErrorReadingBTAdaptorRecordedData);
                }
            }
            catch (Exception ex)
            {
                await ShowMessageDialog(cmnLocalization.pvrResource.TxtErrorReadingBTAdaptorRecordedData);
                CrossLogger.Current.Log(ex);
            }
        }
        /// <summary>
        /// Blank messages are ignored. The popup is posted to the main thread and the task
        /// completes without waiting for it to be shown, so awaiting callers continue at once.
        /// </summary>
        async Task ShowMessageDialog(string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(message)) return;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    zennetraDialogObject dialogObject = new zennetraDialogObject(message);
                    await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialogObject), true);
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowMessageDialog");
            }
        }


        /// <summary>
        /// The subscription is made before the status request is queued, so the response already
        /// has a listener when it arrives.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            AddQueueSubscription();
            QueueRecordingStatusCommand();
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.DlgRecordedData);
        }

        /// <summary>
        /// Undoes the event hookup and disposes the response subscription, so responses are no
        /// longer handled while the page is hidden.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            _commandSubscription?.Dispose();
            _commandSubscription = null;
        }

        /// <summary>
        /// Any Bluetooth disconnection while the page is visible shows the disconnection popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Acts only after the port popup has closed: it requests the master detail and shows the
        /// wait cursor on the main thread. MasterDetailsUpdated hides the wait cursor again.
        /// </summary>
        void NotifyPortChangeEvent(PortEventType portEventType, int portNo, bool isPopupClosed)
        {
            if (isPopupClosed)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IoTMasterService.Instance.GetIoLinkMasterDetail(MasterDetailsUpdated);
                    await ShowWaitCursor();
                });
            }
        }

        /// <summary>
        /// A null result or a null MasterDetail returns early, so the wait popup is hidden only
        /// when a detail arrives.
        /// </summary>
        private void MasterDetailsUpdated(MasterDetailResult obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (obj?.MasterDetail == null) return;
                await HideWaitPopup();
            });
        }
        /// <summary>
        /// Works like the load command, with the same debounce and the same flag timing. A reset is
        /// queued only when the last known status was finished, and its response is handled under
        /// RECORD_RESET.
        /// </summary>
        private async void ClearPlugFileCommandExecuted(object obj)
        {
            if (DisableMultiClick())
                return;
            QueueRecordingStatusCommand();
            if (_newRecordAvailable)
            {

                lock (_lock)
                {
                    int commandId = QueueCommand(RECORD_RESET, "RecordReset", "/multi_adapter/record/status/reset");
                    _commandIdsToListen.Add(commandId);
                }

            }
            else
            {
                if (_isRecordingInProgress)
                {
                    await ShowMessageDialog(cmnLocalization.pvrResource.TxtRecordingInProgress);
                }
                else
                {
                    await ShowMessageDialog(cmnLocalization.pvrResource.DlgNoFileAvailable);
                }
            }

        }

        /// <summary>
        /// ShowMessageDialog returns before the popup is shown, so the flag is cleared right away.
        /// Another clear then reports that no file is available until a new status response reports
        /// a finished record.
        /// </summary>
        async void ResetSuccess()
        {
            await ShowMessageDialog(cmnLocalization.pvrResource.DlgPlugFileCleared);
            _newRecordAvailable = false;
        }



        #endregion

        #region "Side menu methods"

        /// <summary>
        /// Exceptions are written to the console instead of reaching the menu caller.
        /// </summary>
        public void OnParameterizationSelected()
        {
            try
            {
                NavigateToParameterization();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        public async void OnSimulationSelected()
        {
            this.CoreMethods.RemoveFromNavigation<SimulationJSONUIPageModel>(false);
            await this.CoreMethods.PushPageModel<SimulationJSONUIPageModel>(this, false, true);
        }

        public void OnCockPitScreenSelected()
        {
            NavigateToSpecificPage(CurrentPage, 3);
        }

        /// <summary>
        /// Any existing device info page is removed before pushing, and the dashboard flag is
        /// passed as its string form.
        /// </summary>
        public async void OnDeviceInfoClicked()
        {
            this.CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);
            await this.CoreMethods.PushPageModel<DeviceInfoPageModel>(IsFromGenericDashboard.ToString(), false, true);

        }

        /// <summary>
        /// Builds a confirm dialog with a cancel button and no text entry. The closing handler runs
        /// when the popup is dismissed.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            zennetraDialogObject dialogObject = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new POC_Area.Pages.DialogPopupPage(dialogObject)).ConfigureAwait(true);
        }

        /// <summary>
        /// The handler detaches itself before acting, so one dialog triggers at most one
        /// navigation. Only a positive answer navigates.
        /// </summary>
        void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
            if ((sender as zennetraDialogObject).PosResult)
            {
                NavigateToSpecificPage(CurrentPage, 1);
            }
        }

        #endregion

        /// <summary>
        /// Devices that support the template architecture get the JSON UI page. Otherwise the
        /// generic dashboard gets the generic page, and a non-generic one matches the device id,
        /// compared as strings, against MVQ or TCC. Any other id navigates nowhere. Existing
        /// instances of the target page, and for MVQ and TCC the carousel page, are removed before
        /// pushing.
        /// </summary>
        async void NavigateToParameterization()
        {

            if (Util.DoesSupportTemplateArchitecture(ProcessValueParser.DeviceIDInDecimal))
            {
                ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationJSONUIPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                await this.CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
            }
            else
            {
                if (!IsFromGenericDashboard)
                {
                    if (ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.MVQ_DEVICE_ID.ToString()))
                    {
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationCarouselPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                        await this.CoreMethods.PushPageModel<ParameterizationPageModel>(true);
                    }
                    else if (ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.TCC_DEVICE_ID.ToString()))
                    {
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationCarouselPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                        await this.CoreMethods.PushPageModel<TCCParameterizationPageModel>(true);
                    }
                }
                else
                {
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<GenericParameterizationPageModel>(Xamarin.Forms.Application.Current.MainPage.Navigation);
                    await this.CoreMethods.PushPageModel<GenericParameterizationPageModel>(true);
                }
            }
        }
    }

}
