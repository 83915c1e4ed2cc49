/*
 * Maps a reply's "cid", "code" and "data.value" fields. Newtonsoft.Json stores the value as a
 * string whatever its JSON type.
 */
using PlugCommandApi.Classes.Models.IoTCore.Request;
using Newtonsoft.Json;

namespace PlugCommandApi.Classes.Models.IoTCore.Response
{
    public class IoTCoreResponse
    {
        [JsonProperty("cid")]
        public int CommandId { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }
    }
    
    public class Data
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
