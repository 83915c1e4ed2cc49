// Part of the IO-Link simulation stand-in (see Program.cs): one provisioned master, its network
// settings, its ports, their parameter stores and the process values computed from each port's pattern.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using IoLinkSimulator.Models.ClientMasterConfig;

namespace IoLinkSimulator
{
    public class SimPort
    {
        public DeviceProvisioningConfiguration Config { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Acyclic parameters by (index, subindex), as hex strings.
        /// </summary>
        public Dictionary<(int Index, int SubIndex), string> Parameters { get; } = new Dictionary<(int, int), string>();
        /// <summary>
        /// The BLOB channel (indexes 49 and 50), in place of those parameters.
        /// </summary>
        public SimBlob Blob { get; } = new SimBlob();
        /// <summary>
        /// Set by a ProcessValue dependency rule; replaces the computed PDIN.
        /// </summary>
        public string ProcessValueOverride { get; set; }
        /// <summary>
        /// Octets of the PDIN: the device's IODD's, else 4.
        /// </summary>
        public int ProcessDataBytes { get; set; } = 4;
        /// <summary>
        /// Octets of the PDOUT (the device's IODD's, else none); always zeros.
        /// </summary>
        public int ProcessDataOutBytes { get; set; }
        public DateTime NextProcessValue { get; set; }
        public DateTime NextEvent { get; set; }
        /// <summary>
        /// Whether the timed event last sent appeared (the next one disappears).
        /// </summary>
        public bool TimedEventActive { get; set; }
    }

    public class SimMaster
    {
        /// <summary>
        /// IO-Link event code 0x8C10 (process variable range overrun), sent on a port's events timer,
        /// appearing and disappearing in turn.
        /// </summary>
        public const int TimedEventCode = 0x8C10;

        public string Id { get; set; }
        public string SerialNumber { get; set; }
        public MasterConfiguration Config { get; set; }
        public DateTime Started { get; set; }
        public Dictionary<int, SimPort> Ports { get; } = new Dictionary<int, SimPort>();
        /// <summary>
        /// The multi adapter the master is reached through.
        /// </summary>
        public SimAdapter Adapter { get; set; }
        /// <summary>
        /// The master's network settings (IoT-Core /iotsetup/network); setblock changes address, mask,
        /// gateway and DHCP mode. Read and written under lock (master).
        /// </summary>
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public int Dhcp { get; set; }
        /// <summary>
        /// Locally administered (02:…) and unique per master: the rest is the serial number's.
        /// </summary>
        public string MacAddress => "02:" + string.Join(":", Enumerable.Range(1, 5).Select(i => SerialNumber.Substring(2 * i, 2)));

        /// <summary>
        /// Checks the configuration and builds the master from it, or returns the reason it cannot. A device
        /// whose IODD lies in the IODD folder holds its IODD's default values and sends its process data length.
        /// </summary>
        public static string TryCreate(MasterConfiguration config, string ioddFolder, out SimMaster master)
        {
            master = null;
            var devices = config?.DeviceProvisioningConfigurations;
            if (devices == null || devices.Count == 0)
            {
                return "No device provisioning configuration given";
            }
            foreach (var device in devices)
            {
                if (device == null || device.PortNo < 1 || device.PortNo > 8)
                {
                    return "Port numbers must lie between 1 and 8";
                }
                if (!int.TryParse(device.VendorId, out _) || !int.TryParse(device.DeviceId, out _))
                {
                    return $"Port {device.PortNo}: vendor id and device id must be numbers";
                }
            }
            if (devices.Select(x => x.PortNo).Distinct().Count() != devices.Count)
            {
                return "A port is provisioned twice";
            }

            var id = Guid.NewGuid();
            master = new SimMaster { Id = id.ToString(), SerialNumber = id.ToString("N").Substring(0, 12).ToUpperInvariant(), Config = config, Started = DateTime.UtcNow };
            master.Adapter = new SimAdapter(master.SerialNumber);
            foreach (var device in devices)
            {
                var port = new SimPort { Config = device, SerialNumber = $"{master.SerialNumber}{device.PortNo}" };
                // Identification parameters of IO-Link: vendor name, product name, product id,
                // serial number, hardware and firmware revision, application-specific, function
                // and location tag.
                port.Parameters[(16, 0)] = Hex($"Vendor {device.VendorId}");
                port.Parameters[(18, 0)] = Hex(ProductName(device));
                port.Parameters[(19, 0)] = Hex(device.DeviceId);
                port.Parameters[(21, 0)] = Hex(port.SerialNumber);
                port.Parameters[(22, 0)] = Hex("1.0");
                port.Parameters[(23, 0)] = Hex("1.0");
                port.Parameters[(24, 0)] = Hex("***");
                port.Parameters[(25, 0)] = Hex("***");
                port.Parameters[(26, 0)] = Hex("***");
                port.Parameters[(36, 0)] = "00"; // Device status: 0, the device is operating properly
                var iodd = SimIodd.Find(ioddFolder, int.Parse(device.VendorId), int.Parse(device.DeviceId));
                foreach (var value in iodd?.Defaults ?? new Dictionary<int, string>())
                {
                    port.Parameters.TryAdd((value.Key, 0), value.Value);
                }
                port.ProcessDataBytes = iodd?.ProcessDataBytes ?? port.ProcessDataBytes;
                port.ProcessDataOutBytes = iodd?.ProcessDataOutBytes ?? 0;
                master.Ports[device.PortNo] = port;
            }
            master.Adapter.Recorder.Master = master;
            return null;
        }

        /// <summary>
        /// Starts the master on the network the service was reached through: that address, the mask and
        /// IPv4 gateway of its interface (unknown: 0.0.0.0).
        /// </summary>
        public void JoinNetwork(IPAddress address)
        {
            address = address?.IsIPv4MappedToIPv6 == true ? address.MapToIPv4() : address ?? IPAddress.Loopback;
            IpAddress = address.ToString();
            SubnetMask = "0.0.0.0";
            DefaultGateway = "0.0.0.0";
            foreach (var properties in NetworkInterface.GetAllNetworkInterfaces().Select(x => x.GetIPProperties()))
            {
                var unicast = properties.UnicastAddresses.FirstOrDefault(x => x.Address.Equals(address));
                if (unicast != null)
                {
                    SubnetMask = unicast.IPv4Mask.ToString();
                    DefaultGateway = properties.GatewayAddresses.FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? DefaultGateway;
                }
            }
        }

        public static string ProductName(DeviceProvisioningConfiguration device)
        {
            return $"Device {device.DeviceId}";
        }

        public static string Hex(string text)
        {
            return Convert.ToHexString(Encoding.ASCII.GetBytes(text));
        }

        public static string Text(string hex)
        {
            try
            {
                return Encoding.ASCII.GetString(Convert.FromHexString(hex ?? string.Empty));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// PDIN of a port at a moment: the pattern's 16-bit value in the upper word of its process data.
        /// Sine and square have a 10 s period; Default is a ramp over the same period.
        /// </summary>
        public string ProcessValue(SimPort port, DateTime now)
        {
            if (!string.IsNullOrEmpty(port.ProcessValueOverride))
            {
                return port.ProcessValueOverride;
            }
            var t = (now - Started).TotalSeconds % 10;
            int value;
            switch (port.Config.ProcessValueGenerationPattern)
            {
                case ProcessValueGenerationPattern.Sine:
                    value = (int)Math.Round(16000 + 15000 * Math.Sin(2 * Math.PI * t / 10));
                    break;
                case ProcessValueGenerationPattern.Square:
                    value = t < 5 ? 30000 : 1000;
                    break;
                default:
                    value = (int)(t * 3200);
                    break;
            }
            return (value.ToString("X4") + new string('0', 2 * port.ProcessDataBytes)).Substring(0, 2 * port.ProcessDataBytes);
        }

        /// <summary>
        /// Process value interval of a port: its own, else the master's, else 500 ms.
        /// </summary>
        public TimeSpan ProcessValueInterval(SimPort port)
        {
            var ms = port.Config.ProcessValueTimerInterval > 0 ? port.Config.ProcessValueTimerInterval : Config.ProcessValueTimerInterval;
            return TimeSpan.FromMilliseconds(ms > 0 ? ms : 500);
        }
    }
}
