/*
 * Keeps one shared service that queries an IO-Link master through IoT Core requests and builds an
 * IoLinkMaster model of the master and the devices on its ports. Each request is registered in
 * ActiveCommands under its command id before it is sent. One Rx subscription to the
 * QueueProcessor's CommandResponseReceived event picks out responses for those ids, removes the
 * matching entry and dispatches by command name on a new thread. GetIoLinkMasterDetail starts a
 * chain in which each parser fills ConnectedMaster and sends the next request, and the caller's
 * callback receives either the filled master or a null detail with the failing status.
 * GetConversionRules separately reads a "uni" parameter from eligible devices, converts it through
 * the IODD parameter service and raises ConversionUpdated once every read has answered. A
 * Bluetooth disconnect disposes the subscriptions and drops the instance, so the next Instance
 * access builds a new service with empty state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary;
using PlugCommandApi.Queuing;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.IoTCommandServices.Models;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive;
using PlugCommandApi.Classes;
using PlugCommandApi.Constants;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.BTPlug;
using Plugin.CrossBluetooth;
using PlugCommandApi.IoTCommandServices.Exceptions;
using Plugin.CrossLogger;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;

namespace PlugCommandApi.IoTCommandServices
{
    public class IoTMasterService
    {
        /// <summary>
        /// Main subscription that routes responses for ids in ActiveCommands to the parsers;
        /// created in the constructor and disposed on Bluetooth disconnect.
        /// </summary>
        private IDisposable commandSubscription;
        /// <summary>
        /// Pending acyclic-read ids, one per connected port, each equal to its port number; the
        /// chain finishes when this list empties.
        /// </summary>
        List<int> _commandIdsForIOLinkReadAcyclic;
        /// <summary>
        /// Subscription for the acyclic port reads; disposed once every read in
        /// _commandIdsForIOLinkReadAcyclic has been handled, or at once when no port has a device.
        /// </summary>
        private IDisposable _readAcyclicSubscription;
        private IDisposable _conversionRulesSubscription;
        /// <summary>
        /// Guards ActiveCommands, which is touched both by callers and by the observer threads
        /// created through NewThreadScheduler.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Static lock that only serializes creation of the singleton in Instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static IoTMasterService _instance;
        /// <summary>
        /// Number of ports queried by the product-name and device-id requests; each builds one path
        /// for every port from 1 to this value.
        /// </summary>
        int Max_Available_Ports_On_Master = 8;
        int available_Ports_On_Master = 0;
        /// <summary>
        /// Lazily creates the service under _lock; after a disconnect or Dispose clears _instance,
        /// the next access builds a new service with new subscriptions.
        /// </summary>
        public static IoTMasterService Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new IoTMasterService();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Requests sent but not yet answered; a response is handled only while its CommandId is
        /// listed here, and the handler removes the entry before parsing.
        /// </summary>
        List<IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>> ActiveCommands { get; set; }
        /// <summary>
        /// Request model whose Callback ends the non-mock chain; set after the product-name
        /// response and invoked when the acyclic reads complete.
        /// </summary>
        IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> _command { get; set; }
        public IoLinkMaster ConnectedMaster { get; set; }
        /// <summary>
        /// Ids of pending conversion-rule reads; each id is a device id rather than a generated
        /// command id, and HandleResponse removes it on answer.
        /// </summary>
        List<int> _commandIdsToListen = new List<int>();
        /// <summary>
        /// Edit entry for the "uni" parameter of each device, keyed by numeric device id;
        /// HandleResponse takes the first entry with a matching key.
        /// </summary>
        List<KeyValuePair<int, DeviceParameterEditEntryDto>> _editEntries = new List<KeyValuePair<int, DeviceParameterEditEntryDto>>();
        public int Available_Ports_On_Master
        {
            get
            {
                return available_Ports_On_Master;
            }
            set
            {
                available_Ports_On_Master = value;
            }
        }

        /// <summary>
        /// The subscription is made here, so responses can only be routed once the singleton
        /// exists.
        /// </summary>
        private IoTMasterService()
        {
            ActiveCommands = new List<IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>>();
            ConnectedMaster = new IoLinkMaster();
            AddObserver();
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
        }

        /// <summary>
        /// Unhooks itself first so a stale instance does not react again, then disposes all three
        /// subscriptions and clears the singleton.
        /// </summary>
        private void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<BluetoothConnection> e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            _readAcyclicSubscription?.Dispose();
            _conversionRulesSubscription?.Dispose();
            _instance = null;
        }

        /// <summary>
        /// Creates the observer to observe the bluetooth feedback
        /// </summary>
        void AddObserver()
        {
            // Disposes any earlier subscription so responses are not dispatched twice.
            commandSubscription?.Dispose();
            commandSubscription = null;

            var commandObserver = Observer.Create<IoTCommandResponseEventArgs>(
                result =>
                {
                    IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command;
                    // The lookup and removal happen together under the lock, so a response is
                    // parsed at most once even if it is delivered again; an id no longer listed is
                    // ignored.
                    lock (_syncLock)
                    {
                        command = ActiveCommands.FirstOrDefault(x => x.CommandId == result.CommandId);
                        if (command == null)
                        {
                            return;
                        }
                        ActiveCommands.Remove(command);
                    }

                    // Command names other than the six listed are removed from ActiveCommands but
                    // otherwise ignored.
                    switch (command.CommandName)
                    {
                        case MasterCommands.MasterDetails:
                            ParseMasterDetails(result, command);
                            break;
                        case MasterCommands.PortsAppTags:
                            ParsePortsApptagResponse(result, command);
                            break;
                        case MasterCommands.PortsProductNames:
                            ParsePortsProductNameResponse(result, command);
                            break;
                        case MasterCommands.PortsDeviceIds:
                            ParsePortsDeviceIdResponse(result, command);
                            break;
                        case MasterCommands.PortsVendorIds:
                            ParsePortsVendorIdResponse(result, command);
                            break;
                        case MasterCommands.MockPortsProductNames:
                            ParseMockPortsProductNameResponse(result, command);
                            break;
                    }
                },
                onerror => { },
                () => { });


            // The Where filter drops responses for unknown ids before they reach the observer;
            // ObserveOn moves parsing off the thread that raised the event.
            commandSubscription =
                Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                        handler => //AddHandler
                        {
                            QueueProcessor.Instance.CommandResponseReceived += handler;
                        },
                        handler => //RemoveHandler
                        {
                            QueueProcessor.Instance.CommandResponseReceived -= handler;
                        })
                    .Where(x =>
                    {
                        lock (_syncLock)
                        {
                            return ActiveCommands.Any(y => y.CommandId == x.EventArgs.CommandId);
                        }
                    })
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(commandObserver);
        }

        /// <summary>
        /// Fetches general information about the IO Link Master
        /// </summary>
        /// <param name="callback">To be called when bluetooth is connect and response is obtained from MASTER</param>
        public bool GetIoLinkMasterDetail(Action<MasterDetailResult> callback)
        {
            try
            {
                var iotCommand = new IoTCoreRequest();
                // The id must be set before the request is registered, because the response is
                // matched by this id.
                iotCommand.CommandId = Util.GetCommandId();
                iotCommand.CreateGetDataMultiRequest(new List<string>
                {
                    "/devicetag/applicationtag",
                    "/deviceinfo/productcode",
                    "/iotsetup/network/ipaddress",
                    "/deviceinfo/swrevision",
                    "/iotsetup/network/ipdefaultgateway",
                    "/iotsetup/network/dhcp",
                    "/iotsetup/network/hostname",
                    "/iotsetup/network/macaddress",
                    "/iotsetup/network/subnetmask"
                });

                lock (_syncLock)
                {
                    // Drops any earlier entry with the same id so only one callback is tied to it.
                    if (ActiveCommands.Any(x => x.CommandId == iotCommand.CommandId))
                    {
                        ActiveCommands.Remove(ActiveCommands.First(x => x.CommandId == iotCommand.CommandId));
                    }

                    ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                    {
                        CommandName = MasterCommands.MasterDetails,
                        CommandId = iotCommand.CommandId,
                        Callback = callback
                    });
                }

                // The request is registered before sending so a fast response is not filtered out.
                iotCommand.SendCommand(true);
                return true;
            }
            catch (BluetoothNotConnectedException btEx)
            {
                CrossLogger.Current.Debug("GetIoLinkMaster :: Exception :: ", btEx.Message);
                throw;
            }
            catch (Exception ex)
            {
                CrossLogger.Current.Debug("GetIoLinkMaster :: Exception :: ", ex.Message);
                return false;
            }



        }
        /// <summary>
        /// Signature of the event raised with ConnectedMaster after every conversion-rule read has
        /// been handled.
        /// </summary>
        public delegate void ConversionDelegate(IoLinkMaster ioLinkMaster);
        public ConversionDelegate ConversionUpdated;

        /// <summary>
        /// First step of the chain: on success copies the nine requested values onto
        /// ConnectedMaster and sends the next request with the caller's callback.
        /// </summary>
        void ParseMasterDetails(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> requestQueueModel)
        {
            // Any error or non-Ok code ends the chain here; the callback gets the response code
            // cast to the status enum and a null detail.
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                requestQueueModel.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }

            var jObject = (result.Content as JObject);

            ConnectedMaster.AppSpecTag =
                jObject.GetStringValueForIoTDataAttribute("/devicetag/applicationtag");
            ConnectedMaster.ProductCode =
                jObject.GetStringValueForIoTDataAttribute("/deviceinfo/productcode");
            ConnectedMaster.IpAddress =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/ipaddress");
            ConnectedMaster.SoftwareFirmwareVersion =
                jObject.GetStringValueForIoTDataAttribute("/deviceinfo/swrevision");
            ConnectedMaster.DefaultGateway =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/ipdefaultgateway");
            ConnectedMaster.MacAddress =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/macaddress");
            ConnectedMaster.SubnetMask =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/subnetmask");
            ConnectedMaster.HostName =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/hostname");
            ConnectedMaster.Dhcp =
                jObject.GetStringValueForIoTDataAttribute("/iotsetup/network/dhcp");

            if (CrossBluetooth.UseMock)
                FetchPortsDeviceIds(requestQueueModel.Callback); //This is to fetch the ports which are connected
            else
                FetchPortsProductNames(requestQueueModel.Callback);
        }

        /// <summary>
        /// Requests the product name of every port, one path per port from 1 to
        /// Max_Available_Ports_On_Master (8 paths with the current value).
        /// </summary>
        void FetchPortsProductNames(Action<MasterDetailResult> commandCallback)
        {
            List<string> commandStrings = new List<string>();

            for (int i = 1; i <= Max_Available_Ports_On_Master; i++)
            {
                string commandString = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/productname", i);
                commandStrings.Add(commandString);
            }

            IoTCoreRequest message = new IoTCoreRequest
            {
                CommandId = Util.GetCommandId()
            };
            message.CreateGetDataMultiRequest(commandStrings);

            // Registered under lock because the observer threads read and remove from
            // ActiveCommands concurrently.
            lock (_syncLock)
            {
                ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                {
                    Callback = commandCallback,
                    CommandName = MasterCommands.PortsProductNames,
                    CommandId = message.CommandId
                });
            }

            message.SendCommand(true);
        }

        /// <summary>
        /// Rebuilds ConnectedDevices from the product-name response and moves on to the
        /// application-tag request.
        /// </summary>
        void ParsePortsProductNameResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command)
        {
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }



            var jObject = (result.Content as JObject);
            // The device list is replaced, not merged, so devices from an earlier query are
            // dropped.
            ConnectedMaster.ConnectedDevices = new List<IoLinkDevice>();
            // Creates one device per entry in the response, numbered from port 1; with 8 entries
            // the devices get PortNo 1 to 8.
            for (int i = 1; i <= jObject.Count; i++)
            {
                var device = new IoLinkDevice();
                var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/productname", i);
                string productNameValue = jObject.GetStringValueForIoTDataAttribute(keyvalue);
                // A port counts as having a device only when its product name is non-empty; later
                // steps query only these ports.
                if (!string.IsNullOrEmpty(productNameValue))
                {
                    device.IsDeviceConnectedToPort = true;
                }
                // The trimmed product name becomes ArticleNumber; a missing value stays null.
                device.ArticleNumber = productNameValue?.Trim();
                device.PortNo = i;
                ConnectedMaster.ConnectedDevices.Add(device);

            }
            FetchPortsAppTags(command.Callback);
            // Keeps this model so the final step, which has no request model of its own, can reach
            // the caller's callback.
            _command = command;




        }
        /// <summary>
        /// Subscribes by event name to CommandResponseReceived; the filter reads the
        /// _commandIdsForIOLinkReadAcyclic field at the time each event arrives.
        /// </summary>
        private void AddQueueSubcription()
        {
            var commandObserver = Observer.Create<IoTCommandResponseEventArgs>(
                 result =>
                 {

                     ParsePortsDeviceVendorIOLinkRevisionResponse(result);

                 },
                 onerror => { },
                 () => { });

            _readAcyclicSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _commandIdsForIOLinkReadAcyclic.Contains(x.EventArgs.CommandId))
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(commandObserver);
        }
        /// <summary>
        /// Sends one acyclic IO-Link read per connected port and waits for all of them through the
        /// separate subscription.
        /// </summary>
        void FetchPortsDeviceVendorIOLinkRevision()
        {
            // The subscription comes before the list is reset; because the filter reads the field
            // on each event, it checks the new list.
            AddQueueSubcription();
            _commandIdsForIOLinkReadAcyclic = new List<int>();
            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    // The command id is the port number, so each response maps back to its device
                    // by PortNo; index and subindex default to 0.
                    _commandIdsForIOLinkReadAcyclic.Add(QueueCommand(device.PortNo, device.PortNo));
                }
            }

            if (_commandIdsForIOLinkReadAcyclic.Count == 0)
            {
                //no device on any port: no read to wait for, the details are complete
                _command.Callback?.Invoke(new MasterDetailResult
                {
                    MasterDetail = ConnectedMaster,
                    ResponseStatus = IoTCoreResponseStatus.Ok
                });
                _readAcyclicSubscription?.Dispose();
            }
        }
        /// <summary>
        /// Fills DeviceId and VendorId of one port from its acyclic read and completes the chain
        /// when the last pending read is answered.
        /// </summary>
        void ParsePortsDeviceVendorIOLinkRevisionResponse(IoTCommandResponseEventArgs result)
        {
            // The command id equals the port number, as set in
            // FetchPortsDeviceVendorIOLinkRevision.
            var device = ConnectedMaster.ConnectedDevices.Where(a => a.PortNo == result.CommandId).FirstOrDefault();
            var jObject = (result.Content as JObject);
            // A missing content object or "value" field gives null, and the device ids are then
            // set to empty strings.
            string contentValue = jObject?.Value<string>("value");
            if (contentValue != null)
            {
                // The value is a hex string; the vendor id is read as two bytes at offset 7 and
                // the device id as three bytes at offset 9.
                var responseBytes = StringToByteArray(contentValue);
                var devId = GetDeviceID(responseBytes, 9);
                var venId = GetVendorID(responseBytes, 7);
                device.DeviceId = devId.ToString();
                device.VendorId = venId.ToString();
            }
            else
            {
                device.DeviceId = string.Empty;
                device.VendorId = string.Empty;
            }
            if (_commandIdsForIOLinkReadAcyclic.Count > 0)
            {
                try
                {
                    // Removing an id that is not in the list leaves the list unchanged.
                    _commandIdsForIOLinkReadAcyclic.Remove(result.CommandId);
                }
                catch (Exception excep)
                {
                    CrossLogger.Current.Log(excep);
                }
            }

            // The last answered read reports the whole master with Ok status and ends the acyclic
            // subscription.
            if (_commandIdsForIOLinkReadAcyclic.Count == 0)
            {
                //now you are getting device details
                _command.Callback?.Invoke(new MasterDetailResult
                {
                    MasterDetail = ConnectedMaster,
                    ResponseStatus = IoTCoreResponseStatus.Ok
                });
                _readAcyclicSubscription?.Dispose();
            }
        }
        /// <summary>
        /// Turns each pair of hex characters into one byte, e.g. "0A1F" gives {0x0A, 0x1F}; an odd
        /// length throws ArgumentOutOfRangeException on the last pair, and non-hex characters throw
        /// FormatException.
        /// </summary>
        byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();

        }

        /// <summary>
        /// Reads three bytes as a big-endian number, e.g. 0x00, 0x01, 0x02 gives 0x000102 = 258;
        /// the array must hold offset + 3 bytes or an IndexOutOfRangeException is thrown.
        /// </summary>
        uint GetDeviceID(byte[] arrBytes, uint offset)
        {
            return (uint)((arrBytes[offset] << 16) + (arrBytes[offset + 1] << 8) + arrBytes[offset + 2]);
        }

        /// <summary>
        /// Reads two bytes as a big-endian number, e.g. 0x01, 0x36 gives 0x0136 = 310.
        /// </summary>
        uint GetVendorID(byte[] arrBytes, uint offset)
        {
            return (uint)((arrBytes[offset] << 8) + arrBytes[offset + 1]);
        }
        /// <summary>
        /// Requests the application-specific tag only for ports whose product name marked a device
        /// as connected.
        /// </summary>
        void FetchPortsAppTags(Action<MasterDetailResult> commandCallback)
        {
            List<string> commandStrings = new List<string>();

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/applicationspecifictag",
                        device.PortNo);
                    commandStrings.Add(keyvalue);
                }
            }

            IoTCoreRequest message = new IoTCoreRequest
            {
                CommandId = Util.GetCommandId()
            };
            message.CreateGetDataMultiRequest(commandStrings);
            lock (_syncLock)
            {
                ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                {
                    Callback = commandCallback,
                    CommandName = MasterCommands.PortsAppTags,
                    CommandId = message.CommandId
                });
            }

            message.SendCommand(true);
        }
        /// <summary>
        /// Copies the trimmed tag onto each connected device, then starts the acyclic reads for
        /// device and vendor ids.
        /// </summary>
        void ParsePortsApptagResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command)
        {
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }
            var jObject = (result.Content as JObject);

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/applicationspecifictag",
                        device.PortNo);
                    string appTagValue = jObject.GetStringValueForIoTDataAttribute(keyvalue);
                    device.ApplicationTag = appTagValue?.Trim();
                }
            }

            lock (_syncLock)
            {
                // The observer has already removed this entry, so this Remove finds nothing to
                // drop.
                ActiveCommands.Remove(command);
            }
            FetchPortsDeviceVendorIOLinkRevision();
        }

        /// <summary>
        /// Mock path: asks every port for its device id, one path per port from 1 to
        /// Max_Available_Ports_On_Master.
        /// </summary>
        void FetchPortsDeviceIds(Action<MasterDetailResult> callback)
        {
            List<string> commandStrings = new List<string>();

            for (int i = 1; i <= Max_Available_Ports_On_Master; i++)
            {
                string commandString = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/deviceid", i);
                commandStrings.Add(commandString);
            }

            IoTCoreRequest message = new IoTCoreRequest
            {
                CommandId = Util.GetCommandId()
            };
            message.CreateGetDataMultiRequest(commandStrings);

            lock (_syncLock)
            {
                ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                {
                    Callback = callback,
                    CommandName = MasterCommands.PortsDeviceIds,
                    CommandId = message.CommandId
                });
            }

            message.SendCommand(true);
        }
        /// <summary>
        /// Mock path: rebuilds ConnectedDevices from device ids, marking a port connected when its
        /// id is non-empty, then sends two follow-up requests.
        /// </summary>
        void ParsePortsDeviceIdResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command)
        {
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }
            var jObject = (result.Content as JObject);
            ConnectedMaster.ConnectedDevices = new List<IoLinkDevice>();
            for (int i = 1; i <= jObject.Count; i++)
            {
                var device = new IoLinkDevice();
                var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/deviceid", i);
                string deviceIdValue = jObject.GetStringValueForIoTDataAttribute(keyvalue);
                if (!string.IsNullOrEmpty(deviceIdValue))
                {
                    device.IsDeviceConnectedToPort = true;
                }
                device.DeviceId = deviceIdValue?.Trim();
                device.PortNo = i;
                ConnectedMaster.ConnectedDevices.Add(device);
            }
            // Both requests are sent at once with the same callback; the vendor-id response only
            // fills VendorId, and only the product-name response reports success to the callback.
            FetchPortsVendorIds(command.Callback);
            FetchMockPortsProductNames(command.Callback);
        }

        void FetchPortsVendorIds(Action<MasterDetailResult> commandCallback)
        {
            List<string> commandStrings = new List<string>();

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/vendorid",
                        device.PortNo);
                    commandStrings.Add(keyvalue);
                }
            }

            IoTCoreRequest message = new IoTCoreRequest
            {
                CommandId = Util.GetCommandId()
            };
            message.CreateGetDataMultiRequest(commandStrings);


            lock (_syncLock)
            {
                ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                {
                    Callback = commandCallback,
                    CommandName = MasterCommands.PortsVendorIds,
                    CommandId = message.CommandId
                });
            }

            message.SendCommand(true);
        }

        /// <summary>
        /// Mock path: copies trimmed vendor ids onto connected devices; on success it does not call
        /// the callback.
        /// </summary>
        void ParsePortsVendorIdResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command)
        {
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }
            var jObject = (result.Content as JObject);

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/vendorid",
                        device.PortNo);
                    string venIdValue = jObject.GetStringValueForIoTDataAttribute(keyvalue);
                    device.VendorId = venIdValue?.Trim();
                }
            }
        }


        /// <summary>
        /// Mock path: requests the product name of each connected port.
        /// </summary>
        void FetchMockPortsProductNames(Action<MasterDetailResult> commandCallback)
        {
            List<string> commandStrings = new List<string>();

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/productname",
                        device.PortNo);
                    commandStrings.Add(keyvalue);
                }
            }

            IoTCoreRequest message = new IoTCoreRequest
            {
                CommandId = Util.GetCommandId()
            };
            message.CreateGetDataMultiRequest(commandStrings);

            lock (_syncLock)
            {
                ActiveCommands.Add(new IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands>
                {
                    Callback = commandCallback,
                    CommandName = MasterCommands.MockPortsProductNames,
                    CommandId = message.CommandId
                });
            }

            message.SendCommand(true);
        }
        /// <summary>
        /// Mock path: fills ArticleNumber from the product names and ends the chain by passing
        /// ConnectedMaster with Ok status to the callback.
        /// </summary>
        void ParseMockPortsProductNameResponse(IoTCommandResponseEventArgs result, IoTCoreRequestQueueModel<MasterDetailResult, MasterCommands> command)
        {
            if (result.HasError || result.ResponseCode != (int)IoTCoreResponseStatus.Ok)
            {
                command.Callback(new MasterDetailResult
                {
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    MasterDetail = null
                });
                return;
            }
            var jObject = (result.Content as JObject);

            foreach (var device in ConnectedMaster.ConnectedDevices)
            {
                if (device.IsDeviceConnectedToPort)
                {
                    var keyvalue = string.Format("/iolinkmaster/port[{0}]/iolinkdevice/productname",
                        device.PortNo);
                    string productNameValue = jObject.GetStringValueForIoTDataAttribute(keyvalue);
                    device.ArticleNumber = productNameValue?.Trim();
                }
            }
            lock (_syncLock)
            {
                ActiveCommands.Remove(command);
            }
            command.Callback?.Invoke(new MasterDetailResult
            {
                MasterDetail = ConnectedMaster,
                ResponseStatus = IoTCoreResponseStatus.Ok
            });

        }

        /// <summary>
        /// Starts a conversion-rule read for each eligible device; the responses are handled by
        /// HandleResponse on new threads and any exception in the setup is swallowed.
        /// </summary>
        public void GetConversionRules()
        {
            try
            {
                var commandObserver = Observer.Create<IoTCommandResponseEventArgs>(
                 result =>
                 {

                     HandleResponse(result);

                 },
                 onerror => { },
                 () => { });

                // Replaces any previous conversion subscription, so only one handler per event is
                // active for these ids.
                _conversionRulesSubscription?.Dispose();
                _conversionRulesSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                    .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId))
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(commandObserver);

                foreach (var device in ConnectedMaster.ConnectedDevices)
                {
                    if (string.IsNullOrEmpty(device.DeviceId))
                        continue;     //becuase if device id is empty, portnumber will be passed as deviceid and it will cause error 
                    if (Convert.ToInt32(device.DeviceId) == 1243 || Convert.ToInt32(device.DeviceId) == 1317 || Convert.ToInt32(device.DeviceId) == 1313 || device.IsDeviceConnectedToPort == false)
                        continue;                           // these devices take a long time to respond, so they are skipped
                    // Looks up the device's IODD edit entries with default values in English and
                    // takes the first one named "uni"; devices without it get no read.
                    var entry = IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterEditEntriesByDeviceWithDefaultValues(device.VendorId, device.DeviceId, String.Empty, "en").Where(a => a.Name == "uni").FirstOrDefault();
                    if (entry != null)
                    {
                        // The device id is used as the command id, so the response maps back to
                        // its device by DeviceId; the read targets the parameter index of the
                        // "uni" entry.
                        _commandIdsToListen.Add(QueueCommand(Convert.ToInt32(device.DeviceId), device.PortNo, entry.DeviceParameter.ParamIndex));
                        _editEntries.Add(new KeyValuePair<int, DeviceParameterEditEntryDto>(Convert.ToInt32(device.DeviceId), entry));
                    }

                }
            }
            catch (Exception exp)
            {

            }


        }
        /// <summary>
        /// Applies one conversion-rule response to its device and raises ConversionUpdated once no
        /// read is pending; every exception is swallowed.
        /// </summary>
        void HandleResponse(IoTCommandResponseEventArgs result)
        {
            try
            {
                var editEntriesForDevice = new List<DeviceParameterEditEntryDto>();
                var devParameters = new List<DeviceParameterDto>();
                // The device is found by comparing DeviceId with the command id as decimal text,
                // matching how GetConversionRules built the id.
                var device = ConnectedMaster.ConnectedDevices.Where(a => a.DeviceId == result.CommandId.ToString()).FirstOrDefault();
                // If no device matches, this line throws before the id is removed, so the read
                // stays pending and ConversionUpdated is not raised.
                var editEntryForDevice = this._editEntries.Where(a => a.Key == Convert.ToInt32(device.DeviceId)).FirstOrDefault().Value;
                _commandIdsToListen.Remove(result.CommandId);
                var jObject = (result.Content as JObject);
                string contentValue = jObject?.Value<string>("value");
                // The raw "value" string is put on the stored edit entry so the IODD service can
                // turn it into a parameter.
                editEntryForDevice.Value = contentValue;
                devParameters.Add(IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterByParameterEditEntry(editEntryForDevice, device.VendorId, device.DeviceId, String.Empty));
                editEntriesForDevice.AddRange(IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterEditEntriesByDeviceAndParameters(device.VendorId, device.DeviceId, String.Empty, "en", devParameters, true));

                device.ConvertedParameterDto = devParameters;
                // The conversion rule is taken from the first returned entry whose rule has a
                // Gradient; none found leaves it null.
                device.ConversationRule = editEntriesForDevice.Where(s => s.ConversationRule.Gradient != null).FirstOrDefault()?.ConversationRule;
                // If no "uni" entry comes back, this throws and the exception is swallowed,
                // leaving the rest of this response unapplied.
                device.ConvertedUnit = editEntriesForDevice.Where(s => s.Name == "uni").FirstOrDefault().Value;
                if (_commandIdsToListen.Count == 0)
                {
                    // Raised once after the last pending read; a null delegate throws here and the
                    // exception is swallowed.
                    this.ConversionUpdated(ConnectedMaster);
                }
            }
            catch (Exception exp)
            {


            }
        }

        /// <summary>
        /// Builds an IO-Link read for the given port, index and subindex, replaces its command id
        /// with the one passed in, sends it and returns that id for matching.
        /// </summary>
        int QueueCommand(int commandId, int portnumber, int index = 0, int subIndex = 0)
        {
            var iotCommand = new IoTCoreRequest().CreateIoLinkReadCommand(portnumber, index, subIndex);
            iotCommand.CommandId = commandId;
            iotCommand.CommandName = "";
            iotCommand.SendCommand(true);
            return iotCommand.CommandId;
        }

        /// <summary>
        /// Clears the singleton so the next Instance access creates a new service.
        /// </summary>
        public void Dispose()
        {
            CrossLogger.Current.Debug("Disposing MasterDetailService");
            _instance = null;
        }



    }

}
