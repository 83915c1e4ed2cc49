/*
 * Opacity for the opposite state: a true value is dimmed, a false one fully opaque.
 */
using System;
using System.Globalization;

namespace DrateMex.Converters
{
    public class InvertedBoolToOpacityConverter : BoolToOpacityConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return base.Convert(!(value is bool flag && flag), targetType, parameter, culture);
        }
    }
}
