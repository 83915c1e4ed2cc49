/*
 * Layout of a diagnosis row by its position (CommandId): the first row gets a wider top padding,
 * every later row a separator line above it (parameter Padding or Visibility).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class ConverterForSeperatorLine : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isFirst = value is int index && index == 0;
            if ((parameter as string) == "Padding")
            {
                return isFirst ? new Thickness(16, 16, 16, 8) : new Thickness(16, 8, 16, 8);
            }
            return !isFirst;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
