/*
 * Reads a sensor's parameters and current values from its device description and turns them into
 * display entries for the cockpit and configuration screens. GetParameterValues stores the device
 * identity and the screen callback. ReadParametersValues parses on a background task and hands the
 * work to GenericParameterReaderWriterClass, which calls back into this class.
 * FinishedReadingParameterValues then decodes the raw values, builds the entry list for device id
 * 595 or 1129 and forwards it to the stored callback. Start, progress, finish and error
 * notifications are relayed to that same callback. One shared instance keeps the ids, parameter
 * lists and built entries between calls.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.GenericParameterization;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Interfaces;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using Plugin.CrossLogger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Color = Xamarin.Forms.Color;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class ProcessValuesReaderWriter : IGenericParameterReaderWriter
    {
        /// <summary>
        /// Lazily created by Instance; every caller shares it, so the stored ids, callback and
        /// lists carry over from one read to the next.
        /// </summary>
        private static ProcessValuesReaderWriter _instance;
        /// <summary>
        /// Positions in ParameterConfigurationSingleton.TCCCurrentProcessValue that
        /// GetProcessValueForTCC reads: command 1 reads position 0, command 2 reads 1, command 3
        /// reads 3; position 2 is never read.
        /// </summary>
        public const int TEMP_INDEX_TCC_PDIN_VALUE = 0;
        public const int REF_TEMP_INDEX_TCC_PDIN_VALUE = 1;
        public const int OUT_2_INDEX_TCC_PDIN_VALUE = 3;
        /// <summary>
        /// Device identity and locale set by GetParameterValues; the read and write paths both use
        /// them, so GetParameterValues must have run first.
        /// </summary>
        private string _deviceId;
        private string _vendorId;
        private string _productId;
        private string _locale;
        /// <summary>
        /// Screen callback that receives every relayed notification; it is replaced on each read or
        /// write call.
        /// </summary>
        public IParameterValuesReaderAndWriter? IParameterValuesReaderAndWriter { get; set; }
        /// <summary>
        /// Localized edit entries built at the end of a read; null until a read has finished, and
        /// lookups here use null-conditional access, so a null list just finds nothing.
        /// </summary>
        public List<DeviceParameterEditEntryDto>? DeviceParameterEdits { set; get; }
        /// <summary>
        /// Decoded parameters from the last read; cleared and refilled on each read.
        /// </summary>
        public List<DeviceParameterDto> DeviceParameters { get; set; } = new List<DeviceParameterDto>();
        /// <summary>
        /// Entry lists for devices 595 and 1129, rebuilt from scratch by their Prepare methods;
        /// TNProcessValue is not filled in this class.
        /// </summary>
        public List<ProcessParameterModel> MVQProcessValues { set; get; } = new List<ProcessParameterModel>();
        public List<ProcessParameterModel> TCCProcessValue { set; get; } = new List<ProcessParameterModel>();
        public List<ProcessParameterModel> TNProcessValue { get; set; } = new List<ProcessParameterModel>();
        /// <summary>
        /// Does the device I/O and reports back through this object's notification methods.
        /// </summary>
        public GenericParameterReaderWriterClass GenericParameterReaderWriterClass = new GenericParameterReaderWriterClass();

        public object BindingModel { get; private set; }

        public static ProcessValuesReaderWriter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProcessValuesReaderWriter();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Entry point for a read: records which device and locale the later steps use, then starts
        /// the background read.
        /// </summary>
        public void GetParameterValues(string deviceId, string vendorId, string productId, string locale, IParameterValuesReaderAndWriter callback)
        {
            _deviceId = deviceId;
            _vendorId = vendorId;
            _productId = productId;
            _locale = locale;
            IParameterValuesReaderAndWriter = callback;

            ReadParametersValues(callback);
        }

        public void ReadParametersValues(IParameterValuesReaderAndWriter parameterValuesReaderAndWriter)
        {   //Starting on other thread because there is a lot of work to do in IODD parsing
            Task.Run(() =>
            {
                try
                {
                    // Live process-value events are stopped during the read; only the 1129 path of
                    // FinishedReadingParameterValues subscribes again.
                    ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();

                    IParameterValuesReaderAndWriter = parameterValuesReaderAndWriter;
                    // Raw parameter data and the capability list both come from the parsed device
                    // description for the stored vendor and device ids.
                    var rawData = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetRawData(_vendorId, _deviceId);
                    var deviceCapabilities = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceCapabilities(_vendorId, _deviceId, _productId);

                    // Completion arrives through FinishedReadingParameterValues on this object,
                    // not through a return value.
                    GenericParameterReaderWriterClass.ReadParameterValues(rawData, deviceCapabilities, this);
                }
                catch (Exception ex)
                {
                    // Any exception during parsing or reading is logged and turned into an
                    // ERROR_OCCURRED_WHILE_PARSING_IODD error, which is reported from the
                    // background task.
                    CrossLogger.Current.Error(ex.Message);
                    IParameterValuesReaderAndWriter.OnErrorOcurred(new ErrorCodes() { ErroMessage = "Error occurred while loading parameters from IODD", ErrorCode = ErrorCodes.ERROR_OCCURRED_WHILE_PARSING_IODD });
                }
            });
        }
        /// <summary>
        /// Writes the values staged in ParameterConfigurationSingleton for the stored device,
        /// passing the trailing false through to GenericParameterReaderWriterClass. Unlike the
        /// read, this starts on the caller's thread.
        /// </summary>
        public void WriteParameterValues(IParameterValuesReaderAndWriter valuesReaderAndWriter)
        {
            this.IParameterValuesReaderAndWriter = valuesReaderAndWriter;
            List<string> deviceCapabilities = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceCapabilities(_vendorId, _deviceId, _productId);
            List<DeviceParameterExchangeDto> deviceParameterExchangeDtos = ParameterConfigurationSingleton.GetInstance().GetExchangeDtos(_vendorId, _deviceId, _productId);
            this.GenericParameterReaderWriterClass.WriteParameterValues(deviceParameterExchangeDtos, deviceCapabilities, this, false);
        }

        /// <summary>
        /// This and the relays below pass notifications from GenericParameterReaderWriterClass on
        /// to the screen callback, and do nothing when no callback is set.
        /// </summary>
        public void StartedReadingParameterValues()
        {
            IParameterValuesReaderAndWriter?.StartedReadingParameterValues();
        }

        public void StartedWritingParameterValues()
        {
            IParameterValuesReaderAndWriter?.StartedWritingParameterValues();
        }

        public void FinsihedWritingParameterValues()
        {
            IParameterValuesReaderAndWriter?.FinsihedWritingParameterValues();
        }

        public void OnProgressUpdated(int progress)
        {
            IParameterValuesReaderAndWriter?.OnProgressUpdated(progress);
        }

        /// <summary>
        /// Rewrites the error message to name what failed before passing it on. The
        /// block-parameterization text comes first, then the names of the edit entries matching
        /// each failed command id, joined by commas. For a block error with ids "12" and "40" named
        /// A and B, the message becomes the block text followed by ", A, B". Ids with no matching
        /// entry are skipped, and when nothing is collected the original message stays. A null
        /// error is only logged.
        /// </summary>
        public void OnErrorOcurred(ErrorCodes error)
        {
            var errorMessage = "";
            if (error != null)
            {
                if(error.IsBlockParameterizationError)
                {
                    errorMessage = Resources.Localization.cmnLocalization.pvrResource.TxtBlockParametrizationErrorMessage;
                }

                var failedCommandIds = error.FailedCommandIds;
                if (failedCommandIds != null)
                {
                    foreach (var commandId in failedCommandIds)
                    {
                        // Each id is parsed as a decimal integer and compared with the entry's
                        // ParamIndex; the first match wins.
                        var parameterEdit = DeviceParameterEdits?.Find(x => x?.DeviceParameter.ParamIndex == int.Parse(commandId));
                        var parameterName = parameterEdit?.Name;
                        if (parameterName != null)
                        {
                            errorMessage = string.IsNullOrEmpty(errorMessage) ? parameterName : errorMessage + ", " + parameterName;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    error.ErroMessage = errorMessage;
                }

                IParameterValuesReaderAndWriter?.OnErrorOcurred(error);
            }
            else
            {
                CrossLogger.Current.Warn("Error occurred while writing the error");
            }
        }

        /// <summary>
        /// Called back when reading ends, with the raw hex value for each parameter index.
        /// </summary>
        public void FinishedReadingParameterValues(List<DeviceParameterExchangeDto> deviceParameterExchangeDtos)
        {
            DeviceParameters.Clear();
            foreach (var dto in deviceParameterExchangeDtos)
            {
                // Each hex value is decoded against the device description; one dto can yield
                // several parameters, hence AddRange.
                DeviceParameters.AddRange(Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterByRawValue(dto.ParamIndex, dto.HexValue, _vendorId, _deviceId, _productId));
            }

            // Edit entries in the stored locale are built from all decoded parameters; both
            // Prepare methods look their values up here.
            DeviceParameterEdits = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterEditEntriesByDeviceAndParameters(_vendorId, _deviceId, _productId, _locale, DeviceParameters, true);


            // Only device ids 595 and 1129 produce an entry list; for any other id nothing is
            // forwarded to the screen.
            if (_deviceId.Equals("595"))
            {
                PrepareMVQProcessValuesList();

                // The shared parameter reader is started without a callback, so the screen is
                // notified only by the next line.
                ParameterValuesReaderAndWriter.Instance.StartGettingParameterValues(null);
                IParameterValuesReaderAndWriter?.FinishedReadingParameterValues(string.Empty, this.MVQProcessValues);

            }
            else if (_deviceId.Equals("1129"))
            {
                // Unit conversion must run before the list is built, because building the UNIT
                // entry can overwrite TCCCurrentUnit with the sensor's own setting.
                ConvertProcessValues();
                PrepareTCCProcessValuesList();


                // The TCC reader runs without a callback, so its started notification is
                // suppressed while it sets up configuration steps and reads values.
                TCCParameterValuesReaderAndWriter.Instance.StartGettingParameterValues(null);
                IParameterValuesReaderAndWriter.FinishedReadingParameterValues(string.Empty, this.TCCProcessValue);

                // Live events resume only after the list has been handed to the screen.
                ProcessValueSingleton.Instance.SubscribeToIoTEvents();

            }
        }
        /// <summary>
        /// Prepare the TCC Process value list with default values
        /// </summary>
        private void PrepareTCCProcessValuesList()
        {
            // Builds eight entries in a fixed order; commandId identifies each entry later. After
            // commandId the arguments are indexforSSC, visibility, getFromSensor,
            // showInOutputConfig, dashed line and the parameter id used for the sensor lookup.
            TCCProcessValue.Clear();
            SetDefaultValueForSingleTCCProcessValue("UNIT", " ",
                Xamarin.Forms.Color.FromHex("#00000000"), 7,
                    0, false, true, true, false, "TI_uni_Name");//00000000

            SetDefaultValueForSingleTCCProcessValue("TEMP", " ",
                Xamarin.Forms.Color.FromHex(Util.GetColorFromCode(3)),
                1,
                    0, true, false, false);

            SetDefaultValueForSingleTCCProcessValue("REF. TEMP", " ",
                Xamarin.Forms.Color.FromHex("#FFFFFF"),
                2,
                    0, true, false, false,true);

            SetDefaultValueForSingleTCCProcessValue("OUT 2", " ",
                Xamarin.Forms.Color.FromHex("#00000000"),
                3,
                    0, true, false, true);//00000000

            SetDefaultValueForSingleTCCProcessValue("AEP", " ",
                Xamarin.Forms.Color.FromHex("#00000000"), 5, 0, false,
                    true, true, false, "TI_AEP2_TEMP_Name"); //00000000

            SetDefaultValueForSingleTCCProcessValue("ASP", " ",
                Xamarin.Forms.Color.FromHex("#00000000"), 6, 0, false,
                    true, true, false, "TI_ASP2_TEMP_Name"); //00000000

            SetDefaultValueForSingleTCCProcessValue("CCL", " ",
                Xamarin.Forms.Color.FromHex("#00000000"),
                4, 0, true,
                    true, true, false, "TI_CCL_Name"); //00000000

            SetDefaultValueForSingleTCCProcessValue("OU2", " ",
                Xamarin.Forms.Color.FromHex("#00000000"),
                8, 0, false,
                    true, true, false, "TI_ou2_Name"); //00000000

            // Sensor-backed entries take their value from the edit entry with the same parameter
            // id and stay unset when none matches; TEMP, REF. TEMP and OUT 2 take the latest live
            // process value instead.
            foreach (var tccParameter in TCCProcessValue)
            {
                if (tccParameter.GetFromSensor == true)
                {
                    var parameterEdit = DeviceParameterEdits?.Find(x => x.DeviceParameter.Parameter.Equals(tccParameter.ParameterId));
                    if (parameterEdit != null)
                    {
                        if (tccParameter.CommandId == 7)
                        {
                            // For the UNIT entry, a raw value of "0" sets the shared current unit
                            // to " °C" and any other value sets " ºF"; the leading space is part
                            // of the text.
                            ParameterConfigurationSingleton.TCCCurrentUnit = parameterEdit.DeviceParameter.Value.Equals("0")
                            ? " °C" : " ºF";
                        }
                        tccParameter.ParameterValue = Util.GetParameterValue(parameterEdit);
                    }
                }
                else
                {
                    tccParameter.ParameterValue = GetProcessValueForTCC(tccParameter.CommandId);
                }
            }
        }

        /// <summary>
        /// When the unit handed in by another screen differs from the current one, ignoring
        /// surrounding spaces, each stored graph point's value and reference value is converted
        /// through BasePageModel.ConvertValueAsPerRespectiveUnit. A non-empty passed unit then
        /// becomes the current unit whether or not conversion ran. If either unit is null, nothing
        /// is converted.
        /// </summary>
        private void ConvertProcessValues()
        {
            if (ParameterConfigurationSingleton.TCCPassedUnit != null && ParameterConfigurationSingleton.TCCCurrentUnit != null &&
                !ParameterConfigurationSingleton.TCCPassedUnit.Trim().Equals(ParameterConfigurationSingleton.TCCCurrentUnit.Trim()))
            {
                if (TCCCockpitProcessValuePage.GraphPoints != null)
                {
                    foreach (var point in TCCCockpitProcessValuePage.GraphPoints)
                    {
                        point.YValue = (float)BasePageModel.ConvertValueAsPerRespectiveUnit(point.YValue);
                        point.RefYValue = (float)BasePageModel.ConvertValueAsPerRespectiveUnit(point.RefYValue);

                    }
                }
            }
            if (!string.IsNullOrEmpty(ParameterConfigurationSingleton.TCCPassedUnit))
            {
                ParameterConfigurationSingleton.TCCCurrentUnit = ParameterConfigurationSingleton.TCCPassedUnit;
            }
        }

        /// <summary>
        /// Maps a command id to a live value: 1 reads entry 0, 2 reads entry 1, 3 reads entry 3,
        /// and 7 reads the unit of entry 1. Any other id, or a null or empty list, gives an empty
        /// string. Command 3 needs at least four entries.
        /// </summary>
        private string GetProcessValueForTCC(int commandId)
        {
            string value = "";
            if (ParameterConfigurationSingleton.TCCCurrentProcessValue == null || ParameterConfigurationSingleton.TCCCurrentProcessValue.Count == 0)
            {   //Just for precaution, if there are not process values for some reason
                return value;
            }
            switch (commandId)
            {
                case 1:
                    value = ParameterConfigurationSingleton.TCCCurrentProcessValue[0].Value.ToString();
                    break;
                case 2:
                    value = ParameterConfigurationSingleton.TCCCurrentProcessValue[1].Value.ToString();
                    break;
                case 3:
                    value = ParameterConfigurationSingleton.TCCCurrentProcessValue[3].Value.ToString();
                    break;
                case 7:
                    value = ParameterConfigurationSingleton.TCCCurrentProcessValue[1].Unit.ToString();
                    break;
            }

            return value;
        }

        /// <summary>
        /// Prepare the MVQ Process value list with default values
        /// </summary>
        public void PrepareMVQProcessValuesList()
        {
            // Builds thirteen entries grouped by IndexForSSC under SSC 1 to 3, with 0 for Angle.
            // Only Angle and the first entry of each group are visible, and every entry except
            // Angle is filled from the sensor.
            MVQProcessValues.Clear();
            SetDefaultValueForSingleMVQProcessValue("Angle", " ",
                Xamarin.Forms.Color.FromHex("#00000000"), 1, 0, true);
            SetDefaultValueForSingleMVQProcessValue("SSC 1", "(OPEN)", Color.FromHex("#F8DE59"), 2, 1, true, "TI_SSC1-Param_Name.TI_SSC1-ParamSP1_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 1", "TOLERANCE", Color.FromHex("#F8DE59"), 3, 1, false, "TI_Tolerance1_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 1", "HYSTERESIS", Color.FromHex("#F8DE59"), 4, 1, false, "TI_SSC1-Config_Name.TI_SSC1-ConfigHyst_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 1", "COLOR", Color.FromHex("#F8DE59"), 11, 1, false, "TI_LED-Colour_Name.TI_LED-ColourOpen_Name", true);

            SetDefaultValueForSingleMVQProcessValue("SSC 2", "(CLOSE)", Color.FromHex("#425F7A"), 5, 2, true, "TI_SSC2-Param_Name.TI_SSC2-ParamSP1_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 2", "TOLERANCE", Color.FromHex("#425F7A"), 6, 2, false, "TI_Tolerance2_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 2", "HYSTERESIS", Color.FromHex("#425F7A"), 7, 2, false, "TI_SSC2-Config_Name.TI_SSC2-ConfigHyst_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 2", "COLOR", Color.FromHex("#F8DE59"), 12, 2, false, "TI_LED-Colour_Name.TI_LED-ColourClose_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 2", "SEAL", Color.FromHex("#F8DE59"), 14, 2, false, "TI_SealWarnRange_Name", true);

            SetDefaultValueForSingleMVQProcessValue("SSC 3", "(SEAT)", Color.FromHex("#617D5B"), 8, 3, true, "TI_SSC3-Param_Name.TI_SSC3-ParamSP1_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 3", "TOLERANCE", Color.FromHex("#617D5B"), 9, 3, false, "TI_Tolerance3_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 3", "HYSTERESIS", Color.FromHex("#617D5B"), 10, 3, false, "TI_SSC3-Config_Name.TI_SSC3-ConfigHyst_Name", true);
            SetDefaultValueForSingleMVQProcessValue("SSC 3", "COLOR", Color.FromHex("#F8DE59"), 13, 3, false, "TI_LED-Colour_Name.TI_LED-ColourSeat_Name", true);

            //here we set the thresholds values specific for each value from IODD parameter
            foreach (var mvqParameter in MVQProcessValues)
            {
                if (mvqParameter.GetFromSensor == true)
                {
                    var parameterEdit = DeviceParameterEdits?.Find(x => x.DeviceParameter.Parameter.Equals(mvqParameter.ParameterId));
                    if (parameterEdit != null)
                    {
                        mvqParameter.ParameterValue = Util.GetParameterValue(parameterEdit);

                        // Colour entries 11, 12 and 13 hold a colour code, so their display colour
                        // is replaced by the colour for that code.
                        if (mvqParameter.CommandId == 11 ||
                            mvqParameter.CommandId == 12 ||
                            mvqParameter.CommandId == 13)
                        {
                            mvqParameter.ParameterColor = Color.FromHex(Util.GetColorFromCode(mvqParameter.ParameterValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one entry to MVQProcessValues. Only commandId 1 gets a value here: the current
        /// process value with one decimal, so 12.34 becomes "12.3". Every other value waits for the
        /// sensor lookup.
        /// </summary>
        private void SetDefaultValueForSingleMVQProcessValue(string Name, string paramStatus, Color paramColor, int commandId, int indexforSSC, bool isvisible = false,
            string parameterId = "", bool getFromSensor = false)
        {
            ProcessParameterModel mvqTempProcessValue = new ProcessParameterModel();
            mvqTempProcessValue.ParameterName = Name;
            mvqTempProcessValue.ParameterStatus = paramStatus;
            mvqTempProcessValue.ParameterColor = paramColor;
            mvqTempProcessValue.StackBackgroundColor = Util.GetColor("ProcessValueFlexlayoutBgColor");
            mvqTempProcessValue.CommandId = commandId;
            mvqTempProcessValue.ParameterId = parameterId;
            mvqTempProcessValue.GetFromSensor = getFromSensor;
            mvqTempProcessValue.IndexForSSC = indexforSSC;
            mvqTempProcessValue.IsVisible = isvisible;
            if (commandId == 1)
            {
                mvqTempProcessValue.ParameterValue = ParameterConfigurationSingleton.CurrentProcessValue.ToString("0.0");
            }
            MVQProcessValues.Add(mvqTempProcessValue);
        }

        /// <summary>
        /// Adds one entry to TCCProcessValue; its ParameterValue stays unset until the loop in
        /// PrepareTCCProcessValuesList fills it.
        /// </summary>
        private void SetDefaultValueForSingleTCCProcessValue(string name, string paramStatus, Color paramColor, int commandId,
            int indexforSSC, bool isvisible, bool getFromSensor, bool showInOutputConfig, bool hasDashedLine = false, string parameterId = "")
        {
            ProcessParameterModel tccProcessValue = new ProcessParameterModel
            {
                ParameterName = name,
                ParameterStatus = paramStatus,
                ParameterColor = paramColor,
                StackBackgroundColor = Util.GetColor("ProcessValueFlexlayoutBgColor"),
                IndexForSSC = indexforSSC,
                CommandId = commandId,
                ParameterId = parameterId,
                IsVisible = isvisible,
                GetFromSensor = getFromSensor,
                HasDashedLine = hasDashedLine,
                ShowInOutputConfig = showInOutputConfig,
            };
            TCCProcessValue.Add(tccProcessValue);
        }
    }
}
