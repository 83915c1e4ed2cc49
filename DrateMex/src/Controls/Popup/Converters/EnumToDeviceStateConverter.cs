/*
 * Turns a bound port event type into the status text shown in the popup: localized disconnected or
 * connected strings, or a fixed untranslated word for unknown.
 */
using Xamarin.Forms;
using PlugCommandApi.Constants;

namespace DrateMex.Controls.Popup.Converters
{
    public class EnumToDeviceStateConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or not a PortEventType.
            switch ((PortEventType)value)
            {
                case PortEventType.DetachingAttaching:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgDisconnected;
                case PortEventType.AttachedDetaching:
                    return DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgConnected;
                case PortEventType.Unknown:
                    return "Unknown";
                default:
                    // Any value outside the three named members, such as an integer cast to the
                    // enum, throws instead of showing a label.
                    throw new System.ArgumentOutOfRangeException();

            }
        }
        /// <summary>
        /// One-way binding only: converting a label back throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
