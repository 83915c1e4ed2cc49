/*
 * An entry of the hamburger menu: Id is the key the pages switch on, Title the text shown, and
 * SubMenus the pages of a carousel that the entry opens.
 */
using System.Collections.Generic;

namespace DrateMex.Controls.HamburgerSlideMenu.Models
{
    public class Menu
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsSelected { get; set; }
        public List<MenuItemModel> SubMenus { get; set; } = new List<MenuItemModel>();
    }
}
