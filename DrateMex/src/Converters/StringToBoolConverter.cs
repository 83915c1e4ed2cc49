/*
 * Switch state of a boolean device parameter held as text ("1"/"0" or "true"/"false"). The
 * parameter uLoc marks a lock shown as "unlocked", so the switch shows the opposite of the value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            var isSet = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            return (parameter as string) == "uLoc" ? !isSet : isSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isOn = value is bool flag && flag;
            return ((parameter as string) == "uLoc" ? !isOn : isOn) ? "1" : "0";
        }
    }
}
