/*
 * Describes an inclusive numeric range with an optional text label. isValueInRange tests
 * membership, IsSelectionElement treats Min equal to Max as one selectable value, and Equals
 * compares Min, Max and TextId.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// Definiert einen gültigen Wertebereich für einen Parameter eines Gerätes
    /// </summary>
    public class DeviceProcessItemsValueRangeDto
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public string TextId { get; set; }

        public string Text { get; set; }

        public DeviceProcessItemsValueRangeDto ()
        { 
        }

        /// <summary>
        /// Chains to the full constructor with TextId and Text null.
        /// </summary>
        public DeviceProcessItemsValueRangeDto ( double min, double max ) : this ( min, max, null, null )
        {
        }

        public DeviceProcessItemsValueRangeDto ( double min, double max, string textId, string text )
        {
            Min = min;
            Max = max;
            TextId = textId;
            Text = text;
        }

        public DeviceProcessItemsValueRangeDto ShallowCopy ()
        {
            return (DeviceProcessItemsValueRangeDto)this.MemberwiseClone ();
        }

        public bool isValueInRange ( double value )
        {
            try
            {
                // Both bounds are inclusive. With Min 0 and Max 10, the value 10 gives true and
                // 10.5 gives false; NaN fails both comparisons and gives false.
                return ((value <= this.Max && value >= this.Min) ? true : false);
            }
            catch
            {
                return false;
            }
        }

        public bool isValidValueRange ( DeviceProcessItemDto parentProcessItem )
        {
            if (parentProcessItem.isDataTypeBoolean ())
            {
                return true;
            }

            // For a non-boolean item, the range passes when at least one of TextId or Text is null
            // or empty.
            return String.IsNullOrEmpty ( this.TextId ) || String.IsNullOrEmpty ( this.Text );
        }


        /// <summary>
        /// Text is ignored, and Min and Max are compared by exact double equality.
        /// </summary>
        public bool Equals ( DeviceProcessItemsValueRangeDto obj )
        {
            return (this.Min == obj.Min && this.Max == obj.Max && String.Equals ( this.TextId, obj.TextId ));
        }

        public bool IsSelectionElement ()
        {
            // Min 3 and Max 3 make a single selection value, while 3 to 4 is a range.
            return (this.Min == this.Max);
        }

    }
}
