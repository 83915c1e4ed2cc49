/*
 * Names the four menus and three role-based menu sets; getMenuPerRole returns one menu per
 * IoddMenu for a chosen IoddMenuRole.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents
{
    enum IoddMenu
    {
        IdentificationMenu, ParameterMenu, ObservationMenu, DiagnosisMenu
    }
    enum IoddMenuRole { ObserverRoleMenuSet, MaintenanceRoleMenuSet, SpecialistRoleMenuSet, }

}
