/*
 * Text colour of a master overview tile: the default text colour for a port with a device, the
 * disabled colour for an empty port.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class BoolToLabelColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value is bool flag && flag ? "DefaultTextColor" : "DisabledTextColor";
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) && color is Color)
            {
                return color;
            }
            return value is bool available && available ? Color.Default : Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
