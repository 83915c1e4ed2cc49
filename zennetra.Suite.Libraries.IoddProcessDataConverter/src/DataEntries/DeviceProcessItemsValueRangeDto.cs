/*
 * Holds one value range of a process item: an inclusive Min–Max interval with an optional text and
 * text ID. Value DTOs use its checks to find a range that supplies replacement text for a
 * converted number.
 */
using System;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries
{
    /// <summary>
    /// This class represents an IoddDevice DeviceProcessValueRanges.DeviceProcessValueRange entry. For more details please check the DeviceProcessValueRanges.DeviceProcessValueRange entry.
    /// </summary>
    public class DeviceProcessItemsValueRangeDto
    {

        public double Min { get; set; }

        public double Max { get; set; }

        public string TextId { get; set; }

        public string Text { get; set; }

        public DeviceProcessItemsValueRangeDto()
        {
        }

        public DeviceProcessItemsValueRangeDto(double min, double max, string textId, string text)
        {
            this.Min = min;
            this.Max = max;
            this.TextId = textId;
            this.Text = text;
        }



        public DeviceProcessItemsValueRangeDto ShallowCopy()
        {
            return (DeviceProcessItemsValueRangeDto)MemberwiseClone();
        }

        public bool isValueInRange(double value)
        {
            try
            {
                // Both bounds are inclusive: with Min 0 and Max 10, both 0 and 10 are in range.
                return value <= this.Max && value >= this.Min;
            }
            catch
            {
                return false;
            }
        }

        public bool isValidValueRange(DeviceProcessItemDto parentProcessItem)
        {
            // Boolean items always count as valid. Otherwise a range is valid only when TextId or
            // Text is missing, so a range that has both set is the one used as replacement text.
            if (IoddDataTypes.DATATYPE_BOOLEAN.Equals(parentProcessItem.DataType))
                return true;
            else
                return (string.IsNullOrEmpty(this.TextId) || string.IsNullOrEmpty(this.Text));
        }

        public bool Equals(DeviceProcessItemsValueRangeDto obj)
        {
            // Text is not compared, so two ranges that differ only in Text are equal.
            return Min == obj.Min && Max == obj.Max && string.Equals(TextId, obj.TextId);
        }

        public bool IsSelectionElement()
        {
            // Min equal to Max marks a single selectable value rather than an interval.
            return Min == Max;
        }

    }
}
