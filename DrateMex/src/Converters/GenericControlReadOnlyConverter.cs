/*
 * The ASCII/HEX entries of the RFID cockpit take input only for the write functions ("2" auto write,
 * "4" write data): Inverse gives IsEnabled, NoInverse gives HideChangeIcon.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class GenericControlReadOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var function = value as string;
            var writable = function == "2" || function == "4";
            return (parameter as string) == "Inverse" ? writable : !writable;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
