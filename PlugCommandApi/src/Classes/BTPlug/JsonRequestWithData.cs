/*
 * Request body whose data may be any object, serialized alongside adr, code and cid.
 */
using Newtonsoft.Json;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JsonRequestWithData : ICommandRequest
    {
        public string adr;      // url address
        public object data;
        public ushort code = 10;
        public ushort cid = 42;
    }
}
