/*
 * An event the generic events view of the second constructor is set to (GenericCockpitEventsPage.CurrentEvent).
 */
namespace DrateMex.MultiAdapter.Model
{
    public class GenericEventModel
    {
    }
}
