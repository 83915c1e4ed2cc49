/*
 * Downloads files from the IODD Finder service and a vendor table with WebClient, adding the API
 * key header and the proxy from ProxyDownloadHelper, and turns network failures into the library's
 * IoddOnlineUpdate exceptions. DownloadDeviceJSONFiles fetches the first driver-list page into a
 * shared temp folder; downloadDeviceJSONFile reads the page count from it, fetches the other pages
 * and loads every JSON file in that folder into the static IoddFinderJsonParser.DeviceListJSON.
 * getRequestedIoddFilesIODDFinder turns the selected updates into IoddIds, has
 * IoddOnlineUpdateHelper download them into a static temp folder, extracts the zips and returns
 * the newer IODDs; Cleanup deletes that folder afterwards.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.Utilities;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.UpdateHelper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
    class IODDFinderDownloadHelper
    {
        /// <summary>
        /// Set in the constructor from IoddServiceFactory, so every instance logs under this
        /// class's category.
        /// </summary>
        ILogger<IODDFinderDownloadHelper> _logger;

        /// <summary>
        /// Folder name under the system temp path; both DownloadDeviceJSONFiles and
        /// downloadDeviceJSONFile resolve it through createFolderinTemp, so they read and write the
        /// same folder.
        /// </summary>
        private const string TEMP_FOLDER = "IoddFinderJSON";

        /// <summary>
        /// Static, so it is shared by all instances: getRequestedIoddFilesIODDFinder overwrites it
        /// on each call and Cleanup deletes whichever folder was stored last.
        /// </summary>
        private static DirectoryInfo randomTemp = null;

        public IODDFinderDownloadHelper()
        {
            _logger = IoddServiceFactory.GetLogger<IODDFinderDownloadHelper>();
        }

        /// <summary>
        /// Downloads url to fileFullName and returns a FileInfo for that path, writing over any
        /// file already there. WebException statuses are checked in order: connect or DNS failure
        /// gives NoInternet, HTTP 404 gives IODDNotFound, receive failure gives DownloadFailure.
        /// Other failures go to the proxy handler, which either retries the whole call recursively
        /// or leads to a logged DownloadFailure. Exceptions thrown inside that handler are not
        /// caught by the sibling catch below.
        /// </summary>
        public FileInfo downloadFile(string url, string fileFullName)
        {
            using (var client = new WebClient())
            {

                try
                {
                    client.Proxy = ProxyDownloadHelper.INSTANCE.Proxy;
                    client.Headers.Add(IODDFinder.IODD_FINDER_REQUEST_HEADER_KEY, IODDFinder.GetIoddFinderApiKey());
                    client.DownloadFile(url, fileFullName);
                }
                catch (WebException exception)
                {
                    if (exception.Status == WebExceptionStatus.ConnectFailure || exception.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        throw new IoddOnlineUpdateNoInternetException();
                    }
                    if (exception.Response != null && exception.Response is HttpWebResponse && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new IoddOnlineUpdateIODDNotFoundException();
                    }
                    if (exception.Status == WebExceptionStatus.ReceiveFailure)
                    {
                        throw new IoddOnlineUpdateIODDDownloadFailureException();
                    }
                    if (ProxyDownloadHelper.INSTANCE.HandleProxyAuthentificationError(exception, url, _logger))
                    {
                        return downloadFile(url, fileFullName);
                    }
                    else
                    {
                        _logger.LogError(exception, "IoddOnlineUpdateHelper error, URL=" + url);
                        throw new IoddOnlineUpdateIODDDownloadFailureException();
                    }
                }
                catch (Exception)
                {
                    // Any other exception from the try block, including file write errors, is
                    // reported as missing internet.
                    throw new IoddOnlineUpdateNoInternetException();
                }


            }
            return new FileInfo(fileFullName);
        }
        /// <summary>
        /// Expects url to be the first driver-list page and fileFullName to be deviceJson_0.json in
        /// the temp folder, because the page count is read from that fixed path, not from
        /// fileFullName. As in downloadFile, a non-web exception becomes NoInternet, and the proxy
        /// retry repeats every page download.
        /// </summary>
        public FileInfo downloadDeviceJSONFile(string url, string fileFullName)
        {

            using (var client = new WebClient())
            {
                try
                {

                    client.Proxy = ProxyDownloadHelper.INSTANCE.Proxy;

                    client.Headers.Add(IODDFinder.IODD_FINDER_REQUEST_HEADER_KEY, IODDFinder.GetIoddFinderApiKey());

                    client.DownloadFile(url, fileFullName);

                    IoddFinderJsonParser jsonParser = new IoddFinderJsonParser();

                    // Clears the list before Capacity is set, so the capacity only reserves room
                    // and holds no stale entries.
                    IoddFinderJsonParser.DeviceListJSON.Clear();
                    
                    string temp = createFolderinTemp(true, TEMP_FOLDER).FullName;

                    string jsonGetDeviceURLInitial = Constants.IoddFinderUrl + "/api/drivers?size=2000&page=0";
                    string path = Path.Combine(temp, "deviceJson_0.json");

                    // Sizes the shared list from the first page's total element count, which saves
                    // reallocation during the AddRange calls below.
                    IoddFinderJsonParser.DeviceListJSON.Capacity = jsonParser.getTotalElements(path);
                    
                    int pages = jsonParser.getPages(path);
                    // Page 0 is already on disk, so only pages minus one more requests are
                    // planned; with pages = 3, count runs 1 and 2.
                    pages = pages - 1;

                    string urlToDownload = string.Empty;
                    List<ioddJsonDownloadInfo> ioddJsonDownload = new List<ioddJsonDownloadInfo> { };
                    int count = 1;
                    for (; pages >= 1; pages--)
                    {
                        ioddJsonDownloadInfo ioddJSONDownloadObj = new ioddJsonDownloadInfo();

                        // The count is appended to the end of the initial URL, which already ends
                        // in "page=0", so count 1 gives "...page=01" and count 2 gives
                        // "...page=02".
                        urlToDownload = jsonGetDeviceURLInitial + count.ToString();
                        path = Path.Combine(temp, "deviceJson_" + count.ToString() + ".json");

                        ioddJSONDownloadObj.url = urlToDownload;
                        ioddJSONDownloadObj.path = path;

                        ioddJsonDownload.Add(ioddJSONDownloadObj);

                        count++;
                    }

                    foreach (ioddJsonDownloadInfo objIODDJSONInfo in ioddJsonDownload)
                    {

                            // Goes through the first downloadFile, so a failure on any page raises
                            // the same exceptions and stops the remaining pages.
                            downloadFile(objIODDJSONInfo.url, objIODDJSONInfo.path);
                      
                    }

                    if (IoddFinderJsonParser.DeviceListJSON.Count > 0)
                    {
                        IoddFinderJsonParser.DeviceListJSON.Clear();
                    }

                    // one thread: the caller (IoddOnlineUpdateHelper) holds the lock on DeviceListJSON while it waits here
                    foreach (string currentFile in Directory.GetFiles(temp))
                    {
                        try
                        {
                            List<Content> jsonArray = jsonParser.readJson(currentFile);

                            // Locking here has no effect when the caller already holds this lock
                            // on the same thread, because Monitor locks can be taken again by the
                            // thread that owns them.
                            lock (IoddFinderJsonParser.DeviceListJSON)
                            {
                                IoddFinderJsonParser.DeviceListJSON.AddRange(jsonArray);
                            }

                            jsonArray.Clear();
                        }
                        catch (Exception) { }
                    }
                }
                catch (WebException exception)
                {
                    if (exception.Status == WebExceptionStatus.ConnectFailure || exception.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        throw new IoddOnlineUpdateNoInternetException();
                    }
                    if (exception.Response != null && exception.Response is HttpWebResponse && ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new IoddOnlineUpdateIODDNotFoundException();
                    }
                    if (exception.Status == WebExceptionStatus.ReceiveFailure)
                    {
                        throw new IoddOnlineUpdateIODDDownloadFailureException();
                    }
                    // Checked before the proxy handler, so any HTTP error other than 404 raises
                    // the proxy authentication exception and does not reach the retry below.
                    if (exception.Status == WebExceptionStatus.ProtocolError)
                    {
                        //proxy authentication error
                        throw new IoddOnlineUpdateProxyAuthenticationException();
                    }
                    if (ProxyDownloadHelper.INSTANCE.HandleProxyAuthentificationError(exception, url, _logger))
                    {
                        return downloadDeviceJSONFile(url, fileFullName);
                    }
                    throw new IoddOnlineUpdateIODDDownloadFailureException();
                }
                catch (Exception)
                {
                    throw new IoddOnlineUpdateNoInternetException();
                }
            }
            
            // Going through Uri.LocalPath turns the path into local form; a relative fileFullName
            // would make the Uri constructor throw.
            return new FileInfo(new Uri(fileFullName).LocalPath);
        }
        /// <summary>
        /// Entry point for the device list: downloads page 0 into the temp folder, loads all pages
        /// into DeviceListJSON through downloadDeviceJSONFile, and returns the folder path.
        /// </summary>
        public static string DownloadDeviceJSONFiles()
        {
            IODDFinderDownloadHelper ioddFinderdownloadHelper = new IODDFinderDownloadHelper();
            string tempDirectory = ioddFinderdownloadHelper.createFolderinTemp(true, TEMP_FOLDER).FullName;
            string jsonGetDeviceURLInitial = Constants.IoddFinderUrl + "/api/drivers?size=2000&page=0";
            string path = Path.Combine(tempDirectory, "deviceJson_0.json");

            ioddFinderdownloadHelper.downloadDeviceJSONFile(jsonGetDeviceURLInitial, path);

            return tempDirectory;

        }

        
        /// <summary>
        /// Only the first entry is checked to decide whether to download; an empty list throws on
        /// ToArray()[0]. If the first entry's directory contains the marker text, the download is
        /// skipped and extraction runs on the new temp folder straight away.
        /// </summary>
        public List<IoddDefinitionInfoDto> getRequestedIoddFilesIODDFinder(List<IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates)
        {
            randomTemp = FileImportHelper.getTemporaryIoddFolder();

             if (selectedIoddDefinitionUpdates.ToArray()[0].UpdateIodd.IoddDirectory == null || (selectedIoddDefinitionUpdates.ToArray()[0].UpdateIodd.IoddDirectory.Contains("zennetraIoddTemp") == false))
            {
                List<IoddId> iodds = new List<IoddId>() { };
                foreach (IoddDefinitionUpdateDto iodd in selectedIoddDefinitionUpdates)
                {
                    // Without a known version, version 1.1 is requested. Only the first
                    // DeviceShortInfoList entry supplies the vendor and device IDs.
                    if (iodd.UpdateIodd.IoddVersion!= null)
                    {
                        IoddId ioddVersionExtract = new IoddId(iodd.UpdateIodd.DeviceShortInfoList[0].VendorId, iodd.UpdateIodd.DeviceShortInfoList[0].DeviceId, iodd.UpdateIodd.IoddVersion);
                        iodds.Add(ioddVersionExtract);
                    }
                    else
                    {
                        IoddId ioddVersionDefault = new IoddId(iodd.UpdateIodd.DeviceShortInfoList[0].VendorId, iodd.UpdateIodd.DeviceShortInfoList[0].DeviceId, new Version(1, 1));
                        iodds.Add(ioddVersionDefault);
                    }
                }

                IoddOnlineUpdateHelper ioddOnlineUpdateHelper = new IoddOnlineUpdateHelper(IoddServiceFactory.GetLogger<IoddOnlineUpdateHelper>());
                try
                {
                    ioddOnlineUpdateHelper.dowloadRequestedFilesIODDFinder(randomTemp, iodds, 1, true);
                    // The zips are extracted into the same folder they were downloaded to, so
                    // extractOnlyNewerIodds sees both the archives and their contents.
                    CompressionHelper.extractZipFiles(randomTemp, randomTemp);

                }
                catch (IoddOnlineUpdateNoInternetException noInternetException)
                {
                    throw noInternetException;
                }
                catch (IoddOnlineUpdateIODDNotFoundException notFoundException)
                {
                    throw notFoundException;
                }
                catch (IoddOnlineUpdateIODDDownloadFailureException downloadException)
                {
                    throw downloadException;
                }
                catch (Exception s)
                {
                    _logger.LogError(s, "ERROR while getting IODD online update files");
                    throw s;
                }
            }

            return FileImportHelper.extractOnlyNewerIodds(randomTemp);
        }
        /// <summary>
        /// Must follow getRequestedIoddFilesIODDFinder: while randomTemp is still null, this throws
        /// NullReferenceException.
        /// </summary>
        public void Cleanup()
        {
            randomTemp.Delete(recursive: true);
        }
        /// <summary>
        /// Static flags written by the IODD Finder overload of downloadFile; this class only sets
        /// or adds to them and never resets them.
        /// </summary>
        public static bool IsNewIODD = false;
        public static List<FileInfo> NewFiles = new List<FileInfo> { };

        //overloaded method for IODD Finder
        public FileInfo downloadFile(string url, string filePath, IODDFinder.IoddId iQuery)
        {
            // This client is never disposed in this method, and the fallback download below reuses
            // it.
            WebClient client = new WebClient();
            client.Proxy = ProxyDownloadHelper.INSTANCE.Proxy;
            string docPath = string.Empty;
            string filename = string.Empty;

            try
            {
                client.Headers.Add(IODDFinder.IODD_FINDER_REQUEST_HEADER_KEY, IODDFinder.GetIoddFinderApiKey());

                bool isCorrect = false;
                try
                {
                    using (Stream fileStream = client.OpenRead(url))
                    {//the download is correct in that case
                        isCorrect = true;

                        fileStream.Close();

                        ContentDisposition cont = new ContentDisposition(client.ResponseHeaders["Content-Disposition"]);
                        filename = cont.FileName;
                    }
                }
                catch (WebException webException)
                {
                    if (ProxyDownloadHelper.INSTANCE.HandleProxyAuthentificationError(webException, url, _logger))
                    {
                        return downloadFile(url, filePath, iQuery);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Issues in Open read URL");
                }
                if (isCorrect)
                {
                    Thread.Sleep(1000);
                    using (Stream fileStream = client.OpenRead(url))
                    {
                        ContentDisposition cont = new ContentDisposition(client.ResponseHeaders["Content-Disposition"]);
                        filename = GetLocalFileName(cont.FileName);
                        docPath = Path.Combine(filePath, filename);

                        // When the header name reduces to empty, docPath is just filePath, so
                        // nothing is downloaded and the timestamp fallback does not run either.
                        if ((filename != null) && (filename.Equals(String.Empty) == false))
                        {
                            if (File.Exists(docPath) == false)
                            {
                                _logger.LogInformation("Downloading file " + filename);
                                client.DownloadFile(url, docPath);
                                IsNewIODD = true;
                                NewFiles.Add(new FileInfo(docPath));
                            }
                        }

                        fileStream.Close();
                    }
                }
            }
            catch (Exception) when (docPath == "")
            {
            }
            if (docPath == "")
            {
                DateTime timestamp = DateTime.Now;
                // Fallback name built from the local time; hour, minute and second are not
                // zero-padded, so 14:05:09 ends in "_14_5_9.zip".
                filename = "_TRICZIP_" + timestamp.ToString("dd_MM_yyyy") + "_" + timestamp.Hour + "_" + timestamp.Minute + "_" + timestamp.Second + ".zip";
                docPath = Path.Combine(filePath, filename);
                client.DownloadFile(url, docPath);
                IsNewIODD = true;
                NewFiles.Add(new FileInfo(docPath));
            }
            return new FileInfo(docPath);
        }
        /// <summary>
        /// Backslashes are turned into slashes before taking the last segment, so "..\\x\\b.zip"
        /// gives "b.zip". A null header, ".", or ".." gives the empty string.
        /// </summary>
        private static string GetLocalFileName(string headerFileName)
        {
            string name = Path.GetFileName((headerFileName ?? string.Empty).Replace('\\', '/'));
            if (name == "." || name == "..")
            {
                return string.Empty;
            }
            return name;
        }
        public DirectoryInfo createFolderinTemp(bool createIfNotExists, string folderName)
        {
            // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
            // path directly under temp.
            DirectoryInfo di = new DirectoryInfo(Path.GetTempPath() + folderName);
            if (di.Exists == false)
            {
                if (createIfNotExists)
                {
                    di.Create();
                }
                else
                {
                    // Callers that pass false must handle null when the folder is missing.
                    return null;
                }
            }
            return di;
        }

        /// <summary>
        /// Saves the vendor table to TRIC_Info/vendorList.xml under temp, overwriting the previous
        /// copy, and uses the same exception mapping as downloadFile.
        /// </summary>
        public FileInfo downloadVendorList()
        {
            string url = Constants.VendorIdTableUrl;
            string path = Path.Combine(this.createFolderinTemp(true, "TRIC_Info").FullName,
                "vendorList.xml");
            return this.downloadFile(url, path);
        }

        /// <summary>
        /// Only builds URLs and downloads nothing; vendor "310" gives "...&amp;vendorId=310".
        /// vendorName is left unset, and the list keeps the input order and any duplicates.
        /// </summary>
        public List<VendorInfo> getDeviceListDownloadURLList(List<string> vendorIDList)
        {
            List<VendorInfo> urlList = new List<VendorInfo>();

            string url = Constants.IoddFinderUrl + "/api/drivers?size=1000000&vendorId=";

            foreach (string vendorID in vendorIDList)
            {
                VendorInfo vInfo = new VendorInfo();
                vInfo.url = url + vendorID;
                vInfo.vendorID = vendorID;
                urlList.Add(vInfo);
            }

            return urlList;
        }
    }

    //class for vendor url, ID and vendorname
    public class VendorInfo
    {
        public string url { get; set; }
        public string vendorID { get; set; }
        public string vendorName { get; set; }
    }

    /// <summary>
    /// Pairs one driver-list page URL with the local file path it is written to;
    /// downloadDeviceJSONFile builds one entry per extra page before downloading any of them.
    /// </summary>
    public class ioddJsonDownloadInfo
    {
        public string url { get; set; }
        public string path { get; set; }

    }
}
