/*
 * Bundles a dialog title, a message identifier, an optional sender page, an action-bar flag and a
 * list of selectable menu items. The three constructors differ only in whether the flag and the
 * list are passed in.
 */
using DrateMex.Interfaces;
using System.Collections.Generic;

namespace DrateMex.Models
{
    public class RadioOptionSelector
    {
        public string DialogTitle { get; }
        public ISenderPage SenderPage { get; }
        public string MessageIdentifier { get; }
        /// <summary>
        /// Get-only and set only by a constructor; the first constructor leaves it false.
        /// </summary>
        public bool ExistActionbar { get; }
        public List<SelectableMenuItem> MenuItemList { get; set; }

        /// <summary>
        /// Starts with an empty menu list, so items can be added afterwards.
        /// </summary>
        public RadioOptionSelector(string title, string messageIdentifier, ISenderPage senderPage = null)
        {
            DialogTitle = title;
            MessageIdentifier = messageIdentifier;
            MenuItemList = new List<SelectableMenuItem>();
            SenderPage = senderPage;
        }

        public RadioOptionSelector(string title, string messageIdentifier, bool existActionbar, ISenderPage senderPage = null)
        {
            DialogTitle = title;
            MessageIdentifier = messageIdentifier;
            ExistActionbar = existActionbar;
            MenuItemList = new List<SelectableMenuItem>();
            SenderPage = senderPage;
        }

        public RadioOptionSelector(string title, string messageIdentifier, bool existActionbar, List<SelectableMenuItem> menuItemList, ISenderPage senderPage = null)
        {
            DialogTitle = title;
            MessageIdentifier = messageIdentifier;
            ExistActionbar = existActionbar;
            // Keeps the caller's list itself, so later changes to it are shared with the caller; a
            // null list is kept as given.
            MenuItemList = menuItemList;
            SenderPage = senderPage;
        }
    }
}
