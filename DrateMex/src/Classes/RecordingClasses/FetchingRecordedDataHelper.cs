/*
 * Reads a recording stored on the connected device through PlugCommandApi, rebuilds its bytes from
 * a framed sector stream, has BtPlugFileParser write them as CSV, zips the result with two bundled
 * files and offers to share the zip. DownloadAndDecompressRecordedData asks for the stored-data
 * info and DecodeStoredDataInfo writes status, size, sector count and header into the static
 * BtPlugFileParser.StoredDataInfoInstance. CheckIfRecordIsAvailable and CheckIfIoddIsPresent then
 * decide whether GetStoredDataAfterReceivingInfo may read each sector. Every sector goes through
 * GetStoredData into the byte-wise decoder DecodeSniffedPageData, which appends verified page
 * bytes to _sniffedStorage. All state is static, including the decoder fields, the parser, the
 * dialogs and cancellationTokenSource, so every instance of the class shares one download.
 * ProcessMultiFile sends an already received byte array through the same decoder and save path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DrateMex.Classes.BTPlug;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Models;
using DrateMex.Pages;
using Plugin.CrossLogger;
using PlugCommandApi;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ProcessValueParser = DrateMex.Classes.BTPlug.ProcessValueParser;

namespace DrateMex.Classes.RecordingClasses
{
    // Inside the namespace, so that it wins over the DrateMex.Classes.Localization namespace.
    using Localization = DrateMex.Resources.Localization;

    /// <summary>
    /// Holds no instance state; all fields are static, so two instances share the same parser,
    /// decoder state and dialogs.
    /// </summary>
    public class FetchingRecordedDataHelper
    {
        /// <summary>
        /// Replaced on every download or ProcessMultiFile call; its progress event is moved to the
        /// new instance each time.
        /// </summary>
        private static BtPlugFileParser _btPlugFileParser;
        private static zennetraPopupProgressPage _progressDialog;
        /// <summary>
        /// Non-null while the wait popup is on screen, which keeps ShowWaitCursor from pushing a
        /// second one.
        /// </summary>
        private static zennetraPopupWaitPage _wait;
        /// <summary>
        /// Holds the high byte of a two-byte big-endian value until the decoder receives the low
        /// byte.
        /// </summary>
        private static byte _tempData;
        /// <summary>
        /// Sum of progressPerSector over the sectors read so far, in percent.
        /// </summary>
        private static double _loadPercent;
        /// <summary>
        /// Created anew by ShowProgressDialog and cancelled by the progress dialog's button; the
        /// sector loop and CreateAndSaveCSV both read it.
        /// </summary>
        public static CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// used to download recorded data
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task DownloadAndDecompressRecordedData(CancellationToken token)
        {
            try
            {
                // Shown before the blocking info command so the user sees activity while the
                // thread pool waits for the reply.
                await ShowWaitCursor().ConfigureAwait(true);

                // Detaching from the previous parser stops it from still driving the progress
                // dialog after it has been replaced.
                if (_btPlugFileParser != null)
                {
                    _btPlugFileParser.LoadingFileProgressChanged -= LoadingFileProgressChanged;
                }

                _btPlugFileParser = new BtPlugFileParser();
                _btPlugFileParser.LoadingFileProgressChanged += LoadingFileProgressChanged;

                // SendCommand returns its response directly, so it runs on the thread pool to keep
                // the calling thread free.
                await Task.Run(() =>
               {
                   CommandResponseEventArgs responseEventArgs = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.GetStoredDataInfo, 0);
                   // A missing response or content gives null, nothing is decoded, and
                   // StoredDataInfoInstance keeps whatever status it already had.
                   string jsonStoredDataInfoReceived = responseEventArgs?.Content?.ToString();

                   if (string.IsNullOrWhiteSpace(jsonStoredDataInfoReceived) == false)
                   {
                       // ********** Decode Stored Data Info ******************
                       DecodeStoredDataInfo(jsonStoredDataInfoReceived);
                   }
               }).ConfigureAwait(true);

                // Hidden before CheckIfRecordIsAvailable may show a dialog, because HideWaitCursor
                // pops every popup, and a dialog pushed earlier would also be removed.
                await HideWaitCursor().ConfigureAwait(true);

                await CheckIfRecordIsAvailable(token).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Keeps the wait popup from staying on screen when the info request or decoding
                // throws.
                await HideWaitCursor().ConfigureAwait(true);
                ex.WriteExceptionToConsole(false, "DownloadAndDecompressRecordedData");
            }
        }

        /// <summary>
        /// Checks if data is there on the device
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task CheckIfRecordIsAvailable(CancellationToken token)
        {
            try
            {
                // The read continues only when the status is neither NoDataAvailable nor
                // RecIsRunning; either of those shows a message and ends the flow.
                if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.NoDataAvailable)
                {
                    await ShowMessageDialog(Localization.cmnLocalization.pvrResource.DlgNoFileAvailable).ConfigureAwait(true);
                    return;
                }
                if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.RecIsRunning)
                {
                    await ShowMessageDialog(Localization.cmnLocalization.pvrResource.TxtRecordingInProgress).ConfigureAwait(true);
                    return;
                }
                await CheckIfIoddIsPresent(token).ConfigureAwait(true);

            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "CheckIfRecordIsAvailable");
            }
        }

        #region Private Methods

        /// <summary>
        /// Decode StoredDataInfo
        /// </summary>
        /// <param name="jsonResponse"></param>
        public CommandResponseEventArgs DecodeStoredDataInfo(string jsonResponse)
        {
            try
            {
                // The command content arrives as a string and Util.ToByteArray turns it into the
                // raw reply bytes.
                byte[] response = Util.ToByteArray(jsonResponse);

                // The first byte of the reply is the recording status; the size and sector fields
                // below are read only when it says data is available.
                BtPlugFileParser.StoredDataInfoInstance.Status = (PlugRecordingParametersEnum)Convert.ToInt32(response[0]);

                if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.DataIsAvailable)
                {
                    // Bytes 1 to 4 form the total data size, big-endian; for example 00 01 02 03
                    // gives 0x00010203, which is 66051 bytes.
                    BtPlugFileParser.StoredDataInfoInstance.DataSize = ((uint)response[1] << 24) + ((uint)response[2] << 16) + ((uint)response[3] << 8) + response[4];
                    // Bytes 5 and 6 form the sector count, big-endian; for example 0x01 and 0x2C
                    // give 300 sectors.
                    BtPlugFileParser.StoredDataInfoInstance.SectorCount = ((ushort)((response[5] << 8) + response[6]));
                    // The whole reply, leading seven bytes included, goes to the parser field, so
                    // _btPlugFileParser must already exist, as DownloadAndDecompressRecordedData
                    // ensures.
                    _btPlugFileParser.DecompressHeader(response);
                }

                // Returns the parsed header wrapped as a value object;
                // DownloadAndDecompressRecordedData ignores this result and relies on the static
                // fields.
                return new CommandResponseEventArgs { Content = BtPlugFileParser.HeaderData, ContentType = PlugCommandApi.Enums.EventContentType.ValueObject };
            }

            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "DecodeStoredDataInfo");
            }

            // Reached after any exception, for example a reply shorter than seven bytes while the
            // status says data is available.
            return null;
        }

        private async Task CheckIfIoddIsPresent(CancellationToken token)
        {
            try
            {
                // The parser receives the localized confirmation text; only a true answer starts
                // the sector read.
                if (await _btPlugFileParser.CheckIfIoddIsPresent(Localization.cmnLocalization.pvrResource.DlgRecordedDataIODDConfirm))
                {
                    await GetStoredDataAfterReceivingInfo(token);
                }
                else
                {
                    // The no-file message appears only when both the vendor and device IDs are
                    // non-positive; otherwise the method ends without showing anything.
                    if (ProcessValueParser.ProcessValueParser.VendorIDInDecimal <= 0 && ProcessValueParser.ProcessValueParser.DeviceIDInDecimal <= 0)
                        await ShowMessageDialog(Localization.cmnLocalization.pvrResource.DlgNoFileAvailable);
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "CheckIfIoddIsPresent");
            }
        }
        #endregion

        # region Reading Data
        /// <summary>
        /// GetStoredDataAfterReceivingInfo
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task GetStoredDataAfterReceivingInfo(CancellationToken token)
        {
            ushort sectorCount;
            DateTime startReadTime;
            try
            {
                sectorCount = BtPlugFileParser.StoredDataInfoInstance.SectorCount;

                ExtensionMethodHelper.WriteCustomLogsToConsole($"Sector count is {sectorCount}", "GetStoredDataAfterReceivingInfo");

                // Requiring at least one sector also keeps the division below from dividing by
                // zero.
                if (BtPlugFileParser.StoredDataInfoInstance.Status == PlugRecordingParametersEnum.DataIsAvailable && sectorCount > 0)
                {
                    // Clears bytes and decoder state left by an earlier download so they are not
                    // put in front of this one.
                    ResetSniffedStorage();
                    progressPerSector = 0;
                    // With 300 sectors each sector adds 0.333 percent, so _loadPercent reaches
                    // about 100 after the last one.
                    progressPerSector = 100d / sectorCount;
                    _loadPercent = 0;
                    startReadTime = DateTime.Now;

                    // The whole read, save and share sequence runs on the thread pool; popups are
                    // marshalled to the main thread below.
                    await Task.Run(async () =>
                    {
                        // Must run before the loop, because it creates the cancellationTokenSource
                        // that the loop checks.
                        await ShowProgressDialog().ConfigureAwait(true);

                        for (ushort i = 0; i < sectorCount; i++)
                        {
                            // Cancellation is checked once per sector, so a cancel takes effect
                            // only after the current sector has been read.
                            if (cancellationTokenSource.IsCancellationRequested)
                                break;

                            // Blocks until the sector's response has been received and fed into
                            // the decoder.
                            GetStoredData(i);

                            ExtensionMethodHelper.WriteCustomLogsToConsole($"Current Sector - {i}", "GetStoredDataAfterReceivingInfo");
                            ExtensionMethodHelper.WriteCustomLogsToConsole($"SniffedStorage string length - {_sniffedStorage.Length}", "GetStoredDataAfterReceivingInfo");


                            _loadPercent = _loadPercent + progressPerSector;
                            await SetProgress();
                        }

                        // After a cancel no CSV, zip or database entry is created.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            await HideProgressDialog().ConfigureAwait(true);
                            return;
                        }

                        ExtensionMethodHelper.WriteCustomLogsToConsole("All sectors read", "GetStoredDataAfterReceivingInfo");

                        BtPlugFileParser.StoredDataInfoInstance.ReadTime = DateTime.Now.Subtract(startReadTime);
                        // _sniffedStorage holds the accepted page bytes as hex text; this turns
                        // them back into raw bytes for the parser.
                        byte[] arrRaw = Util.ToByteArray(_sniffedStorage);
                        string fileName = await GetCSVFileName();

                        // Returns false when no CSV could be created, and only the progress dialog
                        // is then closed.
                        if (_btPlugFileParser.CreateAndSaveCSV(arrRaw, true, fileName, cancellationTokenSource.Token, null))
                        {
                            // FilePath names the CSV written for the first port, for example
                            // fileName "Plug_A" with port 2 gives
                            // RecordedDataPath/Plug_A_port_2.csv.
                            FileDetails File = new FileDetails
                            {
                                CreatedDate = DateTime.Now,
                                DataSizeInBytes = 0,
                                DisplayPlugName = BtPlugFileParser.HeaderData.PlugParameters.PlugName,
                                IsSelected = false,
                                Name = fileName,
                                FilePath = Path.Combine(App.DirectoryService.RecordedDataPath(), fileName + "_port_" + BtPlugFileParser.HeaderData.ports[0].port) + ".csv"
                            };

                            // Zips that CSV into RecordedDataPath under fileName plus ".zip", the
                            // path whose size is read next.
                            await SaveAdaptorFileCsvToDownloads(File).ConfigureAwait(true);
                            long Sizeofthefile = ExtensionMethodHelper.GetSizeOfTheFile(Path.Combine(App.DirectoryService.RecordedDataPath(), fileName) + ".zip");

                            // The database entry carries the zip's size and no FilePath, so a
                            // later share rebuilds the path from Name.
                            File = new FileDetails
                            {
                                CreatedDate = DateTime.Now,
                                DataSizeInBytes = Sizeofthefile,
                                DisplayPlugName = BtPlugFileParser.HeaderData.PlugParameters.PlugName,
                                IsSelected = false,
                                Name = fileName
                            };
                            App.Database.AddFileData(File);

                            await HideProgressDialog().ConfigureAwait(true);


                            zennetraDialogObject dialog = new zennetraDialogObject
                            {
                                Title = Localization.cmnLocalization.pvrResource.DlgRecordedDataShareTiltle,
                                Caption = Localization.cmnLocalization.pvrResource.DlgRecordedDataShareCaption,
                                PosButtonText = Localization.cmnLocalization.pvrResource.DlgShare,
                                NegButtonText = Localization.cmnLocalization.pvrResource.DlgSkip,
                                IsCancelAvailable = true
                            };
                            // The dialog is pushed on the main thread, while this worker thread
                            // waits below for the user's choice.
                            Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog)); });
                            await dialog.WaitForUserInput();
                            if (dialog.PosResult)
                            {
                                // Points at the zip made by SaveAdaptorFileCsvToDownloads, not at
                                // the CSV.
                                string FullFilePath = Path.Combine(App.DirectoryService.RecordedDataPath(), File.Name);
                                FullFilePath = FullFilePath + ".zip";
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Share.RequestAsync(new ShareFileRequest
                                    {
                                        Title = "Share Selected Recorded Data Zip File",
                                        File = new ShareFile(FullFilePath)
                                    });
                                });
                            }
                        }
                        else
                        {
                            await HideProgressDialog().ConfigureAwait(true);
                        }


                    }).ConfigureAwait(true);
                }

                else
                {
                    // Reached when the status is not DataIsAvailable or the sector count is zero.
                    zennetraDialogObject dialogObject = new zennetraDialogObject(
                    Localization.cmnLocalization.pvrResource.CmnDlgFileError,
                    Localization.cmnLocalization.pvrResource.DlgNoFileAvailable,
                    Localization.cmnLocalization.pvrResource.CmnDlgOK);
                    dialogObject.IsCancelAvailable = false;
                    dialogObject.IsPosButtonIsDefault = true;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialogObject)).ConfigureAwait(true);
                        await dialogObject.WaitForUserInput().ConfigureAwait(true);

                        // Confirming the dialog closes every popup that is still open, not only
                        // this one.
                        if (dialogObject.PosResult)
                        {
                            if (PopupNavigation.Instance.PopupStack.Any())
                            {
                                await PopupNavigation.Instance.PopAllAsync(true).ConfigureAwait(true);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from inside the awaited Task.Run also land here, so the progress
                // dialog is closed on any failure.
                await HideProgressDialog().ConfigureAwait(true);
                ex.WriteExceptionToConsole(false, "GetStoredDataAfterReceivingInfo");
            }
        }

        /// <summary>
        /// Copies every given CSV into a fresh temp folder under MyDocuments and zips that folder
        /// as ZipFileName inside RecordedDataPath.
        /// </summary>
        public async Task<bool> SaveAdapterFilesCsvtoDownloads(List<FileDetails> AllRecordedCSVFiles, string ZipFileName)
        {
            try
            {
                List<FileDetails> selectedFiles = AllRecordedCSVFiles;
                string tempfolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp");

                try
                {
                    // The folder is emptied first so no file from an earlier run ends up in the
                    // zip; if it cannot be removed, nothing is zipped and false is returned.
                    if (Directory.Exists(tempfolder)) Directory.Delete(tempfolder, true);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, "SaveAdapterFilesCsvtoDownloads");
                    return false;
                }

                DirectoryInfo directoryInfo = Directory.CreateDirectory(tempfolder);
                foreach (FileDetails adaptorFile in selectedFiles)
                {
                    // File.Copy does not overwrite, so two entries with the same Name throw and
                    // the method returns false.
                    File.Copy(adaptorFile.FilePath, Path.Combine(directoryInfo.FullName, adaptorFile.Name) + ".csv");
                }

                await QuickZip(directoryInfo, ZipFileName);
                return true;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "SaveAdapterFilesCsvtoDownloads");
                return false;
            }
        }

        /// <summary>
        /// Single-file form of SaveAdapterFilesCsvtoDownloads; the zip takes the file's Name.
        /// </summary>
        public async Task<bool> SaveAdaptorFileCsvToDownloads(FileDetails Adaptorfile)
        {
            try
            {
                List<FileDetails> selectedFiles = new List<FileDetails> { Adaptorfile };
                string tempfolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "temp");


                try
                {
                    if (Directory.Exists(tempfolder)) Directory.Delete(tempfolder, true);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, "SaveAdaptorFileCsvToDownloads");
                    return false;
                }

                DirectoryInfo directoryInfo = Directory.CreateDirectory(tempfolder);
                foreach (FileDetails adaptorFile in selectedFiles)
                {
                    File.Copy(adaptorFile.FilePath, Path.Combine(directoryInfo.FullName, adaptorFile.Name) + ".csv");
                }

                await QuickZip(directoryInfo, selectedFiles[0].Name);
                return true;

            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "SaveAdaptorFileCsvToDownloads");
                return false;
            }

        }

        /// <summary>
        /// destinationZipPath is a name without extension that is placed inside RecordedDataPath,
        /// and ".zip" is appended. Returns whether the zip exists afterwards.
        /// </summary>
        public async Task<bool> QuickZip(DirectoryInfo directoryInfo, String destinationZipPath)
        {
            string destinationZipFullPath = "";

            destinationZipFullPath = App.DirectoryService.RecordedDataPath();

            try
            {
                DirectoryInfo fs = new DirectoryInfo(destinationZipFullPath);

                // A failure to create the folder is only logged; opening the archive below then
                // fails and returns false.
                if (!fs.Exists)
                {
                    fs.Create();
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteCustomLogsToConsole(ex.Message, "QuickZip");
            }

            destinationZipFullPath = Path.Combine(destinationZipFullPath, destinationZipPath);

            // Both bundled files are written to the cache directory first, because
            // CreateEntryFromFile needs a file on disk.
            string cacheFile = await CopyExcelMacroToCache();

            String pdffilepath = await CopyPDFToCache();


            String[] files = Directory.GetFiles(directoryInfo.FullName);

            try
            {
                // ZipArchiveMode.Create cannot open an existing file, so a zip that already has
                // this name makes the method return false.
                using (ZipArchive archive = System.IO.Compression.ZipFile.Open(Path.Combine(destinationZipFullPath + ".zip"), ZipArchiveMode.Create))
                {
                    foreach (String file in files)
                    {
                        // Entries take only the bare file name, so the archive is flat.
                        archive.CreateEntryFromFile(file, System.IO.Path.GetFileName(file), CompressionLevel.Optimal);
                    }

                    // If a copy into the cache failed, the path is empty and this call throws,
                    // which the catch below turns into false.
                    archive.CreateEntryFromFile(cacheFile, "Data evaluation 2019-08-01.xlsb", CompressionLevel.Optimal);
                    archive.CreateEntryFromFile(pdffilepath, "manual_V1_2_en.pdf", CompressionLevel.Optimal);
                }
                return System.IO.File.Exists(destinationZipFullPath + ".zip");
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteCustomLogsToConsole(ex.Message, "QuickZip");
                return false;
            }
        }

        /// <summary>
        /// Writes the embedded PDF to the cache directory and returns its path, or an empty string
        /// on any failure.
        /// </summary>
        private async Task<String> CopyPDFToCache()
        {
            try
            {
                string result = String.Empty;


                await Task.Run(() =>
                {
                    // result is assigned inside the lambda so that the path is visible to the
                    // return after the await.
                    string cacheFile = result = Path.Combine(FileSystem.CacheDirectory, "manual_V1_2_en.pdf");
                    if (File.Exists(cacheFile))
                    {
                        // Removing an old copy makes the FileStream below start from an empty
                        // file.
                        File.Delete(cacheFile);
                    }
                    var assembly = Assembly.GetExecutingAssembly();

                    // GetManifestResourceStream gives null for an unknown name; CopyTo then throws
                    // and the method returns an empty string.
                    var resourceStream = assembly.GetManifestResourceStream("DrateMex.Data.manual_V1_2_en.pdf");

                    using (var stream = resourceStream)
                    {
                        using (var fileStream = new FileStream(result, FileMode.Create, FileAccess.Write))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                });


                return result;
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "CopyPDFToCache");
                return string.Empty;
            }
        }

        /// <summary>
        /// Same steps as CopyPDFToCache, for the embedded spreadsheet.
        /// </summary>
        private async Task<string> CopyExcelMacroToCache()
        {
            try
            {
                string result = string.Empty;

                await Task.Run(() =>
                {
                    string cacheFile = result = Path.Combine(FileSystem.CacheDirectory, "Data evaluation 2019-08-01.xlsb");
                    {
                        if (File.Exists(cacheFile))
                        {
                            File.Delete(cacheFile);
                        }
                        var assembly = Assembly.GetExecutingAssembly();

                        var resourceStream = assembly.GetManifestResourceStream("DrateMex.Data.Data evaluation 2019-08-01.xlsb");

                        using (var stream = resourceStream)
                        {
                            using (var fileStream = new FileStream(result, FileMode.Create, FileAccess.Write))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                    }
                });

                return result;
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "CopyExcelMacroToCache");
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the plug name, an underscore and a timestamp, and then removes characters that
        /// file names cannot hold.
        /// </summary>
        public async Task<string> GetCSVFileName()
        {
            string fileName = string.Empty;

            await Task.Run(() =>
           {
               string replacement = "";
               // Removes colons, asterisks, question marks, percent signs, pipes, angle brackets,
               // forward slashes and double quotes; for example "Plug:A" becomes "PlugA".
               Regex rgx = new Regex("[:*?%|>/\\<\"]");

               fileName = BtPlugFileParser.HeaderData.PlugParameters.PlugName + "_" + DateTime.Now.CreateStandardFileNameFromDatetime();
               fileName = rgx.Replace(fileName, replacement);

           });

            return fileName;
        }
        /// <summary>
        /// Synchronous: sends the read command for one sector index and decodes its reply before
        /// returning.
        /// </summary>
        private void GetStoredData(int sectorIndex)
        {
            CommandResponseEventArgs eventArgs = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ReadStoredDataSector, new CommandValue<ushort>((ushort)sectorIndex), 0, true);
            _ = new BtPlugIoTCommands()[BtPlugCommandEnum.ReadStoredDataSector, PlugCommandApi.Classes.Enums.DeviceType.SerialPlug];
            // Content that is not a byte array becomes null and is ignored; a null response itself
            // throws here and ends the read through the caller's catch.
            DecodeSniffedPageData(eventArgs.Content as byte[]);
        }

        // The decoder starts again at a sector's first byte, with nothing sniffed yet.
        private void ResetSniffedStorage()
        {
            // _pageData is left alone because the length state allocates a new buffer for each
            // page.
            _storageState = StorageState.Expect_SectorNrByte1;
            _sniffedStorage = string.Empty;
            _receivedPageNr = 0;
            _receivedPageCRC = 0;
            _nrBytesInPage = 0;
            _receivedNrBytesOverall = 0;
            _receivedBytes = 0;
        }

        /// <summary>
        /// Feeds each byte to the state machine. Decoder state persists between calls, so a page
        /// may span two responses, while null or empty input does nothing.
        /// </summary>
        private void DecodeSniffedPageData(byte[] responseBytes)
        {
            try
            {
                if (responseBytes != null && responseBytes.Any())
                {
                    foreach (byte b in responseBytes)
                    {
                        DecodeSniffedPageData(b);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "DecodeSniffedPageData");
            }
        }

        /// <summary>
        /// Decode sniffed data
        /// </summary>
        public void DecodeSniffedPageData(byte Data)
        {
            try
            {
                ushort CRC;
                switch (_storageState)
                {
                    case StorageState.Expect_SectorNrByte1:
                        _tempData = Data;
                        _storageState = StorageState.Expect_SectorNrByte2;
                        break;
                    case StorageState.Expect_SectorNrByte2:
                        // For example 0x00 then 0x05 gives page 5.
                        _receivedPageNr = ((ushort)((_tempData << 8) + Data));
                        _storageState = StorageState.Expect_NrBytesByte1;
                        break;
                    case StorageState.Expect_NrBytesByte1:
                        _tempData = Data;
                        _storageState = StorageState.Expect_NrBytesByte2;
                        break;
                    case StorageState.Expect_NrBytesByte2:
                        _nrBytesInPage = ((ushort)((_tempData << 8) + Data));
                        _storageState = StorageState.Expect_SectorBytes;
                        // A new buffer of exactly the announced length receives this page's data
                        // bytes.
                        _pageData = new byte[_nrBytesInPage];
                        break;
                    case StorageState.Expect_SectorBytes:
                        // Post-increment stores the byte and advances the count; the state changes
                        // once the announced length is reached.
                        _pageData[_receivedBytes++] = Data;

                        if (_receivedBytes >= _nrBytesInPage)
                        {
                            _storageState = StorageState.Expect_CRCByte1;
                        }
                        break;
                    case StorageState.Expect_CRCByte1:
                        _tempData = Data;
                        _storageState = StorageState.Expect_CRCByte2;
                        break;
                    case StorageState.Expect_CRCByte2:
                        _receivedPageCRC = ((ushort)((_tempData << 8) + Data));
                        // The CRC starts at 0 and covers the four header bytes in the order they
                        // were sent, followed by the data bytes.
                        CRC = 0;
                        CRC = Util.CalcCRC(CRC, (byte)(_receivedPageNr >> 8));
                        CRC = Util.CalcCRC(CRC, (byte)(_receivedPageNr & 0xFF));
                        CRC = Util.CalcCRC(CRC, (byte)(_nrBytesInPage >> 8));
                        CRC = Util.CalcCRC(CRC, (byte)(_nrBytesInPage & 0xFF));
                        for (int i = 0; i < _nrBytesInPage; i++)
                            CRC = Util.CalcCRC(CRC, _pageData[i]);

                        if (_receivedPageCRC == CRC)
                        {
                            byte[] arrSniffedTemp = new byte[_nrBytesInPage];
                            // The copy holds exactly the page length, so only this page's bytes
                            // are hex-encoded.
                            Array.Copy(_pageData, arrSniffedTemp, _nrBytesInPage);

                            _sniffedStorage = _sniffedStorage + Util.ToHexString(arrSniffedTemp);

                            _receivedNrBytesOverall += _receivedBytes;
                            // For example, with DataSize 1000 and 512-byte pages, the first page
                            // gives 512 and the decoder waits for another page. After the second
                            // page the total is 1024, the state stays at Expect_CRCByte2, and no
                            // new page starts until ResetSniffedStorage.
                            if (_receivedNrBytesOverall < BtPlugFileParser.StoredDataInfoInstance.DataSize)
                            {
                                _receivedBytes = 0;
                                _receivedPageNr = 0;
                                _receivedPageCRC = 0;
                                _nrBytesInPage = 0;
                                _storageState = StorageState.Expect_SectorNrByte1;
                            }
                        }
                        else
                        {
                            // A CRC mismatch drops the whole page: its bytes are not appended, the
                            // overall count does not grow, and the decoder waits for the next page
                            // header.
                            _receivedBytes = 0;
                            _receivedPageNr = 0;
                            _receivedPageCRC = 0;
                            _nrBytesInPage = 0;
                            _storageState = StorageState.Expect_SectorNrByte1;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "DecodeSniffedPageData");
            }
        }

        #region Const
        /// <summary>
        /// Decoder state is static and shared by GetStoredDataAfterReceivingInfo and
        /// ProcessMultiFile; ResetSniffedStorage puts it back to its start values.
        /// </summary>
        private static StorageState _storageState = StorageState.Expect_SectorNrByte1;
        private static byte[] _pageData = null;
        private static ushort _receivedPageNr = 0;
        private static ushort _nrBytesInPage = 0;
        /// <summary>
        /// Bytes of CRC-verified pages only, compared against StoredDataInfoInstance.DataSize.
        /// </summary>
        private static uint _receivedNrBytesOverall = 0;
        /// <summary>
        /// Bytes received for the current page; it is reset after each page is accepted or
        /// rejected.
        /// </summary>
        private static uint _receivedBytes = 0;
        private static ushort _receivedPageCRC = 0;
        /// <summary>
        /// Hex text of all accepted page bytes, in the order received.
        /// </summary>
        private static string _sniffedStorage = "";
        public static double progressPerSector = 0;
        #endregion

        #endregion

        #region Fix Progress

        /// <summary>
        /// Shows the parser's progress and message in the progress dialog on the main thread;
        /// without an open dialog the event is ignored.
        /// </summary>
        private async void LoadingFileProgressChanged(object sender, FileLoadingInfo e)
        {
            if (e != null && _progressDialog != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _progressDialog.SetProgress(e.ProgressPercentage);

                    if (string.IsNullOrWhiteSpace(e.ProgressMessage) == false)
                        _progressDialog.ProgressBarTitle = e.ProgressMessage;
                });
            }
        }

        /// <summary>
        /// Convert.ToInt16 rounds to the nearest whole number, so 33.33 percent shows as 33. The
        /// try only covers scheduling, because the lambda runs later on the main thread.
        /// </summary>
        private async Task SetProgress()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _progressDialog.SetProgress(System.Convert.ToInt16(_loadPercent));
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "SetProgress");
            }
        }

        /// <summary>
        /// Every call creates a new dialog and a new cancellationTokenSource. The dialog is pushed
        /// on the main thread without waiting for it to appear.
        /// </summary>
        private async Task ShowProgressDialog()
        {
            try
            {
                _progressDialog = new zennetraPopupProgressPage(
                  Localization.cmnLocalization.pvrResource.CmnLoading,
                  Localization.cmnLocalization.pvrResource.DlgPlugFileTitle,
                  Localization.cmnLocalization.pvrResource.CmnDlgCancel,
                  Localization.cmnLocalization.pvrResource.DlgRecordingMessageText);

                _progressDialog.OnActionButtonClicked += OnCancleButtonClicked;
                cancellationTokenSource = new CancellationTokenSource();

                Device.BeginInvokeOnMainThread(async () => { await PopupNavigation.Instance.PushAsync(_progressDialog); });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ShowProgressDialog");
            }
        }

        /// <summary>
        /// The cancel sets the flag that the sector loop and CreateAndSaveCSV read.
        /// </summary>
        private void OnCancleButtonClicked(object sender, EventArgs e)
        {
            cancellationTokenSource.Cancel();
        }

        private async Task HideProgressDialog()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The null check covers calls made before any progress dialog was created.
                    _progressDialog?.Close();
                });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "HideProgressDialog");
            }
        }

        private async Task ShowMessageDialog(string message)
        {
            try
            {
                // A blank message shows nothing. The dialog is pushed on the main thread, so this
                // method returns before it appears.
                if (string.IsNullOrWhiteSpace(message))
                    return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    zennetraDialogObject dialogObject = new zennetraDialogObject(message);
                    await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialogObject));
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowMessageDialog");
            }
        }

        private async Task ShowWaitCursor()
        {
            try
            {
                if (_wait == null)
                {
                    _wait = new zennetraPopupWaitPage();
                    await PopupNavigation.Instance.PushAsync(_wait);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowWaitCursor");
            }
        }

        /// <summary>
        /// Pops every popup, not only the wait page. _wait is cleared on the main thread after the
        /// pop, and ShowWaitCursor can then push again.
        /// </summary>
        private async Task HideWaitCursor()
        {
            try
            {
                if (_wait != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        _wait = null;
                    });
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "HideWaitCursor");
            }
        }

        #endregion

        /// <summary>
        /// async void: the caller cannot await it, and failures are only logged. It decodes an
        /// already received frame stream with the same decoder, so the overall byte limit comes
        /// from the last decoded StoredDataInfoInstance.DataSize.
        /// </summary>
        public async void ProcessMultiFile(byte[] RawData, byte[] recordedData, string Filename_CSV, CancellationToken token, RecordedDataInfo recordedDataInfo = null)
        {
            try
            {
                if (_btPlugFileParser != null)
                {
                    _btPlugFileParser.LoadingFileProgressChanged -= LoadingFileProgressChanged;
                }

                _btPlugFileParser = new BtPlugFileParser();
                _btPlugFileParser.LoadingFileProgressChanged += LoadingFileProgressChanged;

                // The reset must come before decoding so that bytes from an earlier download or
                // file are not prepended.
                ResetSniffedStorage();
                DecodeSniffedPageData(recordedData);
                byte[] arrRaw = Util.ToByteArray(_sniffedStorage);
                if (_btPlugFileParser.CreateAndSaveCSV(arrRaw, true, Filename_CSV, token, recordedDataInfo))
                {
                    // Unlike the sector download, the stored size is that of the CSV file, not of
                    // the zip.
                    long Sizeofthefile = ExtensionMethodHelper.GetSizeOfTheFile(Path.Combine(App.DirectoryService.RecordedDataPath(), Filename_CSV) + ".csv");
                    FileDetails File = new FileDetails
                    {
                        CreatedDate = DateTime.Now,
                        DataSizeInBytes = Sizeofthefile,
                        DisplayPlugName = recordedDataInfo.AdaptorName,
                        IsSelected = false,
                        Name = Filename_CSV
                    };
                    App.Database.AddFileData(File);
                    await SaveAdaptorFileCsvToDownloads(File);
                    // Closes a progress dialog if one is open and then tells the user the files
                    // were saved.
                    await HideProgressDialog();
                    await ShowMessageDialog(Localization.cmnLocalization.pvrResource.DlgFilesSaved);

                }
                else
                {
                    await HideProgressDialog();
                }

            }
            catch (Exception ex)
            {
                CrossLogger.Current.Log(ex);
            }
        }
    }
}
