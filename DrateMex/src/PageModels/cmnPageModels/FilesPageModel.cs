/*
 * Shows a two-entry menu and opens the storage-data page or the IODD update page for whichever
 * entry is chosen. A choice arrives through the SelectedMenuItem setter. The setter compares the
 * item's Title with the localized resource strings and pushes the matching page model. It then
 * ignores further choices until a one-shot timer clears _lockCommand. While the page is visible it
 * also listens for a SwitchToIoddUpdatePage message that pushes the IODD update page directly.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using Xamarin.Forms;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Resources.Localization.cmnLocalization;
using DrateMex.Models;
using System.Collections.Generic;

using MenuItem = DrateMex.Models.MenuItem;

namespace DrateMex.PageModels.cmnPageModels
{
    public class FilesPageModel : FreshBasePageModel
    {
        private List<MenuItem> sortingOptions;
        /// <summary>
        /// Set when a menu choice is handled and cleared by TimerElapsed. While it is set, new
        /// choices only re-raise the property change and push nothing.
        /// </summary>
        bool _lockCommand;
        public List<MenuItem> MenuItemList
        {
            get
            {
                return sortingOptions;
            }
            set
            {
                if (object.Equals(MenuItemList, value))
                    return;
                sortingOptions = value;
                RaisePropertyChanged("MenuItemList");
            }
        }
        public FilesPageModel()
        { }
        public override void Init(object initData)
        {
            base.Init(initData);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this.CurrentPage, "");
            // These titles must stay identical to the resource strings the SelectedMenuItem setter
            // compares against; an item whose title matches neither pushes no page.
            MenuItemList = new List<MenuItem>{new MenuItem(pvrResource.DlgStorageDataTitle, pvrResource.DlgStorageDataSubtitle) ,
                 new MenuItem(pvrResource.DlgUpdateIODDTitle, pvrResource.DlgIODDSubtitle)};
        }
        public  MenuItem SelectedMenuItem
        {
            get
            {
                // The getter always returns null, so nothing stays selected. Raising the property
                // change after a choice makes a bound list read null back. As a result, the
                // equality check below skips only a null value, and every real item goes on to
                // navigation.
                return null;
            }
            set
            {
                if (object.Equals(SelectedMenuItem, value))
                    return;
                if (_lockCommand)
                {
                    RaisePropertyChanged("SelectedMenuItem");
                    return;
                }
                _lockCommand = true;
                // TimeSpan(0, 0, 0, 0, n) is n milliseconds. For example, a value of 500 keeps the
                // lock for half a second, and then TimerElapsed releases it.
                Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
                // The lock is already taken at this point, so a non-matching title still blocks
                // choices until the timer fires.
                if (value.Title == pvrResource.DlgStorageDataTitle)
                {
                    this.CoreMethods.PushPageModel<StorageDataPageModel>(true);
                }
                else if (value.Title == pvrResource.DlgUpdateIODDTitle)
                {
                    this.CoreMethods.PushPageModel<IODDUpdatePageModel>(true);
                }
                RaisePropertyChanged("SelectedMenuItem");
            }
        }
        /// <summary>
        /// Returning false tells Device.StartTimer not to repeat, so the callback runs once per
        /// choice.
        /// </summary>
        bool TimerElapsed() { _lockCommand = false; return false; }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The key must match the one HomePageModel sends after its "never downloaded" dialog
            // closes. The subscription lasts only while this page is shown, because
            // ViewIsDisappearing removes it.
            MessagingCenter.Subscribe<Classes.Messages.SwitchToIoddUpdatePageMessage>(this, "SwitchToIoddUpdatePage", SwitchToIoddUpdatePage);
        }

        /// <summary>
        /// The method is async void, so no caller can observe a failure; exceptions from the push
        /// are logged here instead.
        /// </summary>
        private async void SwitchToIoddUpdatePage(Classes.Messages.SwitchToIoddUpdatePageMessage obj)
        {
            try
            {
                await this.CoreMethods.PushPageModel<IODDUpdatePageModel>(true);
            }
            catch(Exception ex)
            {
                ex.WriteExceptionToConsole(false,"SwitchToIoddUpdatePage");
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<Classes.Messages.SwitchToIoddUpdatePageMessage>(this, "SwitchToIoddUpdatePage");
            base.ViewIsDisappearing(sender, e);
        }
    }
}
