/*
 * Runs the parameter-reading step for one fixed device ID. The entry method stops process-value
 * event handling and stores the caller's callback, then signals that reading has started. It
 * builds configuration commands only if setting up eight steps succeeds, and afterwards always
 * requests values for every editable parameter. The overrides map a step index from 0 to 7 to a
 * step identifier and a fixed list of variable names. The fetching flag is static state on the
 * cockpit page model, so this class and that page share it.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Resources.Localization;

namespace DrateMex.Classes.ParameterizationConfiguration
{
    public class ParameterValuesReaderAndWriter : ParameterizationHelperAbstractClass
    {
        /// <summary>
        /// Created on first access of Instance and reused afterwards, so every caller shares one
        /// callback and one set of step state.
        /// </summary>
        private static ParameterValuesReaderAndWriter _instance;

        public static ParameterValuesReaderAndWriter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ParameterValuesReaderAndWriter();
                }

                return _instance;
            }
        }


        /// <summary>
        /// The same ID is used both for setting up the steps and for looking up editable
        /// parameters.
        /// </summary>
        const string MVQ101_DEVICE_ID = "MVQ101";

        public void StartGettingParameterValues(IParameterValuesReaderAndWriter callback)
        {
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            // Each call replaces the stored callback, so an earlier caller gets no further
            // notifications.
            IParameterValuesReaderAndWriter = callback;
            // The null-conditional call means a null callback just skips the notification, while
            // the reading still goes ahead.
            IParameterValuesReaderAndWriter?.StartedReadingParameterValues();
            // Commands are built only when step setup returns true. The value request below runs
            // in either case.
            if (SetConfigurationSteps(8, MVQ101_DEVICE_ID))
            {
                CreateConfigurationCommands(GetAllEditableDeviceParameters(MVQ101_DEVICE_ID,
                    cmnLocalization.pvrResource.Culture.Name));
            }

            // The editable parameters are looked up a second time with the same ID and culture
            // name instead of reusing the earlier result.
            GetValuesForParameters(GetAllEditableDeviceParameters(MVQ101_DEVICE_ID,
                cmnLocalization.pvrResource.Culture.Name));
        }

        /// <summary>
        /// Picks the variable-name list for one step and turns it into commands with the given
        /// parameter entries. For example, index 4 yields only "V_Valve-OF", so at most one command
        /// comes from that step.
        /// </summary>
        protected override List<BaseConfigurationCommand> GetAllConfigurationCommandsForGivenStep
            (List<DeviceParameterEditEntryDto> deviceParamterDtos, int indexOfStep)
        {
            // Starts empty, so an index outside 0 to 7 passes no names to the command builder.
            var variableNamesList = new List<string>();
            switch (indexOfStep)
            {
                case 0:
                    variableNamesList = GetIdentificationStepVariables();
                    break;
                case 1:
                    variableNamesList = GetSSC1StepVariables();
                    break;
                case 2:
                    variableNamesList = GetSSC2StepVariables();
                    break;
                case 3:
                    variableNamesList = GetSSC3StepVariables();
                    break;
                case 4:
                    variableNamesList = GetOffsetVariables();
                    break;
                case 5:
                    variableNamesList = GetTimeDefinitionVariables();
                    break;
                case 6:
                    variableNamesList = GetSetupVariables();
                    break;
                case 7:
                    variableNamesList = GetDiagnosesVariables();
                    break;
            }

            return GetListOfBaseConfigurationCommands(variableNamesList, deviceParamterDtos, indexOfStep);
        }

        /// <summary>
        /// The indices must line up with the variable-list switch above. Index 4, the offset step,
        /// gets the calibration identifier, and any other unlisted index gets an empty string.
        /// </summary>
        protected override string GenerateIDForConfigurationStep(int index)
        {
            switch (index)
            {
                case 0:
                    return "M_MR_SR_Ident";
                case 1:
                    return "M_MR_SR_Digital_Output1";
                case 2:
                    return "M_MR_SR_Digital_Output2";
                case 3:
                    return "M_MR_SR_Digital_Output3";
                case 4:
                    return "M_MR_SR_Calibration";
                case 5:
                    return "M_MR_SR_Time_Definition";
                case 6:
                    return "M_MR_SR_Setup";
                case 7:
                    return "M_MR_SR_Diagnosis";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The names must match the variable names of the parameter entries exactly, or no command
        /// is built for them.
        /// </summary>
        private List<string> GetIdentificationStepVariables()
        {
            return new List<string> { "V_ApplicationSpecificTag",
                                      "V_FunctionTag",
                                      "V_LocationTag"
                                       };
        }

        private List<string> GetSSC1StepVariables()
        {
            return new List<string>
                            {   "V_SSC1-Param#1",
                                "V_SSC1-Config#1",
                                "V_SSC1-Config#3",
                                "V_Tolerance1",
                                "V_LED-Colour#1",
                                "V_SSC1-Config#2"
                            };
        }
        /// <summary>
        /// Has seven names instead of six, because it adds "V_SealWarnRange", which the other two
        /// output steps lack.
        /// </summary>
        private List<string> GetSSC2StepVariables()
        {
            return new List<string>
                            {   "V_SSC2-Param#1",
                                "V_SSC2-Config#1",
                                "V_SSC2-Config#3",
                                "V_Tolerance2",
                                "V_SealWarnRange",
                                "V_LED-Colour#2",
                                "V_SSC2-Config#2"
                            };
        }

        private List<string> GetSSC3StepVariables()
        {
            return new List<string>
                            {   "V_SSC3-Param#1",
                                "V_SSC3-Config#1",
                                "V_SSC3-Config#3",
                                "V_Tolerance3",
                                "V_LED-Colour#3",
                                "V_SSC3-Config#2"
                            };
        }

        /// <summary>
        /// A one-element list, so this step holds a single parameter.
        /// </summary>
        private List<string> GetOffsetVariables()
        {
            return new List<string>() { "V_Valve-OF" };
        }

        private List<string> GetTimeDefinitionVariables()
        {
            return new List<string>
                            {   "V_Lo-tOpS",
                                "V_Hi-tOpS",
                                "V_Lo-tClS",
                                "V_Hi-tClS",
                                "V_t-Max"
                            };
        }
        private List<string> GetSetupVariables()
        {
            return new List<string>
                            {   "V_Pin5_Config",
                                "V_DeviceAccessLocks#2",
                                "V_Loc",
                                "V_DeviceAccessLocks#3"
                            };
        }

        /// <summary>
        /// Twelve names, the longest list of the eight steps.
        /// </summary>
        private List<string> GetDiagnosesVariables()
        {
            return new List<string>
                            {
                                "V_DeviceStatus" ,
                                "V_Number_Of_Powercycles",
                                "V_Operating_Hours" ,
                                "V_t-Op" ,
                                "V_t-Cl" ,
                                "V_Lo-tOpC",
                                "V_Hi-tOpC",
                                "V_Lo-tClC",
                                "V_Hi-tClC",
                                "V_C-Op" ,
                                "V_C-Cl" ,
                                "V_C-Se"
                            };
        }

    

        /// <summary>
        /// Reads a static flag on the page model, so the answer reflects whatever that page last
        /// set.
        /// </summary>
        protected override bool IsProcessValueBeingFetched()
        {
            return DrateMex.POC_Area.PageModels.CockpitProcessValuePage.IsProcessValueBeingFetched;
        }

        /// <summary>
        /// Writes the same static flag, so the new value is seen by the page as well.
        /// </summary>
        protected override void SetProcessValueIsBeingFetched(bool flag)
        {
            DrateMex.POC_Area.PageModels.CockpitProcessValuePage.IsProcessValueBeingFetched = flag;
        }
    }
}
