/*
 * Background of the pie/graph toggle buttons: the theme's selected button colour for the active
 * view, the unselected one otherwise. The parameter (Button or Stack) names the element coloured;
 * the stack behind a button takes the same colour.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class BoolToColorConverterNew : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value is bool flag && flag ? "ButtonSelectedBgColor" : "ButtonUnselectedBgColor";
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var color) && color is Color)
            {
                return color;
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
