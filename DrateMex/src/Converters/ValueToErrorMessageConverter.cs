/*
 * Text of the out-of-range banner on the temperature cockpits: a measured number outside the range
 * gives the range error text; a special value the device sends instead of a number is shown as it is.
 */
using System;
using System.Globalization;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class ValueToErrorMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString() ?? string.Empty;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
            {
                return pvrResource.RangeValueError;
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
