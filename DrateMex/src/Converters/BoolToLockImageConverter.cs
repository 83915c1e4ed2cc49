/*
 * Lock image of the device access lock switches: closed while the lock is on.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class BoolToLockImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool flag && flag ? "lock_closed.png" : "lock_open.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
