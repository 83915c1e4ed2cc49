/*
 * Turns IODD descriptions into flat catalog rows, one DeviceCatalogEntryViewModel per product
 * entry. All rows from one IODD share vendor, version, family and date data, and each row gets its
 * own product ID and name. One overload builds rows from a cached parser entry, one from a
 * definition DTO, and a private one from raw values. The first two obtain an IoddParser for the
 * given locale, read the localized family once, and look up a localized product name per product.
 * Clone makes a shallow copy, which the raw-value overload uses to stamp rows from a template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;

namespace zennetra.Suite.Libraries.IoddParserLibrary.DataEntries
{
    public class DeviceCatalogEntryViewModel : ICloneable
    {
        /// <summary>
        /// Helper class to hold the product id and product name of a product variant
        /// </summary>
        private class ProductIdProductNameEntry
        {
            public string ProductId { get; private set; }

            public string ProductName { get; private set; }

            public ProductIdProductNameEntry(string productId, string productName)
            {
                ProductId = productId;
                ProductName = productName;
            }
        }

        public DeviceCatalogEntryViewModel()
        {

        }

        /// <summary>
        /// Create a list of DeviceCatalogEntryViewModel objects from the given parameters.
        /// </summary>
        private static List<DeviceCatalogEntryViewModel> CreateCatalogEntryViewModels(
            string vendorId,
            string deviceId,
            List<ProductIdProductNameEntry> products,
            bool isRemovable,
            Nullable<DateTime> releaseDate,
            string vendorName,
            string deviceFamily,
            Version iolinkRevisionCurrent,
            Version ioLinkRevisionUpdate,
            Version ioddVersionCurrent,
            Version ioddVersionUpdate)
        {
            List<DeviceCatalogEntryViewModel> returnList = new List<DeviceCatalogEntryViewModel>();

            // The template holds the values shared by every row, and each row is a clone of it
            // with only the product fields changed.
            DeviceCatalogEntryViewModel tempViewModel = new DeviceCatalogEntryViewModel();
            tempViewModel.VendorId = vendorId;
            tempViewModel.VendorName = vendorName;
            tempViewModel.DeviceId = deviceId;
            tempViewModel.Family = deviceFamily;
            tempViewModel.IolRevision = iolinkRevisionCurrent;
            tempViewModel.IoddVersion = ioddVersionCurrent;
            tempViewModel.IsRemovable = isRemovable;
            // A missing date leaves ReleaseDate null rather than an empty string, and a present
            // date is written as year-month-day.
            tempViewModel.ReleaseDate = releaseDate.HasValue ? releaseDate.Value.ToString("yyyy-MM-dd") : null;
            // update information
            tempViewModel.AvailableVersion = ioddVersionUpdate;
            tempViewModel.AvailableIolRevision = ioLinkRevisionUpdate;

            // An empty products list yields an empty result, and the template itself is never
            // added.
            foreach (ProductIdProductNameEntry product in products)
            {
                // The clone is shallow, so all rows reference the same Version instances while the
                // product strings set below differ per row.
                DeviceCatalogEntryViewModel viewModel = (DeviceCatalogEntryViewModel)tempViewModel.Clone();
                viewModel.ProductId = product.ProductId;
                // A product without a name falls back to its ID, so ProductName is null only when
                // ProductId is null too.
                viewModel.ProductName = product.ProductName ?? product.ProductId;
                returnList.Add(viewModel);
            }
            return returnList;
        }

        /// <summary>
        /// Create a clone of the current DeviceCatalogEntryViewModel object.
        /// </summary>
        /// <returns>The cloned object instance.</returns>
        public object Clone()
        {
            // Reference members such as the Version properties point to the same instances in the
            // copy and the original.
            return MemberwiseClone();
        }

        public string VendorId { get; set; }
        public string VendorName { get; set; }
        public string DeviceId { get; set; }
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string Family { get; set; }
        public Version IoddVersion { get; set; }
        public Version IolRevision { get; set; }
        public string VendorSite { get; set; }
        public string DeviceSite { get; set; }
        public string ReleaseDate { get; set; }
        public Version AvailableVersion { get; set; }
        public Version AvailableIolRevision { get; set; }
        public bool IsRemovable { get; set; }

        internal static IEnumerable<DeviceCatalogEntryViewModel> CreateCatalogEntryViewModels(IoddParserFileCacheEntry iodd, string locale)
        {
            List<DeviceCatalogEntryViewModel> returnList = new List<DeviceCatalogEntryViewModel>();
            // The parser is chosen by the first variant's product ID, so ProductVariants must not
            // be empty.
            IoddParser parser = IoddParser.GetInstance(
                iodd.ProductVariants[0].ProductId,
                iodd.DeviceId,
                iodd.VendorId,
                ServiceIoddParameters.generateCultureInfo(locale)
            );
            // The family is read once from the main IODD file and reused for every variant, while
            // product names are looked up per variant.
            string tempDeviceFamily = parser.getDeviceFamilyLocalized(iodd.IoddMainFile.FileInfo);

            foreach (ProductVariant productVariant in iodd.ProductVariants)
            {
                // Versions, the removable flag and the release date come from the main IODD file,
                // so only ProductId and ProductName vary between the rows.
                returnList.Add(new DeviceCatalogEntryViewModel()
                {
                    VendorId = iodd.VendorId,
                    VendorName = iodd.VendorName,
                    DeviceId = iodd.DeviceId,
                    ProductId = productVariant.ProductId,
                    Family = tempDeviceFamily,
                    ProductName = parser.GetProductNameLocalizedForProductId(productVariant.ProductId),
                    IoddVersion = iodd.IoddMainFile.FileVersion,
                    IolRevision = iodd.IoddMainFile.SpecVersion,
                    IsRemovable = iodd.Removable,
                    ReleaseDate = iodd.IoddMainFile.ReleaseDate.ToString("yyyy-MM-dd"),
                });
            }
            return returnList;
        }

        internal static IEnumerable<DeviceCatalogEntryViewModel> CreateCatalogEntryViewModels(IoddDefinitionInfoDto iodd, string locale)
        {
            List<DeviceCatalogEntryViewModel> returnList = new List<DeviceCatalogEntryViewModel>();
            // The IODD file path is built from the directory and the file name so that the family
            // can be read from that file.
            string tempFilePath = Path.Combine(iodd.IoddDirectory, iodd.IoddFileName);
            // The parser comes from IoddFilesManager and is keyed by the first short-info entry,
            // so DeviceShortInfoList must not be empty.
            IoddParser parser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(
                iodd.DeviceShortInfoList[0].ProductId,
                iodd.DeviceShortInfoList[0].DeviceId,
                iodd.vendorId,
                ServiceIoddParameters.generateCultureInfo(locale)
            );
            string tempDeviceFamily = parser.getDeviceFamilyLocalized(new FileInfo(tempFilePath));

            foreach (IoddDeviceShortInfoDto device in iodd.DeviceShortInfoList)
            {
                // DeviceId is taken from each short-info entry rather than from the IODD as a
                // whole, and removability is decided by RemovableCatalogDevices. IoddVersion is
                // filled from FileVersion, and IolRevision from the DTO's IoddVersion.
                returnList.Add(new DeviceCatalogEntryViewModel()
                {
                    VendorId = iodd.vendorId,
                    VendorName = iodd.vendorName,
                    DeviceId = device.DeviceId,
                    ProductId = device.ProductId,
                    Family = tempDeviceFamily,
                    ProductName = parser.GetProductNameLocalizedForProductId(device.ProductId),
                    IoddVersion = iodd.FileVersion,
                    IolRevision = iodd.IoddVersion,
                    IsRemovable = RemovableCatalogDevices.IsRemoveable(iodd),
                    ReleaseDate = iodd.IoddReleaseDate.ToString("yyyy-MM-dd"),
                });
            }
            return returnList;
        }
    }
}
