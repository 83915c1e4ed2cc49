/*
 * An option of a radio list: its name and whether it is the chosen one.
 */
using System.ComponentModel;

namespace DrateMex.Models
{
    public class SelectableMenuItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public SelectableMenuItem(string name, bool isSelected)
        {
            Name = name;
            _isSelected = isSelected;
        }

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
