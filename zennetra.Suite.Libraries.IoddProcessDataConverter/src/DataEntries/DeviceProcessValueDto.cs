using System;
using System.Globalization;
using System.Linq;

namespace zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries
{
    public class DeviceProcessValueDto
    {

        public double? Value { get; set; }

        public string Unit { get; set; }

        public string StringValue { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DataType { get; set; }

        public int? SubIndex { get; set; }

        public string StringKey { get; set; }

		public DeviceProcessValueType processValueType { get; set; }

        public DeviceProcessValueDto()
        {
        }

        public DeviceProcessValueDto(DeviceProcessItemDto processItem)
        {
            double? number = null;

            try
            {
                if (processItem.DataType.Equals(IoddDataTypes.DATATYPE_BOOLEAN))
                {
                    bool boolValue = Boolean.Parse(processItem.Value);

                    if (boolValue)
                        Value = 1;
                    else
                        Value = 0;

                }
                else
                {
                    number = Double.Parse(processItem.Value, CultureInfo.InvariantCulture);
                    this.Value = this.convertValueByItemConfig(processItem, (double)number);
                }
            }
            catch
            {
                Value = null;
            }

            Unit = processItem.Unit;
            StringValue = (this.Value == null || processItem.DataType.Equals(IoddDataTypes.DATATYPE_BOOLEAN)) ? processItem.Value : this.Value.ToString();
            Name = processItem.TranslatedName;
            Description = processItem.TranslatedDescription;
            DataType = processItem.DataType;
            SubIndex = processItem.Subindex;

            if (processItem.DataType.Equals(IoddDataTypes.DATATYPE_STRING) || processItem.DataType.Equals(IoddDataTypes.DATATYPE_OCTETSTRING))
			{
				this.processValueType = DeviceProcessValueType.STRING_VALUE;
			}
			else
			{
				this.processValueType = DeviceProcessValueType.NUMERIC_VALUE;
			}

			this.CheckReplacementText(number, processItem);
        }

        private void CheckReplacementText(double? value, DeviceProcessItemDto processItem)
        {
            if (value != null)
            {
                DeviceProcessItemsValueRangeDto match =
                    processItem.ValueRanges.FirstOrDefault(
                        x => !x.isValidValueRange(processItem) && x.isValueInRange((double)value)
                    );

                if (match != null)
                {
                    this.StringValue = match.Text;
                    this.StringKey = match.TextId;

                    // If we have no other value ranges of this device process item, we can suppress other values, like phyisical
                    // values that were transmitted via TextId or known values
					if (!this.ContainsOnlyReplacementTextValueRanges(processItem))
					{
						this.Value = null;
					}

					this.processValueType = DeviceProcessValueType.REPLACEMENT_TEXT;
                }
            }
        }

		private bool ContainsOnlyReplacementTextValueRanges(DeviceProcessItemDto processItem)
		{
			return !(processItem.getValidValueRanges().Count > 0) && processItem.getInvalidValueRanges().Count > 0;
		}

		/// <summary>
		/// convert given value by the gradient and offset value rule (both configured in Iodd processDataItem). 
		/// Offset is added after multiplying, so in this case (9.8 is the value we want to study)
		/// </summary>
		/// <param name="processItem">
		/// offset  = -0.0200000009499863
		/// gradient= 0.00999999999999999999999999999738
		/// so the resulting value = (9.8 * gradient) + offset = 0.078
		/// e.g. if offset is null, no offset to do
		/// </param>
		/// <param name="value"></param>
		/// <returns></returns>
		private double convertValueByItemConfig(DeviceProcessItemDto processItem, double value)
        {
            double formattedValue = value;
            if (processItem.Gradient != null) formattedValue = (formattedValue) * (double)processItem.Gradient;

            if (processItem.Offset != null) formattedValue = (double)formattedValue + (double)processItem.Offset;

            return Math.Round(formattedValue, 14); // round because of double up/down rounding errors.
        }
    }
}
