/*
 * Parameter ids (DeviceParameter.Parameter as the IODD library names them: the Name textId, with
 * a record item's textId after a dot) of the identification step that every sensor page shares.
 * Standard variables carry STD_TN_ textIds, device variables TI_<variable>_Name.
 */
namespace DrateMex.Classes.ParameterClasses
{
    public class ParameterBaseClass
    {
        public string ApplicationTag { get; } = "STD_TN_ApplicationSpecificTag";

        public string FunctionalTag { get; } = "STD_TN_FunctionTag";

        public string LocationTag { get; } = "STD_TN_LocationTag";

        public string InstallationDate { get; } = "TI_Installation_Date_Name";
    }
}
