/*
 * The view model CockpitEventsPage looks for to give its quit button a command; no page of the app
 * binds the events view to one yet.
 */
namespace DrateMex.ViewModels
{
    public class DynamicViewModel
    {
    }
}
