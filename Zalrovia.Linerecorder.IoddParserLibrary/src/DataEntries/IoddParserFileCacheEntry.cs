using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// One installed IODD: vendor/device, its main file and its product variants.
    /// </summary>
    public class IoddParserFileCacheEntry
    {
        public string VendorId { get; set; }

        public string DeviceId { get; set; }

        public string VendorName { get; set; }

        public bool Removable { get; set; }

        public IoddFileInfo IoddMainFile { get; set; }

        public List<ProductVariant> ProductVariants { get; set; } = new List<ProductVariant>();

        public IoddParserFileCacheEntry(string vendorId, string deviceId)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
        }
    }
}
