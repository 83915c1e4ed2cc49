/*
 * Holds a vendor id and a dictionary keyed by int, created empty so callers can add entries
 * without a null check.
 */
using System.Collections.Generic;
namespace DrateMex.Classes
{
    internal class IoddVendorInfo
    {
        public int VendorId { get; set; }
        public Dictionary<int, string> DeviceInfo { get; set; } = new Dictionary<int, string>();

        public IoddVendorInfo()
        {

        }
    }
}
