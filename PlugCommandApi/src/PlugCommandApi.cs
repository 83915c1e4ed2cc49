/*
 * The one entry point for plug commands. Inline plug commands are looked up in BtPlugIoTCommands,
 * written through BtCommandDispatcher and answered at once from the plug's reply frame. IoT-Core
 * requests for the multi adapter are handed to the QueueProcessor; their replies arrive later
 * through QueueProcessor.CommandResponseReceived.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Classes.Exceptions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Enums;
using PlugCommandApi.Interfaces;
using PlugCommandApi.Queuing;
using Plugin.CrossBluetooth;

namespace PlugCommandApi
{
    public class PlugCommandApi : IPlugCommandApi
    {
        private static readonly object _lock = new object();
        private static readonly object _plugLock = new object();
        private static PlugCommandApi _instance;
        private static ICrossBluetooth _bluetooth;
        private DeviceType _deviceType = DeviceType.InlinePlug;
        private bool _isInitialized = true;

        private PlugCommandApi()
        {
        }

        public static PlugCommandApi GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                    _instance = new PlugCommandApi();
                return _instance;
            }
        }

        /// <summary>
        /// The platform the commands are framed for, Android unless InitCommandApi says otherwise
        /// </summary>
        public static RuntimePlatform RuntimePlatform { get; private set; }

        /// <summary>
        /// The backend given to InitCommandApi; without one, the backend CrossBluetooth.Current
        /// picks at each call, so that switching UseMock takes effect at once
        /// </summary>
        public static ICrossBluetooth CrossBluetooth => _bluetooth ?? Plugin.CrossBluetooth.CrossBluetooth.Current;

        public bool InitCommandApi(ICrossBluetooth bluetooth, RuntimePlatform platform, DeviceType deviceType)
        {
            _bluetooth = bluetooth;
            RuntimePlatform = platform;
            _deviceType = deviceType;
            _isInitialized = true;
            return true;
        }

        public CommandResponseEventArgs SendCommand(BtPlugCommandEnum btPlugCommand, object data, int portNumber = 0, bool returnBytesOnly = false)
        {
            if (!_isInitialized)
                throw new CommandInitializationException();

            if (btPlugCommand == BtPlugCommandEnum.IoTCoreRequest)
            {
                var ioTCoreRequest = (IoTCoreRequest)data;
                QueueProcessor.Instance.QueueCommand(ioTCoreRequest);
                return new IoTCommandResponseEventArgs { Command = ioTCoreRequest, CommandId = ioTCoreRequest.CommandId, RequestAddress = ioTCoreRequest.Url };
            }

            var command = new BtPlugIoTCommands()[btPlugCommand, _deviceType];
            if (command == null)
                throw new CommandNotFoundException();

            // The data objects the callers pass have the shape of the request's data field, except the
            // index of an acyclic read (Index/SubIndex in either case) and a hex string to set (newvalue).
            var value = data == null ? null : JObject.FromObject(data);
            var index = value?.GetValue("index", StringComparison.OrdinalIgnoreCase);
            ICommandRequest request = data == null
                ? new JsonRequestNoData { adr = command.Url }
                : btPlugCommand == BtPlugCommandEnum.IOLinkReadAcyclic && index != null
                ? new JsonRequestWithIndexData { adr = command.Url, data = new JsonIndexData { index = (ushort)index, subindex = (byte)(value.GetValue("subindex", StringComparison.OrdinalIgnoreCase) ?? 0) } }
                : value["HexString"] != null
                ? new JsonRequestWithData { adr = command.Url, data = new JsonData { newvalue = (string)value["HexString"] } }
                : new JsonRequestWithData { adr = command.Url, data = data };
            // One command at a time: the plug's replies come back on one stream, each read by the command that waits for it.
            CommandResult result;
            lock (_plugLock)
                result = BtCommandDispatcher.Instance.SendCommandToPlug(request, btPlugCommand).Result;

            if (returnBytesOnly)
                return new CommandResponseEventArgs { Command = btPlugCommand, Content = result?.ResponseBytes, HasError = result == null || !result.IsSuccess };
            // A read by index answers with the index it was for, as the device information pages step through them.
            if (request is JsonRequestWithIndexData indexRequest && result?.ResponseBytes != null)
                return BtCommandDispatcher.Instance.ParseJsonResponseForDeviceInformation(BtCommandDispatcher.Instance.DecodeJson(result.ResponseBytes.ToList()), indexRequest.data.index);
            return BtCommandDispatcher.ExtractResponseResult(result, btPlugCommand);
        }

        public CommandResponseEventArgs SendCommand(BtPlugCommandEnum btPlugCommand, int portNumber = 0)
        {
            return SendCommand(btPlugCommand, null, portNumber);
        }

        /// <summary>
        /// Drops the backend and the queued requests; commands fail until InitCommandApi runs again
        /// </summary>
        public void Dispose()
        {
            _bluetooth = null;
            _isInitialized = false;
            QueueProcessor.Instance.ClearCommandQueue();
        }
    }
}
