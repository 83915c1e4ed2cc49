/*
 * Downloads the IODD catalogue device by device on a background task. It prepares the zip and
 * extract folders, fetches a reference file listing the devices, and then handles each device in
 * turn: it skips the device when an earlier download still exists, or downloads its zip and hands
 * it to the updater to extract and record. Progress, cancellation and failure reach the UI only
 * through MessagingCenter messages. Cancellation arrives two ways, through the token and through
 * the updater's _isDownloadingCancellationRequested flag, which this code resets to false once it
 * has acted on it. Exceptions never leave DownloadIODDs because the outer catch logs them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrateMex.Classes.IODD;
using DrateMex.Classes.Messages;
using DrateMex.Resources;
using DrateMex.Resources.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.Classes.IODDDownload
{
    public class IODDCatalogueDownloadHelper
    {
        /// <summary>
        /// Shared by all instances, and builds the download URL for each device in the loop.
        /// </summary>
        public static UrlMaker urlMaker = new UrlMaker();

        /// <summary>
        /// Downloads and extracts the IODD files sequentially.
        /// </summary>

        public async Task DownloadIODDs(CancellationToken token, IODDCatalogueUpdater iODDCatalogueUpdater)
        {


            try
            {
                JsonParse parsedFile = new JsonParse();

                List<Content> deviceList = new List<Content>();
                string zipSource = IODDCatalogueUpdater.CreateZipDirectoryForIoddCatalogue();
                string extractPath = IODDCatalogueUpdater.CreateIoddDirectory();
                string zipPath = "";

                iODDCatalogueUpdater.CreateZennetraQuickLookFolder();

                string directory = iODDCatalogueUpdater.DownloadIoddReferenceFileAndGetItsDirectory();

                // A cancel requested while the reference file was being fetched ends the run
                // without a message, and clearing the flag keeps it from cancelling the next run.
                if (iODDCatalogueUpdater._isDownloadingCancellationRequested)
                {
                    iODDCatalogueUpdater._isDownloadingCancellationRequested = false;
                    return;
                }
                if (string.IsNullOrWhiteSpace(directory))
                {
                    MessagingCenter.Send(new ShowMessageAndCloseProgressMessage { message = cmnLocalization.pvrResource.DlgDeviceListFailed }, Constants.MessagingkeyShowMessageAndCloseProgressMessage);
                    return;
                }

                deviceList = iODDCatalogueUpdater.GetZennetraDeviceInfoList(deviceList, directory);
                // An empty device list gets the same failure message as a missing reference file.
                if (deviceList?.Count == 0)
                {
                    MessagingCenter.Send(new ShowMessageAndCloseProgressMessage { message = cmnLocalization.pvrResource.DlgDeviceListFailed }, Constants.MessagingkeyShowMessageAndCloseProgressMessage);
                    return;
                }

                //Set up extract directory
                if (!extractPath.EndsWith("/"))
                {
                    extractPath += Path.DirectorySeparatorChar;
                }

                int totalDevices = deviceList.Count();
                // Each device is worth an equal share of 100, so with 4 devices each step adds 25.
                // The empty-list return above keeps totalDevices from being zero here.
                double progressPercentage = 100.00 / totalDevices;
                int currentDeviceIndex = 0;
                // Set inside the loop when it honours the flag, so the code after the task knows
                // the cancel message was already sent.
                bool stoppedEarly = false;
                await Task.Run(async () =>
               {
                   foreach (Content device in deviceList)
                   {
                       // A cancelled token throws OperationCanceledException out of the task, and
                       // the outer catch only logs it, so no UI message is sent on this path.
                       token.ThrowIfCancellationRequested();

                       currentDeviceIndex = currentDeviceIndex + 1;
                       // if cancellation requested then cancel downloading logic.
                       if (iODDCatalogueUpdater._isDownloadingCancellationRequested)
                       {
                           // The progress reached is stored only when it is ahead of the stored
                           // value.
                           if (iODDCatalogueUpdater.GetLastUpdatedPercentage() < iODDCatalogueUpdater.lpercent)
                           {
                               iODDCatalogueUpdater.StoreLastUpdatedInfo();
                           }
                           ExtensionMethodHelper.WriteCustomLogsToConsole("Downloading cancellation is requested", nameof(DownloadIODDs));


                           stoppedEarly = true;
                           iODDCatalogueUpdater._isDownloadingCancellationRequested = false;

                           MessagingCenter.Send(new IODDCatalogueDownloadCancelMessage(), Constants.MessagingKeyCatalogueDownloadCancel);
                           return;
                       }


                       var ioddDownloadInfo = new IoddSuccessfulDownloadInfo(device.VendorId, device.DeviceId, device.IoLinkRev, device.UploadDate);

                       try
                       {
                           // A device that was downloaded before and is still present is skipped,
                           // but the bar still advances one step for it.
                           if (IoddSuccessfulDownloadHelper.CheckWhetherIoddIsSuccessfullyDownloadedEarlierAndExistsInDevice(ioddDownloadInfo))
                           {
                               ExtensionMethodHelper.WriteCustomLogsToConsole($"Already downloaded for {ioddDownloadInfo.DeviceId}", nameof(DownloadIODDs));

                               iODDCatalogueUpdater.lpercent = iODDCatalogueUpdater.lpercent + progressPercentage;

                               if (iODDCatalogueUpdater._isDownloadingCancellationRequested)
                               {
                                   // Leaving the loop here keeps the flag set, so the check after
                                   // the task sends the cancel message.
                                   return;
                               }
                               iODDCatalogueUpdater.UpdateProgressBar(iODDCatalogueUpdater.lpercent, currentDeviceIndex, totalDevices);
                               continue;
                           }

                           var fileDownloadInfoWithStatus = iODDCatalogueUpdater.DownloaderHelperInstance.DownloadZipFile(urlMaker.GenerateUrl(device), zipSource);

                           // A null or failed download stops the whole run, not just this device.
                           if (fileDownloadInfoWithStatus == null || !fileDownloadInfoWithStatus.IsSuccess)
                           {
                               MessagingCenter.Send(new IODDCatalogueDownloadCancelMessage(), Constants.MessagingKeyCatalogueDownloadCancel);
                               return;
                           }

                           zipPath = fileDownloadInfoWithStatus.FileInfoInstance?.FullName;

                       }
                       catch (Exception e)
                       {
                           e.WriteExceptionToConsole(false, nameof(DownloadIODDs));
                           MessagingCenter.Send(new ShowFailedMessageAndCloseProgressBarMessage(), Constants.MessagingKeyShowFailedMessageAndCloseProgressBarMessage);
                           // Rethrowing ends the loop, and the exception leaves the task and is
                           // logged again by the outer catch.
                           throw;
                       }

                       //Download stage ends

                       //Update download status and show progress bar logic like downloading 5th out of 50th, 63rd out of 63 and etc.
                       if (!iODDCatalogueUpdater._isDownloadingCancellationRequested)
                       {
                           // Extraction and the progress update run only while no cancel is
                           // pending. A cancel set during the download is handled at the top of
                           // the next pass or after the loop.
                           await iODDCatalogueUpdater.UpdateDownloadedIODDInfoAndProgressBar(extractPath, zipPath, ioddDownloadInfo, currentDeviceIndex, totalDevices, progressPercentage, device.DeviceId.ToString(), device.VendorId.ToString()).ConfigureAwait(true);
                       }


                   }
               }).ConfigureAwait(false);

                // The loop already sent the cancel message and cleared the flag.
                if (stoppedEarly)
                {
                    return;
                }

                if (iODDCatalogueUpdater._isDownloadingCancellationRequested)
                {
                    MessagingCenter.Send(new IODDCatalogueDownloadCancelMessage(), Constants.MessagingKeyCatalogueDownloadCancel);
                    return;
                }
                // Reached when the loop ended without a pending cancel.
                MessagingCenter.Send(new IODDDownloadCloseProgressUpdateStatusMessage(), Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage);
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(DownloadIODDs));
            }
        }
    }
}
