/*
 * Colour of the other toggle button: selected while the bound flag is false.
 */
using System;
using System.Globalization;

namespace DrateMex.Converters
{
    public class InverseBoolToColorConverter : BoolToColorConverterNew
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return base.Convert(!(value is bool flag && flag), targetType, parameter, culture);
        }
    }
}
