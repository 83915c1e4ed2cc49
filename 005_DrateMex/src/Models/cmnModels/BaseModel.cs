/*
 * Base of the app's data models: reports changed properties to bindings.
 */
using System.ComponentModel;

namespace DrateMex.Models.cmnModels
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
