/*
 * Page model of the storage data page (Home menu and Files tab "Storage data"): a menu of the kinds of
 * stored files (recordings, parametrization files, BLOB files); an entry opens the local storage
 * listing the files of its kind. The three-dot icon opens the message settings.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using DrateMex.Models;
using DrateMex.Resources.Localization.cmnLocalization;
using MenuItem = DrateMex.Models.MenuItem;

namespace DrateMex.PageModels.cmnPageModels
{
    public class StorageDataPageModel : FreshBasePageModel
    {
        private List<MenuItem> _menuItemList;
        private bool _lockCommand;

        public List<MenuItem> MenuItemList
        {
            get => _menuItemList;
            set
            {
                if (Equals(_menuItemList, value)) return;
                _menuItemList = value;
                RaisePropertyChanged(nameof(MenuItemList));
            }
        }

        public MenuItem SelectedMenuItem
        {
            get => null;
            set
            {
                if (value == null || _lockCommand)
                {
                    RaisePropertyChanged(nameof(SelectedMenuItem));
                    return;
                }
                _lockCommand = true;
                Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), () => _lockCommand = false);
                CoreMethods.PushPageModel<LocalStoragePageModel>(value.Title);
                RaisePropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public Xamarin.Forms.Command OnThreeDotIconClickedCommand => new Xamarin.Forms.Command(async () => await CoreMethods.PushPageModel<MessagePageModel>());

        public override void Init(object initData)
        {
            base.Init(initData);
            MenuItemList = new List<MenuItem>
            {
                new MenuItem(pvrResource.TxtRecordings, null),
                new MenuItem(pvrResource.TxtParametrizationFiles, null),
                new MenuItem(pvrResource.TxtBlobFiles, null)
            };
        }
    }
}
