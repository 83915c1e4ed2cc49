/*
 * Lists the locally stored files of one category (recordings, parametrization files or blob files)
 * and lets the user select them, share one through the system share sheet, open one in a details
 * page, or delete them from disk and the database. Init reads every stored record, derives each
 * file's category from its extension, keeps the ones matching the category passed in, and marks
 * where date headers go. ViewIsAppearing then checks each listed file on disk and relabels entries
 * whose file is gone. Tapping items or the select-all box changes IsSelected in place and calls
 * UpdateButtonStates, whose active flags gate the toolbar commands. Those commands also share a
 * short debounce lock released by a one-shot timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

using FreshMvvm;

using DrateMex.Classes;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Resources.Localization;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    #region localstoragepagemodel
    /// <summary>
    /// Page model for the local storage list; FilesLoadedFromPlug is the shared state that every
    /// selection, delete and export step reads and changes.
    /// </summary>
    public class LocalStoragePageModel : FreshBasePageModel
    {
        #region private members
        private string _saveFileDirectory;
        private string _pageNameTitle;
        private bool _isAnyItemSelectedInList;
        /// <summary>
        /// Debounce flag shared by the info, delete and export commands: each sets it on entry and
        /// schedules TimerElapsed after App.BouncePreventionTime milliseconds to clear it, so
        /// repeated taps within that window are ignored.
        /// </summary>
        private bool _lockCommand;
        private Command _exportCommand;
        private Command _deleteCommand;
        private Command _infoCommand;
        private Command _selectedItemCommand;
        private Command _selectAllCheckboxCommand;
        private bool _selectAllCheckboxFlag;
        private bool _showExportCommand;
        private bool _showDeleteCommand;
        private bool _showInfoCommand;
        private bool _isEmptyList;
        private string _exportIcon;
        private string _deleteIcon;
        private string _infoIcon;
        /// <summary>
        /// The list the view shows; selection is stored on its items through IsSelected, and the
        /// list is only replaced as a whole after a delete.
        /// </summary>
        private List<StoredFileDetails> _filesLoadedFromPlug;
        /// <summary>
        /// Raw records read from the database in Init before they are filtered by category and
        /// converted.
        /// </summary>
        private List<FileDetails> _tempStorageFromPlug;
        private bool _exportIconActive;
        private bool _deleteIconActive;
        private bool _infoIconActive;
        /// <summary>
        /// Localized category title received in Init; it is compared against the resource strings
        /// to pick the folder for export and for the existence checks.
        /// </summary>
        private string _currentFileTypeShowing;
        #endregion

        #region public members
        public string SaveFileDirectory
        {
            get => _saveFileDirectory;
            set
            {
                // Every setter in this class returns early when the value is unchanged, so
                // PropertyChanged fires only on a real change; strings are compared ordinally.
                if (string.Equals(_saveFileDirectory, value, StringComparison.Ordinal))
                {
                    return;
                }

                _saveFileDirectory = value;
                RaisePropertyChanged(nameof(SaveFileDirectory));
            }
        }
        public string PageNameTitle
        {
            get => _pageNameTitle;
            set
            {
                if (string.Equals(_pageNameTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageNameTitle = value;
                RaisePropertyChanged(nameof(PageNameTitle));
            }
        }
        public bool IsAnyItemSelectedInList
        {
            get => _isAnyItemSelectedInList;
            set
            {
                if (_isAnyItemSelectedInList == value)
                {
                    return;
                }

                _isAnyItemSelectedInList = value;
                RaisePropertyChanged(nameof(IsAnyItemSelectedInList));
            }
        }
        public Command ExportCommand
        {
            get => _exportCommand;
            set
            {
                if (Equals(_exportCommand, value))
                {
                    return;
                }

                _exportCommand = value;
                RaisePropertyChanged(nameof(ExportCommand));
            }
        }
        public Command DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                RaisePropertyChanged(nameof(DeleteCommand));
            }
        }
        public Command InfoCommand
        {
            get => _infoCommand;
            set
            {
                if (Equals(_infoCommand, value))
                {
                    return;
                }

                _infoCommand = value;
                RaisePropertyChanged(nameof(InfoCommand));
            }
        }
        public Command SelectedItemCommand
        {
            get => _selectedItemCommand;
            set
            {
                if (Equals(_selectedItemCommand, value))
                {
                    return;
                }

                _selectedItemCommand = value;
                RaisePropertyChanged(nameof(SelectedItemCommand));
            }
        }
        public Command SelectAllCheckboxCommand
        {
            get => _selectAllCheckboxCommand;
            set
            {
                if (Equals(_selectAllCheckboxCommand, value))
                {
                    return;
                }

                _selectAllCheckboxCommand = value;
                RaisePropertyChanged(nameof(SelectAllCheckboxCommand));
            }
        }
        public bool SelectAllCheckboxFlag
        {
            get => _selectAllCheckboxFlag;
            set
            {
                if (_selectAllCheckboxFlag == value)
                {
                    return;
                }

                _selectAllCheckboxFlag = value;
                RaisePropertyChanged(nameof(SelectAllCheckboxFlag));
            }
        }
        public bool ShowExportCommand
        {
            get => _showExportCommand;
            set
            {
                if (_showExportCommand == value)
                {
                    return;
                }

                _showExportCommand = value;
                RaisePropertyChanged(nameof(ShowExportCommand));
            }
        }
        public bool ShowDeleteCommand
        {
            get => _showDeleteCommand;
            set
            {
                if (_showDeleteCommand == value)
                {
                    return;
                }

                _showDeleteCommand = value;
                RaisePropertyChanged(nameof(ShowDeleteCommand));
            }
        }
        public bool ShowInfoCommand
        {
            get => _showInfoCommand;
            set
            {
                if (_showInfoCommand == value)
                {
                    return;
                }

                _showInfoCommand = value;
                RaisePropertyChanged(nameof(ShowInfoCommand));
            }
        }
        public bool IsEmptyList
        {
            get => _isEmptyList;
            set
            {
                if (_isEmptyList == value)
                {
                    return;
                }

                _isEmptyList = value;
                RaisePropertyChanged(nameof(IsEmptyList));
            }
        }
        public string ExportIcon
        {
            get => _exportIcon;
            set
            {
                if (string.Equals(_exportIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportIcon = value;
                RaisePropertyChanged(nameof(ExportIcon));
            }
        }
        public string DeleteIcon
        {
            get => _deleteIcon;
            set
            {
                if (string.Equals(_deleteIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deleteIcon = value;
                RaisePropertyChanged(nameof(DeleteIcon));
            }
        }
        public string InfoIcon
        {
            get => _infoIcon;
            set
            {
                if (string.Equals(_infoIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _infoIcon = value;
                RaisePropertyChanged(nameof(InfoIcon));
            }
        }
        public List<StoredFileDetails> FilesLoadedFromPlug
        {
            get => _filesLoadedFromPlug;
            set
            {
                // List does not override Equals, so this compares references: assigning a new list
                // always notifies, while Add or IsSelected changes on the current list never raise
                // this property's change.
                if (Equals(FilesLoadedFromPlug, value))
                {
                    return;
                }
                _filesLoadedFromPlug = value;
                RaisePropertyChanged(nameof(FilesLoadedFromPlug));
            }
        }

        public List<FileDetails> TempStorageFromPlug
        {
            get => _tempStorageFromPlug;
            set
            {
                if (Equals(TempStorageFromPlug, value))
                {
                    return;
                }
                _tempStorageFromPlug = value;
                RaisePropertyChanged(nameof(TempStorageFromPlug));
            }
        }

        /// <summary>
        /// Set only by UpdateButtonStates; the matching command returns at once while its flag is
        /// false.
        /// </summary>
        public bool ExportIconActive
        {
            get => _exportIconActive;
            set
            {
                if (_exportIconActive == value)
                {
                    return;
                }

                _exportIconActive = value;
                RaisePropertyChanged(nameof(ExportIconActive));
            }
        }
        public bool DeleteIconActive
        {
            get => _deleteIconActive;
            set
            {
                if (_deleteIconActive == value)
                {
                    return;
                }

                _deleteIconActive = value;
                RaisePropertyChanged(nameof(DeleteIconActive));
            }
        }
        public bool InfoIconActive
        {
            get => _infoIconActive;
            set
            {
                if (_infoIconActive == value)
                {
                    return;
                }

                _infoIconActive = value;
                RaisePropertyChanged(nameof(InfoIconActive));
            }
        }

        public string CurrentFileTypeShowing
        {
            get => _currentFileTypeShowing;
            set
            {
                if (string.Equals(_currentFileTypeShowing, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentFileTypeShowing = value;
                RaisePropertyChanged(nameof(CurrentFileTypeShowing));
            }
        }

        /// <summary>
        /// The list must exist before UpdateButtonStates, which iterates it; on the empty list it
        /// hides and deactivates all three commands, and the lines after it turn visibility back
        /// on.
        /// </summary>
        public LocalStoragePageModel()
        {
            ExportCommand = new Command(ExportSelectedFiles);
            DeleteCommand = new Command(DeleteSelectedFiles);
            InfoCommand = new Command(ShowFileInfo);
            SelectedItemCommand = new Command(FileSelected);
            SelectAllCheckboxCommand = new Command(SelectAllCheckBoxCheckedCommand);
            FilesLoadedFromPlug = new List<StoredFileDetails>();
            UpdateButtonStates();
            ExportIconActive = false;
            DeleteIconActive = false;
            InfoIconActive = false;
            ShowExportCommand = true;
            ShowDeleteCommand = true;
            ShowInfoCommand = true;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Toggles the tapped item, accepting either the ItemTappedEventArgs from a list tap or a
        /// StoredFileDetails passed directly.
        /// </summary>
        private void FileSelected(object obj)
        {
            try
            {
                StoredFileDetails selectedItem = new StoredFileDetails();
                // The check is on the exact runtime type, so any other argument is cast straight
                // to StoredFileDetails.
                if (obj.GetType() == typeof(ItemTappedEventArgs))
                {
                    selectedItem = (StoredFileDetails)(obj as ItemTappedEventArgs).Item;
                }
                else
                {
                    selectedItem = (StoredFileDetails)obj;
                }

                // Entries that ViewIsAppearing relabeled as deleted or moved cannot be selected.
                if (selectedItem.DisplayPlugName == cmnLocalization.pvrResource.CmnDlgFileDeletedMoved)
                {
                    return;
                }

                // The old state is read before the loop because the tapped item can be the same
                // instance as a list entry, and flipping that entry would otherwise change the
                // value being compared.
                bool tempselectionState = selectedItem.IsSelected;

                // Matches by Name, so every entry sharing the tapped name is set to the same new
                // state.
                foreach (StoredFileDetails fileDetails in FilesLoadedFromPlug)
                {
                    if (fileDetails.Name == selectedItem.Name)
                    {
                        fileDetails.IsSelected = !tempselectionState;
                    }
                }
                // Recomputes IsAnyItemSelectedInList first, then the active flags from the new
                // selection count.
                CheckforCheckedCheckboxes();
                UpdateButtonStates();
            }
            catch
            {

            }
        }

        /// <summary>
        /// The select-all box alternates between selecting and clearing every entry; an empty list
        /// leaves the flag and items unchanged.
        /// </summary>
        private void SelectAllCheckBoxCheckedCommand(object obj)
        {
            if (FilesLoadedFromPlug.Count == 0)
            {
                return;
            }

            if (SelectAllCheckboxFlag == false)
            {
                SelectAllCheckboxFlag = true;
                foreach (StoredFileDetails temp in FilesLoadedFromPlug)
                {
                    temp.IsSelected = true;
                }
                IsAnyItemSelectedInList = true;
                UpdateButtonStates();
            }
            else
            {
                SelectAllCheckboxFlag = false;
                foreach (StoredFileDetails temp in FilesLoadedFromPlug)
                {
                    temp.IsSelected = false;
                }
                IsAnyItemSelectedInList = false;
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Opens the details page for the selected file; InfoIconActive is true only with exactly
        /// one selection, so FirstOrDefault finds that item.
        /// </summary>
        private void ShowFileInfo(object obj)
        {
            if (InfoIconActive == false)
            {
                return;
            }

            if (_lockCommand)
            {
                return;
            }

            // The lock is taken before the icon check below, so a return there still blocks taps
            // until the timer releases it.
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            if (InfoIcon == App.ToolbarIcons.InfoIcon_inactive)
            {
                return;
            }
            StoredFileDetails temp = FilesLoadedFromPlug.FirstOrDefault(x => x.IsSelected == true);
            // Passes the item wrapped in a one-element list as init data; the two flags ask
            // FreshMvvm for a non-modal, animated push.
            CoreMethods.PushPageModel<ShowFileDetailsPageModel>(new List<object>() { temp }, false, true);
        }

        /// <summary>
        /// Deletes every selected file after the user confirms in a popup dialog; unlike info and
        /// export this runs for one or more selections.
        /// </summary>
        private async void DeleteSelectedFiles(object obj)
        {
            if (DeleteIconActive == false)
            {
                return;
            }
            if (DeleteIcon == App.ToolbarIcons.DeleteIcon_inactive)
            {
                return;
            }

            if (_lockCommand)
            {
                return;
            }
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);

            zennetraDialogObject dialog = new zennetraDialogObject()
            {
                Caption = cmnLocalization.pvrResource.ReqDeleteFileSegments,
                IsCancelAvailable = true,
                PosButtonText = cmnLocalization.pvrResource.CmnDelete,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // The popup is shown first, and the method then waits on the dialog object, which the
            // popup completes when a button is chosen.
            await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialog), true);

            // wait until the user makes an entry
            await dialog.WaitForUserInput();

            // Cancelling clears the whole selection rather than keeping it.
            if (dialog.PosResult == false)
            {
                ResetSelection();
                return;
            }

            // Unselected entries are collected into a new list, so the replacement below changes
            // the reference and notifies the view.
            List<StoredFileDetails> tempStorage = new List<StoredFileDetails>();
            foreach (StoredFileDetails temp in FilesLoadedFromPlug)
            {
                if (temp.IsSelected)
                {
                    string filepath = string.Empty;

                    // Recordings are stored on disk as Name plus ".zip" in the recorded data
                    // folder, while parametrization and blob files use their name as it is.
                    if (temp.fileType == (int)FileDetails.FileType.Recordings)
                    {
                        filepath = Path.Combine(App.DirectoryService.RecordedDataPath(), temp.Name);
                        App.DirectoryService.DeleteFile(filepath + ".zip");
                    }
                    else if (temp.fileType == (int)FileDetails.FileType.ParametrizationFiles)
                    {
                        filepath = Path.Combine(App.DirectoryService.LRPFilesPath(), temp.Name);
                        App.DirectoryService.DeleteFile(filepath);
                    }
                    else if (temp.fileType == (int)FileDetails.FileType.Blobfiles)
                    {
                        filepath = Path.Combine(App.DirectoryService.BLOBFilesPath(), temp.Name);
                        App.DirectoryService.DeleteFile(filepath);
                    }
                    // The database record is removed for each selected entry whatever its type,
                    // after any matching disk deletion.
                    App.Database.RemoveFileData(ConvertStoredFileDetailsToFileDetails(temp));
                }
                else
                {
                    tempStorage.Add(temp);
                }
            }
            FilesLoadedFromPlug = tempStorage;
            ResetSelection();
            // Releases the lock once deletion ends; the debounce timer may already have released
            // it while the dialog was open.
            _lockCommand = false;
        }
        /// <summary>
        /// Sets IsAnyItemSelectedInList to true when at least one entry is selected, false
        /// otherwise, including for an empty list.
        /// </summary>
        private void CheckforCheckedCheckboxes()
        {
            bool tempIconState = false;
            foreach (StoredFileDetails temp in FilesLoadedFromPlug)
            {
                if (temp.IsSelected)
                {
                    tempIconState = true;
                }
            }
            IsAnyItemSelectedInList = tempIconState;
        }
        /// <summary>
        /// Clears all item selections and the select-all flag, then recomputes the command flags,
        /// which all become inactive.
        /// </summary>
        private void ResetSelection()
        {
            foreach (StoredFileDetails temp in FilesLoadedFromPlug)
            {
                temp.IsSelected = false;
            }
            SelectAllCheckboxFlag = false;
            UpdateButtonStates();
        }

        /// <summary>
        /// Shares the selected file; ExportIconActive is true only with exactly one selection, and
        /// the lock is left for the timer to release.
        /// </summary>
        private async void ExportSelectedFiles(object obj)
        {
            if (ExportIconActive == false)
            {
                return;
            }

            // Make sure that multiple requests can not happen
            if (ExportIcon == App.ToolbarIcons.ExportIcon_inactive)
            {
                return;
            }

            if (_lockCommand)
            {
                return;
            }
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);

            try
            {
                // The folder is chosen from the displayed category, not from the item's fileType;
                // for example, item "Run1" under recordings gives RecordedDataPath()/Run1.zip.
                var selectedItem = FilesLoadedFromPlug.FirstOrDefault(x => x.IsSelected == true);
                string filepath = string.Empty;
                
                if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtRecordings)
                {
                    filepath = Path.Combine(App.DirectoryService.RecordedDataPath(), selectedItem.Name);
                    filepath += ".zip";
                }
                else if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtParametrizationFiles)
                {
                    filepath = Path.Combine(App.DirectoryService.LRPFilesPath(), selectedItem.Name);
                }
                else if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtBlobFiles)
                {
                    filepath = Path.Combine(App.DirectoryService.BlobFilespath(), selectedItem.Name);
                }

                // If the category matches none of the three titles, filepath stays empty and the
                // share request is built with it.
                ShareFileRequest request = new ShareFileRequest
                {
                    Title = "Share Selected File",
                    File = new ShareFile(filepath)
                };

                await Share.RequestAsync(request);
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the share request is logged and the page
                // stays as it was.
                ex.WriteExceptionToConsole(false, "ExportSelectedFiles");
            }
        }

        /// <summary>
        /// Zips the content of the folder and stores it as destinationZipPath in the recorded data folder
        /// </summary>
        /// <param name="sourceDirectory"> The directory for which the zip file needs to be created </param>
        /// <param name="destinationZipPath"> The name of the zip file to be created, without extension </param>
        /// <returns> true if the file is successfully created else false. </returns>
        public static bool QuickZip(string sourceDirectory, string destinationZipPath)
        {
            // Builds a zip in the recorded data folder, creating the folder first if needed; a
            // failure to create it is only logged, and the later zip step then fails and returns
            // false.
            string cacheDirectory = "";
            cacheDirectory = App.DirectoryService.RecordedDataPath();
            try
            {
                DirectoryInfo tempDir = new DirectoryInfo(cacheDirectory);
                if (tempDir.Exists==false)
                {
                    tempDir.Create();
                }
            }
            catch (Exception ex)
            {

                ex.Message.WriteCustomLogsToConsole("QuickZip");
            }

            // The zip goes to RecordedDataPath()/destinationZipPath.zip; for example "Run1" gives
            // Run1.zip, the same path DeleteSelectedFiles and ViewIsAppearing use for a recording
            // named "Run1".
            cacheDirectory = Path.Combine(cacheDirectory, destinationZipPath);
            //CopyExcelMacroToCache adds the excel macro to the zip file
            string copyExcelMacroPath = CopyExcelMacroToCache();
            // Only files directly inside sourceDirectory are taken; subfolders are not included.
            var filePaths = Directory.GetFiles(sourceDirectory);
           
            try
            {
                // Path.Combine with one element returns it unchanged; ZipArchiveMode.Create opens
                // the target with FileMode.CreateNew, so an existing zip of the same name throws
                // and the method returns false.
                using (ZipArchive archive = ZipFile.Open(Path.Combine(new string[] { cacheDirectory + ".zip" }), ZipArchiveMode.Create))
                {
                    foreach (var filePath in filePaths)
                    {
                        // Entries use only the file name, so the archive is flat.
                        archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
                    }
                    // The macro workbook copy is added under a fixed entry name; if the copy
                    // failed and returned an empty path, this call throws and the method returns
                    // false.
                    archive.CreateEntryFromFile(copyExcelMacroPath, "Data evaluation 2019-08-01.xlsb");
                }
                // Checked after the using block has disposed the archive, when the zip has been
                // written to disk.
                return File.Exists(cacheDirectory + ".zip");
            }
            catch (Exception ex)
            {
                ex.Message.WriteCustomLogsToConsole("QuickZip");
                return false;
            }
        }

        /// <summary>
        /// Copies the macro file to cache folder from Resource folder
        /// This is required inorder to share it with the zip file containing the csv and the plughead details
        /// </summary>
        /// <returns> Macro file path </returns>
        private static string CopyExcelMacroToCache()
        {
            // Copies the embedded macro workbook into the app cache so it can be added to a zip as
            // a plain file; returns its path, or an empty string on any failure.
            try
            {
                string cacheDestination = Path.Combine(FileSystem.CacheDirectory, "Data evaluation 2019-08-01.xlsb");
                // Any earlier copy is removed first so the cache always holds a fresh copy of the
                // resource.
                if (File.Exists(cacheDestination))
                {
                    File.Delete(cacheDestination);
                }

                string resourcePath = "DrateMex.Data.Auswertung Bluetooth Sniffer 2019-03-26.xlsb";

                // The executing assembly holds the embedded macro resource
                Assembly assembly = Assembly.GetExecutingAssembly();

                // GetManifestResourceStream returns null when no resource has this name, which
                // makes CopyTo throw and sends control to the catch.
                using (Stream resourceFileStream = assembly.GetManifestResourceStream(resourcePath))
                {
                    // FileMode.Create creates the file, or truncates it if it already exists.
                    using (FileStream resourceCopyStream = new FileStream(cacheDestination, FileMode.Create, FileAccess.Write))
                    {
                        resourceFileStream.CopyTo(resourceCopyStream);
                    }
                }
                return cacheDestination;
            }
            catch (Exception ex)
            {

                ex.WriteExceptionToConsole(false, "CopyExcelMacroToCache");
                return "";
            }
        }

        /// <summary>
        /// Derives command visibility from the list size and command activity from the selection
        /// count: 0 selected makes all three inactive, 1 makes all three active, and 3 makes only
        /// delete active.
        /// </summary>
        private void UpdateButtonStates()
        {
            int selectCount = 0;
            foreach (StoredFileDetails temp in FilesLoadedFromPlug)
            {
                if (temp.IsSelected)
                {
                    selectCount++;
                }
            }

            // The commands are shown whenever the list has entries, even with nothing selected.
            if (FilesLoadedFromPlug.Count > 0)
            {
                ShowExportCommand = true;
                ShowDeleteCommand = true;
                ShowInfoCommand = true;
            }
            else
            {
                ShowExportCommand = false;
                ShowDeleteCommand = false;
                ShowInfoCommand = false;
            }

            if (selectCount == 0)
            {
                InfoIconActive = false;
                DeleteIconActive = false;
                ExportIconActive = false;
            }
            else if (selectCount == 1)
            {
                InfoIconActive = true;
                DeleteIconActive = true;
                ExportIconActive = true;
            }
            else
            {
                InfoIconActive = false;
                DeleteIconActive = true;
                ExportIconActive = false;
            }
        }
        #endregion

        #region override methods
        /// <summary>
        /// Loads the entries for the category named by initData, one of the three localized
        /// category titles; initData.ToString() is called directly, so a null argument throws.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
            // All three branches read the same full set of stored records; the loop below does the
            // filtering.
            if (initData.ToString() == cmnLocalization.pvrResource.TxtRecordings)
            {
                CurrentFileTypeShowing = initData.ToString();
                TempStorageFromPlug = App.Database.GetAllStoredFiles();
            }
            else if (initData.ToString() == cmnLocalization.pvrResource.TxtParametrizationFiles)
            {
                CurrentFileTypeShowing = initData.ToString();
                TempStorageFromPlug = App.Database.GetAllStoredFiles();
            }
            else if (initData.ToString() == cmnLocalization.pvrResource.TxtBlobFiles)
            {
                CurrentFileTypeShowing = initData.ToString();
                TempStorageFromPlug = App.Database.GetAllStoredFiles();
            }

            foreach (FileDetails file in TempStorageFromPlug)
            {
                StoredFileDetails tempfiles = new StoredFileDetails();
                tempfiles.CreatedDate = file.CreatedDate;
                tempfiles.DataSizeInBytes = file.DataSizeInBytes;
                tempfiles.DisplayPlugName = file.DisplayPlugName;
                // The category comes from the file name's extension through GetFileType, not from
                // the stored record.
                tempfiles.fileType = GetFileType(file.Name);
                tempfiles.ID = file.ID;
                tempfiles.IsDateVisible = false;
                tempfiles.IsSelected = file.IsSelected;
                tempfiles.Name = file.Name;
                // An entry is kept only when its derived type matches the displayed category; Add
                // works on the existing list, so no property change is raised.
                if (tempfiles.fileType == (int)FileDetails.FileType.Recordings && CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtRecordings)
                {
                    FilesLoadedFromPlug.Add(tempfiles);
                }
                else if (tempfiles.fileType == (int)FileDetails.FileType.ParametrizationFiles && CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtParametrizationFiles)
                {
                    FilesLoadedFromPlug.Add(tempfiles);
                }
                else if (tempfiles.fileType == (int)FileDetails.FileType.Blobfiles && CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtBlobFiles)
                {
                    FilesLoadedFromPlug.Add(tempfiles);
                }

            }

            // Only the first entry of each run of consecutive entries with the same short date
            // shows a date; for example dates D1, D1, D2, D1 give true, false, true, true, so
            // grouping depends on the order the database returns.
            string checkDate = string.Empty;
            foreach (StoredFileDetails file in FilesLoadedFromPlug)
            {
                if (file.CreatedDate.ToShortDateString() != checkDate)
                {
                    file.IsDateVisible = true;
                }
                else
                {
                    file.IsDateVisible = false;
                }
                checkDate = file.CreatedDate.ToShortDateString();
            }
            // Sets IsEmptyList from whether any entry matched the displayed category.
            if (FilesLoadedFromPlug.Count == 0)
            {
                IsEmptyList = true;
            }
            else
            {
                IsEmptyList = false;
            }
        }
        /// <summary>
        /// Runs each time the page appears; it sets the title and checks each listed file of the
        /// displayed category on disk.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            PageNameTitle = CurrentFileTypeShowing;
            if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtRecordings)
            {
                foreach (StoredFileDetails file in this.FilesLoadedFromPlug)
                {
                    if (file.fileType == (int)FileDetails.FileType.Recordings)
                    {
                        string filePath = Path.Combine(App.DirectoryService.RecordedDataPath(), file.Name);
                        // A recording is looked for as its name plus ".zip", matching where
                        // DeleteSelectedFiles and QuickZip place it.
                        bool isFileAvailableInDevice = App.DirectoryService.CheckIfFileExists(filePath + ".zip");
                        if (isFileAvailableInDevice == false)
                        {
                            // A missing file stays in the list but is relabeled, which makes
                            // FileSelected ignore it, and its database record is removed.
                            file.DisplayPlugName = cmnLocalization.pvrResource.CmnDlgFileDeletedMoved;
                            App.Database.RemoveFileData(ConvertStoredFileDetailsToFileDetails(file));
                        }
                    }
                }
            }
            else if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtParametrizationFiles)
            {
                foreach (StoredFileDetails file in FilesLoadedFromPlug)
                {
                    if (file.fileType == (int)FileDetails.FileType.ParametrizationFiles)
                    {

                        string filePath = Path.Combine(App.DirectoryService.LRPFilesPath(), file.Name);

                        bool isFileAvailableInDevice = App.DirectoryService.CheckIfFileExists(filePath);
                        if (isFileAvailableInDevice == false)
                        {
                            file.DisplayPlugName = cmnLocalization.pvrResource.CmnDlgFileDeletedMoved;
                            App.Database.RemoveFileData(ConvertStoredFileDetailsToFileDetails(file));
                        }
                    }
                }
            }
            else if (CurrentFileTypeShowing == cmnLocalization.pvrResource.TxtBlobFiles)
            {
                foreach (StoredFileDetails file in FilesLoadedFromPlug)
                {
                    if (file.fileType == (int)FileDetails.FileType.Blobfiles)
                    {
                        string filePath = Path.Combine(App.DirectoryService.BlobFilespath(), file.Name);
                        bool isFileAvailableInDevice = App.DirectoryService.CheckIfFileExists(filePath);
                        if (isFileAvailableInDevice == false)
                        {
                            file.DisplayPlugName = cmnLocalization.pvrResource.CmnDlgFileDeletedMoved;
                            App.Database.RemoveFileData(ConvertStoredFileDetailsToFileDetails(file));
                        }
                    }
                }
            }
        }
        #endregion

        #region member utilities
        /// <summary>
        /// Debounce timer callback: it releases the command lock, and returning false stops the
        /// Device timer so it fires only once.
        /// </summary>
        private bool TimerElapsed()
        {
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// Copies the shared fields back to a FileDetails for database removal; fileType and
        /// IsDateVisible are not carried over.
        /// </summary>
        private FileDetails ConvertStoredFileDetailsToFileDetails(StoredFileDetails storedFileDetails)
        {
            return new FileDetails()
            {
                CreatedDate = storedFileDetails.CreatedDate,
                DataSizeInBytes = storedFileDetails.DataSizeInBytes,
                DisplayPlugName = storedFileDetails.DisplayPlugName,
                ID = storedFileDetails.ID,
                IsSelected = storedFileDetails.IsSelected,
                Name = storedFileDetails.Name
            };
        }

        /// <summary>
        /// Maps a name to a category by extension with a case-sensitive compare: "Run1" gives
        /// Recordings, "set.lrp" gives ParametrizationFiles, "data.bin" gives Blobfiles, and
        /// "set.LRP" or any other extension gives -1, which matches no category, so Init skips it.
        /// </summary>
        private int GetFileType(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            if (string.IsNullOrEmpty(fi.Extension))
            {
                return (int)FileDetails.FileType.Recordings;
            }
            else if (fi.Extension == ".lrp")
            {
                return (int)FileDetails.FileType.ParametrizationFiles;
            }
            else if (fi.Extension == ".bin")
            {
                return (int)FileDetails.FileType.Blobfiles;
            }
            return -1;
        }
        #endregion
    }
    #endregion
}
