/*
 * Fetches the IODD of one device from the IODDfinder archive, as the IODD import page does for a
 * typed-in device: the zip goes to the app's zip folder, its IODD XML is extracted into the
 * catalogue folder and the download is recorded. DownloadIODDFromInternet first asks the user,
 * when told to, with the given text.
 */
using System;
using System.Threading.Tasks;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Services;
using Zalrovia.Linerecorder.IoddParserLibrary;

namespace DrateMex.Classes
{
    public class DownloadIODD
    {
        private readonly DownloadHelper _downloadHelper = new DownloadHelper();
        private readonly UrlMaker _urlMaker = new UrlMaker();

        public async Task<bool> DownloadIODDFromInternet(string confirmationText, int deviceId, int vendorId, bool askUser)
        {
            if (askUser)
            {
                var dialog = new zennetraDialogObject(string.Empty, confirmationText, cmnLocalization.pvrResource.CmnDlgYes, cmnLocalization.pvrResource.CmnDlgNo);
                await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog));
                await dialog.WaitForUserInput();
                if (!dialog.PosResult)
                {
                    return false;
                }
            }
            return await ImportIoddOnline(deviceId, vendorId);
        }

        public async Task<bool> ImportIoddOnline(int deviceId, int vendorId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_downloadHelper.CreateIoddDownloadDirectory()))
                {
                    return false;
                }

                var content = new Content { DeviceId = deviceId, VendorId = vendorId, IoLinkRev = "1.1" };
                FileDownloadInfoWithStatus downloadInfo = _downloadHelper.DownloadZipFile(_urlMaker.GenerateUrl(content), App.zipLocationPath);
                if (downloadInfo == null || !downloadInfo.IsSuccess)
                {
                    return false;
                }

                string ioddName = FileProcessingHelper.ExtractIODDFromZipFile(downloadInfo.FileInfoInstance?.FullName, deviceId.ToString(), vendorId.ToString());
                if (string.IsNullOrEmpty(ioddName))
                {
                    return false;
                }

                await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(new IoddSuccessfulDownloadInfo(vendorId, deviceId, content.IoLinkRev, content.UploadDate)
                {
                    FileName = ioddName.Replace("-de.xml", ".xml"),
                    DownloadDate = DateTime.Now
                });
                IoddServiceFactory.GetInstance().GetIoddServiceFiles().SetIoddFolder(Util.GetIODDFolderPath(vendorId.ToString(), deviceId.ToString(), false));
                return true;
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, nameof(ImportIoddOnline));
                return false;
            }
        }
    }
}
