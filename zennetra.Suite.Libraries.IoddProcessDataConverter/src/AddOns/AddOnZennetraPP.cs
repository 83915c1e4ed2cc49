/*
 * Device add-on that matches vendor ID "310" with one of six fixed device IDs. For the item at
 * subindex 1, it replaces the converted value with the whole process-data value after clearing
 * that value's two lowest bits. The converter asks the manager for a matching add-on once, when it
 * is constructed. It then calls ManipulateDeviceProcessItemCalculation for every item after the
 * standard conversion.
 */
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.AddOns
{
    class AddOnZennetraPP : IAddOn
    {

        private const short deviceId_ZENNETRA_PP7550_PP00E = 2;
        private const short deviceId_ZENNETRA_PP7551_PP001E = 3;
        private const short deviceId_ZENNETRA_PP7552_PP002E = 4;
        private const short deviceId_ZENNETRA_PP7553_PP003E = 5;
        private const short deviceId_ZENNETRA_PP7554_PP004E = 6;
        private const short deviceId_ZENNETRA_PP7556 = 7;

        /// <summary>
        /// Device IDs are compared as decimal strings, so a deviceId must read exactly "2" through
        /// "7"; "02" or "0x2" does not match.
        /// </summary>
        private static List<string> ZennetraPpDevicesIds = new List<string>() {
            deviceId_ZENNETRA_PP7550_PP00E.ToString(),
            deviceId_ZENNETRA_PP7551_PP001E.ToString(),
            deviceId_ZENNETRA_PP7552_PP002E.ToString(),
            deviceId_ZENNETRA_PP7553_PP003E.ToString(),
            deviceId_ZENNETRA_PP7554_PP004E.ToString(),
            deviceId_ZENNETRA_PP7556.ToString()};

        private const short ZennetraPpPdInPressureSubIndex = 0x01;

        public bool IsSuiteableForDevice(string vendorId, string deviceId)
        {
            return isZennetraPPDevice(vendorId, deviceId);
        }

        private static bool isZennetraPPDevice(string vendorId, string deviceId)
        {
            foreach (String zennetraPPDeviceId in ZennetraPpDevicesIds)
            {
                if (zennetraPPDeviceId.Equals(deviceId) && "310".Equals(vendorId))
                    return true;
            }
            return false;
        }

        public void ManipulateDeviceProcessItemCalculation(DeviceProcessItemDto originalProcessItem, string hexValue, BigInteger value)
        {
            // Subindex is nullable, and a null subindex differs from 1, so that item is left
            // untouched.
            if (originalProcessItem.Subindex != ZennetraPpPdInPressureSubIndex)
                return;
            else
            {
                // The calculation starts from the value of the entire hex frame, not from the bits
                // already extracted for this item, and its result overwrites what the standard
                // conversion wrote.
                BigInteger resultValue = value;

                // Subtracts 1 when bit 0 is set and 2 when bit 1 is set, which clears both low
                // bits: for 0x1237 (4663) both are set, so 3 is subtracted and 4660 (0x1234)
                // remains.
                for (int bitNumber = 0; bitNumber < 2; bitNumber++)
                {
                    if (isBitSet(hexValue, bitNumber))
                    {
                        ulong subtractValue = (ulong)Math.Pow(2, bitNumber);
                        resultValue -= subtractValue;
                    }
                }

                originalProcessItem.Value = resultValue.ToString();
            }
        }

        private static bool isBitSet(string hexValue, int bitNumber)
        {
            // Parses the whole hex string as a 32-bit integer again for each bit tested.
            int value = System.Convert.ToInt32(hexValue, 16);
            return (value & (1 << bitNumber)) != 0;
        }
    }
}
