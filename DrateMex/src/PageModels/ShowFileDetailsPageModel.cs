/*
 * Fills a details page for one stored file. Init takes the file entry from the first element of
 * the navigation data, looks up its name by ID among all stored files in the local database, and
 * builds label-and-value menu items for size, creation time and name. When the navigation data is
 * not a list, or its first element is not a file entry, the menu stays empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using DrateMex.Pages;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using DrateMex.Services;
using Plugin.Permissions.Abstractions;
using Device = Xamarin.Forms.Device;
using Newtonsoft.Json.Linq;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;


using MenuItem = DrateMex.Models.MenuItem;

namespace DrateMex.PageModels
{
    public class ShowFileDetailsPageModel : FreshBasePageModel
    {
        private List<MenuItem> _menuItemList;
        private List<FileDetails> _pvrFileDetails;
        private string _fileName;
        #region -- Public properties --

        public List<MenuItem> MenuItemList
        {
            get => _menuItemList;
            set
            {
                // Compares through the getter, which returns the current field, so assigning the
                // same list again raises no notification.
                if (Equals(MenuItemList, value)) return;
                _menuItemList = value;
                RaisePropertyChanged(nameof(MenuItemList));
            }
        }

        private List<FileDetails> pvrFileDetails
        {
            get => _pvrFileDetails;
            set
            {
                if (Equals(pvrFileDetails, value)) return;
                _pvrFileDetails = value;
                RaisePropertyChanged(nameof(pvrFileDetails));
            }
        }

        private string fileName
        {
            get => _fileName;
            set
            {
                if (string.Equals(_fileName, value, StringComparison.Ordinal)) return;
                _fileName = value;
                RaisePropertyChanged(nameof(fileName));
            }
        }

        private StoredFileDetails selectedFileSegment;

        public StoredFileDetails SelectedFileSegment
        {
            get => selectedFileSegment;
            set
            {
                if (Equals(selectedFileSegment, value)) return;
                selectedFileSegment = value;
                RaisePropertyChanged(nameof(SelectedFileSegment));
            }
        }

        public ShowFileDetailsPageModel()
        {
        }

        /// <summary>
        /// initData is expected to be a List&lt;object&gt; with the file entry at index 0; any
        /// other type leaves SelectedFileSegment unset.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
            var initDataList = initData as List<object>;
            if (initDataList != null)
            {
                SelectedFileSegment = initDataList[0] as StoredFileDetails;               
            }
            pvrFileDetails = App.Database.GetAllStoredFiles();
            // Matches by ID; with no selected entry or no matching stored file, fileName ends up
            // null.
            fileName = pvrFileDetails.FirstOrDefault(p => p.ID == SelectedFileSegment?.ID)?.Name;
            MenuItemList = new List<MenuItem>();
            // Items are added only after the list has been assigned, so they go into the list the
            // binding already holds.
            GetLocalStorageMenuOptions();
        }

        private void GetLocalStorageMenuOptions()
        {
            if (SelectedFileSegment != null)
            {
                // The byte count is shown in a human-readable unit rather than as raw bytes.
                MenuItemList.Add(new MenuItem(cmnLocalization.pvrResource.DlgDataSizeTitle, SelectedFileSegment.DataSizeInBytes.ConvertBytesToHumanReadableFormat()));
                // Shows day, month and four-digit year, then time on a 24-hour clock with seconds.
                MenuItemList.Add(new MenuItem(cmnLocalization.pvrResource.DlgCreatedDateTitle, SelectedFileSegment.CreatedDate.ToString("dd-MM-yyyy HH:mm:ss")));
                MenuItemList.Add(new MenuItem(cmnLocalization.pvrResource.DlgFileName, fileName));
            }
        }
        #endregion
    }
}
