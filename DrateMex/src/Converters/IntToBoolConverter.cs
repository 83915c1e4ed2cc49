/*
 * A breadcrumb entry shows its port number (parameter Text) when it is a port of the master, and
 * the adapter image (parameter Image) for the master itself (port 0).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isPort = value != null && System.Convert.ToInt32(value, CultureInfo.InvariantCulture) > 0;
            return (parameter as string) == "Image" ? !isPort : isPort;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
