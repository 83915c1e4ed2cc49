/*
 * Shows an IO-Link event code as four hex digits, "0x8CA0": the ledger keeps codes as such text,
 * the IODD event list as numbers.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class EventCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                var digits = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? text.Substring(2) : text;
                return "0x" + digits.ToUpperInvariant().PadLeft(4, '0');
            }
            if (value == null)
            {
                return string.Empty;
            }
            return "0x" + System.Convert.ToUInt32(value, CultureInfo.InvariantCulture).ToString("X4");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
