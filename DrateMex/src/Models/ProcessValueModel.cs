/*
 * One decoded process value as a cockpit list shows it: its description, value, unit, validity
 * and the IODD id of the process data item. Value, Desc, Unit and IsValid raise PropertyChanged,
 * because the cockpit updates listed items in place when new process data arrives.
 */
using System.ComponentModel;

namespace DrateMex.Models
{
    public class ProcessValueModel : INotifyPropertyChanged
    {
        private string _desc;
        private string _value;
        private string _unit;
        private bool _isValid;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProcessValueModel(string desc, string value, string unit, bool isValid)
        {
            _desc = desc;
            _value = value;
            _unit = unit;
            _isValid = isValid;
        }

        public string ID { get; set; }

        public string Desc
        {
            get => _desc;
            set
            {
                if (_desc == value) return;
                _desc = value;
                OnPropertyChanged(nameof(Desc));
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string Unit
        {
            get => _unit;
            set
            {
                if (_unit == value) return;
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value) return;
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
