/*
 * Holds one system command as its value, text key and translated name. It also defines constants
 * for the system-command parameter: its variable id, index, bit length, data type and two name
 * text ids.
 */
namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{

    public class DeviceSystemCommandDto
    {
        public string Value;
        public string NameKey;
        public string NameTranslated;

        public DeviceSystemCommandDto(string value, string nameKey, string nameTranslated)
        {
            this.Value = value;
            this.NameKey = nameKey;
            this.NameTranslated = nameTranslated;
        }

        public const string PARAM_SYSTEMCOMMAND_ID = "V_SystemCommand";
        public const int PARAM_SYSTEMCOMMAND_INDEX = 0x02;
        public const int PARAM_SYSTEMCOMMAND_BITLENGTH = 8;
        public const string PARAM_SYSTEMCOMMAND_TYPE = "UIntegerT";
        public const string PARAM_SYSTEMCOMMAND_NAME_1_0 = "STD_TI_SystemCommand";
        public const string PARAM_SYSTEMCOMMAND_NAME_1_1 = "STD_TN_SystemCommand";
    }
}
