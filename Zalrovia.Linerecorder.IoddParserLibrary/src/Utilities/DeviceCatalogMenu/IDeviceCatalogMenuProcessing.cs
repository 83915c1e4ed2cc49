/*
 * Declares one operation that takes a manufacturer catalog entry and one device's info to create
 * that device's catalog menu entry.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
    interface IDeviceCatalogMenuProcessing
    {
        void CreateDeviceCatalogMenuEntry(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice);
    }
}
