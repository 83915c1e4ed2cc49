/*
 * Enums of the parameterization wizard: the sub-menu index (HamburgerSlideMenu.ParameterizationSelectedMenu,
 * 1 = first carousel page) of each wizard step.
 */
namespace DrateMex
{
    public static class LRDEnums
    {
        public enum ParameterSelectedMenuForListWizard
        {
            IdentificationWizard = 1
        }
    }
}
