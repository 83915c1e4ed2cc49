/*
 * Text of an IO-Link event state (Error, Warning, Notification); a reserved or unknown state shows
 * nothing.
 */
using System;
using System.Globalization;
using DrateMex.Models;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class EventStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is EventState state && state != EventState.Reserved)
            {
                return state.ToString();
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
