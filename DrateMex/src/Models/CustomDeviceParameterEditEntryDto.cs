/*
 * Wraps one editable device parameter as a list row: it pairs the parameter entry with the value
 * the user entered and reports whether that edit differs from the device's current value. IsDirty
 * and CurrentValue are computed from DeviceParameterDto, NewValue and IsButtonTapped, so each of
 * those setters also raises change events for the derived properties. Step and command identifiers
 * and a command object travel with the row. RaisePropertyChange lets callers force the dirty state
 * and the new value to be read again.
 */
using System;
using System.ComponentModel;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Xamarin.Forms;

namespace DrateMex.Models
{
    public class CustomDeviceParameterEditEntryDto : INotifyPropertyChanged
    {
        private int _configurationStepId;
        private int _commandId;
        private DeviceParameterEditEntryDto _deviceParameterDto;
        private string newValue;
        private bool _isValueUpdated;
        private int _commandType;
        private Command<CustomDeviceParameterEditEntryDto> _command;
        private bool _isButtonTapped;

        public int ConfigurationStepId
        {
            get { return _configurationStepId; }
            set
            {
                if (_configurationStepId == value)
                {
                    return;
                }
                _configurationStepId = value;
                RaisePropertyChanged(nameof(this.ConfigurationStepId));
            }
        }
        public int CommandId
        {
            get { return _commandId; }
            set
            {
                if (_commandId == value)
                {
                    return;
                }
                _commandId = value;
                RaisePropertyChanged(nameof(this.CommandId));
            }
        }

        public DeviceParameterEditEntryDto DeviceParameterDto
        {
            get { return _deviceParameterDto; }
            set
            {
                if (Equals(_deviceParameterDto, value))
                {
                    return;
                }
                // IsDirty and CurrentValue are both computed from the entry, so they are announced
                // along with it.
                _deviceParameterDto = value;
                RaisePropertyChanged(nameof(this.IsDirty));
                RaisePropertyChanged(nameof(this.CurrentValue));
                this.RaisePropertyChanged(nameof(this.DeviceParameterDto));
            }
        }

        public bool IsDirty 
        { 
            get
            {
                // No user input yet means the row is not dirty.
                if (NewValue == null) return false;
                // For button entries that are not combo boxes, dirtiness is the tap flag rather
                // than a value comparison. DeviceParameterDto must be set whenever NewValue is
                // non-null, because it is dereferenced here.
                if (DeviceParameterDto.isButton() && !DeviceParameterDto.isCombobox()) 
                    return IsButtonTapped;
                // Otherwise an ordinal comparison with the device value decides: with current "5",
                // a new "5" is clean, while "6" or "5.0" is dirty.
                if (NewValue.Equals(CurrentValue)) 
                    return false;
                return true;
            } 
        }
        /// <summary>
        /// Exposes the object itself as a property, so a binding path can reach the whole row.
        /// </summary>
        public CustomDeviceParameterEditEntryDto Instance { get { return this; } }

        public string CurrentValue
        {
            get
            {
                // Returns an empty string when no entry is set; otherwise it reads the parameter's
                // value directly, so changes to that value raise no event here.
                if (DeviceParameterDto != null)
                {
                    return DeviceParameterDto.DeviceParameter.Value;
                }

                return String.Empty;
            }
        }
        public string NewValue 
        {
            get
            {
                return this.newValue;
            }
            set
            {
                if (String.Equals(this.newValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.newValue = value;
                // IsDirty depends on NewValue, so it is announced together with it.
                RaisePropertyChanged(nameof(this.IsDirty));
                RaisePropertyChanged(nameof(this.NewValue));

                bool dirty = IsDirty;
            }
        }

        public bool IsValueUpdated
        {
            get { return _isValueUpdated; }
            set
            {
                if (_isValueUpdated == value)
                {
                    return; 
                }
                _isValueUpdated = value;
                RaisePropertyChanged(nameof(this.IsValueUpdated));
            }
        }
       
        public int CommandName
        {
            get { return _commandType; }
            set
            {
                if (_commandType == value)
                {
                    return;
                }
                _commandType = value;
                this.RaisePropertyChanged(nameof(this.CommandName));
            }
        }
        public Command<CustomDeviceParameterEditEntryDto> SystemCommand {
            get { return _command; }
            set
            {
                if (Equals(this.SystemCommand, value))
                {
                    return;
                }
                _command = value;
                RaisePropertyChanged(nameof(this.SystemCommand));
            }
        }

        public bool IsButtonTapped
        {
            get { return _isButtonTapped; }
            set
            {
                if (_isButtonTapped == value)
                {
                    return;
                }
                _isButtonTapped = value;
                // For button entries IsDirty follows this flag, so its change is announced too.
                RaisePropertyChanged(nameof(IsDirty));
                RaisePropertyChanged(nameof(IsButtonTapped));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Announces IsDirty and NewValue again without changing anything, so bindings re-read
        /// them, e.g. after the device value read by CurrentValue has changed, which nothing in
        /// this class detects.
        /// </summary>
        public void RaisePropertyChange()
        {
            RaisePropertyChanged(nameof(this.IsDirty));
            RaisePropertyChanged(nameof(this.NewValue));
        }
    }
}
