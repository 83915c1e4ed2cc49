/*
 * Record of one downloaded IODD, serialized to JSON by the download helper. The four-argument
 * constructor sets vendor, device, revision and upload date, and ProductId, FileName and
 * DownloadDate keep their defaults until assigned.
 */
using System;
namespace DrateMex.Classes
{
	public class IoddSuccessfulDownloadInfo
	{
		public IoddSuccessfulDownloadInfo()
        {

        }

		public IoddSuccessfulDownloadInfo(int vendorId, int deviceId, string ioLinkRevision, long uploadDate)
		{
			VendorId = vendorId;
			DeviceId = deviceId;
			IoLinkRevision = ioLinkRevision;
			UploadDate = uploadDate;
		}

		public int DeviceId { get; set; }
		public int VendorId { get; set; }
		public string ProductId { get; set; }
		public string IoLinkRevision { get; set; }
		public string FileName { get; set; }
		public long UploadDate { get; set; }
		public DateTime DownloadDate { get; set; }
	}
}
