/*
 * Heading of the diagnosis list, shown above its first row only (CommandId 0); with the parameter
 * Text it gives the heading text.
 */
using System;
using System.Globalization;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class CommandIdToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((parameter as string) == "Text")
            {
                return pvrResource.TxtDiagnosis;
            }
            return value is int index && index == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
