/*
 * Converts one hex process-data frame into a list of value DTOs, one per configured process item.
 * The frame is parsed once into a non-negative BigInteger. Each item's Value is filled by the
 * helper for its data type, an optional device add-on may rewrite it, and a DTO is built from the
 * item. The item list is held by reference and written into, so converted values also remain on
 * the items; UpdateProcessItemConfig replaces the list.
 */
using System;
using System.Collections.Generic;
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
using System.Numerics;
using System.Globalization;
using zennetra.Suite.Libraries.IoddProcessDataConverter.AddOns;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter
{
    public class IoddProcessDataConverter
    {
        private const String AGENT_UNAVAILABLE_PROCESS_VALUE_TAG = "$$LRS_UNAVAILABLE_PROCESS_VALUE";
        private const String AGENT_INVALID_PROCESS_VALUE_TAG = "$$LRS_INVALID_PROCESS_VALUE";


        private List<DeviceProcessItemDto> processItems;

        private String vendorId;

        private String deviceId;

        private IAddOn addOn;

        public IoddProcessDataConverter(List<DeviceProcessItemDto> processItems)
        {
            this.processItems = processItems;
        }

        public IoddProcessDataConverter(List<DeviceProcessItemDto> processItems, String vendorId, String deviceId) : this(processItems)
        {
            this.vendorId = vendorId;
            this.deviceId = deviceId;
            // Looked up once here. A null add-on, as with the one-argument constructor, skips the
            // add-on step.
            this.addOn = AddOnManager.GetAddOnForDevice(vendorId, deviceId);
        }

        [Obsolete("This method will soon be deprecated. Use ConvertHexValueToProcessValueList instead.")]
        public List<DeviceProcessValueDto> convertHexValueToProcessValueList(string hexValue)
        {
            return this.ConvertHexValueToProcessValueList(hexValue, false);
        }

        public List<DeviceProcessValueDto> ConvertHexValueToProcessValueList(string hexValue, bool keepInvalidValues)
        {
            List<DeviceProcessValueDto> result = new List<DeviceProcessValueDto>();

            // Null or empty input returns an empty list without touching the items.
            if (String.IsNullOrEmpty(hexValue))
                return result;

            // Either tag string, arriving in place of hex, sets every item Value to null instead
            // of parsing.
            bool processDataUnavailable = isUnavailableProcessData(hexValue) || isInvalidProcessData(hexValue);

            BigInteger value = 0;
            if (!processDataUnavailable)
            {
                // The leading "0" keeps the result positive: "FF" alone reads as -1 under
                // AllowHexSpecifier, while "0FF" reads as 255.
                value = BigInteger.Parse("0" + hexValue, System.Globalization.NumberStyles.AllowHexSpecifier);
            }

			foreach (var processItem in processItems)
            {
                if (processDataUnavailable)
                {
                    processItem.Value = null;
                }
                else
                {
                    if (processItem.DataType.Equals(IoddDataTypes.DATATYPE_FLOAT))
                    {
                        IoddConversationHelper.setFloatValue(processItem, value);
                    }
                    else if (processItem.DataType.Equals(IoddDataTypes.DATATYPE_STRING))
                    {
                        IoddConversationHelper.doStringConvert(processItem, hexValue);
                    }
                    else if (processItem.DataType.Equals(IoddDataTypes.DATATYPE_OCTETSTRING))
                    {
                        IoddConversationHelper.doOctetStringConvert(processItem, hexValue);
                    }
                    else
                    {
                        // Boolean and both integer types take the same shift-and-mask path.
                        IoddConversationHelper.SetShiftedUnsignedValue(processItem, value); // bool can be handled as usigned, too
                    }

                    if (addOn != null)
                    {
                        // Runs after the standard conversion, so the add-on sees the item's Value
                        // and can overwrite it.
                        this.addOn.ManipulateDeviceProcessItemCalculation(processItem, hexValue, value);
                    }
                }

                DeviceProcessValueDto valueDto = new DeviceProcessValueDto(processItem);
                result.Add(valueDto);
            }

            if (keepInvalidValues == false)
            {
                // Drops each DTO whose numeric Value is null. That covers the tag frames and items
                // whose Value did not parse as a number or boolean, such as string items with
                // non-numeric text.
                this.RemoveInvalidValues(result);
            }

            return result;
        }

        public void UpdateProcessItemConfig(List<DeviceProcessItemDto> processItems)
        {
            this.processItems = processItems;
        }

        private static bool isUnavailableProcessData(string hexProcessValue)
        {
            return AGENT_UNAVAILABLE_PROCESS_VALUE_TAG.Equals(hexProcessValue);
        }

        private static bool isInvalidProcessData(string hexProcessValue)
        {
            return AGENT_INVALID_PROCESS_VALUE_TAG.Equals(hexProcessValue);
        }

        private void RemoveInvalidValues(List<DeviceProcessValueDto> result)
        {
            result.RemoveAll(x => x.Value == null);
        }

    }
}
