/*
 * Applies per-device corrections for certain ZENNETRA devices, matched by
 * IoddParser.VENDOR_ID_ZENNETRA and device id strings. PP pressure process items get a fixed
 * 16-bit layout and value range. Pi2/PN2 application-specific names are shortened, KQ6 firmware
 * 699 parameters at three indices are dropped, and PN2 device info gets a fixed product id. The
 * deviceNeedsSpecialHandling… predicates let callers decide whether to route data here. The
 * manipulate methods signal "nothing to change" by throwing
 * SpecialDevicesHandlingNotNecessaryException, which the list methods catch to keep the item
 * unchanged; a null result means the item is dropped.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using System;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices
{
    internal class SpecialDevicesHandling
    {
        //ZENNETRA PP Devices
        private const Int16 deviceId_ZENNETRA_PP7550_PP00E = 2;
        private const Int16 deviceId_ZENNETRA_PP7551_PP001E = 3;
        private const Int16 deviceId_ZENNETRA_PP7552_PP002E = 4;
        private const Int16 deviceId_ZENNETRA_PP7553_PP003E = 5;
        private const Int16 deviceId_ZENNETRA_PP7554_PP004E = 6;
        private const Int16 deviceId_ZENNETRA_PP7556 = 7;

        /// <summary>
        /// Stored as strings because incoming device ids are strings; for example, constant 2
        /// becomes "2", and "02" would not match.
        /// </summary>
        private static List<string> ZennetraPpDevicesIds = new List<string> { deviceId_ZENNETRA_PP7550_PP00E.ToString(), deviceId_ZENNETRA_PP7551_PP001E.ToString(), deviceId_ZENNETRA_PP7552_PP002E.ToString(),
                                                       deviceId_ZENNETRA_PP7553_PP003E.ToString(), deviceId_ZENNETRA_PP7554_PP004E.ToString(), deviceId_ZENNETRA_PP7556.ToString() };

        //ZENNETRA PP value ranges
        private static Dictionary<string, DeviceProcessItemsValueRangeDto> ZennetraPpDevicesPdInPressureValueRanges = new Dictionary<string, DeviceProcessItemsValueRangeDto>()
        {
            { deviceId_ZENNETRA_PP7550_PP00E.ToString(), new DeviceProcessItemsValueRangeDto(0.0, 10000.0)},
            { deviceId_ZENNETRA_PP7551_PP001E.ToString(), new DeviceProcessItemsValueRangeDto(0.0, 10000.0)},
            { deviceId_ZENNETRA_PP7552_PP002E.ToString(), new DeviceProcessItemsValueRangeDto(0.0, 10000.0)},
            { deviceId_ZENNETRA_PP7553_PP003E.ToString(), new DeviceProcessItemsValueRangeDto(0.0, 10000.0)},
            { deviceId_ZENNETRA_PP7554_PP004E.ToString(), new DeviceProcessItemsValueRangeDto(-1000.0, 10000.0)},
            { deviceId_ZENNETRA_PP7556.ToString(), new DeviceProcessItemsValueRangeDto(0.0, 10000.0)}
        };
        /// <summary>
        /// Subindex 1 marks the pressure item on PP devices. The bit length and offset overwrite
        /// the item's own values, and the ranges above are keyed by the same string ids; only
        /// PP7554 has a negative minimum (-1000).
        /// </summary>
        private const Int16 ZennetraPpPdInPressureSubIndex = 1;
        private const Int16 ZennetraPpPdInPressureBitLength = 16;
        private const Int16 ZennetraPpPdInPressureBitOffset = 0;

        // ZENNETRA Pi2 Devices
        private const string DEVICE_ID_ZENNETRA_PI2a = "157";
        private const string DEVICE_ID_ZENNETRA_PI2b = "256";

        private const string VARIABLE_ID_APPLICATION_SPECIFIC_NAME = "V_ApplicationSpecificName";

        // ZENNETRA Kq6 Devices
        private const string DEVICE_ID_ZENNETRA_KQ6 = "371";
        private const string FIRMWARE_699_ZENNETRA_KQ6 = "699";
        /// <summary>
        /// The only three parameter indices treated as unavailable on KQ6 firmware 699.
        /// </summary>
        private const int VARIABLE_INDEX_KQ6_DAP = 74;
        private const int VARIABLE_INDEX_KQ6_DS = 76;
        private const int VARIABLE_INDEX_KQ6_DR = 78;

        // ZENNETRA PN2 Devices
        private const string DEVICE_ID_ZENNETRA_PN2023 = "59";
        private const string DEVICE_ID_ZENNETRA_PN2009 = "64";

        private const string PRODUCT_ID_ZENNETRA_PN2023 = "PN2023";
        private const string PRODUCT_ID_ZENNETRA_PN2009 = "PN2009";

        // public manipulation methods

        // Only for PP devices process values are manipulated
        public static Boolean isZennetraPPDevice(string vendorId, string deviceId)
        {
            // Calling Equals on the constants means a null vendorId or deviceId yields false
            // instead of throwing; the comparison is exact and case-sensitive.
            foreach (var zennetraPpDevicesId in ZennetraPpDevicesIds)
            {
                if (zennetraPpDevicesId.Equals(deviceId) && IoddParser.VENDOR_ID_ZENNETRA.Equals(vendorId))
                {
                    return true;
                }
            }
            return false;
        }

        private static Boolean isZennetraPpDeviceAndPdInPressureItem(string vendorId, string deviceId, DeviceProcessItemDto originalProcessItem)
        {
            if (isZennetraPPDevice(vendorId, deviceId) && (ZennetraPpPdInPressureSubIndex == originalProcessItem.Subindex))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mutates and returns the same object. The range is replaced only when the item has
        /// exactly one value range; with zero or several, only bit length and offset change.
        /// Example: device "6" (PP7554) gets 16 bits at offset 0 and a range of -1000 to 10000.
        /// </summary>
        private static DeviceProcessItemDto manipulateDeviceProcessItemForZennetraPpDevice(DeviceProcessItemDto originalProcessItem, string deviceId)
        {
            originalProcessItem.BitLength = ZennetraPpPdInPressureBitLength;
            originalProcessItem.BitOffset = ZennetraPpPdInPressureBitOffset;
            if (originalProcessItem.ValueRanges.Count == 1 && ZennetraPpDevicesPdInPressureValueRanges.ContainsKey(deviceId))
            {
                originalProcessItem.ValueRanges[0].Min = ZennetraPpDevicesPdInPressureValueRanges[deviceId].Min;
                originalProcessItem.ValueRanges[0].Max = ZennetraPpDevicesPdInPressureValueRanges[deviceId].Max;
            }
            return originalProcessItem;
        }

        // Only for Pi2 devices application specific name is manipulated only for reading
        private static Boolean isZennetraPi2Device(string vendorId, string deviceId)
        {
            // Pi2 means device id "157" or "256".
            return (IoddParser.VENDOR_ID_ZENNETRA.Equals(vendorId) && (DEVICE_ID_ZENNETRA_PI2a.Equals(deviceId) || DEVICE_ID_ZENNETRA_PI2b.Equals(deviceId)));
        }
        public static Boolean isZennetraPi2OrPn2DeviceAndApplicationSpecNameVariable(string vendorId, string deviceId, string variableId)
        {
            return isZennetraPi2OrPn2Device(vendorId, deviceId) && VARIABLE_ID_APPLICATION_SPECIFIC_NAME.Equals(variableId);
        }
        public static Boolean isZennetraPi2OrPn2Device(string vendorId, string deviceId)
        {
            return isZennetraPi2Device(vendorId, deviceId) || isZennetraPn2(vendorId, deviceId);
        }
        /// <summary>
        /// Shortens the value to BitLength characters, comparing the string length directly with
        /// the bit length. Example: BitLength 8 and value "Conveyor01" (10 chars) gives "Conveyor".
        /// The passed object is changed in place; null or empty values are returned untouched.
        /// </summary>
        public static DeviceParameterDto manipulateDeviceParameterApplicationSpecNameForZennetraPi2OrPn2Device(DeviceParameterDto originalParameter)
        {
            var parameter = originalParameter;
            if (parameter != null && !String.IsNullOrEmpty(parameter.Value))
            {
                var bitLength = (int)originalParameter.BitLength;
                if (parameter.Value.Length > bitLength)
                {
                    parameter.Value = parameter.Value.Substring(0, bitLength);
                }
            }
            return parameter;
        }

        // Only for Kq6 devices certain parameter indices are handled differently
        public static Boolean isZennetraKq6Device(string vendorId, string deviceId)
        {
            return IoddParser.VENDOR_ID_ZENNETRA.Equals(vendorId) && DEVICE_ID_ZENNETRA_KQ6.Equals(deviceId);
        }
        private static Boolean isZennetraKq6WithFirmware699Device(string vendorId, string deviceId, string firmware)
        {
            return isZennetraKq6Device(vendorId, deviceId) && FIRMWARE_699_ZENNETRA_KQ6.Equals(firmware);
        }
        private static Boolean isZennetraKq6Firmware699AndUnavailableParameterIndex(string vendorId, string deviceId, string firmware, int variableIndex)
        {
            if (!isZennetraKq6WithFirmware699Device(vendorId, deviceId, firmware))
            {
                return false;
            }

            // Any index other than the three listed falls through to false.
            switch (variableIndex)
            {
                case VARIABLE_INDEX_KQ6_DAP:
                case VARIABLE_INDEX_KQ6_DS:
                case VARIABLE_INDEX_KQ6_DR:

                    return true;
            }
            return false;
        }
        /// <summary>
        /// Null is the drop marker; the list methods rely on it to omit the parameter.
        /// </summary>
        private static DeviceParameterDto removeDeviceParameterUnavailablesForZennetraKq6Firmware699Device()
        {
            // Set parameter to NULL, caller then removes it from list
            return null;
        }

        /// <summary>
        /// Returns null whenever the connected device is not KQ6 firmware 699; the setup-device
        /// check does not change that outcome, so callers must treat null as "use the list as is".
        /// </summary>
        public static List<DeviceParameterDto> doSpecialHandlingForReadingDeviceZennetraKq6(IoddDeviceInfoDto currentConnectedDevice,
                                                                                       string setupDeviceVendorId,
                                                                                       string setupDeviceDeviceId,
                                                                                       string setupDeviceFirmware,
                                                                                       List<DeviceParameterDto> parameters)
        {
            Boolean currentDeviceIsKq6Firmware699 = isZennetraKq6WithFirmware699Device(currentConnectedDevice.VendorId, currentConnectedDevice.DeviceId, currentConnectedDevice.FirmwareRevision);
            Boolean setupDeviceIsKq6Firmware699 = isZennetraKq6WithFirmware699Device(setupDeviceVendorId, setupDeviceDeviceId, setupDeviceFirmware);

            if ((!currentDeviceIsKq6Firmware699 && !setupDeviceIsKq6Firmware699) || !currentDeviceIsKq6Firmware699)
            {
                // No update necessary
                return null;
            }
            List<DeviceParameterDto> manipulatedParameters = new List<DeviceParameterDto>();
            foreach (DeviceParameterDto originalParameter in parameters)
            {
                try
                {
                    // The result is discarded. Only parameters for which the call throws are
                    // copied, so handled ones (indices 74, 76, 78) are omitted. The Pi2/PN2 branch
                    // cannot match here because the device id is "371".
                    manipulateDeviceParameterForReading(originalParameter, currentConnectedDevice.VendorId, currentConnectedDevice.DeviceId, currentConnectedDevice.FirmwareRevision);
                }
                catch (SpecialDevicesHandlingNotNecessaryException)
                {
                    manipulatedParameters.Add(originalParameter);
                }
            }
            return manipulatedParameters;
        }

        public static List<DeviceParameterEditEntryDto> doSpecialHandlingForWritingDeviceZennetraKq6(string vendorId,
                                                                                                string deviceId,
                                                                                                string productId,
                                                                                                string firmwareVersion,
                                                                                                string locale,
                                                                                                List<DeviceParameterEditEntryDto> parametersEditEntries)
        {
            // Unlike the reading path, there is no up-front device check. For other devices every
            // entry throws inside manipulateDeviceParameterForWriting and is kept, but each entry
            // still goes through getBean, whose exceptions are not caught.
            IoddParser parser = IoddParser.GetInstance(productId, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale));
            List<DeviceParameterEditEntryDto> manipulatedParametersEditEntries = new List<DeviceParameterEditEntryDto>();

            foreach (DeviceParameterEditEntryDto originalParameterEditEntry in parametersEditEntries)
            {
                try
                {
                    DeviceParameterDto originalParameter = parser.getBean(originalParameterEditEntry);
                    DeviceParameterDto manipulatedParameter = manipulateDeviceParameterForWriting(originalParameter, vendorId, deviceId, firmwareVersion);
                    // Null means the parameter is unavailable on this firmware, so its edit entry
                    // is left out of the result.
                    if (manipulatedParameter != null)
                    {
                        // Converting back reuses the entry's original conversation rule so the
                        // written value is encoded the same way.
                        manipulatedParametersEditEntries.Add(parser.getEditEntry(manipulatedParameter, originalParameterEditEntry.ConversationRule));
                    }
                }
                catch (SpecialDevicesHandlingNotNecessaryException)
                {
                    manipulatedParametersEditEntries.Add(originalParameterEditEntry);
                }
            }
            return manipulatedParametersEditEntries;
        }

        // Only for PN2 devices product id is manipulated for information
        private static bool isZennetraPn2(string vendorId, string deviceId)
        {
            // PN2 covers device ids "64" (PN2009) and "59" (PN2023).
            return isZennetraPn2009(vendorId, deviceId) || isZennetraPn2023(vendorId, deviceId);
        }
        private static bool isZennetraPn2009(string vendorId, string deviceId)
        {
            return (IoddParser.VENDOR_ID_ZENNETRA.Equals(vendorId) && DEVICE_ID_ZENNETRA_PN2009.Equals(deviceId));
        }
        private static bool isZennetraPn2023(string vendorId, string deviceId)
        {
            return (IoddParser.VENDOR_ID_ZENNETRA.Equals(vendorId) && DEVICE_ID_ZENNETRA_PN2023.Equals(deviceId));
        }
        private static void setProductIdForZennetraPn2023(IoddDeviceInfoDto deviceInfo)
        {
            deviceInfo.ProductId = PRODUCT_ID_ZENNETRA_PN2023;
        }
        private static void setProductIdForZennetraPn2009(IoddDeviceInfoDto deviceInfo)
        {
            deviceInfo.ProductId = PRODUCT_ID_ZENNETRA_PN2009;
        }
        /// <summary>
        /// The result is exactly isZennetraPPDevice; only PP devices need process-value handling.
        /// </summary>
        public static Boolean deviceNeedsSpecialHandlingForProcessValues(string vendorId, string deviceId)
        {
            Boolean result = false;
            result = isZennetraPPDevice(vendorId, deviceId);
            if (result)
            {
                return true;
            }
            return result;
        }
        public static Boolean deviceNeedsSpecialHandlingForParameterReading(string vendorId, string deviceId, string firmware)
        {
            // Covers Pi2 devices and KQ6 devices on firmware 699; other KQ6 firmwares need no
            // reading changes.
            return isZennetraPi2Device(vendorId, deviceId) || isZennetraKq6WithFirmware699Device(vendorId, deviceId, firmware);
        }
        public static Boolean deviceNeedsSpecialHandlingForParameterWriting(string vendorId, string deviceId, string firmware)
        {
            return isZennetraKq6WithFirmware699Device(vendorId, deviceId, firmware);
        }
        public static Boolean deviceNeedsSpecialHandlingForInformation(string vendorId, string deviceId)
        {
            return isZennetraPn2(vendorId, deviceId);
        }
        /// <summary>
        /// PN2 devices are the only ones for which a pause after a system command is requested.
        /// </summary>
        public static bool deviceNeedsPauseAfterWritingSystemCommand(string vendorId, string deviceId)
        {
            return isZennetraPn2(vendorId, deviceId);
        }
        
        // public app manipulation methods for business logic

        public static DeviceProcessItemDto manipulateDeviceProcessItem(DeviceProcessItemDto originalProcessItem, string vendorId, string deviceId)
        {
            // Only subindex 1 on a PP device is changed; any other item throws so the caller keeps
            // the original.
            if (isZennetraPpDeviceAndPdInPressureItem(vendorId, deviceId, originalProcessItem))
            {
                return manipulateDeviceProcessItemForZennetraPpDevice(originalProcessItem, deviceId);
            }
            throw new SpecialDevicesHandlingNotNecessaryException();
        }

        /// <summary>
        /// The name check runs first and returns the shortened parameter. The KQ6 index check
        /// returns null to drop the parameter, and anything else throws so the caller keeps it
        /// unchanged.
        /// </summary>
        private static DeviceParameterDto manipulateDeviceParameterForReading(
            DeviceParameterDto originalParameter, 
            string vendorId, 
            string deviceId, 
            string firmware)
        {
            if (isZennetraPi2OrPn2DeviceAndApplicationSpecNameVariable(vendorId, deviceId, originalParameter.DataId))
            {
                return manipulateDeviceParameterApplicationSpecNameForZennetraPi2OrPn2Device(originalParameter);
            }
            else if (isZennetraKq6Firmware699AndUnavailableParameterIndex(vendorId, deviceId, firmware, originalParameter.ParamIndex))
            {
                return removeDeviceParameterUnavailablesForZennetraKq6Firmware699Device();
            }
            throw new SpecialDevicesHandlingNotNecessaryException();
        }
        private static DeviceParameterDto manipulateDeviceParameterForWriting(
            DeviceParameterDto originalParameter, 
            string vendorId, 
            string deviceId, 
            string firmware)
        {
            // Writing applies only the KQ6 drop rule; application-specific names are not shortened
            // on this path.
            if (isZennetraKq6Firmware699AndUnavailableParameterIndex(vendorId, deviceId, firmware, originalParameter.ParamIndex))
            {
                return removeDeviceParameterUnavailablesForZennetraKq6Firmware699Device();
            }
            throw new SpecialDevicesHandlingNotNecessaryException();
        }
        /// <summary>
        /// Changes the object in place and, unlike the other manipulate methods, does nothing for
        /// non-PN2 devices instead of throwing. Example: device "59" gets product id "PN2023".
        /// </summary>
        public static void manipulateDeviceInformation(IoddDeviceInfoDto deviceInfo)
        {
            if (isZennetraPn2023(deviceInfo.VendorId, deviceInfo.DeviceId))
            {
                setProductIdForZennetraPn2023(deviceInfo);
            }
            else if (isZennetraPn2009(deviceInfo.VendorId, deviceInfo.DeviceId))
            {
                setProductIdForZennetraPn2009(deviceInfo);
            }
        }
    }
}
