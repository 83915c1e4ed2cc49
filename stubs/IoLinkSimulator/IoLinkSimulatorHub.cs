// Part of the IO-Link simulation stand-in (see Program.cs): the hub MockApiClient invokes. Each
// method answers the caller under the handler name the client registers (case-sensitive) and never
// throws, since the client's request methods are async void.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using IoLinkSimulator.Models;
using IoLinkSimulator.Models.ClientMasterConfig;
using Microsoft.AspNetCore.SignalR;
using MockApiClientLib.ClientMasterConfig;
using MockApiClientLib.ClientMasterConfig.Models;

namespace IoLinkSimulator
{
    public class IoLinkSimulatorHub : Hub
    {
        private readonly SimState state;

        public IoLinkSimulatorHub(SimState state)
        {
            this.state = state;
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            state.Forget(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }

        public async Task ProvisionMaster(MasterConfiguration configuration)
        {
            ApiResponse response;
            try
            {
                var error = SimMaster.TryCreate(configuration, state.IoddFolder, out var master);
                if (error == null)
                {
                    master.JoinNetwork(Context.GetHttpContext()?.Connection.LocalIpAddress);
                    state.Masters[master.Id] = master;
                    response = new ApiResponse { MasterId = master.Id, HasError = false, Value = master.Ports.Count.ToString() };
                }
                else
                {
                    response = new ApiResponse { HasError = true, ErrorMessage = error };
                }
            }
            catch (Exception e)
            {
                response = new ApiResponse { HasError = true, ErrorMessage = e.Message };
            }
            await Reply("provisionmaster", response);
        }

        public async Task GetMasterDetails(string masterId)
        {
            var details = new IoLinkMaster { IoLinkMasterId = masterId, DevicesDetails = new List<IoLinkDevice>() };
            var master = state.Master(masterId);
            if (master != null)
            {
                lock (master)
                {
                    (details.IpAddress, details.SubnetMask, details.DefaultGateway, details.Dhcp) = (master.IpAddress, master.SubnetMask, master.DefaultGateway, master.Dhcp);
                }
                details.MacAddress = master.MacAddress;
                details.SerialNumber = master.SerialNumber;
                details.ProductCode = master.Config.ProductCode;
                details.AppSpecTag = master.Config.AppSpecTag;
                details.FirmwareVersion = string.Empty;
                for (var portNo = 1; portNo <= master.Ports.Keys.Max(); portNo++)
                {
                    var device = new IoLinkDevice { PortNo = portNo, DeviceId = string.Empty, VendorId = string.Empty };
                    if (master.Ports.TryGetValue(portNo, out var port))
                    {
                        lock (port)
                        {
                            device.DeviceId = port.Config.DeviceId;
                            device.VendorId = port.Config.VendorId;
                            device.ArticleNumber = SimMaster.ProductName(port.Config);
                            device.SerialNumber = port.SerialNumber;
                            device.ApplicationTag = SimMaster.Text(port.Parameters.GetValueOrDefault((24, 0)));
                        }
                    }
                    details.DevicesDetails.Add(device);
                }
            }
            await Reply("getMasterDetails", details);
        }

        /// <summary>
        /// The master's /iotsetup/network/setblock: refused unless the three are IPv4 addresses.
        /// </summary>
        public async Task SetNetworkSettings(string masterId, string ipAddress, string subnetMask, string defaultGateway, int dhcp)
        {
            var master = state.Master(masterId);
            var ok = master != null && new[] { ipAddress, subnetMask, defaultGateway }.All(x => IPAddress.TryParse(x, out var address) && address.AddressFamily == AddressFamily.InterNetwork);
            if (ok)
            {
                lock (master)
                {
                    (master.IpAddress, master.SubnetMask, master.DefaultGateway, master.Dhcp) = (ipAddress, subnetMask, defaultGateway, dhcp);
                }
            }
            await Reply("SetNetworkSettings", ok);
        }

        /// <summary>
        /// The master's /firmware/signal (one blink of its LEDs): acknowledged for a provisioned master.
        /// </summary>
        public async Task SignalMaster(string masterId)
        {
            await Reply("SignalMaster", state.Master(masterId) != null);
        }

        public async Task SubscribeToProcessValues(string masterId)
        {
            var ok = state.Master(masterId) != null;
            if (ok)
            {
                state.ProcessValueSubscribers[Context.ConnectionId] = masterId;
            }
            await Reply("subscribeToProcessValues", (ok, ok ? "Subscribed to process values" : $"Master {masterId} not found"));
        }

        public async Task UnsubscribeFromProcessValues(string masterId)
        {
            var ok = state.ProcessValueSubscribers.TryRemove(new KeyValuePair<string, string>(Context.ConnectionId, masterId));
            await Reply("unsubscribeFromProcessValues", (ok, ok ? "Unsubscribed from process values" : "No process value subscription"));
        }

        public async Task SubscribeToIoLinkEvent(string masterId, int portNo)
        {
            var ok = state.Master(masterId)?.Ports.ContainsKey(portNo) == true;
            if (ok)
            {
                state.EventSubscribers[(Context.ConnectionId, masterId, portNo)] = true;
            }
            await Reply("SubscribeToIoLinkEvent", (ok, ok ? $"Subscribed to events of port {portNo}" : $"Port {portNo} is not provisioned"));
        }

        public async Task UnsubscribeFromIoLinkEvent(string masterId, int portNo)
        {
            var ok = state.EventSubscribers.TryRemove((Context.ConnectionId, masterId, portNo), out _);
            await Reply("UnsubscribeFromIoLinkEvent", (ok, ok ? $"Unsubscribed from events of port {portNo}" : $"No event subscription on port {portNo}"));
        }

        /// <summary>
        /// Stores the value, then applies the port's dependency rules whose source is this parameter
        /// set to this value.
        /// </summary>
        public async Task WriteAcyclicDataToDevice(DeviceParameter parameter)
        {
            var ok = false;
            var events = new List<int>();
            try
            {
                var master = state.Master(parameter?.Masterid);
                SimPort port = null;
                var value = parameter?.Value ?? string.Empty;
                if (master != null && master.Ports.TryGetValue(parameter.PortNo, out port) && SimBlob.Serves(parameter.Index))
                {
                    lock (port)
                    {
                        ok = port.Blob.Write(parameter.Index, value);
                    }
                }
                else if (master != null && master.Ports.TryGetValue(parameter.PortNo, out port) && value.Length % 2 == 0 && value.All(Uri.IsHexDigit))
                {
                    lock (port)
                    {
                        port.Parameters[(parameter.Index, parameter.Subindex)] = value;
                        foreach (var rule in port.Config.DependencyRules ?? new List<ParameterDependencyRule>())
                        {
                            var source = rule?.SourceParam;
                            if (source == null || source.Index != parameter.Index || source.SubIndex != parameter.Subindex || !string.Equals(source.TriggerValue, value, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            switch (rule.ValueTypeToUpdate)
                            {
                                case TriggerTargetType.Parameter:
                                    if (rule.ParameterToUpdate != null)
                                    {
                                        port.Parameters[(rule.ParameterToUpdate.Index, rule.ParameterToUpdate.SubIndex)] = rule.ParameterToUpdate.TriggerValue;
                                    }
                                    break;
                                case TriggerTargetType.Event:
                                    events.Add(rule.EventCodeToTrigger);
                                    break;
                                case TriggerTargetType.ProcessValue:
                                    // One process value per port here, whatever ProcessValueNameToUpdate names.
                                    port.ProcessValueOverride = rule.ParameterToUpdate?.TriggerValue ?? value;
                                    break;
                            }
                        }
                    }
                    ok = true;
                }
                await Reply("WriteAcyclicDataToDevice", ok);
                foreach (var eventCode in events)
                {
                    await SimTicker.SendEvent(Clients, state, master.Id, port.Config.PortNo, eventCode);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task ReadAcyclicDataFromDevice(DeviceParameter parameter)
        {
            string value = null;
            var master = state.Master(parameter?.Masterid);
            if (master != null && master.Ports.TryGetValue(parameter.PortNo, out var port))
            {
                lock (port)
                {
                    value = SimBlob.Serves(parameter.Index) ? port.Blob.Read(parameter.Index) : port.Parameters.GetValueOrDefault((parameter.Index, parameter.Subindex));
                }
            }
            await Reply("ReadAcyclicDataFromDevice", new ReadAcyclicDataResponse { HasError = value == null, Value = value ?? string.Empty });
        }

        /// <summary>
        /// An IoT-Core request to the master's adapter itself, answered with the adapter's reply under the request's
        /// cid and address (500 for an unknown master or a request that is no JSON object).
        /// </summary>
        public string AdapterRequest(string masterId, string request)
        {
            JsonObject json = null;
            (int Code, JsonNode Data) answer = (500, null);
            try
            {
                json = JsonNode.Parse(request).AsObject();
                var master = state.Master(masterId);
                if (master != null)
                {
                    answer = master.Adapter.Answer((string)json["adr"], json["data"]);
                }
            }
            catch (Exception)
            {
            }
            var reply = new JsonObject { ["code"] = answer.Code, ["adr"] = json?["adr"]?.DeepClone(), ["cid"] = json?["cid"]?.DeepClone() };
            if (answer.Data != null)
            {
                reply["data"] = answer.Data;
            }
            return reply.ToJsonString();
        }

        private async Task Reply(string handler, object payload)
        {
            try
            {
                await Clients.Caller.SendAsync(handler, payload);
            }
            catch (Exception)
            {
                // The caller is gone; nothing to answer.
            }
        }
    }
}
