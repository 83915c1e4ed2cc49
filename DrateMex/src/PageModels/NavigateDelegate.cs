/*
 * Positions in the navigation stack of a multi adapter that NavigateToSpecificPage returns to:
 * the adapter scan, the master overview and the device's cockpit.
 */
namespace DrateMex.PageModels
{
    public static class NavigateDelegate
    {
        public const int Scan = 1;
        public const int MasterOverview = 2;
        public const int Dashboard = 3;
    }
}
