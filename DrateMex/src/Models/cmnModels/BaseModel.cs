using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DrateMex.Models.cmnModels
{
    /// <summary>
    /// Base of the app's plain models: raises PropertyChanged for the models that bind to the UI.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
