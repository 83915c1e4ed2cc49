/*
 * Plain property bag of an IODD's service data: vendor URL, spec and file version, family,
 * description, vendor name and product name.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {
    public class IoddDeviceServiceInformation {

        public string VendorUrl { get; set; }

        public Version IoddSpecVersion { get; set; }

        public Version IoddFileVersion { get; set; }

        public string DeviceFamily { get; set; }

        public string DeviceDescription { get; set; }

        public string VendorName { get; set; }

        public string ProductName { get; set; }

    }
}
