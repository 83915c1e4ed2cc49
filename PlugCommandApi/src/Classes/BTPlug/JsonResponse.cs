using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Constants;

namespace PlugCommandApi.Classes.BTPlug
{
    /// <summary>
    /// The object that encapsulates the json response from the device
    /// </summary>
    public class JsonResponse
    {
        /// <summary>
        /// url address, a standard resource uri path of the resource from the plug which
        /// the response originated from
        /// </summary>
        public string adr;

        /// <summary>
        /// error code, indicate if there has been an error, or success in a response returned from the server
        /// </summary>
        public ushort code = 200;

        /// <summary>
        /// Command id, Indicate the request being made, e.g GetIdentity, SetIdentity etc
        /// </summary>
        public ushort cid = 0;

        /// <summary>
        /// This is the key for the data that is returned from the plug
        /// </summary>
        public JsonResponseData data = new JsonResponseData();

       
        
    }

    internal class MultiPlugJsonResponse
    {
        public string adr;
        public ushort cid;
        [JsonProperty("data")]
        public JObject data;
        public ushort code = 200;

    }
}
