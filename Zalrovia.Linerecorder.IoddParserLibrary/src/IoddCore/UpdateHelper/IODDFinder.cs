/*
 * Downloads IODD archives from an online finder service and remembers where each one was
 * extracted. processIoddQuery is the entry point: it skips queries whose recorded file still
 * exists, validates the ids, builds the archive URL with UrlMaker, and has the download helper
 * fetch the archive into the given source folder. It then stores the resulting path in a static
 * map shared by every instance. IoddId serves as both the query and the map key, so its equality
 * decides what counts as a duplicate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper
{
    internal class IODDFinder
    {
        public class IoddArchiveDownloadException : Exception
        {
            public IoddArchiveDownloadException() {}

            public IoddArchiveDownloadException(string message) : base(message) {}

            public IoddArchiveDownloadException(string message, Exception inner) : base(message, inner) {}

            protected IoddArchiveDownloadException(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) : base(info ,context) {}
        }
        public class UrlMaker
        {
            private static string urlPrefix => Constants.IoddFinderUrl + "/api/ioddarchive?";
            public string GenerateUrl(IoddId ientry1)
            {
                // Example: vendor "5", device "7" and revision 1.1 give the prefix followed by
                // vendorId=5&deviceId=7&ioLinkRev=1.1; values are inserted without URL encoding.
                return urlPrefix + string.Format("vendorId={0}&deviceId={1}&ioLinkRev={2}",ientry1.VendorId,ientry1.DeviceId,ientry1.IoLinkRev);
            }
        }

        public class IoddId : IComparable
        {
            public string DeviceId { get; private set; }
            public Version IoLinkRev { get; private set; }
            public string VendorId { get; private set; }
            public Version FileVersion { get; private set; }
            public string IoddFinderId { get; private set; }
            public string VendorName { get; private set; }
            public List<string> ProductIdList { get; private set; }
            public List<string> ProductNameList { get; private set; }
            public DateTime ReleaseDate { get; private set; }

            public IoddId(string vendorId, string deviceId, Version ioLinkRev, Version fileVersion)
            {
                VendorId = vendorId;
                DeviceId = deviceId;
                IoLinkRev = ioLinkRev;
                FileVersion = fileVersion;
            }

            public IoddId(string vendorId, string vendorName, string deviceId, Version ioLinkRev, Version fileVersion,
                string ioddFinderId,string releaseDate) {
                VendorId = vendorId;
                DeviceId = deviceId;
                IoLinkRev = ioLinkRev;
                FileVersion = fileVersion;

                IoddFinderId = ioddFinderId;

                VendorName = vendorName;
                // releaseDate is read as milliseconds since the Unix epoch; a non-numeric string
                // throws FormatException from Convert.ToInt64.
                ReleaseDate = (new DateTime(1970, 1, 1)).AddMilliseconds(Convert.ToInt64(releaseDate));
                ProductIdList = new List<string>();
                ProductNameList = new List<string>();


            }

            /// <summary>
            /// Takes the device id from the first short-info entry, so that list must not be empty.
            /// </summary>
            public IoddId(IoddDefinitionInfoDto definitionUpdate)
                : this(definitionUpdate.vendorId, definitionUpdate.DeviceShortInfoList[0].DeviceId, definitionUpdate.IoddVersion,definitionUpdate.FileVersion)
            {
                
            }

            /// <summary>
            /// Orders by IoLinkRev first and compares FileVersion only when the revisions are
            /// equal; Version's != compares values, not references.
            /// </summary>
            public int CompareTo(object obj)
            {
                IoddId other = obj as IoddId;
                if (other.IoLinkRev != this.IoLinkRev) {
                    return this.IoLinkRev.CompareTo(other.IoLinkRev);
                }
                return this.FileVersion.CompareTo(other.FileVersion);
            }

            public bool isDevice(string vendorId, string deviceId) {
                return VendorId.Equals(vendorId) && DeviceId.Equals(deviceId);
            }

            /// <summary>
            /// Identity uses only vendor, device, revision and file version, so the finder id,
            /// names and release date do not affect map lookups.
            /// </summary>
            public override bool Equals(object obj)
            {
                IoddId other = obj as IoddId;
                return other != null && object.Equals(VendorId, other.VendorId) && object.Equals(DeviceId, other.DeviceId)
                    && object.Equals(IoLinkRev, other.IoLinkRev) && object.Equals(FileVersion, other.FileVersion);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 17;
                    hash = hash * 31 + (VendorId != null ? VendorId.GetHashCode() : 0);
                    hash = hash * 31 + (DeviceId != null ? DeviceId.GetHashCode() : 0);
                    hash = hash * 31 + (IoLinkRev != null ? IoLinkRev.GetHashCode() : 0);
                    hash = hash * 31 + (FileVersion != null ? FileVersion.GetHashCode() : 0);
                    return hash;
                }
            }

        }

        public static string IODD_FINDER_REQUEST_HEADER_KEY = "X-API-KEY";
        private static string IODD_FINDER_REQUEST_HEADER_VALUE = "YOUR_API_KEY_HERE";

        public static Dictionary<IoddId, string> ioddQueryMap = new Dictionary<IoddId, string>();

        private UrlMaker urlmaker = new UrlMaker();

        private IODDFinderDownloadHelper dh = new IODDFinderDownloadHelper();



        /// <summary>
        /// Returns false for a duplicate or when any step throws, and true otherwise, including
        /// when the extracted path carries the error marker and nothing is stored.
        /// </summary>
        public bool processIoddQuery(IoddId iquery, string zipSource)
        {
            if (!IsIoddQueryDuplicate(iquery))
            {
                try
                {
                    var ioddXmlPath = DownloadNExtractToIoddXmlPath(iquery, zipSource);
                    if (!ioddXmlPath.Contains("Error_in_FileName--")) // downloaded file is not our zip
                    {
                        // Adds the key first so that the following indexer assignment also
                        // replaces a path recorded by an earlier query for an equal IoddId.
                        if (!ioddQueryMap.ContainsKey(iquery))
                        {
                            ioddQueryMap.Add(iquery, "");
                        }
                        ioddQueryMap[iquery] = ioddXmlPath;
                    }
                }
                catch (Exception) { return false; }

                return true;
            }

            return false;
        }


        private string DownloadNExtractToIoddXmlPath(IoddId iquery1, string zipSource)
        {
            // The ids are parsed as integers and the revision as a number: "0" or a revision below
            // 1 is rejected here, while non-numeric text makes Convert throw FormatException; in
            // both cases processIoddQuery returns false.
            if (Convert.ToInt32(iquery1.DeviceId) < 1
                || Convert.ToInt32(iquery1.VendorId) < 1
                || Convert.ToDouble(iquery1.IoLinkRev.ToString()) < 1)
            {

                throw new IoddArchiveDownloadException("Download Failure: Invalid URL");
            }

            string url = urlmaker.GenerateUrl(iquery1);
            var downloadedFile = dh.downloadFile(url, zipSource, iquery1);

            return downloadedFile.FullName;
        }

        public bool IsIoddQueryDuplicate(IoddId ioddQuery){
            // A recorded query counts as a duplicate only while its file is still on disk, so
            // deleting the file allows a new download.
            if (ioddQueryMap.ContainsKey(ioddQuery) && File.Exists(ioddQueryMap[ioddQuery])){
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the configured finder key when it is non-empty and a built-in default otherwise;
        /// the configuration is read twice per call.
        /// </summary>
        public static string GetIoddFinderApiKey() {
            if (string.IsNullOrEmpty(IoddServiceFactory.GetConfiguration().IoddFinderKey))
            {
                return IODD_FINDER_REQUEST_HEADER_VALUE;
            }
            return IoddServiceFactory.GetConfiguration().IoddFinderKey;
        }
    }
}
