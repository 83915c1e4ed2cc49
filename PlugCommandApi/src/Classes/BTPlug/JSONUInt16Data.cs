/*
 * Request payload whose newvalue serializes as a 16-bit unsigned number.
 */
using System;
using Newtonsoft.Json;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class JSONUInt16Data
    {
        public UInt16 newvalue;
    }
}
