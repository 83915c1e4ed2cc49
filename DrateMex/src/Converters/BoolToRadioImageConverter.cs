/*
 * Image of a radio button: filled for the selected option, empty for the others.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class BoolToRadioImageConverter : IValueConverter
    {
        public const string SelectedImage = "radio_selected.png";
        public const string UnselectedImage = "radio_unselected.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool flag && flag ? SelectedImage : UnselectedImage);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
