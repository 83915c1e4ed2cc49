/*
 * Groups the TN sensor's writable parameters into four configuration steps and reads their current
 * values. StartGettingParameterValues stores the callback, pauses live process-value events and
 * asks the base class to set up the steps. When setup succeeds it builds commands from the
 * editable parameters, and it reads the current values either way. The overrides below give each
 * step its variable names and id. The fetching flag is shared through a static property of
 * TNCockpitProcessValuePage.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Interfaces;
using DrateMex.Pages.MultiAdapter.TNSensorPages;
using System.Collections.Generic;

namespace DrateMex.Classes.ParameterizationConfiguration.ReaderWriterClasses.TNSensor
{
    public class TNParameterValuesReaderAndWriter : ParameterizationHelperAbstractClass
    {
        /// <summary>
        /// Lazily created by Instance; all callers share one object.
        /// </summary>
        private static TNParameterValuesReaderAndWriter _instance;
        /// <summary>
        /// Device key used to set up the steps and to look up the editable parameters.
        /// </summary>
        private const string TN_DEVICE_ID = "TN2105";
        private const int TOTAL_CONFIGURAITON_STEPS = 4;

        public static TNParameterValuesReaderAndWriter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TNParameterValuesReaderAndWriter();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A null callback suppresses the started notification. The editable parameters are fetched
        /// in the current UI culture, once for commands and again for values.
        /// </summary>
        public void StartGettingParameterValues(IParameterValuesReaderAndWriter? callback)
        {
            IParameterValuesReaderAndWriter = callback;

            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            IParameterValuesReaderAndWriter?.StartedReadingParameterValues();

            // Commands are built only when SetConfigurationSteps returns true; values are read
            // regardless.
            if (SetConfigurationSteps(TOTAL_CONFIGURAITON_STEPS, TN_DEVICE_ID))
            {
                CreateConfigurationCommands(GetAllEditableDeviceParameters(TN_DEVICE_ID, Resources.Localization.cmnLocalization.pvrResource.Culture.Name));
            }
            GetValuesForParameters(GetAllEditableDeviceParameters(TN_DEVICE_ID, Resources.Localization.cmnLocalization.pvrResource.Culture.Name));
        }

        /// <summary>
        /// Unlike the TCC reader there is no simulation step. An index outside the four steps
        /// yields an empty name list, which is still passed to the base class.
        /// </summary>
        protected override List<BaseConfigurationCommand> GetAllConfigurationCommandsForGivenStep(List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep)
        {
            var variables = new List<string>();
            switch (indexOfStep)
            {
                case (int)TNStepsForParameterization.Identification:
                    variables = GetIdentificationStepVariables();
                    break;
                case (int)TNStepsForParameterization.OutputConfiguration:
                    variables = GetOutputConfigurationVariables();
                    break;
                case (int)TNStepsForParameterization.Setup:
                    variables = GetSetupVariables();
                    break;
                case (int)TNStepsForParameterization.Diagnosis:
                    variables = GetDiagnosisVariables();
                    break;
            }

            return GetListOfBaseConfigurationCommands(variables, deviceParamterDtos, indexOfStep);
        }


        /// <summary>
        /// The output step's id is "M_MR_SR_Param", not the TCC output id; an unknown index gives
        /// an empty string.
        /// </summary>
        protected override string GenerateIDForConfigurationStep(int index)
        {
            switch (index)
            {
                case (int)TNStepsForParameterization.Identification:
                    return "M_MR_SR_Ident";
                case (int)TNStepsForParameterization.OutputConfiguration:
                    return "M_MR_SR_Param";
                case (int)TNStepsForParameterization.Setup:
                    return "M_MR_SR_Setup";
                case (int)TNStepsForParameterization.Diagnosis:
                    return "M_MR_SR_Diagnosis";
                default:
                    return "";
            }
        }

        private List<string> GetIdentificationStepVariables()
        {
            return new List<string>() {
                "V_ApplicationSpecificTag"
                };
        }

        private List<string> GetOutputConfigurationVariables()
        {
            return new List<string>() { "V_SP_FH1", "V_rP_FL1" };
        }

        private List<string> GetSetupVariables()
        {
            return new List<string>() { "V_DeviceAccessLocks" };
        }

        private List<string> GetDiagnosisVariables()
        {
            return new List<string>() { "V_DeviceStatus" };
        }

        /// <summary>
        /// The flag lives in a static property of TNCockpitProcessValuePage, so that page and this
        /// class read and write the same value.
        /// </summary>
        protected override bool IsProcessValueBeingFetched()
        {
            return TNCockpitProcessValuePage.IsProcessValueBeingFetched;
        }

        protected override void SetProcessValueIsBeingFetched(bool flag)
        {
            TNCockpitProcessValuePage.IsProcessValueBeingFetched = flag;
        }

    }
}
