// Part of the IO-Link simulation stand-in (see Program.cs): the Bluetooth multi adapter a simulated master is reached
// through. It answers the IoT-Core requests to itself (its /multi_adapter/* addresses and GetIdentity) from its own
// state, and 404 for an address it does not hold: its device info, its Bluetooth name, its security mode and password
// (a factory reset brings back their first state), and its firmware container, which takes a firmware file in chunks
// and installs it.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace IoLinkSimulator
{
    public class SimAdapter
    {
        /// <summary>
        /// The name the mock scan lists the adapter under.
        /// </summary>
        public const string FirstName = "E30484 BTMulti";

        /// <summary>
        /// The largest firmware file the container takes, and the most bytes a chunk of it carries.
        /// </summary>
        public const int FirmwareMaxSize = 262144;
        public const int FirmwareChunkSize = 1024;

        private readonly string serialNumber;
        private readonly List<byte> container = new List<byte>();
        private int announcedSize;
        private byte[] firmware = Array.Empty<byte>();
        private string installStatus = "idle";
        private string name;
        private bool secured;
        private string password;

        public SimAdapter(string serialNumber)
        {
            this.serialNumber = serialNumber;
            FactoryReset();
        }

        /// <summary>
        /// The adapter's recording (/multi_adapter/record/*, SimRecorder.cs).
        /// </summary>
        public SimRecorder Recorder { get; } = new SimRecorder();

        /// <summary>
        /// The running firmware's version: 1.0.0 as shipped, an installed file's marked with its CRC.
        /// </summary>
        private string Version => firmware.Length == 0 ? "1.0.0" : $"1.0.0+{Crc(firmware):X4}";

        /// <summary>
        /// The reply's code and data to a request at the address with the request's data.
        /// </summary>
        public (int Code, JsonNode Data) Answer(string address, JsonNode data)
        {
            var value = data?["value"]?.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)data["value"] : null;
            lock (this)
            {
                if (address?.StartsWith("/multi_adapter/record/") == true)
                {
                    return Recorder.Answer(address.Substring("/multi_adapter/record/".Length), data);
                }
                switch (address)
                {
                    case "/multi_adapter/deviceinfo/vendor/getdata":
                        return Value("Adapter Vendor");
                    case "/multi_adapter/deviceinfo/vendortext/getdata":
                        return Value("www.vendor.example");
                    case "/multi_adapter/deviceinfo/productname/getdata":
                        return Value("E30484");
                    case "/multi_adapter/deviceinfo/producttext/getdata":
                        return Value("IO-Link Bluetooth multi adapter");
                    case "/multi_adapter/deviceinfo/serialnumber/getdata":
                        return Value(serialNumber);
                    case "/multi_adapter/deviceinfo/hwrevision/getdata":
                        return Value("AA");
                    case "/multi_adapter/deviceinfo/swrevision/getdata":
                        return Value(Version);
                    case "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/getdata":
                        return Value(name);
                    case "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/setdata":
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            return (400, null);
                        }
                        name = value;
                        return (200, null);
                    case "/multi_adapter/adapter_settings/security/securitymode/setdata":
                        if (value != "0" && value != "1")
                        {
                            return (400, null);
                        }
                        secured = value == "1";
                        return (200, null);
                    case "/multi_adapter/adapter_settings/security/password/setdata":
                        try
                        {
                            password = Encoding.ASCII.GetString(Convert.FromBase64String(value ?? string.Empty));
                        }
                        catch (FormatException)
                        {
                            return (400, null);
                        }
                        return (200, null);
                    case "GetIdentity":
                        return (200, new JsonObject { ["security"] = new JsonObject { ["securitymode"] = secured ? "enabled" : "disabled", ["ispasswdset"] = password != null ? "true" : "false" } });
                    case "/multi_adapter/adapter_settings/factoryreset":
                        FactoryReset();
                        return (200, null);
                    case "/multi_adapter/firmware/type/getdata":
                        return Value("application");
                    case "/multi_adapter/firmware/version/getdata":
                        return Value(Version);
                    case "/multi_adapter/firmware/container/maxsize/getdata":
                        return Value(FirmwareMaxSize);
                    case "/multi_adapter/firmware/container/chunksize/getdata":
                        return Value(FirmwareChunkSize);
                    case "/multi_adapter/firmware/container/size/getdata":
                        return Value(container.Count);
                    case "/multi_adapter/firmware/container/getcrc":
                        return Value(Crc(container));
                    case "/multi_adapter/firmware/installstatus":
                        return Value(installStatus);
                    case "/multi_adapter/firmware/preinstall":
                        container.Clear();
                        installStatus = "preinstalled";
                        return (200, null);
                    case "/multi_adapter/firmware/container/start_stream_set":
                        // 424 (failed dependency) unless preinstalled; a size beyond the container is too large.
                        var size = data?["size"]?.GetValueKind() == System.Text.Json.JsonValueKind.Number ? (int)data["size"] : 0;
                        if (installStatus != "preinstalled")
                        {
                            return (424, null);
                        }
                        if (size <= 0 || size > FirmwareMaxSize)
                        {
                            return (413, null);
                        }
                        announcedSize = size;
                        installStatus = "streaming";
                        return (200, null);
                    case "/multi_adapter/firmware/container/stream_set":
                        if (installStatus != "streaming")
                        {
                            return (424, null);
                        }
                        byte[] chunk;
                        try
                        {
                            chunk = Convert.FromBase64String(value ?? string.Empty);
                        }
                        catch (FormatException)
                        {
                            return (400, null);
                        }
                        if (chunk.Length == 0 || chunk.Length > FirmwareChunkSize || container.Count + chunk.Length > announcedSize)
                        {
                            return (413, null);
                        }
                        container.AddRange(chunk);
                        return (200, null);
                    case "/multi_adapter/firmware/install":
                        // Only a container holding the whole announced file is installed.
                        if (installStatus != "streaming" || container.Count != announcedSize)
                        {
                            return (424, null);
                        }
                        firmware = container.ToArray();
                        container.Clear();
                        installStatus = "installed";
                        return (200, null);
                    default:
                        return (404, null);
                }
            }
        }

        private void FactoryReset()
        {
            name = FirstName;
            secured = false;
            password = null;
        }

        /// <summary>
        /// CRC-16/XMODEM (polynomial 0x1021, start 0), as the app checks recorded data with.
        /// </summary>
        private static int Crc(IEnumerable<byte> bytes)
        {
            var crc = 0;
            foreach (var b in bytes)
            {
                crc ^= b << 8;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }

        internal static (int, JsonNode) Value(JsonNode value)
        {
            return (200, new JsonObject { ["value"] = value });
        }
    }
}
