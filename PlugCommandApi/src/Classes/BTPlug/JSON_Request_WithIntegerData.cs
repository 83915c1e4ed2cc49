/*
 * Request body with adr, code 10, cid 42 and a UInt16 newvalue payload, serialized as JSON.
 */
using Newtonsoft.Json;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JSON_Request_WithIntegerData : ICommandRequest
    {
        public string adr;      // url address
        public ushort code = 10;
        public ushort cid = 42;
        public JSONUInt16Data data = new JSONUInt16Data();
    }
}
