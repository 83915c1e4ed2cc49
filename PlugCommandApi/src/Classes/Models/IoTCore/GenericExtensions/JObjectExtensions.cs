/*
 * Pulls values out of reply objects keyed by address. Each helper reads the data or code member of
 * jObject[key] as text. It returns an empty string when the key or member is missing, so callers
 * cannot tell a missing entry from an empty value. GetDataValueForIoTEventData reads from the
 * event's payload object instead and returns code 503 with empty data on any failure.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlugCommandApi.Classes.Models.IoTCore.GenericExtensions
{
    public static class JObjectExtensions
    {
        public static string GetStringValueForIoTDataAttribute(this JObject jObject, string key)
        {
            try
            {
                // For {"/a/getdata": {"code": 200, "data": 5}} and key "/a/getdata", this gives
                // "5", because Value<string> turns numbers into text.
                var data = jObject[key].Value<string>("data");

                if (data == null)
                    return string.Empty;

                return data.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the code member the same way, giving "200" for the reply above. It behaves like
        /// GetCodeValueForIoTDataAttribute.
        /// </summary>
        public static string GetStringValueForIoTCodeAttribute(this JObject jObject, string key)
        {
            try
            {
                var code = jObject[key].Value<string>("code");

                if (code == null)
                    return string.Empty;

                return code.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// JToken overload for nested tokens, with the same lookup and the same empty-string
        /// fallback.
        /// </summary>
        public static string GetStringValueForIoTDataAttribute(this JToken jToken, string key)
        {
            try
            {
                var data = jToken[key].Value<string>("data");

                if (data == null)
                    return string.Empty;

                return data.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Method to get the code value of an entry in the JSON object
        /// </summary>
        /// <param name="jObject"></param>
        /// <param name="key">Key in the JSON object</param>
        /// <returns>The code as text, or an empty string</returns>
        public static string GetCodeValueForIoTDataAttribute(this JObject jObject, string key)
        {
            try
            {
                var code = jObject[key].Value<string>("code");

                if (code == null)
                    return string.Empty;

             

                return code.ToString();

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Evt data will always be parsed by jobject ["payload"]
        /// </summary>
        /// <param name="jObject"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static (int, string) GetDataValueForIoTEventData(this JObject jObject, string key)
        {
            try
            {
                // Expects {"payload": {key: {"code": .., "data": ..}}}.
                var entry = jObject["payload"][key];

                var code = entry["code"];

                var data = entry["data"];

                // Data comes back through ToString, so a string value has no quotes and an object
                // comes back as JSON text. A code that is not an integer, or any missing level,
                // lands in the catch.
                return (Convert.ToInt32(code.Value<string>()), data.ToString());

            }
            catch (Exception)
            {
                return (503, string.Empty);
            }
        }
    }
}
