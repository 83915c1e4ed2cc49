/*
 * Names of the menu types that pages pass to GetMenu by number.
 */
namespace DrateMex.Controls.HamburgerSlideMenu
{
    public enum HamMenutype
    {
        HamMenuForZennetraAdapter = 3,
        DataMenu = 5,
        DataWithPwMenu = 9
    }
}
