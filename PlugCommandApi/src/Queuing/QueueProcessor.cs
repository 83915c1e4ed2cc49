/*
 * Sends the IoT-Core requests for the multi adapter one at a time and turns what the adapter sends
 * back, JSON raised as CrossBluetooth.DataReceived, into CommandResponseReceived. A reply carries
 * the request it answers (same cid) in Command; events carry none. The next request goes out once
 * the one in flight is answered, could not be written, or has waited as long as a plug read does.
 * ShouldProcessCommands false holds the queue; ClearCommandQueue drops what is not yet sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using Plugin.CrossBluetooth.Shared.Classes.Models;

namespace PlugCommandApi.Queuing
{
    public class QueueProcessor
    {
        private const int ReplyTimeoutInMilliseconds = 10 * 1000;

        private static readonly object _instanceLock = new object();
        private static QueueProcessor _instance;

        private readonly object _lock = new object();
        private readonly Queue<IoTCoreRequest> _queue = new Queue<IoTCoreRequest>();
        private IoTCoreRequest _inFlight;
        private Timer _replyTimer;
        private bool _shouldProcessCommands = true;

        public static QueueProcessor Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = new QueueProcessor();
                    return _instance;
                }
            }
        }

        private QueueProcessor()
        {
        }

        public event EventHandler<IoTCommandResponseEventArgs> CommandResponseReceived;

        /// <summary>
        /// While false, queued requests wait; setting it true sends them on
        /// </summary>
        public bool ShouldProcessCommands
        {
            get { return _shouldProcessCommands; }
            set
            {
                _shouldProcessCommands = value;
                SendNext();
            }
        }

        public void ClearCommandQueue()
        {
            lock (_lock)
                _queue.Clear();
        }

        internal void QueueCommand(IoTCoreRequest request)
        {
            // Subscribed on each request, since CrossBluetooth.ResetEventHandlers drops all handlers.
            Plugin.CrossBluetooth.CrossBluetooth.DataReceived -= OnDataReceived;
            Plugin.CrossBluetooth.CrossBluetooth.DataReceived += OnDataReceived;
            lock (_lock)
                _queue.Enqueue(request);
            SendNext();
        }

        private void SendNext()
        {
            IoTCoreRequest request;
            lock (_lock)
            {
                if (!_shouldProcessCommands || _inFlight != null || _queue.Count == 0)
                    return;
                request = _inFlight = _queue.Dequeue();
                _replyTimer?.Dispose();
                _replyTimer = new Timer(_ => Done(request), null, ReplyTimeoutInMilliseconds, Timeout.Infinite);
            }

            var apiRequest = new ApiRequest
            {
                Commandid = request.CommandId.ToString(),
                DataToWrite = Util.ConvertStringToPlugCompatibleByteArrayUsingIoTHeader(JsonConvert.SerializeObject(request)),
                Timeout = 10
            };
            PlugCommandApi.CrossBluetooth.WriteDataToConnectedDevice(apiRequest)
                .ContinueWith(write => { if (write.IsFaulted || !write.Result) Done(request); });
        }

        private void Done(IoTCoreRequest request)
        {
            lock (_lock)
            {
                if (_inFlight != request)
                    return;
                _inFlight = null;
            }
            SendNext();
        }

        private void OnDataReceived(object sender, ApiResponse<byte[]> e)
        {
            if (e?.Data == null || e.Data.Length == 0)
                return;
            var dispatcher = BtCommandDispatcher.Instance;
            var response = dispatcher.ParseMultJsonResponse(dispatcher.DecodeJson(e.Data.ToList()));
            if (response == null)
                return;

            IoTCoreRequest answered = null;
            lock (_lock)
            {
                if (_inFlight != null && _inFlight.CommandId == response.CommandId)
                    answered = response.Command = _inFlight;
            }
            CommandResponseReceived?.Invoke(this, response);
            if (answered != null)
                Done(answered);
        }
    }
}
