/*
 * The app's small shared helpers: theme colours and zone-colour codes, gauge angles of a valve
 * switching channel, parameter values in the form shown (gradient and offset of the IODD
 * conversion rule) and in the form the device takes, recording units and picker items, the
 * IODD folder of a device, which devices have a JSON template, hex and CRC helpers for the plug's
 * stored data, and the popups several pages share. The zone colours and the sweep angle come from
 * UIComponent's zennetraUtility, the start angle from PieDataPlottingLogic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.SSCParameterClasses;
using DrateMex.Pages;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization.cmnLocalization;
using Rg.Plugins.Popup.Services;
using UIComponent;
using UIComponent.Shared.Common;
using Xamarin.Forms;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace DrateMex.Classes
{
    public static class Util
    {
        /// <summary>
        /// Units of the recording duration (raw value in minutes) and of the sample rate (raw value
        /// in milliseconds), in the order of SampleTimeEnum and SampleRateEnum.
        /// </summary>
        public static readonly string[] SampleTimeUnits = { "min", "hrs", "days" };
        public static readonly string[] SampleRateUnits = { "ms", "sec", "min" };

        public static Color GetColor(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out object value) && value is Color color ? color : Color.Default;
        }

        public static int GetCommandId()
        {
            return PlugCommandApi.Classes.Util.GetCommandId();
        }

        public static string GetColorFromCode(object value)
        {
            return zennetraUtility.GetColorFromCode(value);
        }

        public static string GetAlphaColorFromCode(object value)
        {
            return zennetraUtility.GetAlphaColorFromCode(value);
        }

        /// <summary>
        /// Start of the channel's arc: its switch point less the tolerance.
        /// </summary>
        public static float GetStartAngle(ConfigureSSCPageModel sscPageModel)
        {
            return PieDataPlottingLogic.GetStartAngle(ParseOrZero(sscPageModel.SSCValue), ParseOrZero(sscPageModel.ToleranceValue), null);
        }

        public static float GetSweepAngle(ConfigureSSCPageModel sscPageModel)
        {
            return zennetraUtility.GetSweepAngle(ParseOrZero(sscPageModel.ToleranceValue));
        }

        /// <summary>
        /// The longest text the parameter takes: a string's fixed length.
        /// </summary>
        public static int GetUpperRange(ConfigureParameterisationBasePageModel pageModel, string uniqueId)
        {
            var command = pageModel.CurrentConfigurationStep.ConfigurationCommands.OfType<ConfigurationCommand<SingleValueCommandType<object>>>()
                .FirstOrDefault(x => x.CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId);
            return command?.CommandType.DeviceParameterDto.DeviceParameter.BitLength ?? int.MaxValue;
        }

        /// <summary>
        /// The IODD text of the pin 5 setting's value, or the value when it has none.
        /// </summary>
        public static string GetPin5MappingFromText(string pin5Value)
        {
            string pin5Id = new SSCParamClass(0).Pin5;
            var command = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.SelectMany(x => x.ConfigurationCommands)
                .OfType<ConfigurationCommand<SingleValueCommandType<object>>>()
                .FirstOrDefault(x => x.CommandType.DeviceParameterDto?.DeviceParameter.Parameter == pin5Id);
            return command?.CommandType.DeviceParameterDto.Combo?.ComboboxStringEntryList?.Find(x => x.Key == pin5Value)?.Value ?? pin5Value;
        }

        /// <summary>
        /// The text of an IO-Link device status (1 to 4); other values are returned as they are.
        /// </summary>
        public static string GetDeviceStatus(string deviceStatus)
        {
            switch (deviceStatus)
            {
                case "1":
                    return pvrResource.TxtDeviceStatus_MaintenanceRequired;
                case "2":
                    return pvrResource.TxtDeviceStatus_OutOfSpecification;
                case "3":
                    return pvrResource.TxtDeviceStatus_FunctionalCheck;
                case "4":
                    return pvrResource.TxtDeviceStatus_Failure;
                default:
                    return deviceStatus;
            }
        }

        /// <summary>
        /// The device value in the form shown: raw × gradient + offset when the parameter has a
        /// conversion rule, else the raw value.
        /// </summary>
        public static string GetParameterValue(DeviceParameterEditEntryDto editEntry)
        {
            string value = editEntry?.DeviceParameter?.Value;
            double? gradient = editEntry?.ConversationRule?.Gradient;
            if (gradient.HasValue && gradient.Value != 0 && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double raw))
            {
                return (raw * gradient.Value + (editEntry.ConversationRule.Offset ?? 0)).ToString(CultureInfo.CurrentCulture);
            }

            return value;
        }

        /// <summary>
        /// A value in the form the device parameter takes: numbers with a decimal point, whole
        /// numbers for integer parameters; other values as they are. A device value stays the same.
        /// </summary>
        public static string GetNormalizedParameterValue(DeviceParameterEditEntryDto editEntry, string value)
        {
            string dataType = editEntry?.DeviceParameter?.DataType ?? string.Empty;
            if (!(dataType.Contains("Integer") || dataType.Contains("Float"))
                || !double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return value;
            }

            return dataType.Contains("Integer") ? Math.Round(number).ToString(CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A raw duration in minutes in the largest unit that divides it.
        /// </summary>
        internal static SampleTimeParameter ConvertToSampleTimeParameter(string minutesText)
        {
            if (!int.TryParse(minutesText, out int minutes))
            {
                return null;
            }

            if (minutes != 0 && minutes % (24 * 60) == 0)
            {
                return new SampleTimeParameter(minutes / (24 * 60), SampleTimeEnum.Day);
            }

            if (minutes != 0 && minutes % 60 == 0)
            {
                return new SampleTimeParameter(minutes / 60, SampleTimeEnum.Hour);
            }

            return new SampleTimeParameter(minutes, SampleTimeEnum.Minute);
        }

        /// <summary>
        /// A raw sample rate in milliseconds in the largest unit that divides it.
        /// </summary>
        internal static SampleRateParameter ConvertToSampleRateParameter(string millisecondsText)
        {
            if (!int.TryParse(millisecondsText, out int milliseconds))
            {
                return null;
            }

            if (milliseconds != 0 && milliseconds % 60000 == 0)
            {
                return new SampleRateParameter(milliseconds / 60000, SampleRateEnum.Minute);
            }

            if (milliseconds != 0 && milliseconds % 1000 == 0)
            {
                return new SampleRateParameter(milliseconds / 1000, SampleRateEnum.Second);
            }

            return new SampleRateParameter(milliseconds, SampleRateEnum.Millisecond);
        }

        public static List<ModelForPicker> GetRecordingSettingsSampleTimePickerItems()
        {
            return new List<ModelForPicker>
            {
                new ModelForPicker { Key = nameof(SampleTimeEnum.Minute), Value = SampleTimeUnits[(int)SampleTimeEnum.Minute] },
                new ModelForPicker { Key = nameof(SampleTimeEnum.Hour), Value = SampleTimeUnits[(int)SampleTimeEnum.Hour] },
                new ModelForPicker { Key = nameof(SampleTimeEnum.Day), Value = SampleTimeUnits[(int)SampleTimeEnum.Day] }
            };
        }

        public static List<ModelForPicker> GetRecordingSettingsSampleRatePickerItems()
        {
            return new List<ModelForPicker>
            {
                new ModelForPicker { Key = nameof(SampleRateEnum.Millisecond), Value = SampleRateUnits[(int)SampleRateEnum.Millisecond] },
                new ModelForPicker { Key = nameof(SampleRateEnum.Second), Value = SampleRateUnits[(int)SampleRateEnum.Second] },
                new ModelForPicker { Key = nameof(SampleRateEnum.Minute), Value = SampleRateUnits[(int)SampleRateEnum.Minute] }
            };
        }

        /// <summary>
        /// What the adapter does when its memory is full, in the order of the single adapter's list.
        /// </summary>
        public static List<ModelForPicker> GetRecordingSettingsCircularBufferOptions()
        {
            return new List<ModelForPicker>
            {
                new ModelForPicker { Key = "overWriteData", Value = pvrResource.DlgOverwriteOldData },
                new ModelForPicker { Key = "stopRecording", Value = pvrResource.DlgStopRecording }
            };
        }

        /// <summary>
        /// The device's folder in the IODD catalogue (vendor, then device), created when asked.
        /// </summary>
        public static string GetIODDFolderPath(string vendorId, string deviceId, bool createIfMissing)
        {
            string path = Path.Combine(App.IODDCataloguePath, vendorId, deviceId);
            if (createIfMissing)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// True when the app holds a JSON template for the device.
        /// </summary>
        public static bool DoesSupportTemplateArchitecture(int deviceId)
        {
            string templatePath = IODDParserUtil.GetTemplatePath(deviceId);
            return templatePath != null && typeof(Util).Assembly.GetManifestResourceInfo(templatePath) != null;
        }

        public static bool DoesDeviceContainSimulationMenu(int deviceId)
        {
            return IODDParserUtil.ReadJSONDto(deviceId)?.HasSimulationMode == true;
        }

        /// <summary>
        /// A binding path from its parts (a.b.c).
        /// </summary>
        public static string GetReferencePath(params string[] parameters)
        {
            return string.Join(".", parameters);
        }

        /// <summary>
        /// Hex text (two digits a byte) to bytes.
        /// </summary>
        public static byte[] ToByteArray(this string hexString)
        {
            return Convert.FromHexString(hexString);
        }

        public static string ToHexString(byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Adds one byte to a CRC-16 (CCITT polynomial 0x1021, most significant bit first) that
        /// starts at 0.
        /// </summary>
        public static ushort CalcCRC(ushort crc, byte data)
        {
            crc ^= (ushort)(data << 8);
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }

            return crc;
        }

        /// <summary>
        /// Told when a device command cannot run, as in the demo (mock) mode.
        /// </summary>
        public static void ShowNotSupportedPopup()
        {
            ShowMessage(pvrResource.TxtSystemCmdNotSupported);
        }

        public static void ShowBluetoothOffError(BasePageModel pageModel, string message)
        {
            ShowMessage(message);
        }

        private static void ShowMessage(string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(new zennetraDialogObject(message)), true);
            });
        }

        private static float ParseOrZero(string value)
        {
            return float.TryParse(value, out float result) ? result : 0;
        }
    }
}
