/*
 * The identification read from the IO-Link device of one recorded port, as the CSV header lists
 * it under "Device parameters".
 */
namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class DEVICE_PARAMETERS
    {
        public string SerialNumber = "";
        public string Hardware_Revision = "";
        public string Firmware_Revision = "";
        public string Application_Specific_Tag = "";
        public string Function_Tag = "";
        public string Location_Tag = "";
    }
}
