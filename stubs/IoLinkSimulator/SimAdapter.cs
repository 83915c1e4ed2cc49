// Part of the IO-Link simulation stand-in (see Program.cs): the Bluetooth multi adapter a simulated master is reached
// through. It answers the IoT-Core requests to itself (its /multi_adapter/* addresses and GetIdentity) from its own
// state, and 404 for an address it does not hold.
using System.Text.Json.Nodes;

namespace IoLinkSimulator
{
    public class SimAdapter
    {
        /// <summary>
        /// The recording's state as /multi_adapter/record/status reads it (stopped, init, running, finished).
        /// </summary>
        public string RecordStatus { get; set; } = "stopped";

        /// <summary>
        /// The reply's code and data to a request at the address with the request's data.
        /// </summary>
        public (int Code, JsonNode Data) Answer(string address, JsonNode data)
        {
            lock (this)
            {
                switch (address)
                {
                    case "/multi_adapter/record/status/getdata":
                        return Value(RecordStatus);
                    default:
                        return (404, null);
                }
            }
        }

        private static (int, JsonNode) Value(JsonNode value)
        {
            return (200, new JsonObject { ["value"] = value });
        }
    }
}
