/*
 * Backs a page that imports IODD device description files, either from a file the user picks on
 * the phone or by downloading one for a vendor ID and device ID typed into two entries. The ID
 * properties clean their input with the decimal or hex validator chosen by KeyboardType, and each
 * change re-evaluates whether the online import command may run. A picked zip is unpacked into a
 * temporary folder, and each matching XML is read for its vendor ID, device ID and profile
 * revision before it is copied to that device's IODD folder; a picked XML is parsed from memory
 * and written the same way. The online path downloads a zip on a background task, extracts the
 * IODD and returns a localized message that is then shown on the main thread. Each successful
 * import records a download entry and points the IODD file service at the device's folder, while
 * MessagingCenter messages move focus back to the vendor entry and cancel the result dialog on
 * back press.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Classes.Permission;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Plugin.Connectivity;
using Plugin.FilePicker;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Globalization;
using Zalrovia.Linerecorder.IoddParserLibrary;

using CommonStates = DrateMex.Models.CommonStates;

namespace DrateMex.PageModels
{
    public class IODDImportPageModel : BasePageModel
    {
        /// <summary>
        /// Set on the first ViewIsAppearing, so the keyboard reset and initial focus happen only
        /// once per page model instance.
        /// </summary>
        private bool _hasAppeared = false;
        /// <summary>
        /// Debounce flag for DisableMultiClick; it is true from a tap until TimerElapsed clears it.
        /// </summary>
        private bool _lockCommand;
        /// <summary>
        /// Set by the back-pressed message and cleared when an online import starts; while true,
        /// ShowMessageAndCloseProgress drops the result dialog of a download still running in the
        /// background.
        /// </summary>
        private bool _cancelDownload;
        /// <summary>
        /// Progress counter for MockIODDUpdate, raised in steps of 5 until it reaches 100.
        /// </summary>
        private int _loadPercent = 0;
        private Command _importIoddFromPhoneCommand;
        private Command _importIoddOnlineCommand;
        /// <summary>
        /// Backing value for the online command's CanExecute delegate; RestrictEntrySize recomputes
        /// it, so it is true only while both ID entries hold non-blank text.
        /// </summary>
        private bool _canExecuteImportIoddOnlineCommand;
        /// <summary>
        /// Shared by all instances; builds the download URL from the vendor ID, device ID and
        /// revision in ImportIoddOnline.
        /// </summary>
        public static UrlMaker urlMaker = new UrlMaker();
        /// <summary>
        /// Static flag that ImportIoddFromPhone resets to false in its finally block and on the
        /// wrong-file-type exit, whatever the outcome.
        /// </summary>
        public static bool OpenFolderLocked;
        public static StringBuilder csv = new StringBuilder();

        /// <summary>
        /// Like the other bindable properties here, the setter skips assignment and notification
        /// when the value is unchanged, so bindings refresh only on real changes.
        /// </summary>
        public Command ImportIoddFromPhoneCommand
        {
            get
            {
                return _importIoddFromPhoneCommand;
            }
            set
            {
                if (Equals(_importIoddFromPhoneCommand, value)) return;
                _importIoddFromPhoneCommand = value;
                RaisePropertyChanged("ImportIoddFromPhoneCommand");
            }
        }

        public Command ImportIoddOnlineCommand
        {
            get
            {
                return _importIoddOnlineCommand;
            }
            set
            {
                if (Equals(_importIoddOnlineCommand, value)) return;
                _importIoddOnlineCommand = value;
                RaisePropertyChanged("ImportIoddOnlineCommand");
            }
        }

        #region LRD control properties
        /// <summary>
        /// Backing fields for the ID entries and the input-format controls bound by the page.
        /// </summary>
        private string _deviceIDValue;
        private string _vendorIDValue;
        private bool _isPhoneImportEnabled;
        private bool _isOnlineImportEnabled;
        private SelectableMenuItem _selectedItem;
        private Command _selectItem;
        private double _idInputFormatOptionsListHeight;
        private Keyboard _keyboardType;

        public bool IsPhoneImportEnabled
        {
            get
            {
                return _isPhoneImportEnabled;
            }
            set
            {
                if (_isPhoneImportEnabled == value) return;
                _isPhoneImportEnabled = value;
                RaisePropertyChanged("IsPhoneImportEnabled");
            }
        }

        public bool IsOnlineImportEnabled
        {
            get
            {
                return _isOnlineImportEnabled;
            }
            set
            {
                if (_isOnlineImportEnabled == value) return;
                _isOnlineImportEnabled = value;
                RaisePropertyChanged("IsOnlineImportEnabled");
            }
        }

        public SelectableMenuItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        public Command SelectItem
        {
            get
            {
                return _selectItem;
            }

            set
            {
                if (Equals(_selectItem, value)) return;
                _selectItem = value;
                RaisePropertyChanged("SelectItem");
            }
        }

        public double IDInputFormatOptionsListHeight
        {
            get
            {
                return _idInputFormatOptionsListHeight;
            }
            set
            {
                if (_idInputFormatOptionsListHeight == value) return;
                _idInputFormatOptionsListHeight = value;
                RaisePropertyChanged("IDInputFormatOptionsListHeight");
            }
        }

        /// <summary>
        /// Setting the device ID runs validation, which assigns the cleaned text back through this
        /// same setter; the nested call ends once the validator returns the text unchanged, because
        /// the ordinal comparison then returns early. RestrictEntrySize then refreshes the online
        /// command, so that command must already exist, which is why Init creates it before
        /// clearing the IDs.
        /// </summary>
        public string deviceIDValue
        {
            get
            {
                return _deviceIDValue;
            }
            set
            {
                if (string.Equals(_deviceIDValue, value, StringComparison.Ordinal)) return;
                _deviceIDValue = value;
                RaisePropertyChanged(nameof(deviceIDValue));
                // A Numeric keyboard means decimal input, and any other keyboard (Chat, set by the
                // format switch) means hex input; this must match how ImportIoddOnline parses the
                // same fields.
                if (KeyboardType == Keyboard.Numeric)
                {
                    ValidateDeviceID();
                }
                else
                {
                    ValidateHexDeviceID();
                }
                RestrictEntrySize();
            }
        }

        /// <summary>
        /// Selects both the entry keyboard and the ID format: Numeric for decimal, Chat for hex.
        /// The ID setters and ImportIoddOnline both read it.
        /// </summary>
        public Keyboard KeyboardType
        {
            get
            {
                return _keyboardType;
            }

            set
            {
                if (_keyboardType == value) return;
                _keyboardType = value;
                RaisePropertyChanged("KeyboardType");
            }
        }

        /// <summary>
        /// Mirrors deviceIDValue: validation writes back through this setter, then
        /// RestrictEntrySize updates whether the online import can run.
        /// </summary>
        public string vendorIDValue
        {
            get
            {
                return _vendorIDValue;
            }
            set
            {
                if (string.Equals(_vendorIDValue, value, StringComparison.Ordinal)) return;
                _vendorIDValue = value;
                RaisePropertyChanged(nameof(vendorIDValue));
                if (KeyboardType == Keyboard.Numeric)
                {
                    ValidateVendorID();
                }
                else
                {
                    ValidateHexVendorID();
                }
                RestrictEntrySize();
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Cleans the vendor ID with the shared decimal validator and then strips every '.',
        /// because ImportIoddOnline reads the decimal ID with int.TryParse, which turns text with a
        /// decimal point into 0. Each assignment re-enters the property setter.
        /// </summary>
        private void ValidateVendorID()
        {
            if (vendorIDValue != null)
            {
                vendorIDValue = CommonStates.ValidateDecimalString(vendorIDValue);
                if (vendorIDValue.Contains("."))
                {
                    vendorIDValue = vendorIDValue.Replace(".", "");
                }
            }
        }
        /// <summary>
        /// Applies the same decimal cleanup as ValidateVendorID to the device ID.
        /// </summary>
        private void ValidateDeviceID()
        {
            if (deviceIDValue != null)
            {
                deviceIDValue = CommonStates.ValidateDecimalString(deviceIDValue);
                if (deviceIDValue.Contains("."))
                {
                    deviceIDValue = deviceIDValue.Replace(".", "");
                }
            }
        }
        /// <summary>
        /// Cleans the device ID in hex mode with the shared hex validator. The result is later
        /// parsed with int.Parse and NumberStyles.HexNumber, so text that does not parse as hex
        /// makes the online import end with the no-IODD message.
        /// </summary>
        private void ValidateHexDeviceID()
        {
            if (deviceIDValue != null)
            {
                deviceIDValue = CommonStates.ValidateHexString(deviceIDValue);
            }
        }
        /// <summary>
        /// Cleans the vendor ID in hex mode, mirroring ValidateHexDeviceID.
        /// </summary>
        private void ValidateHexVendorID()
        {
            if (vendorIDValue != null)
            {
                vendorIDValue = CommonStates.ValidateHexString(vendorIDValue);
            }
        }
        #endregion

        /// <summary>
        /// Created once per page model with localized title, message and cancel text; CloseProgress
        /// closes it on the main thread, and MockIODDUpdate drives its percentage.
        /// </summary>
        private readonly zennetraPopupProgressPage _progressDialog = new zennetraPopupProgressPage(cmnLocalization.pvrResource.CmnDownloading, cmnLocalization.pvrResource.DlgLoadingIODDCatalogue, cmnLocalization.pvrResource.CmnDlgCancel);
        public DownloadHelper downloadHelper = new DownloadHelper();

        /// <summary>
        /// The iOS file picker filters by uniform type identifiers for zip and XML, and the other
        /// platforms filter by extension; ImportIoddFromPhone still checks the extension of the
        /// picked file itself.
        /// </summary>
        private readonly string[] _fileTypesToSelect = (Device.RuntimePlatform == "iOS") ? new[] { "com.pkware.zip-archive", "public.xml" } : new[] { "xml", "zip" };
        public IODDImportPageModel()
        {
            // The unsubscribe call keeps at most one back-pressed registration for this instance.
            // The subscription is not removed in ViewIsDisappearing, so back presses can cancel a
            // download for as long as the instance lives.
            MessagingCenter.Unsubscribe<ImportIoddOnlineBackPressedMessage>(this, "ImportIoddOnlineBackPressedMessage");
            MessagingCenter.Subscribe<ImportIoddOnlineBackPressedMessage>(this, "ImportIoddOnlineBackPressedMessage", ImportIoddOnlineBackPressedMessageExecuted, null);
        }
        /// <summary>
        /// Switching between decimal and hex entry first empties both IDs, since text typed in one
        /// format may be invalid in the other (for example "1A" is hex only). It then picks the
        /// Chat keyboard for hex or Numeric for decimal and asks the page to focus the vendor
        /// entry. Errors are only written to the console.
        /// </summary>
        public void InputTypeSwitchToggled(bool IsSwitchedOn)
        {
            try
            {
                vendorIDValue = string.Empty;
                deviceIDValue = string.Empty;
                if (IsSwitchedOn)
                {
                    KeyboardType = Keyboard.Chat;
                }
                else
                {
                    KeyboardType = Keyboard.Numeric;
                }
                MessagingCenter.Send(new FocusOnVendorIdEntryMessage(), "FocusOnVendorIdEntryMessage");
            }
            catch (Exception e)
            {
                Console.WriteLine("New Exception ====== " + e.Message);
            }
        }
        private void LoadDefaults()
        {

        }

        /// <summary>
        /// Runs when the user backs out during an online import: it marks the download as cancelled
        /// so its result dialog is suppressed, and closes the progress dialog.
        /// </summary>
        private void ImportIoddOnlineBackPressedMessageExecuted(ImportIoddOnlineBackPressedMessage sender)
        {
            try
            {
                _cancelDownload = true;
                CloseProgress();
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ImportIoddOnlineBackPressedMessageExecuted");
            }
        }
        /// <summary>
        /// The commands are created before the IDs are set, because each ID setter calls
        /// RestrictEntrySize, which calls ChangeCanExecute on the online command. The online
        /// command starts disabled, since its flag stays false until both IDs have text.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            // Gives pages pushed from here an empty back button title.
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
            ImportIoddFromPhoneCommand = new Command(ImportIoddFromPhone);
            ImportIoddOnlineCommand = new Command(ImportIoddOnlineCommandExecuted, () => _canExecuteImportIoddOnlineCommand);
            IsOnlineImportEnabled = false;
            IsPhoneImportEnabled = true;
            deviceIDValue = "";
            vendorIDValue = "";
        }
        /// <summary>
        /// Enables the online import only when both IDs contain non-whitespace text; for example,
        /// vendor "310" with an empty device ID keeps the command disabled. ChangeCanExecute makes
        /// bound buttons query the delegate again.
        /// </summary>
        private void RestrictEntrySize()
        {
            _canExecuteImportIoddOnlineCommand = !string.IsNullOrWhiteSpace(deviceIDValue) && !string.IsNullOrWhiteSpace(vendorIDValue);
            ImportIoddOnlineCommand.ChangeCanExecute();
        }
        /// <summary>
        /// Imports an IODD from a file picked on the phone. A zip is unpacked into a temporary
        /// folder, and each extracted main XML is copied with its German companion into the
        /// device's IODD folder; a single XML is parsed from its bytes and written there. Both
        /// paths record the download and point the IODD file service at the device folder. Any
        /// exception ends in an error dialog, and the finally block clears OpenFolderLocked.
        /// </summary>
        public async void ImportIoddFromPhone()
        {
            try
            {
                // Ignores taps that arrive within App.BouncePreventionTime of the previous one.
                if (DisableMultiClick())
                {
                    return;
                }
                PermissionService permissionService = new PermissionService();
                if (!await permissionService.CheckforStoragePermission())
                {
                    return;
                }

                try
                {
                    // A failure to create the base folder is only logged; later steps report their
                    // own errors.
                    DirectoryInfo zennetra_ioddPath = new DirectoryInfo(App.DirectoryService.zennetraQuickLookPath());
                    if (!zennetra_ioddPath.Exists)
                        zennetra_ioddPath.Create();
                }
                catch (Exception e)
                {
                    e.Message.WriteCustomLogsToConsole("ImportIoddFromPhone");
                }
                bool isIoddImportedFromPhoneSuccessfully = false;
                var fileData = await CrossFilePicker.Current.PickFile(_fileTypesToSelect);

                // Null means the user closed the picker without choosing a file.
                if (fileData == null)
                {
                    return;
                }
                if (fileData != null)
                {
                    var currentFileName = fileData.FileName;
                    // In the zip branch, entries are unpacked flat into tempZip, and then each
                    // main XML is processed.
                    if (FileProcessingHelper.CheckForValidExtension(currentFileName, "zip"))
                    {
                        try
                        {
                            // A path that is an Android content provider URI is refused with the
                            // internal-storage message before ZipFile.OpenRead is given it as a
                            // file path.
                            if(fileData.FilePath.Contains("content://com.android.providers"))
                            {
                                await ShowMessage(cmnLocalization.pvrResource.ErrInternalStorage);
                                return;
                            }
                            // An empty string from CreateTempFolder means the folder could not be
                            // created.
                            var _currentExtractedFilesLocationPath = CreateTempFolder();
                            if (string.IsNullOrEmpty(_currentExtractedFilesLocationPath))
                            {
                                return;
                            }
                            using (ZipArchive archive = ZipFile.OpenRead(fileData.FilePath))
                            {
                                foreach (var item in archive.Entries)
                                {
                                    // Only main IODD files ending in "1.xml" and their German
                                    // versions ending in "1-de.xml" are extracted. Entries are
                                    // flattened to their Name, so "Sub/Sensor-IODD1.1.xml" lands
                                    // at tempZip/Sensor-IODD1.1.xml, and a same-named entry from
                                    // another folder overwrites it.
                                    if (item.FullName.EndsWith("1.xml", StringComparison.OrdinalIgnoreCase) || item.FullName.EndsWith("1-de.xml", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // GetFullPath resolves any ".." in the entry name; an
                                        // entry whose resolved path does not start with the temp
                                        // folder path is not extracted.
                                        string destinationPath = Path.GetFullPath(Path.Combine(_currentExtractedFilesLocationPath, item.Name));
                                        if (destinationPath.StartsWith(_currentExtractedFilesLocationPath, StringComparison.Ordinal))
                                        {
                                            item.ExtractToFile(destinationPath, true);
                                        }
                                    }
                                }
                            }

                            // The value -1 marks IDs that have not been read yet; each main XML
                            // sets them before use.
                            int vendorId = -1;
                            int deviceId = -1;
                            string ioLinkRev = string.Empty;

                            DirectoryInfo tempFolderDir = new DirectoryInfo(_currentExtractedFilesLocationPath);
                            if (tempFolderDir.Exists)
                            {
                                // "1-de.xml" ends in "de.xml", not "1.xml", so this loop picks
                                // only the main files; the German companions are handled inside
                                // it.
                                foreach (FileInfo file in tempFolderDir.GetFiles())
                                {
                                    if (file.FullName.EndsWith("1.xml", StringComparison.OrdinalIgnoreCase))
                                    {
                                        byte[] bytes;
                                        using (FileStream fileStream = file.OpenRead())
                                        {
                                            // Reads the whole file into memory. Read may return
                                            // fewer bytes than requested, so the loop advances the
                                            // offset until all bytes are in or the stream returns
                                            // 0 at its end.
                                            bytes = new byte[fileStream.Length];
                                            int numBytesToRead = bytes.Length;
                                            int numBytesRead = 0;
                                            while (numBytesToRead > 0)
                                            {
                                                int n = fileStream.Read(bytes, numBytesRead, numBytesToRead);
                                                if (n == 0)
                                                    break;
                                                numBytesRead += n;
                                                numBytesToRead -= n;
                                            }
                                        }

                                        XmlDocument xmlDoc = new XmlDocument();
                                        // With no resolver, external DTDs and entities referenced
                                        // by the XML are not fetched.
                                        xmlDoc.XmlResolver = null;
                                        xmlDoc.Load(new MemoryStream(bytes));

                                        // The IDs come from the
                                        // IODevice/ProfileBody/DeviceIdentity attributes as
                                        // decimal integers, and the revision comes from
                                        // ProfileHeader/ProfileRevision. A missing element or a
                                        // non-numeric value throws and lands in the catch below,
                                        // which reports ErrResourceOpen.
                                        vendorId = int.Parse(xmlDoc["IODevice"]["ProfileBody"]["DeviceIdentity"].Attributes["vendorId"].Value);
                                        deviceId = int.Parse(xmlDoc["IODevice"]["ProfileBody"]["DeviceIdentity"].Attributes["deviceId"].Value);
                                        ioLinkRev = xmlDoc["IODevice"]["ProfileHeader"]["ProfileRevision"].InnerText;
                                        await SaveIODDFiletoDestinationFolder(vendorId, deviceId, ioLinkRev, file);
                                        isIoddImportedFromPhoneSuccessfully = true;
                                        // Finds the German companion of this main file by
                                        // stripping ".xml" and "-de.xml": "Sensor-IODD1.1.xml" and
                                        // "Sensor-IODD1.1-de.xml" both reduce to "Sensor-IODD1.1",
                                        // so the companion is copied to the same device folder.
                                        foreach (FileInfo file1 in tempFolderDir.GetFiles())
                                        {
                                            if (file1.FullName.EndsWith("1-de.xml", StringComparison.OrdinalIgnoreCase))
                                            {
                                                string fileName = file.Name.Replace(".xml", "");
                                                string fileName1 = file1.Name.Replace("-de.xml", "");
                                                if (fileName == fileName1)
                                                {
                                                    await SaveIODDFiletoDestinationFolder(vendorId, deviceId, ioLinkRev, file1);
                                                    break;
                                                }
                                            }
                                        }
                                        // This runs once per main file, so when a zip holds
                                        // several, the folder of the last one processed is the one
                                        // that stays set.
                                        IoddServiceFactory.GetInstance().GetIoddServiceFiles().SetIoddFolder(Util.GetIODDFolderPath(vendorId.ToString(), deviceId.ToString(), false));
                                    }
                                }
                            }
                            // The temp folder is removed on both the success path and the catch
                            // path, so the next zip import starts with an empty folder.
                            DeleteTempFolder();
                            // Success means at least one main XML was found and saved; a zip with
                            // none shows ErrResourceOpen.
                            if (isIoddImportedFromPhoneSuccessfully)
                            {
                                await ShowMessage(cmnLocalization.pvrResource.DlgIoddImportedSuccessfullyFromPhone);
                            }
                            else
                            {
                                await ShowMessage(cmnLocalization.pvrResource.ErrResourceOpen);
                            }
                        }
                        catch (Exception ex)
                        {
                            DeleteTempFolder();
                            ex.WriteExceptionToConsole(false, "ImportIoddFromPhone");
                            await ShowMessage(cmnLocalization.pvrResource.ErrResourceOpen);
                        }
                    }

                    // The XML branch works from the picked file's bytes (DataArray), not its path;
                    // when DataArray is null, nothing happens and no message is shown.
                    if (FileProcessingHelper.CheckForValidExtension(currentFileName, "xml"))
                    {
                        if (fileData.DataArray != null)
                        {
                            // The IODD download directory must exist before writing; a blank path
                            // from CreateIoddDownloadDirectory aborts with an error.
                            if (string.IsNullOrWhiteSpace(downloadHelper.CreateIoddDownloadDirectory()))
                            {
                                await ShowMessage(cmnLocalization.pvrResource.ErrResourceOpen);
                                return;
                            }
                            
                            // The file is written as the string decoded from the bytes, while
                            // parsing reads the same bytes from a MemoryStream.
                            string xmlContent = FileProcessingHelper.GetXmlStringFromByteArray(fileData.DataArray);

                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(new MemoryStream(fileData.DataArray));

                            int vendorId = int.Parse(xmlDoc["IODevice"]["ProfileBody"]["DeviceIdentity"].Attributes["vendorId"].Value);
                            int deviceId = int.Parse(xmlDoc["IODevice"]["ProfileBody"]["DeviceIdentity"].Attributes["deviceId"].Value);
                            string ioLinkRev = xmlDoc["IODevice"]["ProfileHeader"]["ProfileRevision"].InnerText;

                            // The file is saved under its picked name in the device folder for
                            // these IDs.
                            var importIODDDestinationPath = Util.GetIODDFolderPath(vendorId.ToString(), deviceId.ToString(), true);

                            FileProcessingHelper.WriteContentToFile(Path.Combine(importIODDDestinationPath, currentFileName), xmlContent);

                            isIoddImportedFromPhoneSuccessfully = true;
                            // The download record holds the IDs, the revision and 0 as the fourth
                            // constructor value, plus the file name and the current time.
                            IoddSuccessfulDownloadInfo ioddDownloadInfo = new IoddSuccessfulDownloadInfo(vendorId,deviceId ,ioLinkRev, 0);
                            ioddDownloadInfo.FileName = currentFileName;
                            ioddDownloadInfo.DownloadDate = DateTime.Now;
                            await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
                            try
                            {
                                ioddDownloadInfo.FileName = currentFileName;
                                ioddDownloadInfo.DownloadDate = DateTime.Now;
                                await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
                            }
                            catch (Exception ex)
                            {
                                ex.WriteExceptionToConsole(false, "ImportIoddFromPhone");
                            }
                            IoddServiceFactory.GetInstance().GetIoddServiceFiles().SetIoddFolder(Util.GetIODDFolderPath(vendorId.ToString(), deviceId.ToString(), false));
                            if (isIoddImportedFromPhoneSuccessfully)
                            {
                                await ShowMessage(cmnLocalization.pvrResource.DlgIoddImportedSuccessfullyFromPhone);
                            }
                        }

                    }
                    else if (!FileProcessingHelper.CheckForValidExtension(currentFileName, "xml") && !FileProcessingHelper.CheckForValidExtension(currentFileName, "zip"))
                    {
                        await ShowMessage(cmnLocalization.pvrResource.ErrWrongResourceFileType);
                        OpenFolderLocked = false;
                        return;
                    }
                }
            }
            catch (System.Exception e)
            {
                e.WriteExceptionToConsole(false, "ImportIoddFromPhone");
                await ShowMessage(cmnLocalization.pvrResource.ErrResourceOpen);
            }
            finally
            {
                // Clears the static flag whether the import succeeded, failed or returned early.
                OpenFolderLocked = false;
            }
        }

        /// <summary>
        /// Copies an extracted file into the device folder, overwriting any earlier copy of the
        /// same name. It then records a download entry with the file name, the current time, the
        /// IDs, the revision and 0 as the fourth constructor argument.
        /// </summary>
        private static async Task SaveIODDFiletoDestinationFolder(int vendorId,int deviceId,string ioLinkRev,FileInfo file)
        {
            string Path = Util.GetIODDFolderPath(vendorId.ToString(), deviceId.ToString(), true);
            file.CopyTo(System.IO.Path.Combine(Path, file.Name), true);
            IoddSuccessfulDownloadInfo ioddDownloadInfo = new IoddSuccessfulDownloadInfo(vendorId, deviceId, ioLinkRev, 0);
            ioddDownloadInfo.FileName = file.Name;
            ioddDownloadInfo.DownloadDate = DateTime.Now;
            await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
            try
            {
                ioddDownloadInfo.FileName = file.Name;
                ioddDownloadInfo.DownloadDate = DateTime.Now;
                await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "SaveIODDFiletoDestinationFolder");
            }
        }

        /// <summary>
        /// Returns the QuickLook path plus "/tempZip", creating the folder if it is missing, or an
        /// empty string on any error so the caller can abort. An existing folder is reused as it
        /// is, which is why DeleteTempFolder runs after every zip import.
        /// </summary>
        private string CreateTempFolder()
        {
            try
            {
                var destinationFolder = App.DirectoryService.zennetraQuickLookPath() + "/" + "tempZip";
                DirectoryInfo tempFolderDir = new DirectoryInfo(destinationFolder);
                if (!tempFolderDir.Exists)
                    tempFolderDir.Create();
                return destinationFolder;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Deletes tempZip with all its contents; it returns true when the folder is gone or never
        /// existed, and false if the delete threw.
        /// </summary>
        private bool DeleteTempFolder()
        {
            try
            {
                var destinationFolder = App.DirectoryService.zennetraQuickLookPath() + "/" + "tempZip";
                DirectoryInfo tempFolderDir = new DirectoryInfo(destinationFolder);
                if (tempFolderDir.Exists)
                    tempFolderDir.Delete(true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the storage permission and asks for it when it is not granted. Because the method
        /// is async void, callers cannot await the answer.
        /// </summary>
        public async void CheckStoragePermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                if (results.ContainsKey(Permission.Storage))
                {
                    var result = results[Permission.Storage];
                }
            }
        }

        /// <summary>
        /// Entry point of the online command. It requires storage permission and a connection, with
        /// both the connectivity plugin and InternetConnection agreeing, and then runs the download
        /// on a background task.
        /// </summary>
        public async void ImportIoddOnlineCommandExecuted()
        {
            var permissionService = new PermissionService();
            if (!await permissionService.CheckforStoragePermission())
            {
                return;
            }
            if (!CrossConnectivity.Current.IsConnected || !InternetConnection.IsInternetAvailable())
            {
                await ShowMessage(cmnLocalization.pvrResource.DlgConnectInternet, string.Empty);
                return;
            }

            try
            {
                // Reset here so that a back press from an earlier attempt does not hide this
                // attempt's result.
                _cancelDownload = false;
                // ShowWaitCursor is async void and not awaited, so the popup is pushed while the
                // task starts.
                ShowWaitCursor();

                string _returnResponse = string.Empty;
                // ImportIoddOnline downloads synchronously, so it runs inside Task.Run to keep the
                // UI thread free. The localized text it returns becomes the dialog title, and
                // ShowMessageAndCloseProgress moves the dialog to the main thread.
                await Task.Run(async () =>
                {
                    _returnResponse = await ImportIoddOnline();
                    HideWaitPopup();
                    ShowMessageAndCloseProgress(_returnResponse);
                });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ImportIoddOnlineCommandExecuted");
            }
        }

        /// <summary>
        /// Downloads and installs one IODD for the entered IDs and returns the localized message to
        /// show. It returns DlgIODDDownloaded on success, DlgIODDDownloadFail when a directory, the
        /// download or the extraction fails, and CmnDlgNoIODDOnInternet when any exception is
        /// thrown.
        /// </summary>
        private async Task<string> ImportIoddOnline()
        {
            try
            {
                DirectoryInfo zennetra_ioddPath = new DirectoryInfo(App.DirectoryService.zennetraQuickLookPath());
                if (!zennetra_ioddPath.Exists)
                    zennetra_ioddPath.Create();
            }
            catch (Exception e)
            {
                e.Message.WriteCustomLogsToConsole("ImportIoddOnline");
            }
            var _downloadedIoddFile = string.Empty;

            try
            {
                var file = new DirectoryInfo(App.zipLocationPath);
                if (!file.Exists)
                    file.Create();
                if (string.IsNullOrWhiteSpace(downloadHelper.CreateIoddDownloadDirectory()))
                {
                    return cmnLocalization.pvrResource.DlgIODDDownloadFail;
                }


                var content = new Content();
                // Decimal mode uses TryParse, which leaves 0 for text that does not parse. Hex
                // mode uses int.Parse with HexNumber, so "FF" gives 255 and invalid text throws,
                // ending in the catch below.
                int deviceId = 0, vendorId = 0;
                if(KeyboardType == Keyboard.Numeric)
                {
                    int.TryParse(deviceIDValue, out deviceId);
                    int.TryParse(vendorIDValue, out vendorId);
                }
                else
                {
                    deviceId = int.Parse(deviceIDValue, NumberStyles.HexNumber);
                    vendorId = int.Parse(vendorIDValue, NumberStyles.HexNumber);
                }
                content.DeviceId = deviceId;
                content.VendorId = vendorId;
                
                // Online downloads always request revision "1.1".
                content.IoLinkRev = "1.1";
                var ioddDownloadInfo = new IoddSuccessfulDownloadInfo(content.VendorId, content.DeviceId, content.IoLinkRev, content.UploadDate);
                    // The zip is saved into App.zipLocationPath; a null result or IsSuccess false
                    // stops the import.
                    FileDownloadInfoWithStatus downloadInfo = downloadHelper.DownloadZipFile(urlMaker.GenerateUrl(content), App.zipLocationPath);

                    if (downloadInfo == null || !downloadInfo.IsSuccess)
                    {
                        return cmnLocalization.pvrResource.DlgIODDDownloadFail;
                    }

                    _downloadedIoddFile = downloadInfo.FileInfoInstance?.FullName;
                    string currentIODDName = "";
                    // The device and vendor IDs are passed as decimal strings, in that order; a
                    // null or empty name means no IODD was extracted.
                    currentIODDName = FileProcessingHelper.ExtractIODDFromZipFile(_downloadedIoddFile, content.DeviceId.ToString(), content.VendorId.ToString());

                    if (currentIODDName == null || string.IsNullOrEmpty(currentIODDName))
                    {
                        return cmnLocalization.pvrResource.DlgIODDDownloadFail;
                    }
                    // A German file name is reduced to the main one for the record, so
                    // "Sensor-IODD1.1-de.xml" becomes "Sensor-IODD1.1.xml". Replace removes every
                    // "-de" in the name.
                    if (currentIODDName.EndsWith("1-de.xml", StringComparison.OrdinalIgnoreCase) || (currentIODDName.EndsWith("0-de.xml", StringComparison.OrdinalIgnoreCase)))
                    {
                        currentIODDName = currentIODDName.Replace("-de", "");
                    }
                
                    ioddDownloadInfo.FileName = currentIODDName;
                ioddDownloadInfo.DownloadDate = DateTime.Now;
                await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
                try
                {
                    ioddDownloadInfo.FileName = currentIODDName;
                    ioddDownloadInfo.DownloadDate = DateTime.Now;
                    await IoddSuccessfulDownloadHelper.CheckAndAddIoddSuccessfulDownloadInfo(ioddDownloadInfo);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, "ImportIoddOnline");
                }
                // Points the IODD file service at the folder of the downloaded device.
                IoddServiceFactory.GetInstance().GetIoddServiceFiles().SetIoddFolder(Util.GetIODDFolderPath(content.VendorId.ToString(), content.DeviceId.ToString(), false));
                    return cmnLocalization.pvrResource.DlgIODDDownloaded;
                
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ImportIoddOnline");
                return cmnLocalization.pvrResource.CmnDlgNoIODDOnInternet;
            }
        }

        /// <summary>
        /// Shows a dialog on the current page with a title only or with title and text; a blank
        /// title shows nothing. The await ends when the popup is pushed, not when it is closed.
        /// </summary>
        private async Task ShowMessage(String title, string text = "")
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(title))
                {
                    var temp = String.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                    temp.PopupPageClosed += ShowMessagePopupPageClosed;
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(temp), true);
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ShowMessage");
            }
        }
        /// <summary>
        /// Detaches itself so each dialog object triggers it once, then asks the page to focus the
        /// vendor entry again.
        /// </summary>
        void ShowMessagePopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ShowMessagePopupPageClosed;
            MessagingCenter.Send(new FocusOnVendorIdEntryMessage(), "FocusOnVendorIdEntryMessage");
        }
        /// <summary>
        /// Timer callback that raises the progress in steps of 5 and schedules itself again with a
        /// new timer each time; returning false stops the current timer from repeating. Starting
        /// from 0, it reaches 100 after 20 ticks and closes the dialog.
        /// </summary>
        private bool MockIODDUpdate()
        {
            _loadPercent = _loadPercent + 5;
            if (_loadPercent != 100)
            {
                _progressDialog.SetProgress(_loadPercent, -1, -1);
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), MockIODDUpdate);
            }
            else
            {
                _progressDialog.SetProgress(_loadPercent, -1, -1);
                _progressDialog.Close();
            }
            return false;
        }
        /// <summary>
        /// One-shot timer callback that ends the debounce window.
        /// </summary>
        private bool TimerElapsed()
        {
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// Returns true while a previous tap is still within App.BouncePreventionTime milliseconds.
        /// Otherwise it sets the lock, starts the one-shot timer and returns false so the caller
        /// proceeds.
        /// </summary>
        private bool DisableMultiClick()
        {
            if (_lockCommand) return true;
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }
        /// <summary>
        /// Pushes the wait popup; errors are only logged.
        /// </summary>
        private async void ShowWaitCursor()
        {
            try
            {
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupWaitPage(), true);
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ShowWaitCursor");
            }
        }
        /// <summary>
        /// Pops the top popup page, which is the wait page when ShowWaitCursor pushed it last.
        /// </summary>
        private async void HideWaitPopup()
        {
            try
            {
                await this.PopPopupAsync(true);
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "HideWaitPopup");
            }
        }

        /// <summary>
        /// Shows the import result unless the user backed out; in that case the back handler has
        /// already closed the progress dialog, and the result is dropped. The dialog is pushed on
        /// the main thread because the background task calls this method.
        /// </summary>
        private void ShowMessageAndCloseProgress(string title, string text = "")
        {
            try
            {
                if (_cancelDownload)
                {
                    return;
                }

                CloseProgress();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        var dialog = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);

                        // The closed handler clears both IDs and refocuses the vendor entry after
                        // any result, success or failure.
                        dialog.PopupPageClosed += ImportingIoddFailedPopupPageClosed;
                        await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialog), true);
                        await dialog.WaitForUserInput();
                    }
                });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "ShowMessageAndCloseProgress");
            }
        }

        /// <summary>
        /// Clearing the IDs goes through their setters, so the online command is disabled again
        /// until new IDs are entered.
        /// </summary>
        private void ImportingIoddFailedPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ImportingIoddFailedPopupPageClosed;
            vendorIDValue = string.Empty;
            deviceIDValue = string.Empty;
            MessagingCenter.Send(new FocusOnVendorIdEntryMessage(), "FocusOnVendorIdEntryMessage");
        }

        /// <summary>
        /// Closes the progress dialog on the main thread, so it can be called from the background
        /// task or the back-press handler.
        /// </summary>
        private void CloseProgress()
        {
            if (_progressDialog != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _progressDialog.Close();
                });
            }
        }

        /// <summary>
        /// Removes the subscriptions made for the current appearance and closes the progress
        /// dialog; the back-pressed subscription from the constructor stays active.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<DeviceIOLinkErrorMessage, Dictionary<string, object>>(this, Constants.MessagingKeyDeviceIOLinkError);
            MessagingCenter.Unsubscribe<CustomKeyboardEntryNewTextMessage, Dictionary<string, object>>(this, Constants.MessagingKeyCustomKeyboardText);
            CloseProgress();
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Subscribes on each appearance to match the unsubscribe on disappearing, so the custom
        /// keyboard handler is registered once at a time. Only the first appearance sets the
        /// decimal keyboard and focuses the vendor entry.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            SubscribeToMessages();
            LoadDefaults();
            base.ViewIsAppearing(sender, e);
            
            if (!_hasAppeared)
            {
                KeyboardType = Keyboard.Numeric;
                _hasAppeared = true;
                MessagingCenter.Send(new FocusOnVendorIdEntryMessage(), "FocusOnVendorIdEntryMessage");
            }
        }

        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<CustomKeyboardEntryNewTextMessage, Dictionary<string, object>>(this, Constants.MessagingKeyCustomKeyboardText, ChangeTextExecuted, null);
        }

        /// <summary>
        /// Routes text typed on the custom keyboard to the field named by "EntryName"; assigning
        /// through the property runs validation and the command update. An unknown name or a
        /// missing "EntryText" leaves both fields unchanged.
        /// </summary>
        public void ChangeTextExecuted(CustomKeyboardEntryNewTextMessage sender, Dictionary<string, object> args)
        {
            if (args != null)
            {
                var nameOfKey = "EntryName";
                if (args.CheckIfKeyExistsInDictionary(nameOfKey))
                {
                    var name = args.GetValueOfKey<string>(nameOfKey);
                    switch (name)
                    {
                        case "vendorIDEntry":
                            var vendorIDEntryText = "EntryText";
                            if (args.CheckIfKeyExistsInDictionary(vendorIDEntryText))
                            {
                                vendorIDValue = args.GetValueOfKey<string>(vendorIDEntryText);
                                return;
                            }
                            break;

                        case "deviceIDEntry":
                            var deviceIDEntryText = "EntryText";
                            if (args.CheckIfKeyExistsInDictionary(deviceIDEntryText))
                            {
                                deviceIDValue = args.GetValueOfKey<string>(deviceIDEntryText);
                            }
                            break;

                    }
                }
            }

        }
    }
}
