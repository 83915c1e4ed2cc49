/*
 * Screens of the navigation stack by their position, for NavigateToSpecificPage: the page models
 * pass 2 to go back to the device (master) overview.
 */
namespace DrateMex.Models
{
    public enum MasterDetailPageType
    {
        DeviceOverview = 2
    }
}
