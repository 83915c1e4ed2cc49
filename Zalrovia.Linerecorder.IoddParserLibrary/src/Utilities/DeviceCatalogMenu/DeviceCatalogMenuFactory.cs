/*
 * Picks vendor-specific catalog placement by reflection: it uses a class named
 * _<vendorId>_DeviceCatalogMenuProcessing in this namespace if one exists, and
 * BaseDeviceCatalogMenuProcessing otherwise. A single shared instance is served by getInstance.
 */
using System.Reflection;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
	internal class DeviceCatalogMenuFactory
	{
		private static readonly DeviceCatalogMenuFactory mFactory = new DeviceCatalogMenuFactory();

        private DeviceCatalogMenuFactory()
        {
        }

        public static DeviceCatalogMenuFactory getInstance()
        {
            return mFactory;
        }

        public void getDeviceCatalogMenuProcessing(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
            var vendorId = pDevice.VendorId;

            var nameSpacePostfix = "_" + vendorId + "_DeviceCatalogMenuProcessing";

            // For vendor id 317 this looks up _317_DeviceCatalogMenuProcessing. The lookup is by
            // exact name, so adding a vendor only needs a class with a matching name.
            var type = Assembly.GetExecutingAssembly().GetType("Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu." + nameSpacePostfix);

            if (type == null)
            {
                type = Assembly.GetExecutingAssembly().GetType("Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu.BaseDeviceCatalogMenuProcessing");
            }


            // Without FlattenHierarchy, only statics declared on the type itself are found. Each
            // vendor class must therefore declare its own public static method with this name and
            // signature. Exceptions thrown inside arrive wrapped in TargetInvocationException.
            type.GetMethod("CreateDeviceCatalogMenuEntry", BindingFlags.Static | BindingFlags.Public)
                .Invoke(null, new object[]{pManufacturerEntry,pDevice});
        }
	}
}
