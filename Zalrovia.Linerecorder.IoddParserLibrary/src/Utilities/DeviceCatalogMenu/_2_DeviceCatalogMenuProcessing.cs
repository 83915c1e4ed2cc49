/*
 * Groups product names starting with 836P under the family entry by their first eight characters;
 * all other products use the base placement.
 */
using System;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
    internal class _2_DeviceCatalogMenuProcessing : BaseDeviceCatalogMenuProcessing
    {
        public static new void CreateDeviceCatalogMenuEntry(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
            if (pDevice.ProductName.StartsWith("836P"))
            {
                var childEntry = getChild(pDevice.DeviceFamily, pManufacturerEntry, pDevice);
                // Math.Min keeps shorter names whole: 836P-1234567 becomes 836P-123, while 836P12
                // stays 836P12.
                childEntry = getChild(pDevice.ProductName.Substring(0, Math.Min(8, pDevice.ProductName.Length)), childEntry, pDevice);
                addDeviceToFamily(childEntry, pDevice.VendorId, pDevice.DeviceId, pDevice.ProductId, pDevice.ProductName);
                return;
            }

            BaseDeviceCatalogMenuProcessing.CreateDeviceCatalogMenuEntry(pManufacturerEntry, pDevice);
        }
    }
}
