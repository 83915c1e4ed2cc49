/*
 * Parameter ids of the temperature sensor's steps (see ParameterBaseClass for the id form).
 */
namespace DrateMex.Classes.ParameterClasses.TCCParameterClasses
{
    public class TCCParamClass
    {
        /// <summary>
        /// The ids are the same on every step, so the step index changes nothing.
        /// </summary>
        public TCCParamClass(int index)
        {
        }

        public string AEPTemperature { get; } = "TI_AEP2_TEMP_Name";

        public string ASPTemperature { get; } = "TI_ASP2_TEMP_Name";

        public string OUTValue { get; } = "TI_ou2_Name";

        public string UnitTypeValue { get; } = "TI_uni_Name";

        public string CCLValue { get; } = "TI_CCL_Name";

        public string FOU2Value { get; } = "TI_FOU2_Name";

        public string LedMode { get; } = "TI_LED-Mode_Name";

        public string PNValue { get; } = "TI_P-n_Name";

        public string DeviceStatus { get; } = "STD_TN_DeviceStatus";

        public string OperatingHours { get; } = "TI_Operating_Hours_Name";

        public string LoValue { get; } = "TI_Lo_Name";

        public string HiValue { get; } = "TI_Hi_Name";
    }
}
