/*
 * One process trend shown beside an event by the generic events view of the second constructor.
 */
namespace DrateMex.MultiAdapter.ViewModel
{
    public class GenericProcessCutViewModel
    {
    }
}
