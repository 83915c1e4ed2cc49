/*
 * Plain classes matching a JSON document whose root holds a content list of entries with vendor,
 * device, revision and upload date.
 */
using System.Collections.Generic;

namespace DrateMex.Classes
{
    public class Content
    {
        public int DeviceId { get; set; }
        public int VendorId { get; set; }
        public string IoLinkRev { get; set; }
        public long UploadDate { get; set; }
    }

    public class RootObject
    {
        public List<Content> content { get; set; }
    }
}
