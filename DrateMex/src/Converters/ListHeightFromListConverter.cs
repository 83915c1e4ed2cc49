/*
 * Height of a list that does not scroll by itself: rows times the row height of that list
 * (parameter ErrorList or PortList).
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class ListHeightFromListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = value is ICollection list ? list.Count : 0;
            var rowHeight = (parameter as string) == "ErrorList" ? 30.0 : 50.0;
            return count * rowHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
