/*
 * Page model of the info page (Home menu "Info"): a menu that opens the contact data and the
 * licence information.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using DrateMex.PageModels.cmnPageModels.cmnInfoPageModels;
using DrateMex.Resources.Localization.cmnLocalization;
using MenuItem = DrateMex.Models.MenuItem;

namespace DrateMex.PageModels.cmnPageModels
{
    public class InfoPageModel : FreshBasePageModel
    {
        private List<MenuItem> _menuItemList;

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
                if (value?.Title == pvrResource.DlgContact)
                {
                    CoreMethods.PushPageModel<ContactPageModel>(true);
                }
                else if (value?.Title == pvrResource.DlgLicenseInfo)
                {
                    CoreMethods.PushPageModel<LicenseInfoPageModel>(true);
                }
                RaisePropertyChanged(nameof(SelectedMenuItem));
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            MenuItemList = new List<MenuItem>
            {
                new MenuItem(pvrResource.DlgContact, string.Empty),
                new MenuItem(pvrResource.DlgLicenseInfo, string.Empty)
            };
        }
    }
}
