/*
 * Which part of the RFID cockpit is visible for the chosen function (picker key "0".."5"):
 * NoInverse shows the data area unless the antenna is deactivated ("5"), Inverse shows the
 * "antenna deactivated" note only then, ReadUID shows the block view for every data function
 * except reading the UID ("0").
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DrateMex.Converters
{
    public class AntennaDeactiveConverter : IValueConverter
    {
        public const string DeactivateAntenna = "5";
        public const string ReadUid = "0";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var function = value as string;
            switch (parameter as string)
            {
                case "Inverse":
                    return function == DeactivateAntenna;
                case "ReadUID":
                    return function != DeactivateAntenna && function != ReadUid;
                default:
                    return function != DeactivateAntenna;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
