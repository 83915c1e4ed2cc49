/*
 * Turns a recording read from a multi-port IO-Link adapter into one CSV file per port, packs them
 * into a zip, and offers to share it. DecodeData parses the base64 header into port records,
 * downloads any missing IODDs and loads each port's process-data layout. It then queues IoT Core
 * read commands for device identity and the recording start time, and replies come back through a
 * Reactive Extensions subscription on the command queue. The recorded-time reply starts
 * Decompress, which splits the compressed byte stream into per-port lists, and WriteCSVFile, which
 * writes header, event table and process-data table for each port. ShowProgressDialog must run
 * before DecodeData, because both decode and CSV steps update the static progress dialog and read
 * the static cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using zennetra.Suite.Libraries.IoddProcessDataConverter;
using Zalrovia.Linerecorder.IoddParserLibrary;
using IoLinkSimulator.Models.ClientMasterConfig;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.IODD.CacheManager;
using DrateMex.Helpers;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Plugin.CrossLogger;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.Classes.RecordingClasses
{
    /// <summary>
    /// One instance holds the state of one decode: DecodeData, the command responses and the CSV
    /// writing all read and write the same instance fields. The progress dialog and cancellation
    /// source are static, so every instance shares them.
    /// </summary>
    public class MultiRecordedDataHelper
    {
        /// <summary>
        /// Upper bound on the 7-byte port records DecodeData reads after the 9-byte header.
        /// </summary>
        private const int AMOUNT_OF_PORTS = 7;
        /// <summary>
        /// Base name built in CreateAndSaveDataCSV; the per-port CSV files and the zip are named
        /// from it.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Raw compressed recording kept by DecodeData until the recorded-time reply arrives and
        /// CSV writing starts.
        /// </summary>
        private byte[] _recordedData;
        /// <summary>
        /// Shared decode result: rate, duration, buffer mode and the port slots, filled by
        /// DecodeData and SetDataOfRecordingPort, then read by Decompress and the CSV writers.
        /// </summary>
        private RecordedDataInfo _recordInformation = new RecordedDataInfo();
        private static BtPlugFileParser _btPlugFileParser;
        /// <summary>
        /// Null until ShowProgressDialog runs; DecodeData and CreateAndSaveDataCSV call SetProgress
        /// on it without a null check.
        /// </summary>
        public static zennetraPopupProgressPage _progressDialog;
        private static zennetraPopupWaitPage _wait;
        /// <summary>
        /// Recreated by each ShowProgressDialog call and cancelled by the dialog's button; only the
        /// per-file loop in CreateAndSaveDataCSV checks it.
        /// </summary>
        public static CancellationTokenSource cancellationTokenSource;
        private FetchingRecordedDataHelper _fetchingRecordedDataHelper = new FetchingRecordedDataHelper();
        private string _multiAdapterName;
        private string _multiAdapterFirmwareVersion;
        private string _multiAdapterSeraialNumber;
        private string _multiAdapterVendorName;
        private string _multiAdapterVendorText;
        private string _multiAdapterProductName;
        private string _multiAdapterProductText;
        private string _multiAdapterHardwareRevision;
        /// <summary>
        /// Start time as text, set from the adapter's reply or from CreateCSV's argument;
        /// WriteCSVFile parses it with DateTime.Parse, so it must be parseable in the current
        /// culture.
        /// </summary>
        private string _multiStartRecordedTime;
        /// <summary>
        /// Computed in WriteCSVFile as start time plus the recorded duration in minutes, then
        /// printed in each file header.
        /// </summary>
        private string _multiEndRecordedTime;
        private string _pdin;
        private string _pdout;
        /// <summary>
        /// Ids of queued commands still waiting for a reply. It also serves as the lock object for
        /// the subscription filter, the reply handler and the queuing loop.
        /// </summary>
        List<Int32> _commandIdsToListen = new List<Int32>();
        /// <summary>
        /// Created only while null in AddQueueSubscription and disposed once every awaited id has
        /// replied.
        /// </summary>
        private IDisposable _commandSubscription;
        /// <summary>
        /// Culture used by GetPDValue to format numbers, so decimal separators follow the device's
        /// current culture.
        /// </summary>
        private System.Globalization.CultureInfo _culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name);

        /// <summary>
        /// Field separator for every CSV line written here.
        /// </summary>
        char _seprator = ';';
        /// <summary>
        /// Base names of the per-port files written by WriteCSVFile; CreateAndSaveDataCSV builds
        /// its file list and progress steps from it.
        /// </summary>
        private List<String> _allFiles = new List<String>();
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        private List<IoddSuccessfulDownloadInfo> _ioddSuccessfulDownloadInfoList = new List<IoddSuccessfulDownloadInfo>();

        public MultiRecordedDataHelper()
        {
        }


        /// <summary>
        /// Runs as async void from the reply handler, so it catches every exception itself, logs it
        /// and shows the read-error message instead of letting it escape. On success it writes the
        /// CSVs, records the zip in the database and asks whether to share it.
        /// </summary>
        private async void CreateAndSaveDataCSV(byte[] recordeddata)
        {
            try
            {
                int filesCount = 0;
                // The adapter name is prefixed and spaces and colons become underscores, so
                // "Adapter 1" plus "12:30" gives "Adapter_1_12_30", a name without characters that
                // are awkward in file names.
                _fileName = await _fetchingRecordedDataHelper.GetCSVFileName();
                _fileName = (_recordInformation.AdaptorName + _fileName).Replace(" ", "_").Replace(":", "_");
                // CreateCSV writes the CSV files even when decompression fails; its return value
                // only reports whether the byte stream decoded cleanly.
                bool isCsv = CreateCSV(recordeddata, _recordInformation, _fileName);
                List<FileDetails> filelist = new List<FileDetails>();
                if (isCsv) {
                    // Spreads 32 points of progress over the files, starting after 62. With 4
                    // files each step is 8, so the bar reads 70, 78, 86, 94. Integer division
                    // gives 0 per step when there are more than 32 files.
                    int eachpercent = 32 / _allFiles.Count;
                    int lastpercent = 62;
                    foreach (string filenam in _allFiles)
                    {
                        lastpercent += eachpercent;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            _progressDialog.SetProgress(lastpercent, -1.0, -1.0);
                        });
                        // A cancel stops adding files, but the loop only breaks, so zipping and
                        // saving still run with the files gathered so far.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            break;
                        }
                        // The size is taken from "<name>.csv" in the recorded-data folder for each
                        // name listed by WriteCSVFile.
                        Int64 filesize = ExtensionMethodHelper.GetSizeOfTheFile(Path.Combine(App.DirectoryService.RecordedDataPath(), filenam) + ".csv");
                        FileDetails details = new FileDetails
                        {
                            CreatedDate = DateTime.Now,
                            DataSizeInBytes = filesize,
                            DisplayPlugName = _recordInformation.AdaptorName,
                            IsSelected = false,
                            Name = filenam,
                            FilePath = Path.Combine(App.DirectoryService.RecordedDataPath(), filenam) + ".csv"
                        };
                        filelist.Add(details);
                        filesCount++;
                    }
                    // The zip size is next read from "<_fileName>.zip" in the recorded-data
                    // folder, the base name passed to this call.
                    await _fetchingRecordedDataHelper.SaveAdapterFilesCsvtoDownloads(filelist,_fileName);
                    var zfilenam = _fileName;
                    Int64 zfilesize = ExtensionMethodHelper.GetSizeOfTheFile(Path.Combine(App.DirectoryService.RecordedDataPath(), _fileName) + ".zip");
                    // Only the zip gets a database entry; the per-port CSV entries exist only in
                    // the list passed above. FilePath is not set here, and the share path below is
                    // rebuilt from Name.
                    FileDetails ZipFile = new FileDetails
                    {
                        CreatedDate = DateTime.Now,
                        DataSizeInBytes = zfilesize,
                        DisplayPlugName = _recordInformation.AdaptorName,
                        IsSelected = false,
                        Name = zfilenam
                    };
                    App.Database.AddFileData(ZipFile);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        _progressDialog.SetProgress(95, -1.0, -1.0);
                    });

                    // The progress popup is closed before the share question so the two popups do
                    // not stack.
                    await HideProgressDialog();

                    var dialog = new zennetraDialogObject
                    {
                        Title = cmnLocalization.pvrResource.DlgRecordedDataShareTiltle,
                        Caption = cmnLocalization.pvrResource.DlgRecordedDataShareCaption,
                        PosButtonText = cmnLocalization.pvrResource.DlgShare,
                        NegButtonText = cmnLocalization.pvrResource.DlgSkip,
                        IsCancelAvailable = true
                    };
                    Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog)); });
                    // Waits until the user picks a button; PosResult is true only for the share
                    // button.
                    await dialog.WaitForUserInput();
                    if (dialog.PosResult)
                    {
                        string FullFilePath = Path.Combine(App.DirectoryService.RecordedDataPath(), ZipFile.Name);
                        FullFilePath += ".zip";
                        // Sharing runs on the UI thread and is not awaited, so this method
                        // finishes before the share sheet closes.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                            {
                                Title = "Share Selected Recorded Data Zip File",
                                File = new ShareFile(FullFilePath)
                            });
                        });
                    }
                }
                else{
                    // Reached when Decompress reported a broken byte stream; the partly filled CSV
                    // files have still been written by CreateCSV.
                    await HideProgressDialog();
                    await ShowMessageDialog(cmnLocalization.pvrResource.TxtErrorReadingBTAdaptorRecordedData);
                }
				
            }
            catch (Exception ex)
            {
                CrossLogger.Current.Log(ex);
                await HideProgressDialog();
                await ShowMessageDialog(cmnLocalization.pvrResource.TxtErrorReadingBTAdaptorRecordedData);
            }
        }
        /// <summary>
        /// Parses the base64 header: bytes 0-3 record rate and 4-7 duration, both big-endian, then
        /// byte 8 as the circular-buffer flag. After that come 7-byte port records of 4-byte device
        /// id, 2-byte vendor id and 1-byte port number, so 23 bytes give two ports. Returns true
        /// only when IODD downloads and every port's IODD setup succeed. In that case it keeps
        /// recordedData and queues the info commands, and the CSVs are written later from the reply
        /// handler, after this method has returned.
        /// </summary>
        public async Task<bool> DecodeData(String saved_data_info, string adapter_Name, byte[] recordedData, PLUG_PARAMETERS pLUG_PARAMETERS)
        {
            List<MasterConfiguration.Device> downloadIoddForDevices = new List<MasterConfiguration.Device>();
            bool processCSV = true;
            byte[] arrBytes = System.Convert.FromBase64String(saved_data_info);
            UInt32 offset = 0;
            _recordInformation.AdaptorName = adapter_Name;
            _recordInformation.PlugParameters = pLUG_PARAMETERS;

            _recordInformation.record_rate = ArrayToUInt32(arrBytes, offset);
            offset += sizeof(UInt32);

             _recordInformation.record_duration = ArrayToUInt32(arrBytes, offset);
            offset += sizeof(UInt32);

             // Any nonzero byte means the recorder wrote in a circular buffer; the header later
             // prints this as "Stop when full: no".
             _recordInformation.circular_buffer = arrBytes[offset] == 0 ? false : true;
            offset ++;

            // The slots are cleared only when port records follow the 9 header bytes; a header of
            // exactly 9 bytes leaves the slots as they were.
            for (int i = 0; i < AMOUNT_OF_PORTS && offset < arrBytes.Length; i++)
            {
                _recordInformation.ports[i] = null;
            }

            for (int i = 0; i < AMOUNT_OF_PORTS; i++)
            {
                // Records are read until the header bytes run out or 7 ports are filled, so unused
                // slots stay null. Later loops stop at the first null slot.
                if (offset >= arrBytes.Length)
                {
                    break;
                }
                RecordedPort port = new RecordedPort();

                port.device_id = ArrayToUInt32(arrBytes, offset);
                offset += sizeof(UInt32);

                port.vendor_id = ArrayToUInt16(arrBytes, offset);
                offset += sizeof(UInt16);

                port.port = arrBytes[offset];
                offset ++;

                // Devices without a local IODD are gathered so they can be downloaded in one batch
                // before any port's process data is set up.
                if (!ProcessValueParser.Instance.IsIoddAvailable(port.vendor_id, Convert.ToInt32(port.device_id)))
                {
                    downloadIoddForDevices.Add(new MasterConfiguration.Device() { VendorId = port.vendor_id, DeviceId = Convert.ToInt32(port.device_id) });
                }

                _recordInformation.ports[i] = port;
            }
            bool downloadStatus = true;
            if (downloadIoddForDevices.Count > 0)
            {
                // If any download fails the method returns false at once, without storing the
                // recording or queuing commands.
                downloadStatus= await DownloadMissingIODD(new DownloadIODD(), downloadIoddForDevices);

            }
            if (downloadStatus)
            {
                // Spreads 32 points of progress after 31 over every slot, null slots included.
                // With 7 slots the step is 4 and the bar goes 35, 39 and so on up to 59.
                int eachpercent = 32 / _recordInformation.ports.Length;
                int lastpercent = 31;
                foreach (RecordedPort port in _recordInformation.ports)
                {
                    lastpercent += eachpercent;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        _progressDialog.SetProgress(lastpercent, -1.0, -1.0);
                    });

                    if (port != null)
                    {
                        // One failing port marks the whole decode as failed, but the loop goes on
                        // so later slots are still set up.
                        if (!await SetDataOfRecordingPort(port))
                        {
                            processCSV = false;
                        }
                    }
                }

                if (processCSV)
                {
                    // Stored before the commands are queued, because the recorded-time reply can
                    // arrive on another thread and then reads this field.
                    _recordedData = recordedData;
                    GetMultiAndDeviceInformation();

                    return true;
                }
                return false;
            }
            else
            { return false; }

        }

       
        /// <summary>
        /// Imports each missing IODD in turn, then adds the batch to the cache and points the IODD
        /// service folder at the cache location, so SetDataOfRecordingPort reads from there. The
        /// first failing import stops the rest and returns false; IODDs imported before it are
        /// kept.
        /// </summary>
        private async Task<bool> DownloadMissingIODD(DownloadIODD downloadIodd, List<global::IoLinkSimulator.Models.ClientMasterConfig.MasterConfiguration.Device> downloadIoddForDevices)
        {
            try {

                foreach (var item in downloadIoddForDevices)
                {
                    await downloadIodd.ImportIoddOnline(item.DeviceId, item.VendorId);
                }
                new IODDCacheManager().AddIODDToCache(downloadIoddForDevices);

                var iodd = IoddServiceFactory.GetInstance().GetIoddServiceFiles();

                // The folder is set twice, ending on the cache location.
                iodd.SetIoddFolder("");
                iodd.SetIoddFolder(IODDCacheManager.IoDDCacheLocation);

                return true;
            }
            catch(Exception e)
            {
                CrossLogger.Current.Log(e);
                return false;
            }
         
        }

        /// <summary>
        /// Subscribes first and then queues per-port identity reads and one adapter time read, so
        /// no reply can be raised before the filter exists. The lock is held while all ids are
        /// added, so a reply handled on another thread cannot drain the list early and dispose the
        /// subscription.
        /// </summary>
        private void GetMultiAndDeviceInformation()
        {
            AddQueueSubscription();
            lock (_commandIdsToListen)
            {
            foreach (RecordedPort port in _recordInformation.ports)
            {
                if (port != null)
                {
                    // Each port adds a fixed base to its number: port 2 gives serial 115, HW 118,
                    // FW 119, application tag 114, function tag 116 and location tag 117. Ids
                    // overlap between ports: port 1's HW id is 117 too. The list can therefore
                    // hold duplicates, and each reply removes one copy.
                    _commandIdsToListen.Add(QueueCommand(113 + Convert.ToInt32(port.port),
                                        "SerialNumber",
                                        string.Format("/iolinkmaster/port[{0}]/iolinkdevice/serial/getdata",
                                                        port.port),
                                        port.port, true));


                    // With an empty URL, QueueCommand builds an IO-Link read of the given index on
                    // this port; indices 22 to 26 cover hardware and firmware revision and the
                    // three tags.
                    _commandIdsToListen.Add(QueueCommand(116 + Convert.ToInt32(port.port),
                                                "HWRevision",
                                                "",
                                                port.port, true,
                                                22));


                    _commandIdsToListen.Add(QueueCommand(117 + Convert.ToInt32(port.port),
                                                "FwRevision",
                                                "",
                                                port.port, true,
                                                23));


                    _commandIdsToListen.Add(QueueCommand(112 + Convert.ToInt32(port.port),
                                                    "ApplicationSpecificTag",
                                                    "", 
                                                    port.port, true, 
                                                    24));


                    _commandIdsToListen.Add(QueueCommand(114 + Convert.ToInt32(port.port),
                                                     "FunctionTag",
                                                     "",
                                                     port.port, true,
                                                     25));


                    _commandIdsToListen.Add(QueueCommand(115 + Convert.ToInt32(port.port),
                                                     "LocationTag",
                                                     "",
                                                     port.port, true,
                                                     26));
                }

            }
            // Queued last with port -1 and not as an IO-Link master request. Its reply is what
            // starts CSV creation in HandleObserverResponse.
            _commandIdsToListen.Add(QueueCommand(109,
                                         "getrecordedtime",
                                         "/multi_adapter/record/time/getdata",
                                         -1, false, 0));
            }
        }
        /// <summary>
        /// Only ensures the reply subscription exists; it queues no commands.
        /// </summary>
        private void GetMultiAdapterInfo()
        {
            AddQueueSubscription();

        }
        /// <summary>
        /// Builds an observer that forwards replies to HandleObserverResponse and ignores errors
        /// and completion, then subscribes once to the queue's response event. Only replies whose
        /// id is still in _commandIdsToListen pass the filter.
        /// </summary>
        private void AddQueueSubscription()
        {
            
            try
            {

                var observer = Observer.Create<IoTCommandResponseEventArgs>(result =>
                {
                    HandleObserverResponse(result);
                },
                onerror =>
                {
                },
                () =>
                {
                });

                // Because the field is disposed but never reset to null, a second decode on the
                // same instance does not subscribe again.
                if (_commandSubscription == null)
                {
                    // ObserveOn moves handling off the thread that raised the event, so
                    // HandleObserverResponse runs on a scheduler thread and must dispatch any UI
                    // work.
                    _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, nameof(QueueProcessor.CommandResponseReceived))
                                                .Where(x => { lock (_commandIdsToListen) { return _commandIdsToListen.Contains(x.EventArgs.CommandId); } })
                                                .Select(x => x.EventArgs)
                                                .ObserveOn(NewThreadScheduler.Default)
                                                .Subscribe(observer);
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Takes each filtered reply off the awaited list and reads the reply's "value" string.
        /// Port 0 or -1 marks an adapter reply and any positive port a device reply. When nothing
        /// is left to await, it disposes the subscription.
        /// </summary>
        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            string returnValue = string.Empty;
            lock (_commandIdsToListen)
            {
                if (_commandIdsToListen.Count > 0)
                {
                    if (_commandIdsToListen.Contains(result.CommandId))
                    {
                        _commandIdsToListen.Remove(result.CommandId);
                    }
                }
            }

            // Null when the content is not a JSON object or has no "value" key.
            returnValue = (result.Content as Newtonsoft.Json.Linq.JObject)?.Value<string>("value");

            if (result.Command.Port == 0 || result.Command.Port == -1)
            {
                //----Multiadapter response
                if (result.Command.CommandName == "getrecordedtime")
                {
                    _multiStartRecordedTime = returnValue.ToString();

                    // Uses the first two space-separated tokens and turns the dots of the second
                    // into colons, so "D 12.30.45" becomes "D 12:30:45" before parsing. The result
                    // is stored with the current culture's default format, the same culture
                    // WriteCSVFile parses it with.
                    var getTimfromDB = _multiStartRecordedTime.Split(' ');
                    var formattedDate = DateTime.Parse(getTimfromDB[0] + " " + getTimfromDB[1].Replace('.',':'));
                    _multiStartRecordedTime = formattedDate + "";

                    // Fire-and-forget, because CreateAndSaveDataCSV is async void; this handler
                    // returns while the files are still being written.
                    CreateAndSaveDataCSV(_recordedData);
                }

            }
            else if (result.Command.Port > 0 && _recordInformation.ports != null)
            {
                // Finds the slot with the reply's port number; when none matches, the first slot
                // gets the value.
                RecordedPort refport = _recordInformation.ports[0];
                foreach (RecordedPort port in _recordInformation.ports)
                {
                    if(port.port== result.Command.Port)
                    {
                        refport = port;
                        break;
                    }
                }
                if (refport != null)
                {
                    switch (result.Command.CommandName)
                    {
                        case "ApplicationSpecificTag":
                            // All fields except the serial number arrive as hex and are converted
                            // to ASCII text before being stored for the CSV header.
                            refport.DeviceParameters.Application_Specific_Tag = (returnValue).ConvertHexStringToAsciiString();
                            break;
                        case "SerialNumber":
                            refport.DeviceParameters.SerialNumber = (returnValue);
                            break;
                        case "FunctionTag":
                            refport.DeviceParameters.Function_Tag = (returnValue).ConvertHexStringToAsciiString();
                            break;
                        case "LocationTag":
                            refport.DeviceParameters.Location_Tag = (returnValue).ConvertHexStringToAsciiString();
                            break;
                        case "HWRevision":
                            refport.DeviceParameters.Hardware_Revision = (returnValue).ConvertHexStringToAsciiString();
                            break;
                        case "FwRevision":
                            refport.DeviceParameters.Firmware_Revision = (returnValue).ConvertHexStringToAsciiString();
                            break;
                        
                    }
                }
            }
            bool allReceived;
            lock (_commandIdsToListen)
            {
                // The count is read under the lock because the filter and the queuing loop use the
                // same list from other threads.
                allReceived = _commandIdsToListen.Count == 0;
            }
            if (allReceived)
            {
                _commandSubscription?.Dispose();
            }

        }
        /// <summary>
        /// Builds a request either from an explicit URL or, when the URL is empty, as an IO-Link
        /// read of port, index and subindex. It tags the request with id, name and port, sends it
        /// right away and returns the id so the caller can await its reply.
        /// </summary>
        private int QueueCommand(Int32 commandId, string commandName, string url = "",
                                    Int32 port = -1, bool isIOLinkMasterRequest = false,
                                    Int32 index = 0, Int32 subIndex = 0)
        {
            IoTCoreRequest req = new IoTCoreRequest();

            if (!string.IsNullOrEmpty(url))
            {
                req.Url = url;
            }
            else
            {
                req = new IoTCoreRequest()
                                   .CreateIoLinkReadCommand(port, index, subIndex);
            }
            req.CommandId = commandId;
            req.CommandName = commandName;
            req.Port = port;

            req.SendCommand(isIOLinkMasterRequest);
            return req.CommandId;
        }

        /// <summary>
        /// Big-endian read of four bytes starting at offset, so 00 00 03 E8 gives 1000. The caller
        /// must make sure offset+3 is in range.
        /// </summary>
        private uint ArrayToUInt32(byte[] arrBytes, UInt32 offset)
        {
            return (((UInt32)arrBytes[offset]) << 24) +
                   (((UInt32)arrBytes[offset + 1]) << 16) +
                   (((UInt32)arrBytes[offset + 2]) << 8) +
                   arrBytes[offset + 3];
        }

        /// <summary>
        /// Big-endian read of two bytes, so 01 2C gives 300.
        /// </summary>
        private UInt16 ArrayToUInt16(byte[] arrBytes, UInt32 offset)
        {

            return (UInt16)((arrBytes[offset + 0] << 8) + arrBytes[offset + 1]);
        }
        /// <summary>
        /// Downloads the port's IODD if still missing, then fills the port's vendor and product
        /// text and its PD-in and PD-out item lists, in English, from the IODD service. Each item
        /// is copied into the converter library's item type to build one converter per direction.
        /// Any exception turns the result into false and leaves the port partly filled.
        /// </summary>
        public async Task<bool> SetDataOfRecordingPort(RecordedPort port)
        {
             bool return_value = true;
            string vendorId = port.vendor_id.ToString();
            string device_id = port.device_id.ToString();

            try
            {
                if (!ProcessValueParser.Instance.IsIoddAvailable(port.vendor_id, Convert.ToInt32(port.device_id)))
                {
                    var downDevice = new DownloadIODD();
                    await downDevice.ImportIoddOnline(Convert.ToInt32(port.device_id), port.vendor_id);
                }
                // Cleared first so a second setup of the same port does not add to old items.
                port.processValueItems_in.Clear();
                port.processValueItems_out.Clear();

                // Vendor and device ids are passed as decimal strings of the parsed header values.
                IoddDeviceServiceInformation myDeviceVendrInggInformation = IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetAllDeviceInformation(vendorId.ToString(), device_id.ToString(), "", "en");

                port.vendor_name = myDeviceVendrInggInformation.VendorName;
                port.product_name = myDeviceVendrInggInformation.ProductName;
                port.device_description = myDeviceVendrInggInformation.DeviceDescription;
                port.device_family = myDeviceVendrInggInformation.DeviceFamily;
                port.vendor_url = myDeviceVendrInggInformation.VendorUrl;

                port.processValueItems_in = IoddServiceFactory.GetInstance().GetIoddServiceProcessItems().GetProcessDataInByDevice(vendorId.ToString(), device_id.ToString(), "", "en");
                List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto> processItemsIn = new List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto>();

                foreach (Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto item in port.processValueItems_in)
                {
                    processItemsIn.Add(new zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto(item.DataType, item.Subindex, item.BitOffset, item.BitLength, item.Name, item.TranslatedName, item.Description, item.TranslatedDescription, item.DataId, item.Gradient, item.Offset, item.Unit, item.DisplayFormat, item.UnitCode));
                }
                // Only the input converter is built with the vendor and device ids; the output
                // converter gets the item list alone.
                port.ioddProcessDataConverter_in = new zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter(processItemsIn, vendorId.ToString(), device_id.ToString());

                port.processValueItems_out = IoddServiceFactory.GetInstance().GetIoddServiceProcessItems().GetProcessDataOutByDevice(vendorId.ToString(), device_id.ToString(), "", "en");

                List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto> processItemsOut = new List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto>();

                foreach (Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto item in port.processValueItems_out)
                {
                    processItemsOut.Add(new zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessItemDto(item.DataType, item.Subindex, item.BitOffset, item.BitLength, item.Name, item.TranslatedName, item.Description, item.TranslatedDescription, item.DataId, item.Gradient, item.Offset, item.Unit, item.DisplayFormat, item.UnitCode));
                }
                port.ioddProcessDataConverter_out = new zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter(processItemsOut);
            }
                catch (Exception)
            {
                return_value = false;
            }
            return return_value;
        }
        /// <summary>
        /// Optional startTime replaces the start time taken from the adapter, which lets callers
        /// write CSVs without the reply path. Decompress runs first so the port lists are filled,
        /// then the files are written whether or not decompression finished.
        /// </summary>
        public bool CreateCSV(byte[] arrBytes, RecordedDataInfo record_information, String fileName, string startTime = null)
        {
            if (startTime != null)
            {
                _multiStartRecordedTime = startTime;
            }

            bool bDecompressResult = Decompress(arrBytes, record_information);
            WriteCSVFile(fileName, record_information);
            return bDecompressResult;
        }
        /// <summary>
        /// Builds a date and time from the decoded fields, to the second. Fields that make no valid
        /// date, such as month 0, throw, and the current UTC time is returned instead.
        /// </summary>
        private DateTime ConvertTimeStampToDateTime(TIME_STAMP TimeStamp, int microseconds)
        {
            try
            {
                DateTime dt = new DateTime(TimeStamp.Year, TimeStamp.Month, TimeStamp.Day, TimeStamp.Hour, TimeStamp.Minute, TimeStamp.Second);
                dt.AddMicroseconds(microseconds);
                return dt;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Decoded 7-byte time field of a timestamp object: 2-byte year, then month, day, hour,
        /// minute and second.
        /// </summary>
        class TIME_STAMP
        {
            public UInt16 Year;
            public byte Month;
            public byte Day;
            public byte Hour;
            public byte Minute;
            public byte Second;
        }
        /// <summary>
        /// Raw 3 bytes of an IO-Link event object as found in the stream.
        /// </summary>
        class Event
        {
            public byte[] EventData = new byte[3];
        }
        /// <summary>
        /// Walks the compressed stream object by object. The low two bits of each information byte
        /// give the type, and a bad type or a 255 byte aborts. Decoded objects go to the matching
        /// port's list, stamped with a running clock that resets at some timestamps and advances
        /// one record period per process-data object. Any exception, including reading past the
        /// end, returns false and keeps the objects decoded so far.
        /// </summary>
        private bool Decompress(byte[] arrBytes, RecordedDataInfo record_information)
        {
            DateTime dtCurDataTime = new DateTime();
            RecordedPort port = null;
            int iCycleDifference = 0;
            bool bConversionResult = true;
            int LocalPortNumber = 15;

            UInt32 offset = 0;

            //clear list
            for (int i = 0; i < record_information.ports.Length; i++)
            {
                if (record_information.ports[i] == null)
                {
                    break;
                }
                record_information.ports[i].lstDecompressedDataObjects.Clear();
            }

            try
            {

                while (offset < (UInt32)arrBytes.Length)
                {
                    if (arrBytes[offset] != 255)
                    {
                        //Information Byte
                        eDataObjectType DataObjectType = (eDataObjectType)(arrBytes[offset] & 0x03);
                        switch (DataObjectType)
                        {
                            case (eDataObjectType.TimeStamp):
                                {

                                    TIME_STAMP TimeStampFromByte = new TIME_STAMP();
                                    offset++;
                                    eTimestampType Type = (eTimestampType)arrBytes[offset];
                                    offset++;
                                    // Bits 2 to 5 of the byte after the type carry the port
                                    // number: 0x0D, binary 00001101, gives port 3. The same mask
                                    // is used for process data and events.
                                    iCycleDifference = (arrBytes[offset] & 0x3C) >> 2;
                                    offset++;
                                    // The year is little-endian, unlike the big-endian header
                                    // fields read in DecodeData.
                                    TimeStampFromByte.Year = (UInt16)(arrBytes[offset] | (arrBytes[offset + 1] << 8));
                                    TimeStampFromByte.Month = arrBytes[offset + 2];
                                    TimeStampFromByte.Day = arrBytes[offset + 3];
                                    TimeStampFromByte.Hour = arrBytes[offset + 4];
                                    TimeStampFromByte.Minute = arrBytes[offset + 5];
                                    TimeStampFromByte.Second = arrBytes[offset + 6];

                                    // A timestamp object is always 10 bytes: information byte,
                                    // type, port byte and 7 time bytes.
                                    offset += 7;

                                    // Timestamps of type IO event only advance the offset; the
                                    // event object that follows carries that information.
                                    if (Type == eTimestampType.TS_IO_EVENT)
                                    {
                                        //IO-Link event already output, will be overwritten by decoded event info
                                        break;
                                    }
                                    else
                                    {
                                        RepeatCompressionObject RepeatObject = new RepeatCompressionObject();
                                        RepeatObject.ProcessData = "";
                                        RepeatObject.EventData = "";
                                        RepeatObject.EventData = RepeatObject.Timestamp.dateTime.ToString();
                                        RepeatObject.EdataObjectType = eDataObjectType.TimeStamp;
                                        RepeatObject.Timestamp.Type = Type;
                                        // Only record start, start of power failure and end of
                                        // undervoltage reset the running clock to the stored time;
                                        // all other timestamps take the current clock value.
                                        if (RepeatObject.Timestamp.Type == eTimestampType.TS_UNDERVOL_END ||
                                            RepeatObject.Timestamp.Type == eTimestampType.TS_START_RECORD ||
                                            RepeatObject.Timestamp.Type == eTimestampType.TS_START_DEV_POW_FAILURE)
                                        {
                                            RepeatObject.Timestamp.dateTime = ConvertTimeStampToDateTime(TimeStampFromByte, 0);
                                            dtCurDataTime = RepeatObject.Timestamp.dateTime;
                                        }
                                        else
                                        {
                                            RepeatObject.Timestamp.dateTime = dtCurDataTime;

                                        }
                                        // Port number 15 means all ports: the same object instance
                                        // is added to every configured port's list.
                                        if (iCycleDifference == LocalPortNumber)
                                        {
                                            for (int i = 0; i < record_information.ports.Length; i++)
                                            {
                                                if (record_information.ports[i] == null)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    record_information.ports[i].lstDecompressedDataObjects.Add(RepeatObject);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < record_information.ports.Length; i++)
                                            {
                                                if (record_information.ports[i] == null)
                                                {
                                                    break;
                                                }
                                                if (record_information.ports[i].port == iCycleDifference)
                                                {
                                                    record_information.ports[i].lstDecompressedDataObjects.Add(RepeatObject);
                                                    break;
                                                }

                                            }

                                        }

                                    }

                                    break;
                                }
                            case (eDataObjectType.ProcessData):
                                {

                                    // Layout is one information byte, then for each port with
                                    // process data a port/validity byte followed by its PD-out and
                                    // PD-in bytes.
                                    byte validity = 0;
                                    port = null;

                                    offset++;

                                    for (int i = 0; i < record_information.ports.Length; i++)
                                    {
                                        if (record_information.ports[i] == null)
                                        {
                                            break;
                                        }

                                        // Ports without any process-data length consume no bytes
                                        // here, so the stream must not hold a block for them.
                                        if (PortHasPdData(record_information.ports[i]) == false)
                                        {     //Write nothing for that port, which is not configured
                                            continue;
                                        }

                                        iCycleDifference = (arrBytes[offset] & 0x3C) >> 2;
                                        // Validity keeps the low two bits: bit 0 for PD-in and bit
                                        // 1 for PD-out, later written as separate columns by
                                        // DecodePDUsingIoddParser.
                                        validity = (byte)(arrBytes[offset] & 0x03);

                                        offset++;

                                        // The data length comes from the port named in the byte,
                                        // not from the slot being looped over, so blocks may
                                        // appear in any port order.
                                        for (int j = 0; j < record_information.ports.Length; j++)
                                        {
                                            if (record_information.ports[j] == null)
                                            {
                                                break;
                                            }
                                            else if (record_information.ports[j].port == iCycleDifference)
                                            {   //We have found the correct port
                                                port = record_information.ports[j];
                                                break;
                                            }
                                        }

                                        if (port != null)
                                        {
                                            // Block size is the rounded-up byte length of both
                                            // directions: 3 PD-in bytes and 1 PD-out byte copy 4
                                            // bytes. Array.Copy throws if fewer bytes remain,
                                            // which ends decoding.
                                            int lenpdin = CalculatePdinLength(port.processValueItems_in);
                                            int lenpdout = CalculatePdoutLength(port.processValueItems_out);

                                            byte[] data = new byte[lenpdin + lenpdout];
                                            // Copy chunk of array
                                            Array.Copy(arrBytes, offset, data, 0, data.Length);
                                            offset += (UInt32)(lenpdin + lenpdout);

                                            RepeatCompressionObject RepeatObject = new RepeatCompressionObject();
                                            RepeatObject.ProcessData = "";
                                            RepeatObject.EventData = "";

                                            // Decode PD buffer
                                            RepeatObject.ProcessData = DecodePDUsingIoddParser(port, data, validity, lenpdout);
                                            RepeatObject.Timestamp.dateTime = dtCurDataTime;
                                            port.lstDecompressedDataObjects.Add(RepeatObject);
                                        }
                                    }
                                    // Advances the clock once per process-data object, whatever
                                    // the number of port blocks: at rate 100 each object stamps
                                    // 100 ms after the previous one.
                                    dtCurDataTime = dtCurDataTime.AddMilliseconds((int)record_information.record_rate);

                                    break;
                                }

                            case (eDataObjectType.Event):
                                {
                                    Event Event = new Event();
                                    port = null;

                                    // An event object is 5 bytes: information byte, port byte and
                                    // 3 event bytes.
                                    offset++;
                                    iCycleDifference = (arrBytes[offset] & 0x3C) >> 2;

                                    offset++;
                                    Array.Copy(arrBytes, offset, Event.EventData, 0, Event.EventData.Length);

                                    for (int i = 0; i < record_information.ports.Length; i++)
                                    {
                                        if (record_information.ports[i] == null)
                                        {
                                            break;
                                        }
                                        else if (record_information.ports[i].port == iCycleDifference)
                                        {   //We have found the correct port
                                            port = record_information.ports[i];
                                            break;
                                        }
                                    }

                                    // Events for a port not in the header are skipped, but their
                                    // bytes are still consumed below.
                                    if (port != null)
                                    {
                                        RepeatCompressionObject RepeatObject = new RepeatCompressionObject();

                                        RepeatObject.ProcessData = "";
                                        RepeatObject.EventData = "";

                                        RepeatObject.EventData = DecodeEvent(Event.EventData);

                                        RepeatObject.EdataObjectType = eDataObjectType.Event;
                                        RepeatObject.Timestamp.Type = eTimestampType.TS_IO_EVENT;
                                        RepeatObject.Timestamp.dateTime = dtCurDataTime;

                                        port.lstDecompressedDataObjects.Add(RepeatObject);
                                    }

                                    offset += (UInt32)Event.EventData.Length;
                                    break;
                                }
                            default:
                                // An unknown type is thrown so the catch block turns it into a
                                // false result, as no later object boundary can be found.
                                throw new Exception(" Error in Information Byte, Can't find the start of next compressed Objekt");
                        }
                    }
                    else
                    {
                        throw new Exception(" Error in Information Byte, Can't find the start of next compressed Objekt");
                    }
                }
            }
            catch (Exception ex)
            {
                CrossLogger.Current.Log(ex);
                bConversionResult = false;
            }

            return bConversionResult;
        }
        /// <summary>
        /// True when the port's IODD describes at least one PD-in or PD-out bit. Decompress uses it
        /// to decide which ports have a block in each process-data object.
        /// </summary>
        bool PortHasPdData(RecordedPort recordedPort)
        {
            int pdInLength = CalculatePdinLength(recordedPort.processValueItems_in);
            int pdOutLength = CalculatePdoutLength(recordedPort.processValueItems_out);

            if (pdInLength > 0 || pdOutLength > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Takes the item with the highest bit offset, the later one on ties, adds its bit length
        /// and rounds up to whole bytes. Items at offset 0 with 16 bits and offset 16 with 8 bits
        /// give 24 bits, so 3 bytes; 20 bits would also round to 3. An empty list gives 0.
        /// </summary>
        int CalculatePdinLength(List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto> processValueItems_in)
        {
            int pd_end_offset = 0;

            // Find highest bit offset
            Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto processDataItem = new Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto();
            processDataItem.BitOffset = 0;
            foreach (Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto item in processValueItems_in)
            {
                if (item.BitOffset.GetValueOrDefault() >= processDataItem.BitOffset)
                {
                    processDataItem = item;
                }
            }
            // Calculate total PDin length
            if (processValueItems_in.Count > 0)
            {
                pd_end_offset = processDataItem.BitOffset.GetValueOrDefault() + processDataItem.BitLength;
            }
            // return value in byte
            return ((pd_end_offset + 7) / 8);
        }

        /// <summary>
        /// Same rule as CalculatePdinLength, applied to the PD-out items.
        /// </summary>
        int CalculatePdoutLength(List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto> processValueItems_out)
        {
            int pd_end_offset = 0;

            // Find highest bit offset
            Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto processDataItem = new Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto();
            processDataItem.BitOffset = 0;
            foreach (Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceProcessItemDto item in processValueItems_out)
            {
                if (item.BitOffset.GetValueOrDefault() >= processDataItem.BitOffset)
                {
                    processDataItem = item;
                }
            }

            // Calculate total PDout length
            if (processValueItems_out.Count > 0)
            {
                pd_end_offset = processDataItem.BitOffset.GetValueOrDefault() + processDataItem.BitLength;
            }
            // return value in byte
            return (pd_end_offset + 7) / 8;
        }

        /// <summary>
        /// Writes all bytes as one bit string, most significant bit first, and takes BitLength bits
        /// ending BitOffset bits before the right end. With 2 bytes, offset 4 and length 8 the
        /// slice starts at bit 4 of 16. Integer and float slices become scaled numbers; any other
        /// type comes back as the raw bit string.
        /// </summary>
        public String GetPDValue(Byte[] arrPD, IOLPDDescription pdDesc)
        {
            string strPD = "";
            string strValue = "";
            string strRetValue;
            float fsingleValue;

            foreach (Byte b in arrPD)
            {
                strValue = Convert.ToString(b, 2).PadLeft(8, '0');
                strPD += strValue;
            }

            strRetValue = "";

            int n = pdDesc.BitLength + pdDesc.BitOffset;

            int offset = strPD.Length - n;

            // A field reaching past the left end is clamped to start at the first bit; the slice
            // length stays BitLength.
            if (offset < 0) offset = 0;

            strRetValue = strPD.Substring(offset, pdDesc.BitLength);

            // Integer types must be sign-extended and converted to ...
            switch (pdDesc.DataType)
            {
                case IOL_Datatype.IntegerT:
                case IOL_Datatype.UIntegerT:
                case IOL_Datatype.Float32T:

                    {
                        // Pads to at least 32 bits and a whole number of bytes. Signed integers
                        // copy the top bit, so a 12-bit IntegerT "100000000001" gains twenty
                        // leading 1s and parses as a negative Int32.
                        for (; (strRetValue.Length % 8 != 0) || (strRetValue.Length < 32);)
                        {
                            if (strRetValue[0] == '1' && pdDesc.DataType == IOL_Datatype.IntegerT)
                            {
                                strRetValue = '1' + strRetValue;							// sign extend
                            }
                            else
                            {
                                strRetValue = '0' + strRetValue;
                            }
                        }
                        if (pdDesc.DataType == IOL_Datatype.Float32T)
                        {
                            // The 32 bits are parsed as an Int32 and their bytes reinterpreted as
                            // a float; both BitConverter calls use the same byte order, so the bit
                            // pattern is kept.
                            fsingleValue = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToInt32(strRetValue, 2)), 0);
                            fsingleValue = fsingleValue * Convert.ToSingle(Math.Pow(10, pdDesc.Exponent));
                            strRetValue = fsingleValue.ToString("E", _culture);
                        }
                        else
                        {
                            if (pdDesc.DataType == IOL_Datatype.IntegerT)
                                fsingleValue = Convert.ToInt32(strRetValue, 2);
                            else
                                fsingleValue = Convert.ToUInt32(strRetValue, 2);

                            fsingleValue = fsingleValue * Convert.ToSingle(Math.Pow(10, pdDesc.Exponent));
                            // Scales by 10 to the exponent and shows as many decimals as the
                            // exponent's size: raw 10 with exponent -1 gives 1.0, shown with one
                            // decimal in the current culture.
                            strRetValue = fsingleValue.ToString("F" + Math.Abs(pdDesc.Exponent).ToString(), _culture);
                        }

                        break;

                    }

                default:
                    break;
            }

            return strRetValue;
        }
        /// <summary>
        /// Splits the block into hex: the first length_pdout bytes are PD-out and the rest PD-in.
        /// With 1 PD-out byte, data 01 12 34 gives "01" and "1234". Values from the input converter
        /// are written first, then the output values, then one validity bit per direction that has
        /// values, each followed by the separator. This matches the column order of
        /// WriteColumnHeader.
        /// </summary>
        private string DecodePDUsingIoddParser(RecordedPort port, byte[] arrPD, byte validity, int length_pdout)
        {
            string returnValue = "";
            string pdinValue = "";
            string pdoutValue = "";
            returnValue = "";
            string arrayInHex = ConvertByteArrayToHexString(arrPD);
            string pdOutHexVal = arrayInHex.Substring(0, length_pdout * 2);
            string pdInHexVal = arrayInHex.Substring(length_pdout * 2);

            List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto> outputPdValueList = port.ioddProcessDataConverter_in.ConvertHexValueToProcessValueList(pdInHexVal, true);
            List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto> inputPdValueList = port.ioddProcessDataConverter_out.ConvertHexValueToProcessValueList(pdOutHexVal, true);

            foreach (zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto item in outputPdValueList)
            {
                // A null value becomes an empty field, so the column count per row stays fixed.
                pdinValue =  item.Value != null ? item.Value.ToString() : "";
                returnValue = returnValue + pdinValue + _seprator.ToString() ;
            }
            foreach (zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto item in inputPdValueList)
            {
                pdoutValue = item.Value != null ? item.Value.ToString() : "";
                returnValue = returnValue + pdoutValue + _seprator.ToString() ;
            }
            if(outputPdValueList.Count > 0)
            {
                returnValue = returnValue + ((validity & 0x01)).ToString() + _seprator.ToString();
            }

            if (inputPdValueList.Count > 0)
            {
                returnValue = returnValue + ((validity & 0x02) >> 1).ToString() + _seprator.ToString();
            }
            return returnValue;
        }
        /// <summary>
        /// Two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF". A failure such as null
        /// input is logged and returns an empty string.
        /// </summary>
        public string ConvertByteArrayToHexString(byte[] inputByteArray)
        {
            try
            {
                StringBuilder sb = new StringBuilder(inputByteArray.Length * 2);
                foreach (byte b in inputByteArray)
                {
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                Plugin.CrossLogger.CrossLogger.Current.Error("Failed to parse hex string");
            }
            return string.Empty;
        }
        /// <summary>
        /// Needs exactly 3 bytes; any other input gives an empty string. The event code is printed
        /// from byte 2 then byte 1, so bytes C4 10 8D start with "0x8D10". The top two bits of byte
        /// 0 pick the mode word; here binary 11 gives "Appears".
        /// </summary>
        private string DecodeEvent(byte[] EventData)
        {
            string decodedEvent = "";
            if (EventData != null && EventData.Length == 3)
            {
                decodedEvent = "0x" + EventData[2].ToString("X2") + EventData[1].ToString("X2") + " ";
                decodedEvent += "IODD Event Name ToDO ";
                switch (((EventData[0] & 0xC0) >> 6))
                {
                    case 0b00:
                        decodedEvent += "Reserved ";
                        break;
                    case 0b01:
                        decodedEvent += "Single shot ";
                        break;
                    case 0b11:
                        decodedEvent += "Appears ";
                        break;
                    case 0b10:
                        decodedEvent += "Disappears ";
                        break;
                    default:
                        break;
                }
            }

            return decodedEvent;
        }
        /// <summary>
        /// Writes three key/value blocks: adapter parameters, device parameters and recording
        /// parameters, then the process-data item list. Each line ends with "\r" in addition to the
        /// newline WriteLine adds.
        /// </summary>
        private void WriteHeaderData(StreamWriter streamWriter, RecordedDataInfo record_information, RecordedPort record_port)
        {
            streamWriter.WriteLine("Plug Parameters" + "\r");
            streamWriter.WriteLine("PlugName" + _seprator + record_information.PlugParameters.PlugName + "\r");
            streamWriter.WriteLine("VendorName"  + _seprator + record_information.PlugParameters.VendorName + "\r");
            streamWriter.WriteLine("VendorText" + _seprator + record_information.PlugParameters.VendorText + "\r");
            streamWriter.WriteLine("ProductName" + _seprator + record_information.PlugParameters.ProductName + "\r");
            streamWriter.WriteLine("ProductID" + _seprator + record_information.PlugParameters.ProductName + "\r");
            streamWriter.WriteLine("ProductText" + _seprator + record_information.PlugParameters.ProductText + "\r");
            streamWriter.WriteLine("SerialNumber" + _seprator + record_information.PlugParameters.SerialNumber + "\r");
            streamWriter.WriteLine("Hardware Revision" +  _seprator + record_information.PlugParameters.Hardware_Revision + "\r");
            streamWriter.WriteLine("Firmware Revision" + _seprator  + record_information.PlugParameters.Firmware_Revision + "\r");
            streamWriter.WriteLine("\r");

            streamWriter.WriteLine("Device parameters" + "\r");
            streamWriter.WriteLine("VendorName" + _seprator + record_port.vendor_name + "\r");
            streamWriter.WriteLine("ProductName" + _seprator + record_port.product_name + "\r");
            streamWriter.WriteLine("ProductID" + _seprator  + record_port.product_name + "\r");
            streamWriter.WriteLine("ProductText" + _seprator + record_port.device_description + "\r");
            streamWriter.WriteLine("VendorId" + _seprator + record_port.vendor_id.ToString() + _seprator + "\r");
            streamWriter.WriteLine("DeviceId" + _seprator + record_port.device_id.ToString() + "\r");
            streamWriter.WriteLine("VendorUrl" + _seprator + record_port.vendor_url + "\r");
            streamWriter.WriteLine("SerialNumber" + _seprator + record_port.DeviceParameters.SerialNumber + "\r");
            streamWriter.WriteLine("Hardware Revision" + _seprator  + record_port.DeviceParameters.Hardware_Revision + "\r");
            streamWriter.WriteLine("Firmware Revision" +  _seprator  + record_port.DeviceParameters.Firmware_Revision + "\r");
            streamWriter.WriteLine("ApplicationSpecificTag" + _seprator + record_port.DeviceParameters.Application_Specific_Tag + "\r");
            streamWriter.WriteLine("FunctionTag" + _seprator + record_port.DeviceParameters.Function_Tag + "\r");
            streamWriter.WriteLine("LocationTag" + _seprator + record_port.DeviceParameters.Location_Tag + "\r");
            streamWriter.WriteLine("\r");
            streamWriter.WriteLine("Recording parameters" + "\r");
            streamWriter.WriteLine("Rate" +  _seprator  + record_information.record_rate + _seprator  + "ms" + "\r");
            // The circular-buffer flag is shown inverted: a circular recording prints "no", a
            // linear one "yes".
            streamWriter.WriteLine("Stop when full" + _seprator + (record_information.circular_buffer ? "no" : "yes" ) + "\r");
            streamWriter.WriteLine("Start time" + _seprator + _multiStartRecordedTime + "\r");
            // Relies on WriteCSVFile having set the end time before any header is written.
            streamWriter.WriteLine("End time" + _seprator  + _multiEndRecordedTime + "\r");
            streamWriter.WriteLine("Run time" +  _seprator + record_information.record_duration + _seprator + "min" + "\r");
            streamWriter.WriteLine("\r");

            WriteProcessValueAndDatapoints(streamWriter, record_port);
            streamWriter.WriteLine("\r");
        }
        /// <summary>
        /// Lists every PD-in item and then every PD-out item with its data type and translated
        /// name. The counter starts at 1 for inputs and is reset to 0 for outputs.
        /// </summary>
        private void WriteProcessValueAndDatapoints(StreamWriter streamWriter, RecordedPort record_port)
        {
            streamWriter.WriteLine("Process datas" + "\r");

            int pdoutcount = 1;
            foreach (DeviceProcessItemDto item in record_port.processValueItems_in)
            {
                streamWriter.WriteLine("PDIn" + pdoutcount.ToString() + _seprator + item.DataType + _seprator + item.TranslatedName + "\r");
                pdoutcount++;
            }
            pdoutcount = 0;
            foreach (DeviceProcessItemDto item in record_port.processValueItems_out)
            {
                streamWriter.WriteLine("PDOut" + pdoutcount.ToString() + _seprator + item.DataType + _seprator + item.TranslatedName + "\r");
                pdoutcount++;
            }
        }

        /// <summary>
        /// Columns are DateTime, every PD-in and PD-out item with its unit, one validity column per
        /// direction that has items, then Event, Event Text and Repeat Count. The trailing
        /// separator is cut off.
        /// </summary>
        private void WriteColumnHeader(StreamWriter streamWriter, RecordedPort record_port)
        {
            string colheader = "";
            colheader = "DateTime" + _seprator ;
            foreach (DeviceProcessItemDto item in record_port.processValueItems_in)
            {
                colheader = colheader + item.TranslatedName + "[Unit: " + item.Unit + "]" + _seprator ;
            }
            foreach (DeviceProcessItemDto item in record_port.processValueItems_out)
            {
                colheader = colheader + item.TranslatedName + "[Unit: " + item.Unit + "]" + _seprator ;
            }
            if (record_port.processValueItems_in.Count > 0)
            {
                colheader = colheader + "PDIn Validity" + _seprator ;
            }
            if (record_port.processValueItems_out.Count > 0)
            {
                colheader = colheader + "PDOut Validity" + _seprator ;
            }
            colheader = colheader + "Event" + _seprator ;
            colheader = colheader + "Event Text" + _seprator ;
            colheader = colheader + "Repeat Count" + _seprator ;
            colheader = colheader.Substring(0, colheader.Length - 1);
            streamWriter.WriteLine(colheader + "\r");
        }
        /// <summary>
        /// Header of the event table: time, type and free text.
        /// </summary>
        private void WriteColumnHeaderEvent(StreamWriter streamWriter)
        {
            string colheader = "";
            colheader = "DateTime" + _seprator ;
            colheader = colheader + "Event type" + _seprator ;
            colheader = colheader + "Event information ";
            streamWriter.WriteLine(colheader + "\r");
        }

        /// <summary>
        /// Writes only the event and timestamp objects of the port's list, each with a millisecond
        /// time. A timestamp of unknown type is written with its fixed text and without a time.
        /// </summary>
        private void WriteEventTable(StreamWriter streamWriter, RecordedDataInfo record_information, RecordedPort record_port)
        {
            streamWriter.WriteLine("Event Table" + "\r");

            WriteColumnHeaderEvent(streamWriter);

                for (int iCurDataCount = 0; iCurDataCount < record_port.lstDecompressedDataObjects.Count; iCurDataCount++)
                {
                    if (record_port.lstDecompressedDataObjects[iCurDataCount].EdataObjectType == eDataObjectType.Event)
                {
                        streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "IO-Link Event" + _seprator + record_port.lstDecompressedDataObjects[iCurDataCount].EventData + "\r");
                    }
                    else if (record_port.lstDecompressedDataObjects[iCurDataCount].EdataObjectType == eDataObjectType.TimeStamp)
                    {
                        switch (record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.Type)
                        {
                            case eTimestampType.TS_START_RECORD:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Start Recording" + "\r");
                            break;
                            case eTimestampType.TS_START_DEV_POW_FAILURE:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Power Failure" + "\r");
                            break;
                            case eTimestampType.TS_UNDERVOL_END:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Undervoltage End" + "\r");
                            break;
                            case eTimestampType.TS_IO_CON_LOST:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "IO-Link Connection Lost" + "\r");
                            break;
                            case eTimestampType.TS_IO_PREOP:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Changed to Preoperate" + "\r");
                            break;
                            case eTimestampType.TS_IO_OPERATE:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Changed to Operate" + "\r");
                            break;
                            case eTimestampType.TS_IO_EVENT:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "IO-Link Event" + "\r");
                            break;
                            case eTimestampType.TS_STOP_RECORD:
                            streamWriter.WriteLine(record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + "TimeStamp" + _seprator + "Stop Recording" + "\r");
                            break;
                            default:
                            streamWriter.WriteLine("Unzulässiger Timestamp" + _seprator + _seprator  + "\r");
                            break;
                        }
                    }
                }
        }
        /// <summary>
        /// Builds the Event Text field of the process-data table for event and timestamp objects.
        /// An unknown timestamp type replaces the whole text, prefix included; any other object
        /// type gives an empty string.
        /// </summary>
        private string WriteTimestamp(RepeatCompressionObject repeatObj)
        {
            string ret_value = "";
            if (repeatObj.EdataObjectType == eDataObjectType.Event)
            {
                ret_value = "IO-Link Event: " + repeatObj.EventData;
            }
            else if (repeatObj.EdataObjectType == eDataObjectType.TimeStamp)
            {
                ret_value = "TimeStamp: ";
                switch (repeatObj.Timestamp.Type)
                {
                    case eTimestampType.TS_START_RECORD:
                        {
                            ret_value += "Start Recording ";
                            break;
                        }
                    case eTimestampType.TS_START_DEV_POW_FAILURE:
                        {
                            ret_value += "Power Failure ";
                            break;
                        }
                    case eTimestampType.TS_UNDERVOL_END:
                        {
                            ret_value += "Undervoltage End ";
                            break;
                        }
                    case eTimestampType.TS_IO_CON_LOST:
                        {
                            ret_value += "IO-Link Connection Lost ";
                            break;
                        }
                    case eTimestampType.TS_IO_PREOP:
                        {
                            ret_value += "Changed to Preoperate ";
                            break;
                        }
                    case eTimestampType.TS_IO_OPERATE:
                        {
                            ret_value += "Changed to Operate ";
                            break;
                        }
                    case eTimestampType.TS_IO_EVENT:
                        {
                            ret_value += "IO-Link Event ";
                            break;
                        }
                    case eTimestampType.TS_STOP_RECORD:
                        {
                            ret_value += "Stop Recording ";
                            break;
                        }
                    default:
                        {
                            ret_value = "Unknown Event ";
                            break;
                        }
                }
            }
            return ret_value;
        }
        /// <summary>
        /// Computes the end time once, then writes one file per configured port until the first
        /// null slot. Each file holds the header, the event table and the process-data table. Start
        /// 10:00:00 with duration 90 gives end 11:30:00; a start time DateTime.Parse cannot read
        /// throws out of this method.
        /// </summary>
        private void WriteCSVFile(String Filename, RecordedDataInfo record_information)
        {
            var startTime = DateTime.Parse(_multiStartRecordedTime);
            int timeinmn = Convert.ToInt32(record_information.record_duration);
            _multiEndRecordedTime = startTime.AddMinutes(timeinmn).ToString();
            for (int i = 0; i < record_information.ports.Length; i++)
            {
                if (record_information.ports[i] == null)
                {
                    break;
                }
                RecordedPort record_port = record_information.ports[i];
                // Each port's file is the base name plus "_port_" and the port number, for example
                // "<base>_port_3".
                string filenam = Filename + "_port_" + record_port.port.ToString();
                _allFiles.Add(filenam);
                ExtensionMethodHelper.WriteCustomLogsToConsole("WriteCSVFile For Multi method initiated", nameof(WriteCSVFile));
                var streamWriter = App.DirectoryService.SaveFileToCache(Path.GetFileName(filenam), "");
                // Counts the empty fields a non-process-data row needs before the Event column:
                // one per item plus one validity column per direction that has items. Three PD-in
                // and two PD-out items give 4 + 3 = 7.
                int chkpd = 0;
                if (record_port.processValueItems_in.Count > 0)
                {
                    chkpd++;
                    foreach (DeviceProcessItemDto item in record_port.processValueItems_in)
                    {
                        chkpd++;
                    }
                }

                if (record_port.processValueItems_out.Count > 0)
                {
                    chkpd++;
                    foreach (DeviceProcessItemDto item in record_port.processValueItems_out)
                    {
                        chkpd++;
                    }
                }
                WriteHeaderData(streamWriter, record_information, record_port);
              
                WriteEventTable(streamWriter, record_information, record_port);
                streamWriter.WriteLine("\r");
                streamWriter.WriteLine("Process data table" + "\r");
                WriteColumnHeader(streamWriter, record_port);

                string csvRow = "";
                for (int iCurDataCount = 0; iCurDataCount < record_port.lstDecompressedDataObjects.Count; iCurDataCount++)
                {
                    csvRow = "";
                    if (record_port.lstDecompressedDataObjects[iCurDataCount].ProcessData != "")
                    {
                        // ProcessData already ends with a separator, so the two added separators
                        // leave Event and Event Text empty before the repeat count.
                        csvRow = record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator + record_port.lstDecompressedDataObjects[iCurDataCount].ProcessData;
                        csvRow = csvRow + _seprator;
                        csvRow = csvRow + _seprator;
                    }
                    else
                    {
                        // Timestamp and event rows leave every process-data and validity column
                        // empty, put "1" in the Event column and the text from WriteTimestamp in
                        // Event Text.
                        csvRow = record_port.lstDecompressedDataObjects[iCurDataCount].Timestamp.dateTime.ToString("dd/MM/yyyy HH:mm:ss.fff") + _seprator;
                        for (int i1 = 0; i1 < chkpd; i1++)
                        {
                            csvRow = csvRow + _seprator;
                        }
                        csvRow = csvRow + "1";
                        csvRow = csvRow + _seprator;
                        csvRow = csvRow + WriteTimestamp(record_port.lstDecompressedDataObjects[iCurDataCount]);
                        csvRow = csvRow + _seprator;
                    }
                    // Every row ends with a repeat count of 1.
                    csvRow = csvRow + 1;

                    streamWriter.WriteLine(csvRow + "\r");
                }

                streamWriter.Close();
            }

        }
        /// <summary>
        /// Must run before DecodeData: it creates the static progress dialog and a new cancellation
        /// source and links the dialog's button to cancelling. The popup is pushed on the UI thread
        /// without awaiting, so it can appear after this method returns.
        /// </summary>
        public async Task ShowProgressDialog()
        {
            try
            {
                _progressDialog = new zennetraPopupProgressPage(cmnLocalization.pvrResource.CmnLoading, cmnLocalization.pvrResource.DlgPlugFileTitle,
                                                            cmnLocalization.pvrResource.CmnDlgCancel, cmnLocalization.pvrResource.DlgRecordingMessageText);
                _progressDialog.OnActionButtonClicked += OnCancleButtonClicked;
                cancellationTokenSource = new CancellationTokenSource();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopupNavigation.Instance.PushAsync(_progressDialog);
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Only signals the token; the CSV file loop checks it, the decode steps do not.
        /// </summary>
        private void OnCancleButtonClicked(object sender, EventArgs e)
        {
            cancellationTokenSource.Cancel();
        }
        /// <summary>
        /// Closes the dialog on the UI thread and does nothing when no dialog was created.
        /// </summary>
        public async Task HideProgressDialog()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _progressDialog?.Close();
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Blank messages are ignored. Otherwise a one-message popup is pushed on the UI thread,
        /// and this method returns before the popup is shown.
        /// </summary>
        private async Task ShowMessageDialog(string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }
                Device.BeginInvokeOnMainThread(async () => {
                    var dialog = new zennetraDialogObject(message);
                    await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog));
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
    }
}
