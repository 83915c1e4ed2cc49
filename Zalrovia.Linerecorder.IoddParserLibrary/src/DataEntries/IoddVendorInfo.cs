namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class IoddVendorInfo
    {
        public string vendorID { get; set; }

        public string vendorName { get; set; }
    }
}
