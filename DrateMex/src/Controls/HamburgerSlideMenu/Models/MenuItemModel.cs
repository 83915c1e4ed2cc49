/*
 * A sub menu of the hamburger menu: one page of a carousel, by its position.
 */
namespace DrateMex.Controls.HamburgerSlideMenu.Models
{
    public class MenuItemModel
    {
        public string Title { get; set; }
        public int Index { get; set; }
        public bool IsSelected { get; set; }
    }
}
