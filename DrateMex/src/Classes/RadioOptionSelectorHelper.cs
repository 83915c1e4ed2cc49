/*
 * Keeps its own copy of a menu-item list for radio-style option selection.
 */
using DrateMex.Models;
using System.Collections.Generic;

namespace DrateMex.Classes
{
    public class RadioOptionSelectorHelper
    {
        internal List<MenuItem> MenuItems { get { return _menuItems; } }
        internal RadioOptionSelectorHelper(List<MenuItem> menuItems)
        {
            // A null argument leaves the empty list set by the field initializer.
            if (menuItems != null)
                _menuItems = new List<MenuItem>(menuItems);
        }
        private List<MenuItem> _menuItems = new List<MenuItem>();
    }
}
