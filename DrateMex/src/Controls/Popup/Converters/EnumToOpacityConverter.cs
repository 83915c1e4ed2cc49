/*
 * Dims the popup entry for a disconnected port to 0.3 opacity and leaves connected and unknown
 * events fully opaque.
 */
using Xamarin.Forms;
using PlugCommandApi.Constants;

namespace DrateMex.Controls.Popup.Converters
{
    public class EnumToOpacityConverter : IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-PortEventType value fails here on unboxing.
            switch ((PortEventType)value)
            {
                case PortEventType.DetachingAttaching:
                    return 0.3;
                case PortEventType.AttachedDetaching:
                    return 1;
                case PortEventType.Unknown:
                    return 1;
                default:
                    // Undefined enum values throw, as in the label converter, so both bindings
                    // fail on the same input.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Opacity is never written back to the model; this throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

}
