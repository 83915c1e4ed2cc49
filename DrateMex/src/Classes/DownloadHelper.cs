/*
 * Downloads from the IODDfinder service (Constants.IoddFinderUrl) for the IODD catalogue and the
 * IODD import: a vendor's device list as JSON into the app's device-JSON folder, and IODD zip
 * files into a given folder. CancelCurrentDownload stops the download in progress, which then
 * reports no success.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using DrateMex.Classes.IODDDownload;

namespace DrateMex.Classes
{
    public class DownloadHelper
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        private static CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public static void CancelCurrentDownload()
        {
            var cancelled = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());
            cancelled.Cancel();
        }

        /// <summary>
        /// Creates the IODD folder the downloads are extracted to; empty when it cannot be created.
        /// </summary>
        public string CreateIoddDownloadDirectory()
        {
            try
            {
                return IODDCatalogueUpdater.CreateIoddDirectory();
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole();
                return string.Empty;
            }
        }

        public VendorInfo GetDeviceDownloadURL(string vendorId)
        {
            return new VendorInfo
            {
                VendorID = vendorId,
                Url = Constants.IoddFinderUrl + "/api/drivers?size=1000000&vendorId=" + vendorId
            };
        }

        /// <summary>
        /// Replaces the device-JSON folder's content with the vendor's device list and returns the
        /// folder, or an empty string when the list could not be downloaded.
        /// </summary>
        public string DownloadJsonFilesPerVendor(VendorInfo vendorInfo)
        {
            string directory = App.zennetraDeviceJSONPath;
            var response = Get(vendorInfo.Url);
            if (response == null)
            {
                return string.Empty;
            }

            Directory.CreateDirectory(directory);
            foreach (string file in Directory.GetFiles(directory))
            {
                File.Delete(file);
            }

            File.WriteAllBytes(Path.Combine(directory, "vendor_" + vendorInfo.VendorID + ".json"), response.Value.content);
            return directory;
        }

        /// <summary>
        /// Saves the zip under the name the server gives it, or a time-stamped one.
        /// </summary>
        public FileDownloadInfoWithStatus DownloadZipFile(string url, string folderPath)
        {
            var response = Get(url);
            if (response == null)
            {
                return new FileDownloadInfoWithStatus(false, null);
            }

            string fileName = Path.GetFileName(response.Value.fileName ?? string.Empty);
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                fileName = "IODD_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".zip";
            }

            Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, fileName);
            File.WriteAllBytes(filePath, response.Value.content);
            return new FileDownloadInfoWithStatus(true, new FileInfo(filePath));
        }

        /// <summary>
        /// The body and the file name the server gives; null when the server answers with an error
        /// or the download is cancelled.
        /// </summary>
        private static (byte[] content, string fileName)? Get(string url)
        {
            var token = _cancellationTokenSource.Token;
            try
            {
                using var response = _httpClient.GetAsync(url, token).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    $"{url} answered {(int)response.StatusCode}".WriteCustomLogsToConsole();
                    return null;
                }

                byte[] content = response.Content.ReadAsByteArrayAsync(token).GetAwaiter().GetResult();
                string fileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
                return (content, fileName);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }
    }
}
