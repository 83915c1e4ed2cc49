/*
 * Image of an adapter in the scan list: the multi-port adapter image unless the adapter is an
 * inline one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class InvertedBoolToAdapterImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool isInline && isInline ? "inline_adapter.png" : "multi_adapter.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
