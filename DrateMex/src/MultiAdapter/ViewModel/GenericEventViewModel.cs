/*
 * Binding context of the generic events view of the second constructor: the trends it shows and
 * the event they belong to.
 */
using System.Collections.ObjectModel;
using DrateMex.MultiAdapter.Model;

namespace DrateMex.MultiAdapter.ViewModel
{
    public class GenericEventViewModel
    {
        public ObservableCollection<GenericProcessCutViewModel> Trends { get; set; }

        public GenericEventModel CurrentEvent { get; private set; }

        public void Reset(GenericEventModel currentEvent)
        {
            CurrentEvent = currentEvent;
        }
    }
}
