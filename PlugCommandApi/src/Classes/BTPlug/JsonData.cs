/*
 * Payload with a string newvalue, and JsonResponse's data holding value.
 */
using Newtonsoft.Json;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JsonData
    {
        public string newvalue;
    }

    public class JsonResponseData
    {
        public string value;
    }
}
