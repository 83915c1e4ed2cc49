/*
 * Support for online updates of device description files. It matches a previewed file to a cached
 * one by vendor and device id, and decides through isBetterThan whether a download is needed. It
 * downloads a URL to disk through the shared proxy, turning failures into specific update
 * exceptions. It also converts an import preview into a definition-info record. The methods do not
 * depend on each other; the only shared state is the logger given to the constructor.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using Microsoft.Extensions.Logging;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.Utilities;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
    internal class UpdateHelperBase
    {
        internal Microsoft.Extensions.Logging.ILogger _logger;

        internal UpdateHelperBase(Microsoft.Extensions.Logging.ILogger logger)
        {
            _logger = logger;
        }

        internal bool IsAppropiate(IoddImportPreview file1, IoddParserFileCacheEntry file2)
        {
            // Only the first sensor info of the preview is compared. An empty sensor list or an
            // empty product-variant list rules out a match.
            if (file1.SensorInfos.Count == 0 || file2.ProductVariants.Count == 0)
                return false;

            // Vendor ID
            if (!file1.SensorInfos[0].VendorId.Equals(file2.VendorId))
                return false;

            // Device ID
            if (!file1.SensorInfos[0].DeviceId.Equals(file2.DeviceId))
                return false;

            return true;
        }

        internal bool IsPackageNecessaryToDownload(IoddImportPreview onlineFile, IoddParserFileCacheEntry installedFile)
        {
            return onlineFile.isBetterThan(installedFile);
        }

        //if headers==null response header wont be checked 
        public FileInfo DownloadFile(string url, string resultFile, bool overwriteLocalFile, NameValueCollection headers = null)
        {
            var fileInfo = new DirectoryInfo(Path.GetDirectoryName(resultFile.ToString()));
            if (!fileInfo.Exists) fileInfo.Create();
            if (overwriteLocalFile == false)
            {
                var file = new FileInfo(resultFile);
                if (file.Exists)
                {
                    return file;
                }
            }

            using (var client = new WebClient())
            {
                client.Proxy = ProxyDownloadHelper.INSTANCE.Proxy;
                if (headers != null)
                {
                    client.Headers.Add(headers);
                }
                try
                {
                    client.DownloadFile(url, resultFile);
                    // The server's Content-Disposition header is read only when request headers
                    // were supplied, and only to log the server-side file name.
                    if (headers != null)
                    {
                        var contentDisposition = new ContentDisposition(client.ResponseHeaders["Content-Disposition"]);
                        _logger.LogDebug("IoddOnlineUpdateHelper server file name=" + contentDisposition.FileName);
                    }
                }
                catch (WebException webEx)
                {
                    _logger.LogError(webEx, "IoddOnlineUpdateHelper error, URL=" + url);
                    // Failures map by cause: connect or DNS failure means no internet, HTTP 404
                    // means not found, and a receive failure means a download failure. Any other
                    // case is offered to the proxy helper.
                    if (webEx.Status == WebExceptionStatus.ConnectFailure
                        || webEx.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        throw new IoddOnlineUpdateNoInternetException();
                    }
                    if (webEx.Response != null
                    && webEx.Response is HttpWebResponse
                    && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new IoddOnlineUpdateIODDNotFoundException();
                    }
                    if (webEx.Status == WebExceptionStatus.ReceiveFailure)
                    {
                        throw new IoddOnlineUpdateIODDDownloadFailureException();
                    }
                    if (ProxyDownloadHelper.INSTANCE.HandleProxyAuthentificationError(webEx, url, _logger))
                    {
                        // When the proxy helper reports that it handled an authentication error,
                        // the whole method runs again. This repeats for as long as the helper
                        // keeps returning true.
                        return DownloadFile(url, resultFile, overwriteLocalFile, headers);
                    }
                    throw new IoddOnlineUpdateIODDDownloadFailureException();
                }
                catch (Exception ex)
                {
                    // Exceptions thrown in the WebException handler above propagate unchanged.
                    // This handler only sees other exception types raised in the try block, and
                    // reports all of them as a download failure.
                    _logger.LogError(ex, "IoddOnlineUpdateHelper error, URL=" + url);
                    throw new IoddOnlineUpdateIODDDownloadFailureException();
                }
            }
            return new FileInfo(resultFile);
        }

        internal IoddDefinitionInfoDto TranslateImportPreviewToDefinition(IoddImportPreview oImport)
        {
            // Copies each sensor info into a short-info entry and takes vendor id and name from
            // the first one. The release date is set only when the preview has one.
            var ioddDefinitionInfoDto = new IoddDefinitionInfoDto();
            ioddDefinitionInfoDto.DeviceFamilyName = oImport.DeviceFamily;
            foreach (var item in oImport.SensorInfos)
            {
                var ioddDeviceShortInfoDto = new IoddDeviceShortInfoDto();
                ioddDeviceShortInfoDto.DeviceId = item.DeviceId;
                ioddDeviceShortInfoDto.ProductId = item.ProductId;
                ioddDeviceShortInfoDto.ProductName = item.ProductName;
                ioddDeviceShortInfoDto.VendorId = item.VendorId;
                ioddDefinitionInfoDto.DeviceShortInfoList.Add(ioddDeviceShortInfoDto);
            }
            ioddDefinitionInfoDto.FileVersion = oImport.FileVersion;
            // FileInfo only parses the path here to split it into file name and directory; the
            // file does not need to exist.
            FileInfo fileInfo = new FileInfo(oImport.Filename);
            ioddDefinitionInfoDto.IoddFileName = fileInfo.Name;
            ioddDefinitionInfoDto.IoddDirectory = fileInfo.DirectoryName;
            if (oImport.ReleaseDate != null)
            {
                ioddDefinitionInfoDto.IoddReleaseDate = (DateTime)oImport.ReleaseDate;
            }
            ioddDefinitionInfoDto.IoddVersion = oImport.IoddSpecVersion;
            if (oImport.SensorInfos != null && oImport.SensorInfos.Count > 0)
            {
                ioddDefinitionInfoDto.vendorId = oImport.SensorInfos.First().VendorId;
                ioddDefinitionInfoDto.vendorName = oImport.SensorInfos.First().VendorName;
            }
            return ioddDefinitionInfoDto;
        }
    }

    
}
