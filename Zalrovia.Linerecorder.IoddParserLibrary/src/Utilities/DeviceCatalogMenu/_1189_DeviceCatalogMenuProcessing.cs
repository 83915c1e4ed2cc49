/*
 * Files product names that start with PSD and contain a semicolon one level deeper. They go under
 * the family entry, in a sub-entry named by the text before the first semicolon, so PSD100;A goes
 * to PSD100. Every other product falls back to the base placement.
 */
using System;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
    internal class _1189_DeviceCatalogMenuProcessing : BaseDeviceCatalogMenuProcessing
    {
        public static new void CreateDeviceCatalogMenuEntry(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
            if ((pDevice.ProductName.StartsWith("PSD")) && (pDevice.ProductName.IndexOf(';') > -1))
            {
                var childEntry = getChild(pDevice.DeviceFamily, pManufacturerEntry, pDevice);
                var writePos = pDevice.ProductName.IndexOf(';');
                childEntry = getChild(pDevice.ProductName.Substring(0, writePos), childEntry, pDevice);
                addDeviceToFamily(childEntry, pDevice.VendorId, pDevice.DeviceId, pDevice.ProductId, pDevice.ProductName);
            }
            else
            {
                BaseDeviceCatalogMenuProcessing.CreateDeviceCatalogMenuEntry(pManufacturerEntry, pDevice);
            }
        }
    }
}
