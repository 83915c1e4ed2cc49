/*
 * Tracks IO-Link port change events for the connected master and turns raw event responses into
 * device removed and device added notifications. SubscribeToPortChangeEvents sends one subscribe
 * request per port. For each port it records the command ID in ActiveCommands and the port number
 * in CommandDataMapForRequest, both guarded by _syncLock. The Rx pipeline built in AddObserver
 * listens to QueueProcessor responses, keeps only those with a registered command ID, and hands
 * them to ParsePortEventData, which decodes the payload and invokes the caller's callback. A
 * Bluetooth disconnect or Dispose tears down the subscription and clears the singleton, so the
 * next Instance access builds a fresh service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.Models.IoTCore;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using PlugCommandApi.Queuing;
using Plugin.CrossLogger;

namespace PlugCommandApi.IoTCommandServices
{
    public class IoTPortEventService
    {
        #region Class Variables

        /// <summary>
        /// Holds the singleton; the disconnect handler and Dispose set it back to null so a new
        /// instance is created on the next access.
        /// </summary>
        private static IoTPortEventService _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Signature for port change listeners; isPopupClosed is passed through to subscribers
        /// unchanged.
        /// </summary>
        public delegate void PortChangeUpdate(PortEventType portEventType, int portNo, bool isPopupClosed);

        /// <summary>
        /// Multicast delegate that listeners attach to; RemoveCallback detaches them.
        /// </summary>
        public PortChangeUpdate NotifyPortChangeEvent;
        #endregion

        #region Properties

        public static IoTPortEventService Instance
        {
            get
            {
                // The lock stops two threads that call Instance at the same time from each
                // constructing a service.
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new IoTPortEventService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set to true once a removed or added notification has been delivered to the callback.
        /// </summary>
        public Boolean PortChangeEventDone { get; set; }

        //intialized to mantain a list of all active commands in the application
        List<IoTCoreRequestQueueModel<IoTEventResponse<PortChangeEventData>, Constants.EventType>> ActiveCommands { get; set; }
        /// <summary>
        /// Maps a command ID to the port it subscribed, so a response can be tied back to its port
        /// number.
        /// </summary>
        Dictionary<int, CommandDataMap> CommandDataMapForRequest { get; set; }

        /// <summary>
        /// Rx subscription to QueueProcessor responses; disposing it stops response delivery.
        /// </summary>
        private IDisposable commandSubscription;
        private IObserver<IoTCommandResponseEventArgs> commandResponseObserver;
        /// <summary>
        /// Guards ActiveCommands and CommandDataMapForRequest, which are read on the response path
        /// and written by subscribe and reset.
        /// </summary>
        private readonly object _syncLock = new object();

        #endregion

        #region Constructor
        /// <summary>
        /// InitVariables must run before AddObserver because the pipeline's filter reads
        /// ActiveCommands.
        /// </summary>
        private IoTPortEventService()
        {
            InitVariables();
            AddObserver();
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
        }


        #endregion


        #region Private Methods

        private void InitVariables()
        {
            ActiveCommands = new List<IoTCoreRequestQueueModel<IoTEventResponse<PortChangeEventData>, Constants.EventType>>();
            CommandDataMapForRequest = new Dictionary<int, CommandDataMap>();
        }

        /// <summary>
        /// Unhooks itself first so a later disconnect does not reach this torn-down instance, then
        /// clears state and drops the singleton.
        /// </summary>
        private void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            ResetVariables();
            commandResponseObserver = null;
            commandSubscription?.Dispose();
            _instance = null;
        }
        private void ResetVariables()
        {
            lock (_syncLock)
            {
                // The null-conditional calls let the reset run even if the collections were never
                // created.
                ActiveCommands?.Clear();
                CommandDataMapForRequest?.Clear();
            }
        }

        /// <summary>
        /// Builds the observer and wires it to QueueProcessor.CommandResponseReceived through an Rx
        /// filter, projection and scheduler.
        /// </summary>
        private void AddObserver()
        {
            commandResponseObserver = Observer.Create<IoTCommandResponseEventArgs>(
                result =>
                {
                    IoTCoreRequestQueueModel<IoTEventResponse<PortChangeEventData>, Constants.EventType> command;
                    lock (_syncLock)
                    {
                        // Looks the command up again under the lock, because it may have been
                        // removed after the filter let the response through.
                        command = ActiveCommands.FirstOrDefault(x => x.CommandId == result.CommandId);
                    }
                    if (command == null)
                        return;

                    // Only port event commands are parsed; any other command name is ignored.
                    if (command.CommandName == Constants.EventType.PortEvent)
                    {
                        ParsePortEventData(result, command, CommandDataMapForRequest);
                    }
                },

                // on error
                onerror =>
                {
                    return;
                },

                // on completion
                () =>
                {
                    return;
                });


            //Setup our Rx tooling 
            commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                                                                            handler => QueueProcessor.Instance.CommandResponseReceived += handler,
                                                                            handler => QueueProcessor.Instance.CommandResponseReceived -= handler
                                                                         )
                                                                         .Where(x =>
                                                                         {
                                                                             // The event can fire on the queue's thread while
                                                                             // SubscribeToPortChangeEvents is adding entries, so
                                                                             // the check takes the same lock.
                                                                             lock (_syncLock)
                                                                             {
                                                                                 return ActiveCommands.Any(y => y.CommandId == x.EventArgs.CommandId);
                                                                             }
                                                                         })
                                                                         .Select(x => x.EventArgs)
                                                                         .ObserveOn(CurrentThreadScheduler.Instance)
                                                                         .Subscribe(commandResponseObserver);

        }

        private void ParsePortEventData(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<IoTEventResponse<PortChangeEventData>, Constants.EventType> command, Dictionary<int, CommandDataMap> commandDataMapForRequest)
        {
            // The callback gets a null-data response carrying the response code if the result is
            // flagged as an error or its content is not a JObject.
            var payload = result.Content as Newtonsoft.Json.Linq.JObject;
            if (result.HasError || payload == null)
            {
                command.Callback?.Invoke(
                                            new IoTEventResponse<PortChangeEventData>
                                            {
                                                EventType = Constants.EventType.PortEvent,
                                                ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                                                Data = null
                                            });
                return;
            }

            CommandDataMap map;
            lock (_syncLock)
            {
                // Both dictionaries are filled in the same locked block, so a command that passed
                // the filter normally has a map entry.
                map = commandDataMapForRequest[result.CommandId];
            }
            // Item1 is a status code and Item2 a hex string taken from the port's portevent path.
            var portEventData = payload.GetDataValueForIoTEventData($"/iolinkmaster/port[{map.PortNo}]/portevent");
            if (portEventData.Item1 != (int)IoTCoreResponseStatus.Ok)
            {
                // This reports result.ResponseCode, not the status found in Item1.
                command.Callback?.Invoke(
                                           new IoTEventResponse<PortChangeEventData>
                                           {
                                               EventType = Constants.EventType.PortEvent,
                                               ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                                               Data = null
                                           });
                return;
            }

            // The first two hex characters give the event type and the next two the event code.
            // For example, "0001" gives 0 and 1, and "FF02" gives 255 and 2.
            var eventTypeValue = byte.Parse(portEventData.Item2.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            var eventCodeValue = byte.Parse(portEventData.Item2.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);

            switch (eventTypeValue)
            {
                // Any other type and code combination falls through without invoking the callback.
                case 0:
                    {
                        if (eventCodeValue == 1)
                        {
                            //Device Removed
                            var device = IoTMasterService.Instance.ConnectedMaster?.ConnectedDevices?.FirstOrDefault(x => x.PortNo == map.PortNo);

                            // If no connected device is known on this port, no removal is
                            // reported.
                            if (device is null)
                                return;

                            var responseData = new IoTEventResponse<PortChangeEventData>();
                            responseData.ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode;
                            responseData.EventType = Constants.EventType.PortEvent;
                            responseData.Data = new PortChangeEventData();
                            responseData.Data.PortEventType = Constants.PortEventType.DeviceRemoved;
                            responseData.Data.ProductName = device.ArticleNumber;
                            responseData.Data.PortNo = map.PortNo;
                            responseData.Data.EventOccuranceTime = DateTime.Now;
                            command.Callback?.Invoke(responseData);
                            PortChangeEventDone = true;
                        }
                    }
                    break;
                case 255:
                    {
                        if (eventCodeValue == 2)
                        {
                            //New Device Added
                            IoTIoLinkDeviceService.Instance.GetDeviceInfo(map.PortNo, (responseData) =>
                            {
                                var responseToNotify = new IoTEventResponse<PortChangeEventData>();
                                responseToNotify.ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode;
                                responseToNotify.EventType = Constants.EventType.PortEvent;
                                responseToNotify.Data = new PortChangeEventData();
                                responseToNotify.Data.PortEventType = Constants.PortEventType.DeviceAdded;
                                responseToNotify.Data.PortNo = map.PortNo;
                                responseToNotify.Data.EventOccuranceTime = DateTime.Now;
                                // A null device info response still produces an added
                                // notification, but without a product name.
                                if (responseData != null)
                                {
                                    responseToNotify.Data.ProductName = responseData.DeviceInfoResponseData.Device.ArticleNumber;
                                    var device = IoTMasterService.Instance.ConnectedMaster?.ConnectedDevices?.FirstOrDefault(x => x.PortNo == map.PortNo);
                                    if (device != null)
                                    {
                                        // Refreshes the cached device entry for the port with the
                                        // newly read identity.
                                        device.ArticleNumber = responseData.DeviceInfoResponseData.Device.ArticleNumber;
                                        device.PortNo = map.PortNo;
                                        device.VendorId = responseData.DeviceInfoResponseData.Device.VendorId;
                                        device.DeviceId = responseData.DeviceInfoResponseData.Device.DeviceId;
                                        device.ApplicationTag = responseData.DeviceInfoResponseData.Device.ApplicationTag;
                                    }
                                }
                                command.Callback?.Invoke(responseToNotify);
                                PortChangeEventDone = true;
                            });
                            return;
                        }

                    }
                    break;
            }

        }

        /// <summary>
        /// Per-request context: the port number and the data URLs that were asked for.
        /// </summary>
        private class CommandDataMap
        {
            public Int32 PortNo { get; set; }

            public List<String> UrlsRequested { get; set; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Subscribes ports 1 to availablePortsOnMaster inclusive, skipping excluded ones; for
        /// example, 4 ports with [2] excluded covers ports 1, 3 and 4. portsToExclude must not be
        /// null.
        /// </summary>
        public void SubscribeToPortChangeEvents(Int32 availablePortsOnMaster, List<Int32> portsToExclude, Action<IoTEventResponse<PortChangeEventData>> callback)
        {
            // Clearing first matters because Dictionary.Add throws on a repeated command ID when
            // the method is called again.
            ResetVariables();
            for (int portNo = 1; portNo <= availablePortsOnMaster; portNo++)
            {
                if (portsToExclude.Any(x => x == portNo))
                {
                    continue;
                }

                //Port Event Request
                var command = new IoTCoreRequest();
                command.Url = $"/iolinkmaster/port[{portNo}]/portevent/datachanged/subscribe";
                command.CommandName = $"p_e_{portNo}";
                var portEventUrl = $"/iolinkmaster/port[{portNo}]/iolinkdevice/deviceid";
                var listofValues = new List<string>
                {
                    portEventUrl
                };
                // The payload names a callback URL per port and lists the device ID path to return
                // with each event.
                command.Data = new
                {
                    Url = $"/p_{portNo}_e",
                    Value = listofValues.ToArray()
                };

                // The command ID comes from a fixed table indexed by port number, so each port
                // always uses the same ID.
                command.CommandId = Classes.Constants.PortEventCommandIds[portNo];

                // Registration happens before the send so an early response is not dropped by the
                // pipeline's filter.
                lock (_syncLock)
                {
                    ActiveCommands.Add(new IoTCoreRequestQueueModel<IoTEventResponse<PortChangeEventData>, Constants.EventType>
                    {
                        Callback = callback,
                        CommandName = Constants.EventType.PortEvent,
                        CommandId = command.CommandId
                    });

                    var map = new CommandDataMap { PortNo = portNo, UrlsRequested = listofValues };
                    CommandDataMapForRequest.Add(command.CommandId, map);
                }

                //Lets fire and forget 
                command.SendCommand(true);
            }
        }

        /// <summary>
        /// Removes del repeatedly while any attached handler shares its method name or declaring
        /// type.
        /// </summary>
        public void RemoveCallback(IoTPortEventService.PortChangeUpdate del)
        {
            if (NotifyPortChangeEvent != null && del != null)
            {
                try
                {
                    while (NotifyPortChangeEvent?.GetInvocationList().Where(x => x.Method.Name == del.Method.Name || x.Method.DeclaringType == del.Method.DeclaringType).Count() > 0)
                    {
                        var before = NotifyPortChangeEvent;
                        NotifyPortChangeEvent -= del;
                        // Breaks out when removal leaves the delegate unchanged; otherwise a
                        // matching but unequal handler would keep the loop spinning.
                        if (NotifyPortChangeEvent == before)
                            break;
                    }
                }
                catch (System.MemberAccessException e)
                {
                    Console.WriteLine(e.Message);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Unlike the disconnect handler, this leaves ActiveCommands and CommandDataMapForRequest
        /// uncleared.
        /// </summary>
        public void Dispose() {
            CrossLogger.Current.Debug($"Disposing IoTPortEventService");
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            commandResponseObserver = null;
            _instance = null;
        }
        #endregion
    }
}
