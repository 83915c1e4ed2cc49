/*
 * A list of menu items with a group title, usable as one group of a grouped list; only a change of
 * the title is reported, not the adding or removing of items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DrateMex.Models
{
    public class GroupedMenuItemList : List<MenuItem>, INotifyPropertyChanged
    {
        private string _group;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Group
        {
            get => _group;
            set
            {
                if (string.Equals(_group, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._group = value;
                OnPropertyChanged(nameof(this.Group));
            }
        }

        public List<MenuItem> MenuItems
        {
            // Returns this same list, not a copy, so items added through MenuItems belong to the
            // group.
            get => this;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
