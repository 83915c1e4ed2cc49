/*
 * Holds one static flag that starts false and is shared app-wide.
 */
namespace DrateMex.Classes
{
    public static class StaticMembersHelper
    {
        public static bool IsBluetoothDisconnectionMessageInitiated = false;
        internal static void AddTabBarItems()
        {
        }
    }
}
