namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    // Metadata for an IODD file.
    internal class IoddMetaData
    {
        // VendorID of the device.
        private string mVendorId;

        // DeviceID of the device.
        private string mDeviceId;

        // Constructor for IoddMetaData.
        public IoddMetaData(string pVendorId, string pDeviceId)
        {
            mVendorId = pVendorId;
            mDeviceId = pDeviceId;
        }

        // Get the VendorID of the device.
        public string getVendorId()
        {
            return mVendorId;
        }

        // Get the DeviceID of the device.
        public string getDeviceId()
        {
            return mDeviceId;
        }
    }
}
