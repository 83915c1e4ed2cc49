/*
 * Contract for device-specific add-ons: a match on vendor and device ID, and a hook that may
 * rewrite an item's converted Value.
 */
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
using System.Numerics;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.AddOns
{
    interface IAddOn
    {
        bool IsSuiteableForDevice(string vendorId, string deviceId);

        void ManipulateDeviceProcessItemCalculation(DeviceProcessItemDto originalProcessItem, string hexValue, BigInteger value);
    }
}
