/*
 * Reads an IoTCoreRequest back from JSON by hand. Writing is switched off, so serialization still
 * uses the attribute-driven form. ReadJson expects the keys cid, data, IsIOLinkMasterRequest, adr
 * and code, and a missing cid, adr or code makes it throw.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Models.IoTCore.Request;

namespace PlugCommandApi.Classes.Models.IoTCore.JsonConverter
{
    public class IoTJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(IoTCoreRequest))
                return true;

            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // Data keeps the raw JToken from the input. Url is assigned before the flag, whose
            // setter edits it: without the flag the /remotemaster prefix is taken off, and
            // SendCommand puts it back once.
            return new IoTCoreRequest
            {
                CommandId = Int32.Parse(jsonObject["cid"].ToString()),
                Data = jsonObject["data"],
                Url = jsonObject["adr"].ToString(),
                IsIOLinkMasterRequest = Convert.ToBoolean((jsonObject["IsIOLinkMasterRequest"])),
                Code = Convert.ToInt32(jsonObject["code"].ToString())
            };
        }

        /// <summary>
        /// Returning false makes Newtonsoft.Json use its default writer, so WriteJson is not
        /// called.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

        }


    }
}
