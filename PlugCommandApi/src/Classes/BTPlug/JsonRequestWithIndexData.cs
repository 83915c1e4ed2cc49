/*
 * Request body carrying an index and subindex payload; cid here is UInt32 instead of ushort, still
 * defaulting to 42.
 */
using System;
using Newtonsoft.Json;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JsonRequestWithIndexData : ICommandRequest
    {
        public string adr;      // url address
        public ushort code = 10;
        public UInt32 cid = 42;
        public JsonIndexData data = new JsonIndexData();
    }
}
