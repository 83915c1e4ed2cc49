/*
 * Backs a single-choice list page that reports the chosen item's name through MessagingCenter.
 * Init copies the item list, title and message key from a RadioOptionSelector. SelectItem, reached
 * through SelectCommand or called directly with a name, marks the chosen item, sends its name (or
 * an empty string) under MessageIdentifier and leaves the page. Once either overload sets the
 * shared _locker flag, any later SelectItem call on the same instance returns at once, so each
 * instance handles a single selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Models;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    public class RadioOptionSelectorPageModel : FreshMvvm.FreshBasePageModel
    {
        string _dialogTitle;
        public string DialogTitle
        {
            get => _dialogTitle;
            set
            {
                if (string.Equals(_dialogTitle, value, StringComparison.Ordinal))
                    return;
                _dialogTitle = value;
                RaisePropertyChanged(nameof(DialogTitle));
            }
        }

        /// <summary>
        /// Message key for every MessagingCenter.Send below; set from the init data, with no change
        /// notification.
        /// </summary>
        public string MessageIdentifier;

        List<SelectableMenuItem> _menuItemList;
        public List<SelectableMenuItem> MenuItemList
        {
            get => _menuItemList;
            set
            {
                // List<T> does not override Equals, so this is a reference comparison: assigning
                // the same list instance raises no notification, even if its contents changed.
                if (object.Equals(MenuItemList, value))
                    return;
                _menuItemList = value;
                RaisePropertyChanged(nameof(MenuItemList));
            }
        }

        Command _selectCommand;
        public Command SelectCommand
        {
            get => _selectCommand;
            set
            {
                if (Equals(_selectCommand, value))
                    return;
                _selectCommand = value;
                RaisePropertyChanged(nameof(SelectCommand));
            }
        }

        public RadioOptionSelectorPageModel()
        {
            // Starts with an empty list so MenuItemList.Count is valid before Init runs.
            MenuItemList = new List<SelectableMenuItem>();
            SelectCommand = new Command(SelectItem);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
            // Precondition: initData must be a RadioOptionSelector; any other type throws here,
            // and null fails on the next line.
            var initDataModel = (RadioOptionSelector)initData;
            MenuItemList = initDataModel.MenuItemList;
            DialogTitle = initDataModel.DialogTitle;
            MessageIdentifier = initDataModel.MessageIdentifier;
        }

        bool _locker;
        [SuppressMessage("Major Code Smell", "S3776: _locker is reset by method timers")]
        public void SelectItem(object obj)
        {
            if (_locker)
                return;

            _locker = true;
            if (obj == null)
                return;
            var selectableMenuItem = (SelectableMenuItem)obj;
            var isAnySelected = false;
            var selectedItem = "";

            // A one-item list acts as a toggle: a second tap unselects it and sends an empty
            // string instead of the name.
            if (MenuItemList.Count == 1)
            {
                MenuItemList[0].IsSelected = !MenuItemList[0].IsSelected;
                if (MenuItemList[0].IsSelected)
                {
                    MessagingCenter.Send(this, MessageIdentifier, selectableMenuItem.Name);
                }
                else
                {
                    MessagingCenter.Send(this, MessageIdentifier, "");
                }
                // Pops the page only when the navigation stack has entries; this branch returns
                // without reaching the multi-item path.
                if (CurrentPage.Navigation.NavigationStack.Any())
                {
                    CurrentPage.Navigation.PopAsync();
                }
                return;
            }

            // Clears every item and reselects the ones whose name matches. Example: items A, B, C
            // and a tap on B leave only B selected and send "B". A name matching no item clears
            // all of them and sends "".
            foreach (var menuItem in MenuItemList)
            {
                menuItem.IsSelected = false;
                if (selectableMenuItem.Name == menuItem.Name)
                {
                    menuItem.IsSelected = true;
                    isAnySelected = true;
                }
            }

            try
            {
                if (isAnySelected)
                    selectedItem = selectableMenuItem.Name;

                MessagingCenter.Send(this, MessageIdentifier, selectedItem);

                // Arguments are FreshMvvm's modal flag (false) and animate flag (true), so this is
                // an animated, non-modal pop.
                CoreMethods.PopPageModel(false, true);
            }
            catch (Exception e)
            {
                // A failing send or pop is logged and swallowed; selection changes already made
                // stay in place.
                e.WriteExceptionToConsole(false, "SelectItem");
            }
        }


        [SuppressMessage("Major Code Smell", "S3776: _locker is reset by method")]
        public void SelectItem(string obj)
        {
            if (_locker)
                return;

            _locker = true;
            if (obj == null)
                return;

            var selectedMenu = obj;
            var isAnySelected = false;
            var selectedItem = "";

            if (MenuItemList.Count == 1)
            {
                MenuItemList[0].IsSelected = !MenuItemList[0].IsSelected;
                if (MenuItemList[0].IsSelected)
                {
                    MessagingCenter.Send(this, MessageIdentifier, selectedMenu);
                }
                else
                {
                    MessagingCenter.Send(this, MessageIdentifier, "");
                }
                if (CurrentPage.Navigation.NavigationStack.Any())
                {
                    CurrentPage.Navigation.PopAsync();
                }
                return;
            }

            foreach (var menuItem in MenuItemList)
            {
                menuItem.IsSelected = false;
                if (selectedMenu == menuItem.Name)
                {
                    menuItem.IsSelected = true;
                    isAnySelected = true;
                }
            }


            if (isAnySelected) selectedItem = selectedMenu;

            MessagingCenter.Send(this, MessageIdentifier, selectedItem);

            CoreMethods.PopPageModel(false, true);
        }
    }
}
