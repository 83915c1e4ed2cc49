/*
 * Request body of just adr, code and cid, defaulting to 10 and 42.
 */
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JsonRequestNoData  : ICommandRequest
    {
        public string adr;      // url address
        public ushort code = 10;
        public ushort cid = 42;
    }
}
