/*
 * The identification of the adapter that made a recording, as the CSV header lists it under
 * "Plug Parameters".
 */
namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class PLUG_PARAMETERS
    {
        public string PlugName = "";
        public string SerialNumber = "";
        public string Firmware_Revision = "";
        public string Hardware_Revision = "";
        public string VendorName = "";
        public string VendorText = "";
        public string ProductName = "";
        public string ProductText = "";
    }
}
