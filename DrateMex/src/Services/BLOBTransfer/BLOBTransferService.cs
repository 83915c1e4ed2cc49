/*
 * Reads one data block from the device on the selected port by queuing read and write commands and
 * reacting to each response as it arrives. ReadBlob subscribes to the queue processor's response
 * event and asks for the id state. Each handler then queues the next step, so a run goes: id
 * check, start write, size read, repeated segment reads, CRC read, finish write. Any failing step
 * sends an abort write instead. The fields hold the state of the single transfer in progress, and
 * collected Errors are handed to the callback when the abort response returns, while a clean
 * finish hands over the hex data and its size.
 */
using Newtonsoft.Json.Linq;
using System;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Plugin.CrossLogger;
using System.Reactive;
using System.Reactive.Concurrency;
using PlugCommandApi.Queuing;
using System.Reactive.Linq;

namespace DrateMex.Services.BLOBTransfer
{
    public class BLOBTransferService : IBLOBTransferService
    {
        const ushort BLOBIdle = 0;
        /// <summary>
        /// Index 49 is read only to learn whether the channel is idle; index 50 carries the start,
        /// abort and finish writes and the size, segment and CRC reads.
        /// </summary>
        const ushort BLOBIDIndex = 49;
        const ushort BLOBChannelIndex = 50;

        /// <summary>
        /// Expected first byte of a response: InfoRead heads the size reply, LastSegment marks the
        /// final segment and BLOBCRC heads the checksum reply.
        /// </summary>
        const byte InfoRead = 0x10;
        const byte InfoWrite = 0x11;
        const byte LastSegment = 0x30;
        const byte BLOBCRC = 0x40;
        /// <summary>
        /// Hex command codes written to index 50; the start code is followed directly by the block
        /// id.
        /// </summary>
        const string CmdAbort = "F0";
        const string CmdStart = "F1";
        const string CmdFinish = "F2";
        const int OFFSET = 0xB7;
        const int Success = 200;
        /// <summary>
        /// Holds the assembled hex string after the last segment, but AbortBLOB overwrites it with
        /// CmdAbort, which is why HandleBlobFinish checks _isAborted before handing it out.
        /// </summary>
        private object _blobData = null;
        private uint _blobSize = 0;
        private string _blobId = null;
        /// <summary>
        /// Segment counter expected in the low nibble of the next segment's first byte; it runs 0
        /// to 15 and then wraps to 0.
        /// </summary>
        private byte _flowControl = 0;
        private byte[] _arrBytes = null;
        private bool _readError = false;
        private uint _crc32 = 0;
        private uint _receivedCRC32 = 0;
        private bool _finished = false;
        private bool _isAborted = false;
        /// <summary>
        /// Concatenated payload hex of all segments received so far, with each segment's header
        /// byte left out.
        /// </summary>
        private string _readHexString = "";

        IBLOBTransferServiceCallback _callback;

        /// <summary>
        /// Static, so one lock object is shared by every instance of the service.
        /// </summary>
        static readonly object _lock = new object();

        private ObservableCollection<string> _errors = new ObservableCollection<string>();
        /// <summary>
        /// Messages added by CollectErrors; HandleAbort copies them out for the callback.
        /// </summary>
        public ObservableCollection<string> Errors
        {
            get
            {
                return _errors; 
            }
            set
            { 
                _errors = value; 
            }
        }

        /// <summary>
        /// Ids of queued commands whose responses are still expected; HandleObserverResponse
        /// removes each id as its response arrives.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();
        private List<int> CommandIdsToListen
        {
            get
            {
                lock (_lock)
                {
                    return _commandIdsToListen;
                }
            }
            set
            {
                lock (_lock)
                {
                    _commandIdsToListen = value;
                }
            }
        }

        private void AddCommandIdToListen(int commandId)
        {
            lock (_lock)
            {
                _commandIdsToListen.Add(commandId);
            }
        }

        IDisposable _commandSubscription;
        /// <summary>
        /// Ids attached to every queued request; the subscription filter and the dispatch switch
        /// both key on them.
        /// </summary>
        private const int BLOB_START_COMMAND_ID = 0xB8;
        private const int BLOB_ABORT_COMMAND_ID = 0xB9;
        private const int BLOB_FINISH_COMMAND_ID = 0xBA;
        private const int BLOB_READ_COMMAND_ID = 0xBB;
        private const int BLOB_ID_COMMAND_ID = 0xBC;
        private const int BLOB_SIZE_COMMAND_ID = 0xBE;
        private const int BLOB_CRC_COMMAND_ID = 0xBF;

        /// <summary>
        /// The subscription is set up before the first read is queued, so its response cannot
        /// arrive before anyone is listening.
        /// </summary>
        public void ReadBlob(string blobId, IBLOBTransferServiceCallback callback)
        {
            _callback = callback;
            _blobId = blobId;
            _isAborted = false;
            Errors?.Clear();

            AddQueueSubscription();
            // Step 1 Read BLOB id
            AddCommandIdToListen(QueueReadCommand(BLOB_ID_COMMAND_ID, "BLOB_ID_COMMAND_ID", data: null, index: BLOBIDIndex));
        }

        /// <summary>
        /// Subscribes only once: while _commandSubscription is set, later calls reuse it. Responses
        /// whose id is not in listOfCommands are dropped. ObserveOn hands the rest, in order, to a
        /// scheduler thread rather than the thread that raised the event.
        /// </summary>
        void AddQueueSubscription()
        {
            try
            {
                if (_commandSubscription is null)
                {
                    var observer = Observer.Create<IoTCommandResponseEventArgs>(
                            result =>
                            {
                                HandleObserverResponse(result);
                            },
                            onError =>
                            {

                            },
                            () =>
                            {

                            }
                        );

                    var listOfCommands = new List<int>
                {
                    BLOB_START_COMMAND_ID,
                    BLOB_READ_COMMAND_ID,
                    BLOB_ABORT_COMMAND_ID,
                    BLOB_FINISH_COMMAND_ID,
                    BLOB_ID_COMMAND_ID,
                    BLOB_SIZE_COMMAND_ID,
                    BLOB_CRC_COMMAND_ID
                };

                    _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                    handler => QueueProcessor.Instance.CommandResponseReceived += handler,
                    handler => QueueProcessor.Instance.CommandResponseReceived -= handler)
                .Where(command => (listOfCommands.Contains(command.EventArgs.CommandId)))
                .Select(command => command.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observer);
                }
            }
            catch (Exception e)
            {
                // A failure while subscribing is only logged, so ReadBlob still queues its first
                // command.
                CrossLogger.Current.Error(e.Message);
            }
        }

        /// <summary>
        /// Disposing detaches the event handler; clearing the field lets AddQueueSubscription
        /// subscribe again later.
        /// </summary>
        void RemoveQueueSubscription()
        {
            if (_commandSubscription != null)
            {
                _commandSubscription.Dispose();
                _commandSubscription = null;
            }
        }

        /// <summary>
        /// Pulls the "value" string from the JSON content and dispatches on the command id. Value
        /// is null when the content is not a JObject or has no such key.
        /// </summary>
        void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            var value = string.Empty;
            lock (_lock)
            {
                if (CommandIdsToListen.Count > 0 && CommandIdsToListen.Contains(result.CommandId))
                    CommandIdsToListen.Remove(result.CommandId);
            }

            value = (result.Content as JObject)?.Value<string>("value");
            switch (result.CommandId)
            {
                // The id, segment and CRC cases act on the value alone, without looking at
                // ResponseCode.
                case BLOB_ID_COMMAND_ID:
                    {
                        HandleBLOBId(value);
                    }
                    break;
                case BLOB_START_COMMAND_ID:
                    {
                        if (result.ResponseCode == Success)
                        {
                            _callback.StartedReadingBlob();
                            //Request for the BLOB_SIZE_COMMAND_ID
                            AddCommandIdToListen(QueueReadCommand(BLOB_SIZE_COMMAND_ID, "BLOB_SIZE_COMMAND_ID", data: null, index: BLOBChannelIndex));
                        }
                        else
                        {
                            CollectErrors("start", result.ResponseCode, Resources.Localization.cmnLocalization.pvrResource.TxtBlobReadStartError);
                            AbortBLOB();
                        }
                    }
                    break;
                case BLOB_SIZE_COMMAND_ID:
                    {
                        if (result.ResponseCode == Success)
                        {
                            HandleBlobSize(value);
                        }
                        else
                        {
                            CollectErrors("get BLOB Size", result.ResponseCode, Resources.Localization.cmnLocalization.pvrResource.TxtBlobReadBlobSizeError);
                            AbortBLOB();
                        }
                    }
                    break;
                case BLOB_READ_COMMAND_ID:
                    {
                        HandleBlobRead(value);
                    }
                    break;
                case BLOB_CRC_COMMAND_ID:
                    {
                        HandleBlobCRC(value);
                    }
                    break;
                // The callback always receives the collected errors, whatever code the abort
                // response carries.
                case BLOB_ABORT_COMMAND_ID:
                    {
                        if (result.ResponseCode != Success)
                            CollectErrors("abort", result.ResponseCode, Resources.Localization.cmnLocalization.pvrResource.TxtBlobAbortError);
                        HandleAbort();
                    }
                    break;
                // Only a successful finish response lets the data reach the callback.
                case BLOB_FINISH_COMMAND_ID:
                    {
                        if (result.ResponseCode != Success)
                        {
                            CollectErrors("finish", result.ResponseCode, Resources.Localization.cmnLocalization.pvrResource.TxtBlobBadFinishError);
                            AbortBLOB();
                        }
                        else
                        {
                            HandleBlobFinish();
                        }
                    }
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Uses the given URL when one is supplied; otherwise it builds a read of index and
        /// subIndex on the selected port. Data is wrapped as { value = data }. The request is sent
        /// and its CommandId returned so the caller can add it to CommandIdsToListen.
        /// </summary>
        int QueueReadCommand(int commandId, string commandName, string url = "", object data = null, int index = 0, int subIndex = 0)
        {
            var ioTCoreRequest = new IoTCoreRequest();
            if (!string.IsNullOrEmpty(url))
            {
                ioTCoreRequest.Url = url;
            }
            else
            {
                ioTCoreRequest = new IoTCoreRequest().CreateIoLinkReadCommand(portNumber: App.SelectedPortNumber.Value, index: index, subindex: subIndex);
            }
            ioTCoreRequest.CommandId = commandId;
            ioTCoreRequest.CommandName = commandName;
            if (data != null)
            {
                ioTCoreRequest.Data = new { value = data };
            }
            ioTCoreRequest.IsIOLinkMasterRequest = false;
            ioTCoreRequest.SendCommand(true);
            return ioTCoreRequest.CommandId;
        }

        /// <summary>
        /// Same as QueueReadCommand but builds a write, passing data as a string; a non-string data
        /// object becomes null through the as cast.
        /// </summary>
        int QueueWriteCommand(int commandId, string commandName, string url = "", object data = null, int index = 0, int subIndex = 0)
        {
            var ioTCoreRequest = new IoTCoreRequest();
            if (!string.IsNullOrEmpty(url))
            {
                ioTCoreRequest.Url = url;
            }
            else
            {
                ioTCoreRequest = new IoTCoreRequest().CreateIoLinkWriteCommand(portNumber: App.SelectedPortNumber.Value, index: index, subindex: 0, value: data as string);
            }
            ioTCoreRequest.CommandId = commandId;
            ioTCoreRequest.CommandName = commandName;
            ioTCoreRequest.IsIOLinkMasterRequest = false;
            ioTCoreRequest.SendCommand(true);
            return ioTCoreRequest.CommandId;
        }

        /// <summary>
        /// Records only when responseCode differs from Success. The internal checks pass 0, so they
        /// always record; for example, a CRC mismatch passes 0 and its message is added. A null
        /// message is stored as an empty string.
        /// </summary>
        void CollectErrors(string parameter, int responseCode, string errorMessage = "")
        {
            if (responseCode != Success)
            {
                Errors.Add(errorMessage ?? "");
                CrossLogger.Current.Error($"Writing parameter failed:: {parameter} | {responseCode} {errorMessage}");
            }
        }

        /// <summary>
        /// The hex reply is parsed as a signed 16-bit value and cast back, so "FFFF" gives 65535.
        /// Only 0, the idle state, leads to the start write (for example "F1" plus the block id);
        /// any other value records an error and reports the abort to the callback.
        /// </summary>
        void HandleBLOBId(string hexValue)
        {
            if (hexValue != null)
            {
                ushort blobId = (ushort)Int16.Parse(hexValue, NumberStyles.HexNumber);
                if (blobId == BLOBIdle)
                {
                    string data = CmdStart + _blobId;
                    AddCommandIdToListen(QueueWriteCommand(BLOB_START_COMMAND_ID, "BLOB_START_COMMAND_ID", data: data, index: BLOBChannelIndex));
                }
                else
                {
                    CollectErrors("start", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobReadStartError);
                    HandleAbort();
                }
            }
        }

        /// <summary>
        /// The reply must begin with InfoRead, followed by the size in four big-endian bytes. For
        /// example, "1000000100" gives 0x00000100 = 256 bytes. The per-transfer read state is reset
        /// before the first segment read is queued; with any other header, only an error is
        /// recorded.
        /// </summary>
        void HandleBlobSize(string value)
        {
            if (value != null)
            {
                Byte[] arrBytes = StringToByteArray(value);
                if (arrBytes[0] == InfoRead)
                {
                    _blobSize = ((uint)arrBytes[1] << 24) + (uint)((arrBytes[2] << 16)) + (uint)((arrBytes[3] << 8)) + arrBytes[4];
                    _readHexString = string.Empty;
                    _flowControl = 0;
                    _arrBytes = null;
                    _finished = false;
                    _readError = false;
                    //Request for the BLOB_READ_COMMAND_ID
                    AddCommandIdToListen(QueueReadCommand(BLOB_READ_COMMAND_ID, "BLOB_READ_COMMAND_ID", data: null, index: BLOBChannelIndex));
                }
                else
                    CollectErrors("read", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobReadError);
            }
        }

        /// <summary>
        /// Byte 0 of each segment is a header: LastSegment ends the transfer, and any other value
        /// must carry the expected counter in its low nibble. For example, "0A1122" has header
        /// 0x0A, matches counter 10, and appends "1122".
        /// </summary>
        void HandleBlobRead(string value)
        {
            if (value != null)
            {
                _readHexString = _readHexString + value.Substring(2, value.Length - 2);
                _arrBytes = StringToByteArray(value);
                if (_arrBytes[0] == LastSegment)
                {
                    _finished = true;
                }
                else
                {
                    if ((_arrBytes[0] & 0x0f) != _flowControl)
                    {
                        _readError = true;
                        // Flow control byte is wrong
                        CollectErrors("BLOB", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobReadFlowControlError);
                    }
                }
                // The counter advances on every segment, the last one included, and wraps from 15
                // back to 0.
                _flowControl++;
                if (_flowControl > 15)
                    _flowControl = 0;

                if (_blobSize != 0)
                {
                    // Percentage of bytes received against the announced size; 128 of 256 bytes
                    // gives 50. The final segment can carry more bytes than remain, so the value
                    // can pass 100 before the cut below.
                    int progress = (StringToByteArray(_readHexString).Length * 100) / (int)_blobSize;
                    _callback.OnProgressUpdated(progress);
                }

                // Segments are requested one at a time, each after the previous reply, until the
                // last-segment marker arrives.
                if (!_finished)
                {
                    AddCommandIdToListen(QueueReadCommand(BLOB_READ_COMMAND_ID, "BLOB_READ_COMMAND_ID", data: null, index: BLOBChannelIndex));
                }
                else
                {
                    // A counter mismatch seen in any segment is acted on only here, after the
                    // final segment, by recording an error and aborting.
                    if (_readError)
                    {
                        if (_arrBytes != null)
                        {
                            CollectErrors("to connect", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobFlowControlSegmentError);
                        }
                        else
                            CollectErrors("to connect", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobFlowControlSegmentError);
                        AbortBLOB();
                    }
                    else
                    {
                        // Keeps exactly _blobSize bytes (two hex characters each), dropping the
                        // extra bytes of the final segment.
                        _readHexString = _readHexString.Substring(0, (int)_blobSize * 2);
                        _blobData = _readHexString;
                        Byte[] arrBytes = StringToByteArray(_readHexString);
                        // The checksum is computed over exactly _blobSize bytes and kept for
                        // comparison with the device's value in HandleBlobCRC.
                        _crc32 = BLOB_CRC32_BitWise(arrBytes, _blobSize);
                        if (_finished && !_readError)
                        {
                            //Request for the BLOB_CRC_COMMAND_ID
                            AddCommandIdToListen(QueueReadCommand(BLOB_CRC_COMMAND_ID, "BLOB_CRC_COMMAND_ID", data: null, index: BLOBChannelIndex));
                        }
                        else
                        {
                            AbortBLOB();
                        }
                    }
                }
            }
            else
                CrossLogger.Current.Debug("The BLOB read value is null");
        }
        /// <summary>
        /// The reply must start with BLOBCRC, followed by the checksum in four big-endian bytes. A
        /// match sends the finish code; a mismatch records an error and aborts. Any other header
        /// only records an error.
        /// </summary>
        void HandleBlobCRC(string value)
        {
            if (value != null)
            {
                _arrBytes = StringToByteArray(value);
                if (_arrBytes[0] == BLOBCRC)
                {
                    _receivedCRC32 = ((uint)_arrBytes[1] << 24) + (uint)((_arrBytes[2] << 16)) + (uint)((_arrBytes[3] << 8)) + _arrBytes[4];
                    if (_receivedCRC32 == _crc32)
                    {
                        AddCommandIdToListen(QueueWriteCommand(BLOB_FINISH_COMMAND_ID, "BLOB_FINISH_COMMAND_ID", data: CmdFinish, index: BLOBChannelIndex));
                    }
                    else
                    {
                        CollectErrors("CRC check", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobCRCError);
                        AbortBLOB();
                    }
                }
                else
                    CollectErrors("communication", 0, Resources.Localization.cmnLocalization.pvrResource.TxtBlobInvalidCRCError);
            }
        }
        /// <summary>
        /// Setting _isAborted keeps a later finish response from reporting data; the abort code
        /// goes out as a write to index 50.
        /// </summary>
        void AbortBLOB()
        {
            _blobData = CmdAbort;
            _isAborted = true;
            AddCommandIdToListen(QueueWriteCommand(BLOB_ABORT_COMMAND_ID, "BLOB_ABORT_COMMAND_ID", data: _blobData, index: BLOBChannelIndex));
        }

        /// <summary>
        /// Hands over the hex string of exactly _blobSize bytes together with the size.
        /// </summary>
        void HandleBlobFinish()
        {
            if (!_isAborted)
            {
                _callback.FinishedReadingBlob(_blobData as string, (int)_blobSize);
            }
        }

        /// <summary>
        /// The callback receives a new list, so later changes to Errors do not alter what it was
        /// given.
        /// </summary>
        void HandleAbort()
        {
            List<string> errorsToReturn = new List<string>();

            if (this.Errors != null)
            {
                foreach (var error in this.Errors)
                {
                    errorsToReturn.Add(error);
                }
            }

            _callback.BlobReadingAborted(errorsToReturn);
        }

        /// <summary>
        /// Each two characters become one byte, so "0A1F" gives {0x0A, 0x1F}. The length must be
        /// even, because an odd length makes the final Substring call throw.
        /// </summary>
        public static Byte[] StringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }


        /// <summary>
        /// Bitwise CRC over the first length bytes, least significant bit first. -(crc &amp; 1) is
        /// all ones when the low bit is set and zero otherwise, so the polynomial constant is XORed
        /// in only on those shifts. The result is complemented before it is returned.
        /// </summary>
        uint BLOB_CRC32_BitWise(Byte[] Data, uint length)
        {
            uint crc = ~0x00000001u;
            uint p = 0;
            while (length-- > 0)
            {
                crc ^= Data[p++];
                for (byte j = 0; j < 8; j++)
                {
                    crc = (crc >> 1) ^ (uint)(-(int)(crc & 1) & 0xEB31D82E);
                }
            }
            return ~crc;
        }

        /// <summary>
        /// Detaches from the response event; responses to commands still queued are then no longer
        /// handled.
        /// </summary>
        public void Dispose()
        {
            RemoveQueueSubscription();
        }

        /// <summary>
        /// Queues the abort write; the callback receives the collected errors when the abort
        /// response arrives.
        /// </summary>
        public void Abort()
        {
            AbortBLOB();
        }
    }
}
