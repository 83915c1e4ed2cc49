// Part of the IO-Link simulation stand-in (see Program.cs): the Bluetooth multi adapter a simulated master is reached
// through. It answers the IoT-Core requests to itself (its /multi_adapter/* addresses and GetIdentity) from its own
// state, and 404 for an address it does not hold.
using System.Text.Json.Nodes;

namespace IoLinkSimulator
{
    public class SimAdapter
    {
        /// <summary>
        /// The adapter's recording (/multi_adapter/record/*, SimRecorder.cs).
        /// </summary>
        public SimRecorder Recorder { get; } = new SimRecorder();

        /// <summary>
        /// The reply's code and data to a request at the address with the request's data.
        /// </summary>
        public (int Code, JsonNode Data) Answer(string address, JsonNode data)
        {
            lock (this)
            {
                if (address?.StartsWith("/multi_adapter/record/") == true)
                {
                    return Recorder.Answer(address.Substring("/multi_adapter/record/".Length), data);
                }
                switch (address)
                {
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
