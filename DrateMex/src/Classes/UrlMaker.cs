/*
 * Builds an archive query URL from an entry's vendor id, device id and IO-Link revision. Example:
 * vendor 5, device 10, rev "1.1" appends "vendorId=5&deviceId=10&ioLinkRev=1.1" to the prefix,
 * with no URL encoding.
 */
using System;
using static System.Environment;

namespace DrateMex.Classes
{
    public class UrlMaker
    {
        private static string urlPrefix => Constants.IoddFinderUrl + "/api/ioddarchive?";

        public string GenerateUrl(Content device)
        {
            return (urlPrefix + string.Format("vendorId={0}&deviceId={1}&ioLinkRev={2}", device.VendorId, device.DeviceId, device.IoLinkRev));
        }
    }
}
