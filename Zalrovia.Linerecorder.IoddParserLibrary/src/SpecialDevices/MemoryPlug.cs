using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices
{
    /// <summary>
    /// The vendor's memory plug (device id 288), which takes the parameter files of any device.
    /// </summary>
    internal static class MemoryPlug
    {
        public static bool IsMemoryPlug(string vendorId, string deviceId, string productId)
        {
            return IoddParser.isZennetraDevice(vendorId) && "288".Equals(deviceId);
        }
    }
}
