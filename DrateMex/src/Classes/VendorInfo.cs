/*
 * Plain holder of a vendor's URL, id and name as strings.
 */
namespace DrateMex.Classes
{
    public class VendorInfo
    {
        public string Url { get; set; }

        public string VendorID { get; set; }

        public string VendorName { get; set; }
    }
}
