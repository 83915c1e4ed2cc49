/*
 * Identifies a device by vendor, device and product id, plus descriptive fields and revisions.
 * isDeviceCompatible decides a match on the ids, with an optional memory plug exception.
 * isSameDevice adds exact checks on serial number, hardware revision and firmware revision.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{

    /// <summary>
    /// Definiert einen Datensatz, welche Geräteinformationen anhand der Geräte-ID beinhaltet
    /// </summary>
    public class IoddDeviceInfoDto
    {
        #region Public Members

        // Keys release
        public string VendorId { get; set; }

        public string DeviceId { get; set; }

        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string VendorName { get; set; }

        // Additional values if needed in the future release
        // based on 'deviceIdentitySelect'
        public string Description { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareRevision { get; set; }

        public string HardwareRevision { get; set; }

        /// <summary>
        /// internal identifier
        /// </summary>
        public string Identifier { get; set; }

        public string DeviceFamily { get; set; }

        #endregion

        /// <summary>
        /// ProductName and all descriptive fields stay null.
        /// </summary>
        public IoddDeviceInfoDto (string vendor, string device, string productId)
        {
            this.VendorId = vendor;
            this.DeviceId = device;
            this.ProductId = productId;
        }

        public IoddDeviceInfoDto ( string vendor, string device, string productId, string productName )
            : this ( vendor, device, productId )
        {
            this.ProductName = productName;
        }

        public IoddDeviceInfoDto ()
        { }

        public bool isDeviceCompatible ( string vendorId, string deviceId, string productId, bool isDeviceZennetraMemoryPlugAllowedAsCompatibleDevice )
        {
            if (isDeviceZennetraMemoryPlugAllowedAsCompatibleDevice)
            {
                // When the flag is set, a memory plug matches any instance, whatever this object's
                // own ids are.
                if (MemoryPlug.IsMemoryPlug ( vendorId, deviceId, productId ))
                {
                    return true;
                }
            }

            // Vendor and device ids must match by ordinal, case-sensitive comparison, and this
            // instance's VendorId and DeviceId must be non-null.
            if (this.VendorId.Equals ( vendorId ) && this.DeviceId.Equals ( deviceId ))
            {
                // Product ids match only if both are set and equal, or both are null. For example,
                // this ("1","2",null) against ("1","2","X") gives false, and an empty string does
                // not count as null.
                if ((this.ProductId != null && productId != null && this.ProductId.Equals ( productId )) || (productId == null && this.ProductId == null))
                {
                    return true;
                }
            }

            return false;
        }

        public bool isDeviceCompatible ( IoddDeviceInfoDto compareDevice )
        {
            // Passes false, so the memory plug exception never applies through this overload.
            return isDeviceCompatible ( compareDevice.VendorId, compareDevice.DeviceId, compareDevice.ProductId, false );
        }

        /// <summary>
        /// filters by serial nr, firmware rev,..., and isDeviceCompatible
        /// </summary>
        /// <param name="anotherDevice"></param>
        /// <returns></returns>
        public bool isSameDevice ( IoddDeviceInfoDto anotherDevice )
        {
            // The ids are checked first, then the three optional strings, each with compareString.
            if (!this.isDeviceCompatible ( anotherDevice.VendorId, anotherDevice.DeviceId, anotherDevice.ProductId, false ))
            {
                return false;
            }
            if (!this.compareString ( this.SerialNumber, anotherDevice.SerialNumber ))
            {
                return false;
            }
            if (!this.compareString ( this.HardwareRevision, anotherDevice.HardwareRevision ))
            {
                return false;
            }
            if (!this.compareString ( this.FirmwareRevision, anotherDevice.FirmwareRevision ))
            {
                return false;
            }

            return true;
        }

        private bool compareString ( string element1, string element2 )
        {
            // Two nulls or two equal strings pass, while exactly one null fails. For example,
            // serial "A" against null gives false, and null against null gives true.
            if ((element1 != null && element2 != null && !element1.Equals ( element2 )) ||
                (element1 != null && element2 == null) ||
                (element1 == null && element2 != null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// VendorId and DeviceId should be set (device is valid)
        /// </summary>
        /// <returns>returns true, if device is valid</returns>
        public bool ContainsNecessaryIds ()
        {
            // Unlike compareString, an empty string is treated like null here.
            return (!string.IsNullOrEmpty ( this.VendorId ) && !string.IsNullOrEmpty ( this.DeviceId ));
        }

        /// <summary>
        /// If ProductId is set
        /// </summary>
        /// <returns>returns true, if device has ProductId</returns>
        public bool HasProductId ()
        {
            // An empty ProductId counts as absent.
            return (!string.IsNullOrEmpty ( ProductId ));
        }
    }
}
