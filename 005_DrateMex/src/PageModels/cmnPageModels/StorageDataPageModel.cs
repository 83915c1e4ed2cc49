/*
 * Page model of the storage data page (Home menu "Storage data"): a menu of the stored data; its
 * entry opens the local storage of recorded files. The three-dot icon opens the message settings.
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
                if (value.Title == pvrResource.CmnDlgLocalStorageHeader)
                {
                    CoreMethods.PushPageModel<LocalStoragePageModel>(true);
                }
                RaisePropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public Xamarin.Forms.Command OnThreeDotIconClickedCommand => new Xamarin.Forms.Command(async () => await CoreMethods.PushPageModel<MessagePageModel>());

        public override void Init(object initData)
        {
            base.Init(initData);
            MenuItemList = new List<MenuItem> { new MenuItem(pvrResource.CmnDlgLocalStorageHeader, pvrResource.CmnDlgLocalStorageDesc) };
        }
    }
}
