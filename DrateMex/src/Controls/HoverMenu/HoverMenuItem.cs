/*
 * Pairs a floating-menu entry's display text with an enum id that tells which entry was chosen.
 */
namespace DrateMex.Controls.HoverMenu
{
    public class HoverMenuItem
    {
        public enum MenuItems
        {
            IODD,
            SETTINGS,
            STORAGE_DATA,
            INFO,
            MOCK_MASTER_CONFIGURATION
        }

        public string MenuItemName { get; set; }
        public HoverMenuItem.MenuItems MenuItemId { get; set; }
    }
}
