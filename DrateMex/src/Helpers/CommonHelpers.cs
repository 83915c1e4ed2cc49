/*
 * Sizes the page models give their lists: the height of one list item with the given number of
 * text rows (48 for one row, 24 more for each further row).
 */
namespace DrateMex.Helpers
{
    public static class CommonHelpers
    {
        public static double ListItemHeight(int rows)
        {
            return 24 + 24 * rows;
        }
    }
}
