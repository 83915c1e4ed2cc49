/*
 * Groups the temperature sensor's writable parameters into five configuration steps and reads
 * their current values. StartGettingParameterValues stores the callback, pauses live process-value
 * events and asks the base class to set up the steps. When setup succeeds, commands are built from
 * the editable parameters, and the current values are then read either way. The overrides below
 * supply the base class with each step's variable names and id. The process-value fetching flag is
 * shared through a static property of TCCCockpitProcessValuePage.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Interfaces;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using System.Collections.Generic;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class TCCParameterValuesReaderAndWriter : ParameterizationHelperAbstractClass
    {
        /// <summary>
        /// Lazily created by Instance; all callers share one object.
        /// </summary>
        private static TCCParameterValuesReaderAndWriter _instance;
        /// <summary>
        /// Device key used to set up the steps and to look up the editable parameters.
        /// </summary>
        private const string TCC_DEVICE_ID = "TCC231";
        private const int TOTAL_CONFIGURAITON_STEPS = 5;

        public static TCCParameterValuesReaderAndWriter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TCCParameterValuesReaderAndWriter();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A null callback, as passed from ProcessValuesReaderWriter, suppresses the started
        /// notification here. The editable parameters are fetched in the current UI culture, once
        /// for building commands and again for reading values.
        /// </summary>
        public void StartGettingParameterValues(IParameterValuesReaderAndWriter? callback)
        {
            IParameterValuesReaderAndWriter = callback;

            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            IParameterValuesReaderAndWriter?.StartedReadingParameterValues();

            // Commands are built only when SetConfigurationSteps returns true; values are read
            // regardless.
            if (SetConfigurationSteps(TOTAL_CONFIGURAITON_STEPS, TCC_DEVICE_ID))
            {
                CreateConfigurationCommands(GetAllEditableDeviceParameters(TCC_DEVICE_ID, Resources.Localization.cmnLocalization.pvrResource.Culture.Name!));
            }
            GetValuesForParameters(GetAllEditableDeviceParameters(TCC_DEVICE_ID, Resources.Localization.cmnLocalization.pvrResource.Culture.Name!));
        }

        /// <summary>
        /// Picks the variable names for the step index and has the base class turn them into
        /// commands from the given parameters; an index outside the five steps yields an empty name
        /// list.
        /// </summary>
        protected override List<BaseConfigurationCommand> GetAllConfigurationCommandsForGivenStep(List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep)
        {
            var variables = new List<string>();
            switch (indexOfStep)
            {
                case (int)TCCStepsForParameterization.Identification:
                    variables = GetIdentificationStepVariables();
                    break;
                case (int)TCCStepsForParameterization.OutputConfiguration:
                    variables = GetOutputConfigurationVariables();
                    break;
                case (int)TCCStepsForParameterization.Setup:
                    variables = GetSetupVariables();
                    break;
                case (int)TCCStepsForParameterization.Diagnosis:
                    variables = GetDiagnosisVariables();
                    break;
                case (int)TCCStepsForParameterization.Simulation:
                    variables = GetSimulationVariables();
                    break;
            }

            return GetListOfBaseConfigurationCommands(variables, deviceParamterDtos, indexOfStep);
        }

        /// <summary>
        /// Fixed id for each step; an unknown index gives an empty string.
        /// </summary>
        protected override string GenerateIDForConfigurationStep(int index)
        {
            switch (index)
            {
                case (int)TCCStepsForParameterization.Identification:
                    return "M_MR_SR_Ident";
                case (int)TCCStepsForParameterization.OutputConfiguration:
                    return "M_MR_SR_Output_Configuration";
                case (int)TCCStepsForParameterization.Setup:
                    return "M_MR_SR_Setup";
                case (int)TCCStepsForParameterization.Diagnosis:
                    return "M_MR_SR_Diagnosis";
                case (int)TCCStepsForParameterization.Simulation:
                    return "M_MR_SR_Simulation";
                default:
                    return "";
            }
        }

        private List<string> GetIdentificationStepVariables()
        {
            return new List<string>() {
                   "V_ApplicationSpecificTag", "V_FunctionTag", "V_LocationTag", "V_Installation_Date"};
        }

        private List<string> GetOutputConfigurationVariables()
        {
            return new List<string>() { "V_ou2", "TI_AEP2_TEMP_Name", "TI_ASP2_TEMP_Name", "V_CCL", "V_uni" };
        }

        private List<string> GetSetupVariables()
        {
            return new List<string>() { "TI_FOU2_Name", "V_LED-Mode", "V_P-n"
            };
        }

        /// <summary>
        /// Diagnosis lists all 21 operating-hours histogram entries as separate variables.
        /// </summary>
        private List<string> GetDiagnosisVariables()
        {
            return new List<string>() { "V_DeviceStatus", "V_Lo", "V_Hi", "V_Operating_Hours",
                "V_Operating_Hours_Histogram#1", "V_Operating_Hours_Histogram#2", "V_Operating_Hours_Histogram#3", "V_Operating_Hours_Histogram#4", "V_Operating_Hours_Histogram#5", "V_Operating_Hours_Histogram#6",
                "V_Operating_Hours_Histogram#7", "V_Operating_Hours_Histogram#8", "V_Operating_Hours_Histogram#9", "V_Operating_Hours_Histogram#10", "V_Operating_Hours_Histogram#11", "V_Operating_Hours_Histogram#12",
                "V_Operating_Hours_Histogram#13", "V_Operating_Hours_Histogram#14", "V_Operating_Hours_Histogram#15", "V_Operating_Hours_Histogram#16", "V_Operating_Hours_Histogram#17", "V_Operating_Hours_Histogram#18",
                "V_Operating_Hours_Histogram#19", "V_Operating_Hours_Histogram#20", "V_Operating_Hours_Histogram#21"
            };
        }

        private List<string> GetSimulationVariables()
        {
            return new List<string>() { "V_S-On", "V_S-Tim", "V_S-amv01", "V_S-amv02" };
        }

        /// <summary>
        /// The flag lives in a static property of TCCCockpitProcessValuePage, so that page and this
        /// class read and write the same value.
        /// </summary>
        protected override bool IsProcessValueBeingFetched()
        {
            return TCCCockpitProcessValuePage.IsProcessValueBeingFetched;
        }

        protected override void SetProcessValueIsBeingFetched(bool flag)
        {
            TCCCockpitProcessValuePage.IsProcessValueBeingFetched = flag;
        }

    }
}
