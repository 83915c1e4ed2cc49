/*
 * Holds one process data item's layout (type, subindex, bit offset and length), its names, unit
 * and linear scaling, and its list of value ranges. The ranges are split into valid and invalid
 * sets by asking each range to check itself against this item. A range can also be turned into
 * display units by applying Gradient and then Offset. Items can be compared field by field with
 * their ranges matched by position, and cloned shallowly.
 */
using System;
using System.Collections.Generic;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries
{
    public class DeviceProcessItemDto : ICloneable
    {
        public string DataType { get; set; }

        public int? Subindex { get; set; }

        public int? BitOffset { get; set; }

        public int BitLength { get; set; }

        public string Name { get; set; }

        public string TranslatedName { get; set; }

        public string Description { get; set; }

        public string TranslatedDescription { get; set; }

        public string DataId { get; set; }

        public string Value { get; set; }

        public double? Gradient { get; set; }

        public double? Offset { get; set; }

        public string Unit { get; set; }

        public string UnitCode { get; set; }

        public string DisplayFormat { get; set; }

        /// <summary>
        /// Null after the parameterless constructor, an empty list after either full constructor;
        /// the range queries below treat null as no ranges.
        /// </summary>
        public List<DeviceProcessItemsValueRangeDto> ValueRanges { get; set; }

        public DeviceProcessItemDto()
        {
        }

        /// <summary>
        /// Create a deviceProcessItem with the old translation method.
        /// </summary>
        [Obsolete]
        public DeviceProcessItemDto(string dataType, int? subindex, int? bitOffset, int bitLength, string name, string description, string dataId, double? gradient, double? offset, string unit, string displayFormat, string unitCode)
        {
            DataType = dataType;
            Subindex = subindex;
            BitOffset = bitOffset;
            BitLength = bitLength;
            Name = name;
            Description = description;
            DataId = dataId;
            Gradient = gradient;
            Offset = offset;
            Unit = unit;
            UnitCode = unitCode;
            DisplayFormat = displayFormat;
            ValueRanges = new List<DeviceProcessItemsValueRangeDto>();
        }

        public DeviceProcessItemDto(string dataType, int? subindex, int? bitOffset, int bitLength, string name, string translatedName, string description, string translatedDescription, string dataId, double? gradient, double? offset, string unit, string displayFormat, string unitCode)
        {
            DataType = dataType;
            Subindex = subindex;
            BitOffset = bitOffset;
            BitLength = bitLength;
            Name = name;
            TranslatedName = translatedName;
            Description = description;
            TranslatedDescription = translatedDescription;
            DataId = dataId;
            Gradient = gradient;
            Offset = offset;
            Unit = unit;
            UnitCode = unitCode;
            DisplayFormat = displayFormat;
            ValueRanges = new List<DeviceProcessItemsValueRangeDto>();
        }

        /// <summary>
        /// Keeps each range whose own isValidValueRange check passes for this item, in list order.
        /// Returns a new empty list, never null, when ValueRanges is null.
        /// </summary>
        public List<DeviceProcessItemsValueRangeDto> getValidValueRanges()
        {
            List<DeviceProcessItemsValueRangeDto> result = new List<DeviceProcessItemsValueRangeDto>();
            if (ValueRanges == null)
                return result;

            foreach (var valueRange in ValueRanges)
            {
                if (valueRange.isValidValueRange(this))
                {
                    result.Add(valueRange);
                }
            }
            return result;
        }

        /// <summary>
        /// The complement of getValidValueRanges: the same check is run and failing ranges are
        /// kept, so together the two lists hold every range once.
        /// </summary>
        public List<DeviceProcessItemsValueRangeDto> getInvalidValueRanges()
        {
            List<DeviceProcessItemsValueRangeDto> result = new List<DeviceProcessItemsValueRangeDto>();
            if (ValueRanges == null)
                return result;

            foreach (var valueRange in ValueRanges)
            {
                if (!valueRange.isValidValueRange(this))
                {
                    result.Add(valueRange);
                }
            }
            return result;
        }

        /// <summary>
        /// Scales the copy returned by ShallowCopy, not the argument itself. Gradient is applied
        /// before Offset, giving value * Gradient + Offset. For example, Min 0 and Max 100 with
        /// Gradient 0.1 and Offset -10 become -10 and 0. Either step is skipped when its factor has
        /// no value.
        /// </summary>
        public DeviceProcessItemsValueRangeDto convertValueRangeToOutputFormat(DeviceProcessItemsValueRangeDto valueRangeUnformatted)
        {
            DeviceProcessItemsValueRangeDto valueRangeFormatted = valueRangeUnformatted.ShallowCopy();

            if (Gradient.HasValue)
            {
                valueRangeFormatted.Min = valueRangeFormatted.Min * Gradient.Value;
                valueRangeFormatted.Max = valueRangeFormatted.Max * Gradient.Value;
            }

            if (Offset.HasValue)
            {
                valueRangeFormatted.Min = valueRangeFormatted.Min + Offset.Value;
                valueRangeFormatted.Max = valueRangeFormatted.Max + Offset.Value;
            }

            return valueRangeFormatted;
        }

        /// <summary>
        /// Translated names, Description, TranslatedDescription, Value and Unit are not compared;
        /// UnitCode is.
        /// </summary>
        public bool Equals(DeviceProcessItemDto obj)
        {
            // Any exception, such as a null argument or a null ValueRanges on this item, ends the
            // comparison with false instead of propagating.
            try
            {
                if (!(string.Equals(this.DataType, obj.DataType)
                    && this.Subindex == obj.Subindex
                    && this.BitOffset == obj.BitOffset
                          && this.BitLength == obj.BitLength
                          && string.Equals(this.Name, obj.Name)
                          && string.Equals(this.DataId, obj.DataId)
                          && this.Gradient == obj.Gradient
                          && this.Offset == obj.Offset
                          && string.Equals(this.UnitCode, obj.UnitCode)
                          && string.Equals(this.DisplayFormat, obj.DisplayFormat)))
                {
                    return false;
                }
                // Ranges are matched by index, so the same ranges in a different order compare
                // unequal.
                int num1 = 0;
                foreach (DeviceProcessItemsValueRangeDto valueRange in this.ValueRanges)
                {
                    try
                    {
                        // When obj has fewer ranges than this item, the index runs past the end of
                        // its list and the catch below returns false.
                        if (!valueRange.Equals(obj.ValueRanges[num1]))
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    ++num1;
                }
                return num1 == obj.ValueRanges.Count;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone copies only references, so the clone and the original share the same
        /// ValueRanges list and its range objects.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
