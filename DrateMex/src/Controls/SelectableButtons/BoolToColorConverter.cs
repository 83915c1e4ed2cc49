/*
 * Maps a boolean selection flag to a color for the button part named by the converter parameter
 * string.
 */
using System;
using System.Globalization;
using DrateMex.Classes;
using Xamarin.Forms;

namespace DrateMex.Controls.SelectableButtons
{
    class  BoolToColorConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // Unboxing throws if the bound value is null or not a bool.
           bool  isSelected =(bool) value;
            switch ((string)parameter)
            {
                // When unselected, the indicator takes the same color as the unselected
                // background.
                case "SelectionIndicator":
                    return isSelected ? Color.FromHex("#FFFFFF") : Util.GetColor("ButtonUnselectedBgColor");              
                case "Background":
                    return isSelected? Util.GetColor("ButtonSelectedBgColor"):Util.GetColor("ButtonUnselectedBgColor") ;                                 
                // Any other or null parameter yields transparent.
                default:
                    return Color.Transparent;
                    
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works only from source to target.
            throw new NotSupportedException();
        }
    }
}
