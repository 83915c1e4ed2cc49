/*
 * Maps a bound string to a height for Xamarin.Forms bindings: with the parameter "OverviewTile", a
 * value over 26 characters gets 40 and any other value 20, while every other parameter gets 10.
 * Conversion runs one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace UIComponent.Shared.Common
{
    public class DynamicHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string)
            {
                if ((parameter as string) == "OverviewTile")
                {
                    string objValue = (value as string);
                    if (!string.IsNullOrEmpty(objValue))
                    {
                        // A 27-character value gives 40; one of exactly 26 still gives 20.
                        if (objValue.Length > 26)
                            return 40;
                        else
                            return 20;
                    }
                    return 20;
                }
                else
                    return 10;
            }
            return 10;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
