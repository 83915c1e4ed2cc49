/*
 * Icon of an IO-Link event by its state: error, warning or notification; a reserved state has none.
 */
using System;
using System.Globalization;
using DrateMex.Models;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class EventStateToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value is EventState state ? state : EventState.Reserved)
            {
                case EventState.Error:
                    return ImageSource.FromFile("error.png");
                case EventState.Warning:
                    return ImageSource.FromFile("warning.png");
                case EventState.Notification:
                    return ImageSource.FromFile("info.png");
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
