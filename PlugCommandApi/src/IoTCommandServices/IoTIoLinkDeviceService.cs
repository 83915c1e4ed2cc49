/*
 * Tracks IO-Link device requests sent over a shared command queue and routes each response back to
 * the caller's callback by command id. Requests register an entry in ActiveCommands and a
 * command-id-to-port entry in CommandIdPortNoMap before sending, both under _syncLock. One Rx
 * subscription to QueueProcessor's response event keeps only registered ids, moves work onto a new
 * thread and dispatches by command kind to a parser. Device info entries are dropped after a
 * successful reply, while event subscriptions stay until unsubscribed or removed by callback. The
 * singleton tears itself down on a Bluetooth disconnect or on Dispose, so the next Instance access
 * starts with empty tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using PlugCommandApi.Queuing;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Plugin.CrossLogger;

namespace PlugCommandApi.IoTCommandServices
{
    public class IoTIoLinkDeviceService
    {
        /// <summary>
        /// Guards only the lazy creation in Instance; the request tables use _syncLock instead.
        /// </summary>
        private static readonly object _lock = new object();
        private static IoTIoLinkDeviceService _instance;
        /// <summary>
        /// First access builds the service, which hooks the disconnect event and the response
        /// stream; after a disconnect or Dispose clears _instance, the next access builds a new
        /// one.
        /// </summary>
        public static IoTIoLinkDeviceService Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new IoTIoLinkDeviceService();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Maps a command id to the port it targets, because response data paths embed the port
        /// number; for example id 17 sent for port 2 means reading keys under
        /// /iolinkmaster/port[2]/.
        /// </summary>
        private Dictionary<int, int> CommandIdPortNoMap { get; set; }
        /// <summary>
        /// The response stream subscription; disposing it stops all callback dispatch for this
        /// instance.
        /// </summary>
        IDisposable commandSubscription;
        /// <summary>
        /// Guards ActiveCommands and CommandIdPortNoMap, which are touched both by callers and by
        /// the scheduler threads that process responses.
        /// </summary>
        private readonly object _syncLock = new object();
        private IoTIoLinkDeviceService()
        {
            ActiveCommands = new List<IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands>>();
            commandSubscription = null;
            CommandIdPortNoMap = new Dictionary<int, int>();

            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;

            AddObserver();
        }

        private void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            // Unhooks itself and stops the response stream; a caller still holding this instance
            // keeps its entries but receives no further callbacks.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            _instance = null; 
        }

        /// <summary>
        /// Pending device info requests and standing event subscriptions; a response is processed
        /// only if its command id is listed here.
        /// </summary>
        List<IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands>> ActiveCommands { get; set; }

        /// <summary>
        /// Returns true once the request is queued and the callback registered, or false if any
        /// step throws; the callback itself runs later on a scheduler thread.
        /// </summary>
        public bool GetDeviceInfo(int portNo, Action<DeviceServiceResponseClass> deviceInfoCallback)
        {
            try
            {
                var req = new IoTCoreRequest();
                req.CommandId = Util.GetCommandId();
                // One multi-get covers seven paths of the port's device, e.g. port 2 gives
                // /iolinkmaster/port[2]/iolinkdevice/productname and six sibling paths.
                req.CreateGetDataMultiRequest(new List<string> {
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/productname",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/applicationspecifictag",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/deviceid",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/serial",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/vendorid",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/pdin",
                    $"/iolinkmaster/port[{portNo}]/iolinkdevice/pdout"
                });
                // Registration happens before SendCommand so a fast reply already finds its entry;
                // Dictionary.Add throws if the id is already mapped, and the catch turns that into
                // false.
                lock (_syncLock)
                {
                    ActiveCommands.Add(new IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands>()
                    {
                        Callback = deviceInfoCallback,
                        CommandName = DeviceServiceCommands.AllAttributes,
                        CommandId = req.CommandId
                    });
                    CommandIdPortNoMap.Add(req.CommandId, portNo);
                }
                req.SendCommand(true);

                return true;

            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                return false;
            }
        }

        /// <summary>
        /// Registers a standing subscription for data-change events on a port; every later response
        /// carrying the port's fixed id goes to callback until unsubscribed.
        /// </summary>
        public void SubscribeToIoLinkDeviceEvent(short portNo, Action<DeviceServiceResponseClass> callback)
        {
            var req = new IoTCoreRequest();
            req.Url = $"/iolinkmaster/port[{portNo}]/iolinkdevice/iolinkevent/datachanged/subscribe";
            req.CommandName = "sub_pdin";
            var key = $"soeevnt{portNo}";
            req.Data = new
            {
                Key = key,
                Value = new List<string> { "null" },
            };

            // Indexing the per-port id table throws for a port it does not cover, and that
            // exception reaches the caller because this method has no catch.
            req.CommandId = Classes.Constants.IoLinkEventCommandIds[portNo];
            lock (_syncLock)
            {
                // A port subscribed again keeps one entry (its id is fixed per port), with the new callback.
                ActiveCommands.RemoveAll(x => x.CommandId == req.CommandId);
                ActiveCommands.Add(new IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands>()
                {
                    Callback = callback,
                    CommandName = DeviceServiceCommands.IoLinkEvent,
                    CommandId = req.CommandId
                });
                // The indexer, unlike Add, overwrites an existing mapping for a port that is
                // subscribed again.
                CommandIdPortNoMap[req.CommandId] = portNo;
            }
            req.SendCommand(true);
        }

        public void UnsubscribeFromDeviceIoLinkEvents(int portNo)
        {
            var key = $"soeevnt{portNo}";
            // The port's event entry is found by the port's fixed command id: the port's device info requests map to the port as well.
            var commandId = Classes.Constants.IoLinkEventCommandIds[portNo];
            lock (_syncLock)
            {
                // The local entry is removed only if it is mapped, but the unsubscribe request is
                // sent either way.
                if (CommandIdPortNoMap.ContainsKey(commandId))
                {
                    CommandIdPortNoMap?.Remove(commandId);
                    var activeCommand = ActiveCommands?.FirstOrDefault(x => x.CommandId == commandId);
                    ActiveCommands?.Remove(activeCommand);
                }
            }
            
            new IoTCoreRequest
            {
                CommandId = Classes.Constants.IoLinkEventCommandIds[portNo],
                Url = $"/iolinkmaster/port[{portNo}]/iolinkdevice/iolinkevent/datachanged/unsubscribe",
                Data = new
                {
                    Key = key
                }
            }.SendCommand(true);
        }

        /// <summary>
        /// Rebuilds the single response subscription, disposing any earlier one first so a response
        /// is not dispatched twice.
        /// </summary>
        private void AddObserver()
        {
            try
            {
                commandSubscription?.Dispose();
                commandSubscription = null;

                var observer = Observer.Create<IoTCommandResponseEventArgs>(result =>
                {
                    IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands> command;
                    lock (_syncLock)
                    {
                        // Looked up again because the entry may have been removed between the
                        // filter and this handler running on its own thread; a missing entry is
                        // skipped.
                        command = ActiveCommands.FirstOrDefault(x => x.CommandId == result.CommandId);
                    }
                    if (command == null)
                        return;

                    switch (command.CommandName)
                    {
                        case DeviceServiceCommands.AllAttributes:
                            ParseDeviceInfoAllAttributes(result, command);
                            break;
                        case DeviceServiceCommands.IoLinkEvent:
                            ParseDeviceEventResponse(result, command);
                            break;
                        default:
                            break;
                    }

                }, onerror =>
                {
                }, () =>
                {
                });

                // Each event is kept only while its id is registered, then moved to
                // NewThreadScheduler so parsing and callbacks run off the thread that raised it;
                // errors and completion are ignored.
                commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                    handler => QueueProcessor.Instance.CommandResponseReceived += handler,
                    handler => QueueProcessor.Instance.CommandResponseReceived -= handler)
                    .Where(x =>
                    {
                        lock (_syncLock)
                        {
                            return ActiveCommands.Any(y => y.CommandId == x.EventArgs.CommandId);
                        }
                    })
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(observer);
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
        }

        /// <summary>
        /// Event replies keep their entry, so each data-change notification for the port reaches
        /// the same callback.
        /// </summary>
        private void ParseDeviceEventResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands> command)
        {
            try
            {
                // Return error response if there has been any error or an unexpected status
                if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.IoLinkEvent)
                {
                    command.Callback.Invoke(new DeviceServiceResponseClass
                    {
                        ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                        DeviceInfoResponseData = null,
                        IoLinkDeviceEvent = null,
                    });

                    return;
                }

                // Content that is not a JSON object gets the same status-only reply as an error.
                if (result.Content as JObject == null ||result.HasError)
                {
                    command.Callback.Invoke(new DeviceServiceResponseClass
                    {
                        ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                        DeviceInfoResponseData = null,
                        IoLinkDeviceEvent = null,
                    });
                    return;
                }

                var jObject = result.Content as JObject;
                int portNo;
                lock (_syncLock)
                {
                    portNo = CommandIdPortNoMap[command.CommandId];
                }

                // The event sits under payload, keyed by the port path, e.g.
                // /iolinkmaster/port[3]/iolinkdevice/iolinkevent for port 3; a missing payload or
                // key throws, and the catch logs it without invoking the callback.
                var ioLinkEventData = (jObject["payload"] as JObject)[$"/iolinkmaster/port[{portNo}]/iolinkdevice/iolinkevent"];

                var code = (int)ioLinkEventData["code"];
                string value = string.Empty;
                // Data is read only for an Ok code; any other code is passed on as the status with
                // an empty value.
                if (code == (int)IoTCoreResponseStatus.Ok)
                {
                    value = ioLinkEventData["data"].ToString();
                }

                var oResponse = new DeviceServiceResponseClass
                {
                    DeviceInfoResponseData = null,
                    IoLinkDeviceEvent = new IoLinkDeviceEvent
                    {
                        PortNo = portNo,
                        EventValueInHex = value
                    },
                    ResponseStatus = (IoTCoreResponseStatus)code
                };

                command.Callback?.Invoke(oResponse);
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
        }

        /// <summary>
        /// Matches by declaring type and method name rather than by delegate identity, so a
        /// delegate bound to the same method on another target is removed too, along with its port
        /// mapping. Returns false only if something throws.
        /// </summary>
        public bool RemoveCallback(Action<DeviceServiceResponseClass> callback)
        {
            try
            {
                lock (_syncLock)
                {
                    for (int i = 0; i < ActiveCommands.Count; i++)
                    {
                        var currentElement = ActiveCommands[i];
                        if (currentElement.Callback.Method.DeclaringType == callback.Method.DeclaringType &&
                            currentElement.Callback.Method.Name == callback.Method.Name)
                        {
                            ActiveCommands.Remove(currentElement);
                            CommandIdPortNoMap.Remove(currentElement.CommandId);
                            // Steps back because Remove shifts the next element into index i.
                            i--;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One-shot parse: on error the callback gets only the status, and on success it gets the
        /// device built from the port's data paths and the entry is retired.
        /// </summary>
        private void ParseDeviceInfoAllAttributes(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<DeviceServiceResponseClass, DeviceServiceCommands> command)
        {
            // Return error response if there has been any error or an unexpected status
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback.Invoke(new DeviceServiceResponseClass
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    DeviceInfoResponseData = null
                });

                return;
            }

            var jObject = result.Content as JObject;
            int portNo;
            lock (_syncLock)
            {
                portNo = CommandIdPortNoMap[command.CommandId];
            }

            // Only four of the seven requested paths are read here, and productname is stored as
            // ArticleNumber.
            var deviceInfo = new IoLinkDevice
            {
                DeviceId = jObject.GetStringValueForIoTDataAttribute($"/iolinkmaster/port[{portNo}]/iolinkdevice/deviceid"),
                VendorId = jObject.GetStringValueForIoTDataAttribute($"/iolinkmaster/port[{portNo}]/iolinkdevice/vendorid"),
                ApplicationTag = jObject.GetStringValueForIoTDataAttribute($"/iolinkmaster/port[{portNo}]/iolinkdevice/applicationspecifictag"),
                ArticleNumber = jObject.GetStringValueForIoTDataAttribute($"/iolinkmaster/port[{portNo}]/iolinkdevice/productname"),
                PortNo = portNo,
            };

            var oResponse = new DeviceServiceResponseClass
            {
                ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                DeviceInfoResponseData = new DeviceInfoResponseData
                {
                    Device = deviceInfo
                }
            };

            // Both tables are cleared before the callback runs, so a later reply with the same id
            // is filtered out.
            lock (_syncLock)
            {
                CommandIdPortNoMap.Remove(command.CommandId);
                ActiveCommands.Remove(command);
            }

            // Invoke callback with the deserialized object 
            command.Callback?.Invoke(oResponse);
        }

        /// <summary>
        /// Performs the same teardown as the disconnect handler, without needing a disconnect.
        /// </summary>
        public void Dispose()
        {
            CrossLogger.Current.Debug("Disposing IoLinkDeviceService");
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            _instance = null;
        }
    }
}
