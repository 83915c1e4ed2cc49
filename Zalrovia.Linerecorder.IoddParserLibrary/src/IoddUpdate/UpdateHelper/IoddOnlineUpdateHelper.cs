/*
 * Finds out which IODD description packages from the IODDFinder online catalogue should be
 * offered, and downloads and installs them. GetOnlineIoddQueryList refreshes the shared JSON
 * device list when it is stale or empty, and groups its rows into one record per IODD file. It
 * then drops IO-Link 1.0 records that have a 1.1 counterpart and keeps only the newest file
 * version for each vendor and device. The result goes into a static dictionary shared by all
 * instances, which GetUpdatesIODDFinder overwrites on every call and GetFullIoddFinderIoddList
 * reuses. Download URLs come from UrlMaker, and failed downloads get one retry pass.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
    internal class IoddOnlineUpdateHelper : UpdateHelperBase
    {
        private const string LOCALE_DEFAULT = "en";
        //Dictionary containing downloaded ioddfinder list
        private static Dictionary<string, IODDFinder.IoddId> ioddIDOnlineList;

        /* CONSTRUCTOR */

        /// <summary>
        /// Constructor.
        /// </summary>
        public IoddOnlineUpdateHelper(ILogger logger) : base(logger)
        {
            // Sets TLS 1.2 on the process-wide ServicePointManager setting, so the change also
            // applies to connections made outside this class.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }


        /* PUBLIC AND INTERNAL METHODS */

        /// <summary>
        /// Gets all updates available, according to IODDFinder.
        /// </summary>
        /// <param name="vendorIdArray">Array of vendor IDs you want to update</param>
        /// <param name="installedDefinitions">Currently installed IODD list (used for checking)</param>
        /// <returns>List of applicable available updates</returns>
        internal List<IoddDefinitionUpdateDto> GetUpdatesIODDFinder(string[] vendorIdArray, List<IoddParserFileCacheEntry> installedDefinitions, IoddFinderMode mode)
        {
            // The array is copied into a list because GetOnlineUpdatesAvailableList appends
            // installed vendor IDs to it in Mixed mode; the caller's array stays unchanged.
            List<string> preferredVendorList = new List<string>(vendorIdArray);
            // Reloads the shared catalogue on every call. This throws
            // IoddOnlineUpdateNoInternetException when no device data can be obtained.
            ioddIDOnlineList = GetOnlineIoddQueryList(mode);
            List<IoddDefinitionUpdateDto> result = new List<IoddDefinitionUpdateDto>();
            List<IoddDefinitionInfoDto> updateList = GetOnlineUpdatesAvailableList(ioddIDOnlineList, preferredVendorList, installedDefinitions, mode);


            foreach (IoddDefinitionInfoDto item in updateList)
            {
                // The installed counterpart is looked up by the first device entry only.
                // PrepareImportPreviewList gives every sensor info of one preview the same
                // DeviceId.
                IoddDefinitionInfoDto installedDefinition = IoddFilesManager.GetInstance().GetInstalledIoddDefinition(item.vendorId, item.DeviceShortInfoList[0].DeviceId);
                IoddDefinitionUpdateDto definition = new IoddDefinitionUpdateDto { InstalledIodd = installedDefinition, UpdateIodd = item };
                result.Add(definition);
            }

            return result;
        }

        /// <summary>
        /// Downloads the IODDFinder vendor list to a file, parses it and returns the vendors sorted
        /// by vendor name.
        /// </summary>
        public List<IoddVendorInfo> GetVendorList()
        {
            IODDFinderDownloadHelper helper = new IODDFinderDownloadHelper();
            FileInfo fileInfo = helper.downloadVendorList();
            XMLParser parser = new XMLParser();
            return parser.getVendorList(fileInfo.FullName).OrderBy(x => x.vendorName).ToList();
        }

        /// <summary>
        /// Turns each catalogue record whose VendorId exactly matches a preferred vendor into an
        /// import preview. The download URL serves as its Filename, with one device info per
        /// product ID. If any exception occurs, it is logged and the previews built so far are
        /// returned, so the result can be partial.
        /// </summary>
        private List<IoddImportPreview> PrepareImportPreviewList(Dictionary<string, IODDFinder.IoddId> ioddIDOnlineList, List<string> preferredVendorList)
        {
            List<IoddImportPreview> importPreviewList = new List<IoddImportPreview>();
            UrlMaker maker = new UrlMaker();
            try
            {

                foreach (IODDFinder.IoddId item in ioddIDOnlineList.Values)
                {
                    bool hersteller = false;
                    foreach (string vendorId in preferredVendorList)
                    {
                        if (vendorId == item.VendorId)
                        {
                            hersteller = true;
                        }
                    }
                    if (hersteller)
                    {
                        // The variable named version holds the vendor ID; that value is what gets
                        // passed first to IoddDeviceInfoDto.
                        string version = item.VendorId;
                        string versionString = item.FileVersion.ToString();
                        IoddImportPreview importPreview = new IoddImportPreview(item.IoLinkRev, item.FileVersion);
                        importPreview.Filename = maker.GenerateUrl(item);
                        importPreview.DeviceFamily = "NA";
                        importPreview.SensorInfos = new List<IoddDeviceInfoDto>();
                        int indx = 0;
                        foreach (String pid in item.ProductIdList)
                        {
                            string name = pid;
                            // Names are paired with IDs by index only when both lists have the
                            // same length. For IDs [A, B] and names [x], the sensors are named A
                            // and B.
                            if (item.ProductIdList.Count == item.ProductNameList.Count)
                            {
                                name = item.ProductNameList[indx];
                            }
                            IoddDeviceInfoDto sensorInfo = new IoddDeviceInfoDto(version, item.DeviceId, pid, name);
                            sensorInfo.DeviceFamily = "NA";
                            sensorInfo.VendorName = item.VendorName;
                            importPreview.SensorInfos.Add(sensorInfo);
                            indx++;
                        }

                        importPreview.ReleaseDate = item.ReleaseDate;
                        importPreviewList.Add(importPreview);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "IoddOnlineUpdateHelper_ParsingUpdateIndex");
                return importPreviewList;
            }

            return importPreviewList;
        }

        /// <summary>
        /// Chooses which previews become update candidates. With no installed definitions, every
        /// preview for the preferred vendors qualifies. Otherwise, a preview that matches an
        /// installed entry qualifies only if IsPackageNecessaryToDownload approves it. A preview
        /// that matches nothing qualifies outside Mixed mode, but in Mixed mode only when it
        /// carries the single brand-label vendor.
        /// </summary>
        private List<IoddDefinitionInfoDto> GetOnlineUpdatesAvailableList(Dictionary<string, IODDFinder.IoddId> ioddIDOnlineList,
            List<string> preferredVendorList,
            List<IoddParserFileCacheEntry> installedDefinitions,
            IoddFinderMode mode)
        {
            List<IoddDefinitionInfoDto> onlineIODDs = new List<IoddDefinitionInfoDto>();
            string brandlabelVendor = null;
            List<IoddImportPreview> allOnlineUpdateAvailables;
            // The brand-label vendor is taken before the Mixed-mode loop below extends the list.
            // For example, with ["310"] as input, brandlabelVendor is "310" even after installed
            // vendors are appended.
            if ((preferredVendorList.Count == 1))
            {
                brandlabelVendor = preferredVendorList[0];
            }

            // In Mixed mode, the vendors of installed definitions are added so their updates are
            // considered as well. Contains keeps each vendor in the list only once.
            if ((mode == IoddFinderMode.Mixed) && (installedDefinitions != null))
            {
                foreach (IoddParserFileCacheEntry item in installedDefinitions)
                {
                    if (!preferredVendorList.Contains(item.VendorId))
                    {
                        preferredVendorList.Add(item.VendorId);
                    }
                }
            }
            allOnlineUpdateAvailables = PrepareImportPreviewList(ioddIDOnlineList, preferredVendorList);
            if ((installedDefinitions == null) || (installedDefinitions.Count <= 0))
            {
                foreach (IoddImportPreview preview in allOnlineUpdateAvailables)
                {
                    onlineIODDs.Add(TranslateImportPreviewToDefinition(preview));
                }
            }
            else
            {
                foreach (IoddImportPreview preview in allOnlineUpdateAvailables)
                {
                    bool match_online_installed = false;
                    foreach (IoddParserFileCacheEntry ioddEntry in installedDefinitions)
                    {
                        if (IsAppropiate(preview, ioddEntry))
                        {
                            match_online_installed = true;
                            if (IsPackageNecessaryToDownload(preview, ioddEntry))
                            {
                                onlineIODDs.Add(TranslateImportPreviewToDefinition(preview));
                                // Stops after the first approving installed entry, so a preview
                                // matching several installed definitions is added only once.
                                break;
                            }
                        }
                    }
                    // The preview does not correspond to anything installed, so it is a new device
                    // rather than an update.
                    if (!match_online_installed)
                    {
                        // check if branding mode
                        if (mode == IoddFinderMode.Mixed)
                        {
                            if (brandlabelVendor == null)
                            {
                                continue;
                            }
                            // In Mixed mode, a new device is offered only if at least one of its
                            // sensor infos reports the brand-label vendor; all other new devices
                            // are skipped.
                            if (!preview.SensorInfos.Any((IoddDeviceInfoDto v) => v.VendorId.Equals(brandlabelVendor)))
                            {
                                continue;
                            }
                        }
                        onlineIODDs.Add(TranslateImportPreviewToDefinition(preview));
                    }
                }
            }

            return onlineIODDs;
        }

        /// <summary>
        /// Returns all updates available, according to IODDFinder.
        /// </summary>
        /// <returns></returns>
        public List<IoddDefinitionInfoDto> GetFullIoddFinderIoddList()
        {
            // Loads the catalogue in Mixed mode only when no earlier call has filled the shared
            // field. Otherwise it reuses the last loaded list, which may have been built in
            // another mode.
            if (ioddIDOnlineList == null)
            {
                ioddIDOnlineList = GetOnlineIoddQueryList(IoddFinderMode.Mixed);
            }

            List<IoddDefinitionInfoDto> items = new List<IoddDefinitionInfoDto>();
            foreach (KeyValuePair<string, IODDFinder.IoddId> entry in ioddIDOnlineList)
            {
                IODDFinder.IoddId ioddIdEntry = entry.Value;
                DateTime releaseDate = ioddIdEntry.ReleaseDate;
                IoddDefinitionInfoDto ioddeEntry = new IoddDefinitionInfoDto("", "", ioddIdEntry.IoLinkRev, releaseDate, ioddIdEntry.VendorId, ioddIdEntry.VendorName, ioddIdEntry.FileVersion, "");
                // Both product lists are appended together in GetOnlineIoddQueryList, so index i
                // refers to the same product in each.
                for (int i = 0; i < ioddIdEntry.ProductIdList.ToArray().Length; i++)
                {
                    ioddeEntry.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto(ioddIdEntry.VendorId, ioddIdEntry.DeviceId, ioddIdEntry.ProductIdList.ToArray()[i], "", ioddIdEntry.ProductNameList.ToArray()[i]));
                }
                items.Add(ioddeEntry);
            }
            return items;
        }

        /// <summary>
        /// Builds the filtered catalogue from IoddFinderJsonParser.DeviceListJSON and downloads
        /// that list first when needed.
        /// </summary>
        private Dictionary<string, IODDFinder.IoddId> GetOnlineIoddQueryList(IoddFinderMode mode)
        {
            // Locking on the shared JSON list makes the staleness check and the download run for
            // one thread at a time.
            lock (IoddFinderJsonParser.DeviceListJSON)
            {
                DateTime jsonUpdateTime = IODDFinderUpdateManager.getIODDFinderUpdateManager().getIODDFinderJSONUpdateTime();
                // The list is refreshed when it is empty, or in Mixed mode when the last update is
                // over a day old. For example, 30 hours gives 1.25 days, which triggers a refresh.
                // The timestamp is set before the download, so a failed Mixed-mode download is not
                // retried within a day unless the list is empty.
                if (((mode == IoddFinderMode.Mixed) && ((DateTime.Now - jsonUpdateTime).TotalDays > 1)) || (IoddFinderJsonParser.DeviceListJSON.Count <= 0))
                {
                    IODDFinderUpdateManager.getIODDFinderUpdateManager().setIODDFinderJSONUpdateTime(DateTime.Now);
                    IODDFinderDownloadHelper.DownloadDeviceJSONFiles();
                }
            }

            // An empty list after the possible download is reported as missing internet access.
            if (IoddFinderJsonParser.DeviceListJSON.Count == 0)
            {
                throw new IoddOnlineUpdateNoInternetException();
            }

            Dictionary<string, IODDFinder.IoddId> idList = new Dictionary<string, IODDFinder.IoddId>();
            foreach (Content jsonIoddEntry in IoddFinderJsonParser.DeviceListJSON)
            {
                if (jsonIoddEntry != null)
                {
                    // Rows that share vendor, device, IO-Link revision, version and IODD ID
                    // describe one IODD file, so they merge into one record whose product lists
                    // grow.
                    String key = jsonIoddEntry.vendorId.ToString() + "_" + jsonIoddEntry.deviceId.ToString() + "_" + jsonIoddEntry.ioLinkRev + "_" + jsonIoddEntry.versionString + "_" + jsonIoddEntry.ioddId.ToString();

                    if (idList.ContainsKey(key))
                    {
                        idList.TryGetValue(key, out IODDFinder.IoddId value);
                        value.ProductIdList.Add(jsonIoddEntry.productId);
                        value.ProductNameList.Add(jsonIoddEntry.productName);
                    }
                    else
                    {
                        // Version.Parse needs at least major and minor and throws on anything
                        // else, for example "1". That exception leaves this method.
                        System.Version ioLinkRev = Version.Parse(RemovePrependedVFromVersionString(jsonIoddEntry.ioLinkRev));
                        System.Version versionString = Version.Parse(RemovePrependedVFromVersionString(jsonIoddEntry.versionString));
                        IODDFinder.IoddId ioddIdEntry = new IODDFinder.IoddId(jsonIoddEntry.vendorId.ToString(), jsonIoddEntry.vendorName, jsonIoddEntry.deviceId.ToString(), ioLinkRev, versionString, jsonIoddEntry.ioddId.ToString(), jsonIoddEntry.uploadDate.ToString());
                        ioddIdEntry.ProductIdList.Add(jsonIoddEntry.productId);
                        ioddIdEntry.ProductNameList.Add(jsonIoddEntry.productName);
                        idList.Add(key, ioddIdEntry);

                    }
                }
            }

            //Prevent 1.0 values if exist a 1.1 value only filter
            foreach (KeyValuePair<String, IODDFinder.IoddId> ioddId1_0 in idList.Where(x => x.Value.IoLinkRev.ToString() == IoddParser.IODD_VERSION_1_0.ToString()).ToList())
            {
                // Vendor and device are taken from the first two key fields. ToList above copies
                // the matches, so removing from idList inside this loop is allowed.
                String key = ioddId1_0.Key;
                String vendorID = key.Split('_')[0].ToString();
                String deviceID = key.Split('_')[1].ToString();
                // FirstOrDefault on KeyValuePair yields a default pair whose Value is null, so a
                // non-null Value means a 1.1 record exists for the same vendor and device.
                if (idList.Where(x => x.Value.IoLinkRev.ToString() == IoddParser.IODD_VERSION_1_1.ToString() && x.Value.VendorId.ToString() == vendorID && x.Value.DeviceId.ToString() == deviceID).FirstOrDefault().Value != null)
                {
                    IODDFinder.IoddId before = idList[ioddId1_0.Key.ToString()];
                    if (idList.ContainsKey(key))
                    {
                        idList.Remove(key);
                    }
                }
            }

            //Prevent same values with newer version. Take the newest
            Dictionary<string, IODDFinder.IoddId> ioddIDOnlineListfiltered = new Dictionary<string, IODDFinder.IoddId>();
            // Reduces the catalogue to one record per vendor and device. Despite their names, key
            // holds the vendor ID and vendorID holds the device ID. The highest FileVersion wins,
            // so with 1.0.2 and 1.1 present, 1.1 is kept. On equal versions the first record
            // enumerated stays.
            foreach (KeyValuePair<string, IODDFinder.IoddId> ioddIdEntry in idList)
            {
                string key = ioddIdEntry.Key.Split('_')[0].ToString();
                string vendorID = ioddIdEntry.Key.Split('_')[1].ToString();
                string newKey = key + "_" + vendorID;

                ioddIDOnlineListfiltered.TryGetValue(newKey, out IODDFinder.IoddId value);
                // TryGetValue leaves value null when the vendor/device pair has not been seen yet.
                if (value == null)
                {
                    ioddIDOnlineListfiltered.Add(newKey, ioddIdEntry.Value);
                }
                else
                {
                    if (value.FileVersion.CompareTo(ioddIdEntry.Value.FileVersion) < 0)
                    {
                        ioddIDOnlineListfiltered.Remove(newKey);
                        ioddIDOnlineListfiltered.Add(newKey, ioddIdEntry.Value);
                    }
                }
            }

            return ioddIDOnlineListfiltered;
        }



        /// <summary>
        /// The count is appended to the zip file name so each download in a batch gets its own
        /// file. The IODDFinder API key goes in as a request header.
        /// </summary>
        private FileInfo downloadFileIODDFinder(DirectoryInfo tempDir, String url, int count, bool overwriteLocalFile)
        {
            string targetFile = Path.Combine(tempDir.FullName, "IODDs_IoddFinder_LRS4" + count + ".zip");

            System.Collections.Specialized.NameValueCollection header = new System.Collections.Specialized.NameValueCollection();
            header.Add(IODDFinder.IODD_FINDER_REQUEST_HEADER_KEY, IODDFinder.GetIoddFinderApiKey());

            return DownloadFile(url, targetFile, overwriteLocalFile, header);
        }

        /// <summary>
        /// Downloads all requested IODD files from IODDFinder and installs them to the local pool.
        /// Parameter "selectedIoddDefinitionUpdates" specifies, which IODD files shall be updated with which downloaded file.
        /// </summary>
        /// <param name="selectedIoddDefinitionUpdates">Specifies, which IODD files to download from IODDFinder and to which IODD files to apply these downloaded files</param>
        public static List<IoddDefinitionUpdateDto> InstallIoddFilesWithFinder(List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates)
        {
            if ((selectedIoddDefinitionUpdates == null) || (selectedIoddDefinitionUpdates.Count == 0))
            {
                return new List<IoddDefinitionUpdateDto>();
            }

            IoddFilesManager ioddFilesMgr = IoddFilesManager.GetInstance();

            IODDFinderDownloadHelper helper = new IODDFinderDownloadHelper();
            List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates_install = new List<IoddDefinitionUpdateDto>();
            try
            {
                List<IoddDefinitionInfoDto> selectedIoddsInfo = helper.getRequestedIoddFilesIODDFinder(selectedIoddDefinitionUpdates);
                List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdatesNetwork = new List<IoddDefinitionUpdateDto>();
                foreach (IoddDefinitionInfoDto infoDto in selectedIoddsInfo)
                {
                    IoddDefinitionUpdateDto definition = new IoddDefinitionUpdateDto();
                    definition.UpdateIodd = infoDto;
                    // Entries without device info get no installed counterpart, and
                    // SwapIoddVersions receives null for them.
                    definition.InstalledIodd = infoDto.DeviceShortInfoList.Count > 0 ? ioddFilesMgr.GetInstalledIoddDefinition(infoDto.vendorId, infoDto.DeviceShortInfoList[0].DeviceId) : null;
                    selectedIoddDefinitionUpdatesNetwork.Add(definition);
                }

                foreach (IoddDefinitionUpdateDto item in selectedIoddDefinitionUpdatesNetwork)
                {
                    List<IoddDefinitionInfoDto> infos = ioddFilesMgr.SwapIoddVersions(item.InstalledIodd, item.UpdateIodd);
                    if (infos.Count > 0)
                    {
                        // Only the first definition returned by the swap is reported, as the newly
                        // installed IODD; swaps returning nothing are left out.
                        selectedIoddDefinitionUpdates_install.Add(new IoddDefinitionUpdateDto { InstalledIodd = infos[0] });
                    }
                }
            }
            finally
            {
                helper.Cleanup();
            }

            return selectedIoddDefinitionUpdates_install;
        }
        /// <summary>
        /// Looks up an external text by language and ID with an XPath query on the catalogue index
        /// file. When the lookup gives null or an empty string, the text ID itself is returned.
        /// </summary>
        private string translateText(FileInfo file, string textId, string locale)
        {
            GenericXmlParser parser = new GenericXmlParser(file);
            string result = parser.GetFirstAttribute("/none:IoddUpdateCatalogIndex/none:ExternalTextCollection/none:Language[@lang='" + locale + "']/none:Text[@id='" + textId + "']/@value");
            if (!String.IsNullOrEmpty(result))
            {
                return result;
            }
            else
            {
                return textId;
            }
        }
        /// <summary>
        /// Downloads each requested file under its own count-suffixed name, overwriting local
        /// files. A not-found response lowers the item's IoLinkRev to 1.0, which changes the
        /// caller's object, and tries once more. With allowRetry set, download failures are
        /// collected and retried in one further pass with allowRetry false. In that pass every
        /// failure is thrown.
        /// </summary>
        public void dowloadRequestedFilesIODDFinder(DirectoryInfo tempDir, List<IoddId> requestedFiles, int fileCount, bool allowRetry)
        {
            List<IoddId> failedFiles = new List<IoddId>();
            foreach (IoddId item in requestedFiles)
            {
                UrlMaker maker = new UrlMaker();
                string url = maker.GenerateUrl(item);
                bool alreadyLowered = false;

                try
                {
                    downloadFileIODDFinder(tempDir, url, fileCount, true);
                }
                catch (IoddOnlineUpdateIODDNotFoundException)
                {
                    if (!alreadyLowered)
                    {
                        alreadyLowered = true;
                        item.IoLinkRev = new Version("1.0");
                        url = maker.GenerateUrl(item);
                        try
                        {
                            downloadFileIODDFinder(tempDir, url, fileCount, true);
                        }
                        catch (IoddOnlineUpdateIODDDownloadFailureException) when (allowRetry)
                        {
                            failedFiles.Add(item);
                        }
                    }
                    else
                    {
                        throw new IoddOnlineUpdateIODDNotFoundException();
                    }
                }
                catch (IoddOnlineUpdateIODDDownloadFailureException ex)
                {
                    if (allowRetry)
                    {
                        failedFiles.Add(item);
                    }
                    else
                    {
                        throw ex;
                    }
                }
                // Counting continues across the retry pass, so retried files do not reuse names
                // from the first pass.
                fileCount++;
            }
            if (allowRetry && failedFiles.Count > 0)
            {
                dowloadRequestedFilesIODDFinder(tempDir, failedFiles, fileCount, false);
            }
        }

        /// <summary>
        /// Replaces every V or v with a space and trims, so "V1.1" becomes "1.1" before it is
        /// parsed as a Version.
        /// </summary>
        private string RemovePrependedVFromVersionString(string input)
        {
            return input.Replace('V', ' ').Replace('v', ' ').Trim();
        }
    }
    /// <summary>
    /// Builds IODDFinder archive download URLs. For vendor 310, device 1234 and revision 1.1, the
    /// result ends in "/api/ioddarchive?vendorId=310&amp;deviceId=1234&amp;ioLinkRev=1.1". Both
    /// overloads use the same format for the two IoddId types.
    /// </summary>
    public class UrlMaker
    {
        /// <summary>
        /// As an expression-bodied property, the prefix is rebuilt from Constants.IoddFinderUrl on
        /// every access.
        /// </summary>
        static String urlPrefix => Constants.IoddFinderUrl + "/api/ioddarchive?";
        public string GenerateUrl(IoddId ientry1)
        {
            String url = urlPrefix
                + String.Format("vendorId={0}&deviceId={1}&ioLinkRev={2}", ientry1.VendorId, ientry1.DeviceId, ientry1.IoLinkRev);

            return url;
        }
        internal string GenerateUrl(Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper.IODDFinder.IoddId ientry1)
        {
            String url = urlPrefix
                + String.Format("vendorId={0}&deviceId={1}&ioLinkRev={2}", ientry1.VendorId, ientry1.DeviceId, ientry1.IoLinkRev);

            return url;
        }
    }
    /// <summary>
    /// Identifies one file to download by vendor, device and IO-Link revision. IoLinkRev has a
    /// public setter so the downloader can lower it to 1.0 for a retry.
    /// </summary>
    public class IoddId
    {
        public string DeviceId
        {
            get;
            private set;
        }

        public Version IoLinkRev
        {
            get; set;
        }

        public string VendorId
        {
            get;
            private set;
        }

        public Version FileVersion
        {
            get;
            private set;
        }

        public IoddId(string vendorId, string deviceId, Version ioLinkRev)
        {
            this.VendorId = vendorId;
            this.DeviceId = deviceId;
            this.IoLinkRev = ioLinkRev;
        }
    }
}
