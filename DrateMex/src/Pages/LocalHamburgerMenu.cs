/*
 * The entries of the inline adapter's slide menu; a tapped entry arrives as its name
 * (HamburgerEventArgs<string>.EventValue).
 */
namespace DrateMex.Pages
{
    public enum LocalHamburgerMenu
    {
        cockpit,
        adapter_info,
        device_info,
        recording_settings,
        recording_data
    }
}
