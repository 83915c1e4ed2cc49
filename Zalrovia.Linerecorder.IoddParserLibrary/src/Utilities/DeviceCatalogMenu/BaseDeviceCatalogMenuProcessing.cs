/*
 * Gives the default placement of a device in the catalog tree: the device goes into a family entry
 * under the manufacturer entry. Vendor-specific subclasses reuse getChild and addDeviceToFamily to
 * add deeper levels.
 */
using System;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities.DeviceCatalogMenu
{
    internal class BaseDeviceCatalogMenuProcessing
    {
        public static void CreateDeviceCatalogMenuEntry(DeviceCatalogEntryDto pManufacturerEntry, IoddDeviceInfoDto pDevice)
        {
            addDeviceToFamily(getChild(pDevice.DeviceFamily, pManufacturerEntry, pDevice), pDevice.VendorId, pDevice.DeviceId, pDevice.ProductId, pDevice.ProductName);
        }

        /// <summary>
        /// Finds a sub-entry by exact, case-sensitive title, or creates and appends one, so
        /// repeated calls with the same name share a single entry.
        /// </summary>
        protected static DeviceCatalogEntryDto getChild(String entryName, DeviceCatalogEntryDto parent, IoddDeviceInfoDto device)
        {
            foreach (var child in parent.subEntries)
            {
                if (child.EntryTitle.Equals(entryName))
                    return child;
            }

            var entry = new DeviceCatalogEntryDto();
            entry.EntryTitle = entryName;

            parent.subEntries.Add(entry);

            return entry;
        }

        /// <summary>
        /// Appends without checking for duplicates, so adding the same device twice lists it twice;
        /// the fourth constructor argument is left null.
        /// </summary>
        protected static void addDeviceToFamily(DeviceCatalogEntryDto familyEntry, String vendorId, String deviceId, String productId, String productName)
        {
            var dev = new IoddDeviceShortInfoDto(vendorId, deviceId, productId, null, productName);
            familyEntry.deviceEntries.Add(dev);
        }

        /// <summary>
        /// The new entry is not attached to any parent; the caller must add it to the tree.
        /// </summary>
        protected static DeviceCatalogEntryDto createManufacturerEntry(String titleName)
        {
            var manufacturerEntry = new DeviceCatalogEntryDto();
            manufacturerEntry.EntryTitle = titleName;
            return manufacturerEntry;
        }
    }
}
