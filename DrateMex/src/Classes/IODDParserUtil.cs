/*
 * Sets up the IODD parser library for the app and loads the JSON templates of the devices the
 * template architecture supports. InitIODDLibrary points the library at the app's IODD folder and
 * initialises it with the app's id and secret; the library decides whether they are accepted.
 * InitializeJSONDto reads the device's template (an embedded resource, see Constants) in the UI
 * language and hands it to the template parameter provider set last.
 */
using System.IO;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Resources.Localization.cmnLocalization;
using DrateMex.Services.TemplateParameters;
using Newtonsoft.Json;
using Zalrovia.Linerecorder.IoddParserLibrary;

namespace DrateMex.Classes
{
    public class IODDParserUtil
    {
        private const string IODD_LIBRARY_APP_ID = "YOUR_APP_ID";
        private const string IODD_LIBRARY_APP_SECRET = "YOUR_APP_SECRET";

        private static IODDParserUtil _instance;
        private ITemplateParametersProvider _templateParametersProvider;

        public static IODDParserUtil Instance => _instance ??= new IODDParserUtil();

        public void InitIODDLibrary()
        {
            if (!IoddServiceFactory.CheckInit())
            {
                IoddServiceFactory.Configure(App.IODDCataloguePath, false, false);
                IoddServiceFactory.Init(IODD_LIBRARY_APP_ID, IODD_LIBRARY_APP_SECRET);
            }
        }

        public void SetTemplateParameterProvider(ITemplateParametersProvider templateParametersProvider)
        {
            _templateParametersProvider = templateParametersProvider;
        }

        public void InitializeJSONDto(string deviceId)
        {
            if (pvrResource.Culture != null)
            {
                DeviceDto.Locale = pvrResource.Culture.TwoLetterISOLanguageName;
            }

            DeviceDto deviceDto = int.TryParse(deviceId, out int id) ? ReadJSONDto(id) : null;
            if (deviceDto == null)
            {
                $"No JSON template for device {deviceId}".WriteCustomLogsToConsole();
                return;
            }

            _templateParametersProvider?.SetDeviceDto(deviceDto);
        }

        /// <summary>
        /// The template of a device, or null when the device has none.
        /// </summary>
        internal static DeviceDto ReadJSONDto(int deviceId)
        {
            string resourceName = GetTemplatePath(deviceId);
            using Stream stream = resourceName == null ? null : typeof(IODDParserUtil).Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                return null;
            }

            using var reader = new StreamReader(stream);
            return JsonConvert.DeserializeObject<DeviceDto>(reader.ReadToEnd());
        }

        internal static string GetTemplatePath(int deviceId)
        {
            switch (deviceId)
            {
                case Constants.MVQ_DEVICE_ID:
                    return Constants.MVQ_JSON_TEMPLATE_PATH;
                case Constants.TCC_DEVICE_ID:
                    return Constants.TCC_JSON_TEMPLATE_PATH;
                case Constants.TN_DEVICE_ID:
                    return Constants.TN_JSON_TEMPLATE_PATH;
                case Constants.LR_2050_DEVICE_ID:
                case Constants.LR_2750_DEVICE_ID:
                    return Constants.LR_JSON_TEMPLATE_PATH;
                case Constants.VVB_DEVICE_ID:
                    return Constants.VVB_JSON_TEMPLATE_PATH;
                case Constants.VVB_STATUSA_DEVICE_ID:
                    return Constants.VVB_STATUSA_JSON_TEMPLATE_PATH;
                case Constants.DTI_DEVICE_ID:
                    return Constants.DTI_JSON_TEMPLATE_PATH;
                default:
                    return null;
            }
        }
    }
}
