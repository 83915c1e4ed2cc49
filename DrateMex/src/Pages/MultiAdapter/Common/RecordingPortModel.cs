/*
 * Holds one recording port's selection, enabled state, name and identifier for data binding. The
 * IsSelected and IsEnabled setters raise PropertyChanged only when the value actually changes.
 * IsPortConnected is a plain field, so changes to it never raise an event.
 */
using System.ComponentModel;

namespace DrateMex.Pages.MultiAdapter.Common
{
    public class RecordingPortModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Returning early on an equal value keeps repeated assignments from notifying
                // bound views again.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaiseOnPropertyChanged(nameof(IsSelected));
            }
        }

        public string Name { get; set; }

        public string Id { get; set; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                RaiseOnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// As a field rather than a property, this value cannot notify bindings when it changes.
        /// </summary>
        public bool IsPortConnected;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaiseOnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
