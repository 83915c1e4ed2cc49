// Part of the IO-Link simulation stand-in (see Program.cs): the Bluetooth multi adapter a simulated master is reached
// through. It answers the IoT-Core requests to itself (its /multi_adapter/* addresses and GetIdentity) from its own
// state, and 404 for an address it does not hold: its device info, its Bluetooth name, its security mode and password
// (a factory reset brings back their first state).
using System;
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

        private readonly string serialNumber;
        private string name;
        private bool secured;
        private string password;

        public SimAdapter(string serialNumber)
        {
            this.serialNumber = serialNumber;
            FactoryReset();
        }

        /// <summary>
        /// The recording's state as /multi_adapter/record/status reads it (stopped, init, running, finished).
        /// </summary>
        public string RecordStatus { get; set; } = "stopped";

        /// <summary>
        /// The reply's code and data to a request at the address with the request's data.
        /// </summary>
        public (int Code, JsonNode Data) Answer(string address, JsonNode data)
        {
            var value = data?["value"]?.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)data["value"] : null;
            lock (this)
            {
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
                        return Value("1.0.0");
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
                    case "/multi_adapter/record/status/getdata":
                        return Value(RecordStatus);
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

        private static (int, JsonNode) Value(JsonNode value)
        {
            return (200, new JsonObject { ["value"] = value });
        }
    }
}
