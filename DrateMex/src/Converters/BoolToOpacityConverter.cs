/*
 * Shows enabled items fully opaque and dims disabled ones.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class BoolToOpacityConverter : IValueConverter
    {
        public const double DimmedOpacity = 0.3;

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? 1.0 : DimmedOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
