/*
 * Wraps one shared SignalR hub connection to the simulation service and turns its request/response
 * traffic into callbacks. Each public request method stores the caller's callback in a private
 * slot, makes sure the connection is started, and invokes a hub method. The server later calls a
 * handler registered in Initialize, which forwards the payload to whatever callback is stored at
 * that moment. Provisioning sets MasterId, which the subscription, detail and read/write calls
 * send, so provisioning must finish before them. When the connection closes, shared state is reset
 * and a new start is attempted.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IoLinkSimulator.Models;
using IoLinkSimulator.Models.ClientMasterConfig;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MockApiClientLib.ClientMasterConfig;
using MockApiClientLib.ClientMasterConfig.Models;
using Plugin.CrossLogger;

namespace MockApiClientLib
{
    /// <summary>
    /// The private constructor and the Instance property make every caller share one connection,
    /// one MasterId and one set of callback slots.
    /// </summary>
    public class MockApiClient
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static MockApiClient instance = null;
        /// <summary>
        /// Becomes true only after StartAsync succeeds, and false again in Connection_Closed.
        /// Initialize returns early while it is true.
        /// </summary>
        public bool IsClientInitialized { get; set; } = false;
        private HubConnection Connection { get; set; }
        public IoLinkMaster ConnectedMaster { get; set; }
        public Action<string> ConnectionErrorCallback { get; set; }
        public Action<string> ProvisioningProgressCallback { get; set; }
        /// <summary>
        /// Filled from the provisioning response and sent as the master argument of later hub
        /// calls. It becomes empty when the connection closes or the provisioning response cannot
        /// be read.
        /// </summary>
        public string MasterId { get; set; }
        /// <summary>
        /// Address of the simulation service's hub, read each time a connection is built. It starts
        /// from the DRATEMEX_MOCK_URL environment variable when that is set.
        /// </summary>
        public static string ServiceUrl { get; set; } = Environment.GetEnvironmentVariable("DRATEMEX_MOCK_URL") ?? "https://provisioning.example/device/provision";
        /// <summary>
        /// Each slot holds a single delegate, so a second request of the same kind replaces the
        /// first caller's callback before the first reply arrives.
        /// </summary>
        private Action<List<MasterProcessValueResponse>> ProcessValueUpdateCallback { get; set; }
        private Action<ProcessValueSubscriptionResponse> ProcessValueSubscriptionCallback { get; set; }
        private Action<ProcessValueUnsubscribeResponse> ProcessValueUnsubscribeCallback { get; set; }
        private Action<IoLinkEvent> IoLinkEventUpdateCallback { get; set; }
        private Action<IoLinkEventSubscriptionResponse> IoLinkEventSubscriptionCallback { get; set; }
        private Action<IoLinkEventUnsubscriptionResponse> IoLinkEventunsubscriptionCallback { get; set; }
        private Action<bool> WriteAcyclicDataToDeviceCallback { get; set; }
        private Action<ReadAcyclicDataResponse> ReadAcyclicDataFromDeviceCallback { get; set; }
        private Action<IoLinkMaster> GetMasterDetailsCallback { get; set; }
        private Action<bool> SetNetworkSettingsCallback { get; set; }
        private Action<bool> SignalMasterCallback { get; set; }
        public static MockApiClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MockApiClient();
                }

                return instance;
            }
        }

        private MockApiClient() { }

        /// <summary>
        /// Builds a new connection, registers every server-to-client handler, and then starts it.
        /// Registering before the start means no server message can arrive with no handler
        /// attached. A failed start leaves IsClientInitialized false, so the next call builds a
        /// fresh connection.
        /// </summary>
        public async Task Initialize()
        {
            if (IsClientInitialized)
            {
                return;
            }
            Connection = new HubConnectionBuilder().WithUrl(ServiceUrl, opts =>

            {
                opts.CloseTimeout = TimeSpan.FromMinutes(1);
            }).AddJsonProtocol(o => o.PayloadSerializerOptions.IncludeFields = true).ConfigureLogging(option =>
                 {
                     option.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information);
                     option.AddConsole();
                 }).Build();

            // With these values, the client pings every 20 seconds. It treats the link as lost
            // after 5 minutes without any server message, which raises Closed.
            Connection.KeepAliveInterval = TimeSpan.FromSeconds(20);
            Connection.ServerTimeout = TimeSpan.FromMinutes(5);
            Connection.On<ApiResponse>("provisionmaster", MasterProvisionResponse);
            // Several replies arrive as (bool, string) tuples; their handlers copy them into the
            // matching response objects before calling the callback. Tuples carry fields, not
            // properties, hence IncludeFields in the JSON protocol above.
            Connection.On<(bool result, string Message)>("unsubscribeFromProcessValues", UnsubscribeFromProcessValuesResponse);
            Connection.On<(bool result, string Message)>("subscribeToProcessValues", ProcessValueSubscriptionResponse);
            Connection.On<bool>("WriteAcyclicDataToDevice", WriteAcyclicDataToDeviceResponse);
            Connection.On<ReadAcyclicDataResponse>("ReadAcyclicDataFromDevice", ReadAcyclicDataFromDeviceResponse);
            Connection.On<List<MasterProcessValueResponse>>("processValueUpdate", ProcessValueUpdate);
            Connection.On<IoLinkMaster>("getMasterDetails", GetMasterDetailResponse);
            Connection.On<(bool result, string Message)>("SubscribeToIoLinkEvent", IoLinkEventSubscriptionResponseHandler);
            Connection.On<(bool result, string Message)>("UnsubscribeFromIoLinkEvent", IoLinkEventUnsubscriptionResponseHandler);
            Connection.On<IoLinkEvent>("IoLinkEventUpdate", IoLinkEventUpdate);
            // Delivered off the connection's handler, as the write result is.
            Connection.On<bool>("SetNetworkSettings", result => { Task.Run(() => SetNetworkSettingsCallback?.Invoke(result)); });
            Connection.On<bool>("SignalMaster", result => { Task.Run(() => SignalMasterCallback?.Invoke(result)); });
            await ConnectionStartAsync();
            Connection.Closed += Connection_Closed;
        }

        /// <summary>
        /// Converts the tuple reply into an IoLinkEventUnsubscriptionResponse for the stored
        /// callback. Nothing happens if no callback is stored.
        /// </summary>
        private void IoLinkEventUnsubscriptionResponseHandler((bool result, string Message) obj)
        {
            IoLinkEventunsubscriptionCallback?.Invoke(new IoLinkEventUnsubscriptionResponse { Message = obj.Message, Result = obj.result });
        }

        /// <summary>
        /// Every event update goes to the single stored callback, whichever port it came from.
        /// </summary>
        private void IoLinkEventUpdate(IoLinkEvent obj)
        {
            IoLinkEventUpdateCallback?.Invoke(obj);
        }

        private void IoLinkEventSubscriptionResponseHandler((bool result, string Message) obj)
        {
            IoLinkEventSubscriptionCallback?.Invoke(new IoLinkEventSubscriptionResponse { Result = obj.result, Message = obj.Message });
        }

        /// <summary>
        /// Stops the current connection, if one was built and is not closed already (a closed one
        /// is disposed by Connection_Closed). The method is async void, so callers cannot await it
        /// or observe when it finishes.
        /// </summary>
        public async void DisconnectApiClient()
        {
            if (Connection != null && Connection.State != HubConnectionState.Disconnected)
                await Connection.StopAsync();
        }

        /// <summary>
        /// Acts when no connection was built yet or the connection is Disconnected. Initialize is
        /// not awaited, so this returns before the connection is up.
        /// </summary>
        public void ConnectApiClient()
        {
            if (Connection == null || Connection.State == HubConnectionState.Disconnected)
            {
                Initialize();
            }

        }
        /// <summary>
        /// Start failures are reported through ConnectionErrorCallback rather than thrown, and they
        /// leave IsClientInitialized false.
        /// </summary>
        private async Task ConnectionStartAsync()
        {
            try
            {
                await Connection?.StartAsync();
                IsClientInitialized = true;
            }
            catch (HttpRequestException)
            {
                ConnectionErrorCallback?.Invoke("Connection to service Failed");
            }
            catch (Exception e)
            {
                CrossLogger.Current.Debug("Error in signalr connection establish", e.Message);
                ConnectionErrorCallback?.Invoke("Connection to service Failed");
            }
        }

        /// <summary>
        /// A null configuration is ignored. The result arrives later through
        /// MasterProvisionResponse, which sets MasterId.
        /// </summary>
        public async void ProvisionMaster(MasterConfiguration masterConfiguration)
        {
            try
            {
                if (masterConfiguration == null)
                {
                    return;
                }

                // Reinitializes both when the client was never started and when an existing
                // connection has dropped.
                if (!IsClientInitialized || Connection.State == HubConnectionState.Disconnected)
                {
                    await Initialize();
                }

                if (Connection?.State == HubConnectionState.Connected)
                    await Connection.InvokeAsync("provisionmaster", masterConfiguration);
            }
            catch (Exception)
            {
            }
        }

        public async void SubscribeToProcessValueUpdate(Action<ProcessValueSubscriptionResponse> processValueSubscriptionCallback, Action<List<MasterProcessValueResponse>> processValueUpdateCallback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            if (String.IsNullOrEmpty(MasterId))
            {
                Console.WriteLine("Master id not found, skipping process value subscription");
                return;
            }

            if (!Guid.TryParse(MasterId, out var parsedMasterId))
            {
                Console.WriteLine("Master id is Invalid,skipping process value subscription");
                return;
            }
            // Both callbacks are stored before the hub call, so the confirmation and the first
            // updates have a target.
            ProcessValueSubscriptionCallback = processValueSubscriptionCallback;
            ProcessValueUpdateCallback = processValueUpdateCallback;
            // If the connection is not Connected, the hub call is skipped and neither callback
            // ever fires.
            await InvokeIfConnected("SubscribeToProcessValues", MasterId);
        }

        /// <summary>
        /// Invokes the hub method while the connection is Connected. A call the service fails, or that lands while the
        /// connection drops or is being stopped (DisconnectApiClient), gets no reply, as when it is not Connected,
        /// instead of throwing.
        /// </summary>
        private async Task InvokeIfConnected(string methodName, params object[] args)
        {
            try
            {
                if (Connection?.State == HubConnectionState.Connected)
                    await Connection.InvokeCoreAsync(methodName, args);
            }
            catch (Exception)
            {
            }
        }

        public async void UnsubscribeToProcessValueUpdate(Action<ProcessValueUnsubscribeResponse> unsubscribeProcessDataCallback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            if (String.IsNullOrEmpty(MasterId))
            {
                Console.WriteLine("Master id not found, skipping process value subscription");
                return;
            }

            if (!Guid.TryParse(MasterId, out var parsedMasterId))
            {
                Console.WriteLine("Master id is Invalid,skipping process value subscription");
                return;
            }

            // The update callback stays active until the unsubscribe reply arrives;
            // UnsubscribeFromProcessValuesResponse then clears it.
            ProcessValueUnsubscribeCallback = unsubscribeProcessDataCallback;
            await InvokeIfConnected("UnsubscribeFromProcessValues", MasterId);
        }

        /// <summary>
        /// The port number goes to the server along with MasterId. There is only one event callback
        /// slot, so subscribing to a second port redirects events from all ports to the newer
        /// callback.
        /// </summary>
        public async void SubscribeToDeviceIoLinkEvent(int portNo, Action<IoLinkEvent> callback, Action<IoLinkEventSubscriptionResponse> subscriptionCallback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            if (String.IsNullOrEmpty(MasterId))
            {
                Console.WriteLine("Master id not found, skipping io link event subscription");
                return;
            }

            if (!Guid.TryParse(MasterId, out var parsedMasterId))
            {
                Console.WriteLine("Master id is Invalid,skipping io link event subscription");
                return;
            }
            IoLinkEventSubscriptionCallback = subscriptionCallback;
            IoLinkEventUpdateCallback = callback;
            await InvokeIfConnected("SubscribeToIoLinkEvent", MasterId, portNo);
        }

        public async void UnsubscribeFromDeviceIoLinkEvents(int portNo, Action<IoLinkEventUnsubscriptionResponse> unsubscribeCallback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            if (String.IsNullOrEmpty(MasterId))
            {
                Console.WriteLine("Master id not found, skipping process value subscription");
                return;
            }

            if (!Guid.TryParse(MasterId, out var parsedMasterId))
            {
                Console.WriteLine("Master id is Invalid,skipping process value subscription");
                return;
            }

            // Unlike the process value unsubscribe reply, the event unsubscribe reply leaves
            // IoLinkEventUpdateCallback set.
            IoLinkEventunsubscriptionCallback = unsubscribeCallback;
            await InvokeIfConnected("UnsubscribeFromIoLinkEvent", MasterId, portNo);
        }
        public async void WriteAcyclicDataToDevice(int index, int subIndex, string value, int portNo, Action<bool> callback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            WriteAcyclicDataToDeviceCallback = callback;
            // The parameter carries the MasterId current at call time. If provisioning has not
            // completed, that value is null or empty.
            var parameter = new DeviceParameter
            {
                Index = index,
                Masterid = MasterId,
                Subindex = subIndex,
                PortNo = portNo,
                Value = value
            };
            await InvokeIfConnected("WriteAcyclicDataToDevice", parameter);
        }

        public async void ReadAcyclicDataFromDevice(int index, int subIndex, int portNo, Action<ReadAcyclicDataResponse> callback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            ReadAcyclicDataFromDeviceCallback = callback;
            // A read sends the same parameter shape as a write, with an empty Value because there
            // is nothing to write.
            var parameter = new DeviceParameter
            {
                Index = index,
                Masterid = MasterId,
                Subindex = subIndex,
                PortNo = portNo,
                Value = string.Empty
            };
            await InvokeIfConnected("ReadAcyclicDataFromDevice", parameter);
        }
        /// <summary>
        /// The master's network settings block (IoT-Core /iotsetup/network/setblock); the callback gets
        /// whether the master took them.
        /// </summary>
        public async void SetNetworkSettings(string ipAddress, string subnetMask, string defaultGateway, int dhcp, Action<bool> callback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            SetNetworkSettingsCallback = callback;
            await InvokeIfConnected("SetNetworkSettings", MasterId, ipAddress, subnetMask, defaultGateway, dhcp);
        }

        /// <summary>
        /// One blink of the master's LEDs (IoT-Core /firmware/signal); the callback gets whether the
        /// master acknowledged it.
        /// </summary>
        public async void SignalMaster(Action<bool> callback)
        {
            if (!IsClientInitialized)
            {
                await Initialize();
            }

            SignalMasterCallback = callback;
            await InvokeIfConnected("SignalMaster", MasterId);
        }

        /// <summary>
        /// An IoT-Core request to the master's adapter itself (its JSON: code, cid, adr, data); the callback gets the
        /// adapter's reply JSON, or null when the service was not reached.
        /// </summary>
        public async void SendAdapterRequest(string request, Action<string> callback)
        {
            string reply = null;
            try
            {
                if (!IsClientInitialized)
                {
                    await Initialize();
                }

                if (Connection?.State == HubConnectionState.Connected)
                    reply = await Connection.InvokeAsync<string>("AdapterRequest", MasterId, request);
            }
            catch (Exception)
            {
            }
            callback(reply);
        }

        /// <summary>
        /// Runs when the connection closes. It clears MasterId, so provisioning must run again
        /// before any calls that send it. A stop asked for by DisconnectApiClient closes without an
        /// error and ends there. Otherwise it reports the failure once, then clears
        /// ConnectionErrorCallback, so later failures, including one from the restart below, are
        /// reported only if the caller sets it again, and builds a new connection.
        /// </summary>
        private Task Connection_Closed(Exception arg)
        {
            var closedConnection = Connection;
            IsClientInitialized = false;
            MasterId = string.Empty;
            return Task.Run(async () =>
            {
                _ = closedConnection.DisposeAsync();
                if (arg == null)
                    return;
                ConnectionErrorCallback?.Invoke("Connection to service failed");
                ConnectionErrorCallback = null;
                await Initialize();

            });
        }

        /// <summary>
        /// Replaces the FirmwareVersion from the server with a fixed string, then caches the master
        /// in ConnectedMaster before forwarding it.
        /// </summary>
        private void GetMasterDetailResponse(IoLinkMaster obj)
        {
            obj.FirmwareVersion = "AL1x0x_cn_pn_v3.1.38";
            ConnectedMaster = obj;
            GetMasterDetailsCallback?.Invoke(obj);
        }

        /// <summary>
        /// Unlike the other request methods, this does not start the connection. Before
        /// initialization it returns quietly, and the callback is never called.
        /// </summary>
        public async void GetMasterDetails(Action<IoLinkMaster> callback)
        {
            if (!IsClientInitialized)
            {
                return;
            }
            GetMasterDetailsCallback = callback;
            await InvokeIfConnected("getMasterDetails", MasterId);
        }

        /// <summary>
        /// Reports the result and then drops the update callback, so any updates still arriving
        /// afterwards are discarded.
        /// </summary>
        private void UnsubscribeFromProcessValuesResponse((bool result, string Message) obj)
        {
            ProcessValueUnsubscribeCallback?.Invoke(new ProcessValueUnsubscribeResponse { Message = obj.Message, Result = obj.result });
            ProcessValueUpdateCallback = null;
        }

        private void ProcessValueUpdate(List<MasterProcessValueResponse> obj)
        {
            ProcessValueUpdateCallback?.Invoke(obj);
        }

        /// <summary>
        /// The callback runs on a thread-pool task, so the connection's handler returns without
        /// waiting for user code. The callback receives a new response object holding only HasError
        /// and Value.
        /// </summary>
        private void ReadAcyclicDataFromDeviceResponse(ReadAcyclicDataResponse obj)
        {
            Task.Run(() =>
            {
                ReadAcyclicDataFromDeviceCallback?.Invoke(new ReadAcyclicDataResponse { HasError = obj.HasError, Value = obj.Value });
            });
        }

        /// <summary>
        /// Like the read reply, the write result is delivered off the connection's handler through
        /// Task.Run.
        /// </summary>
        private void WriteAcyclicDataToDeviceResponse(bool obj)
        {
            Task.Run(() =>
            {
                WriteAcyclicDataToDeviceCallback?.Invoke(obj);
            });
        }

        private void ProcessValueSubscriptionResponse((bool result, string Message) obj)
        {
            ProcessValueSubscriptionCallback?.Invoke(new ProcessValueSubscriptionResponse { Result = obj.result, Message = obj.Message });
        }

        /// <summary>
        /// Stores the provisioned master's id for later calls. If reading the response throws, for
        /// example on a null response, MasterId becomes empty instead.
        /// </summary>
        private void MasterProvisionResponse(ApiResponse response)
        {
            try
            {
                if (response.HasError)
                {
                    MasterId = string.Empty;
                }
                else
                {
                    MasterId = response.MasterId;
                }
            }
            catch (Exception)
            {
                MasterId = string.Empty;
            }
        }
    }
}
