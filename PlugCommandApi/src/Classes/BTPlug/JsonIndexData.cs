/*
 * Request payload addressing a parameter by 16-bit index and byte subindex.
 */
using System;
using Newtonsoft.Json;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JsonIndexData
    {
        public UInt16 index;
       public byte subindex;
    }
}
