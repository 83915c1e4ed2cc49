/*
 * Parameter ids of the valve sensor's steps (see ParameterBaseClass for the id form). The
 * switching-signal-channel ids follow the step index: steps 1 to 3 are SSC1 to SSC3, whose LED
 * colours are those of the open, closed and seat positions.
 */
namespace DrateMex.Classes.SSCParameterClasses
{
    public class SSCParamClass
    {
        private static readonly string[] LedColours = { "Open", "Close", "Seat" };

        public SSCParamClass(int index)
        {
            SSCID = $"TI_SSC{index}-Param_Name.TI_SSC{index}-ParamSP1_Name";
            SSCTol = $"TI_Tolerance{index}_Name";
            SSCConfiHysteresis = $"TI_SSC{index}-Config_Name.TI_SSC{index}-ConfigHyst_Name";
            SSCConfiLogic = $"TI_SSC{index}-Config_Name.TI_SSC{index}-ConfigLogic_Name";
            SSCColor = index >= 1 && index <= LedColours.Length ? $"TI_LED-Colour_Name.TI_LED-Colour{LedColours[index - 1]}_Name" : string.Empty;
        }

        public string SSCID { get; }

        public string SSCTol { get; }

        public string SSCConfiHysteresis { get; }

        public string SSCConfiLogic { get; }

        public string SSCColor { get; }

        public string SSCSealWarningRange { get; } = "TI_SealWarnRange_Name";

        public string ValveOffset { get; } = "TI_Valve-OF_Name";

        public string Timeout { get; } = "TI_t-Max_Name";

        public string MinimumOpeningTimeLimit { get; } = "TI_Lo-tOpS_Name";

        public string MaximumOpeningTimeLimit { get; } = "TI_Hi-tOpS_Name";

        public string MinimumClosingTimeLimit { get; } = "TI_Lo-tClS_Name";

        public string MaximumClosingTimeLimit { get; } = "TI_Hi-tClS_Name";

        public string Pin5 { get; } = "TI_Pin5_Config_Name";

        public string DeviceAccessLocksDataStorage { get; } = "STD_TN_DeviceAccessLocks.STD_TN_DeviceAccessLocks_DataStorage";

        public string DeviceAccessLocksLocalParameterization { get; } = "STD_TN_DeviceAccessLocks.STD_TN_DeviceAccessLocks_LocalParameterization";

        public string Loc { get; } = "TI_Loc_Name";

        public string DeviceStatus { get; } = "STD_TN_DeviceStatus";

        public string OperatingHours { get; } = "TI_Operating_Hours_Name";

        public string PowerCycles { get; } = "TI_Number_Of_Powercycles_Name";
    }
}
