/*
 * Files each device directly under the manufacturer, with no family level. The entry is named by
 * the first three characters of the product name, product id or device id, whichever is first
 * non-empty.
 */
using System;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
    internal class _310_DeviceCatalogMenuProcessing : BaseDeviceCatalogMenuProcessing
    {
        public static new void CreateDeviceCatalogMenuEntry(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
            string entryName = pDevice.DeviceFamily;

            //Neue Strategie: wie bei allen anderen Herstellern den ProductName verwenden wenn vorhanden.
            entryName = pDevice.ProductName;

            if (String.IsNullOrEmpty(entryName))
            {
                entryName = pDevice.ProductId;
            }

            // If all three are null or empty, entryName stays so, and getChild still looks up or
            // creates an entry under that name.
            if (String.IsNullOrEmpty(entryName))
            {
                entryName = pDevice.DeviceId;
            }

            // Names shorter than three characters are kept whole: ABC123 becomes ABC, while AB
            // stays AB.
            if (!String.IsNullOrEmpty(entryName))
            {
                var substring = entryName.ToArray();
                if (entryName.Length >= 3)
                    entryName = substring[0].ToString() + substring[1].ToString() + substring[2].ToString();
            }

            addDeviceToFamily(getChild(entryName, pManufacturerEntry, pDevice), pDevice.VendorId, pDevice.DeviceId, pDevice.ProductId, pDevice.ProductName);
        }
    }
}
