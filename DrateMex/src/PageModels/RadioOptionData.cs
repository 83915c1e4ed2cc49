/*
 * Bundles a dialog title, a message identifier and a list of selectable menu items; the
 * constructor sets both strings and starts the list empty.
 */
using System.Collections.Generic;
using DrateMex.Models;
namespace DrateMex.PageModels
{
    public class RadioOptionData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public List<SelectableMenuItem> MenuItemList { get; set; }

        public string DialogTitle { get; set; }
        public string MessageIdentifier { get; set; }

        public RadioOptionData(string title, string messageIdentifier)
        {
            DialogTitle = title;
            MessageIdentifier = messageIdentifier;
            // Starting with an empty list rather than null lets callers add options right after
            // construction without a null check.
            MenuItemList= new List<SelectableMenuItem>();
        }
    }
}
