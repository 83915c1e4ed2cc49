/*
 * Shows a slider value with two decimals, as the TCC simulation page writes its temperatures.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class SliderValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double number)
            {
                return number.ToString("0.00", culture);
            }
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.TryParse(value as string, NumberStyles.Float, culture, out var number) ? number : 0d;
        }
    }
}
