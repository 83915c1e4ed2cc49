/*
 * A singleton created once at type initialization and handed out by getInstance; it is a separate
 * class from the factory of the same name in the DeviceCatalogMenu namespace.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities
{
	internal class DeviceCatalogMenuFactory
	{
		private static DeviceCatalogMenuFactory mFactory = new DeviceCatalogMenuFactory();

        private DeviceCatalogMenuFactory()
        {
        }

        public static DeviceCatalogMenuFactory getInstance()
        {
            return mFactory;
        }

        public void getDeviceCatalogMenuProcessing(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
        }
	}
}
