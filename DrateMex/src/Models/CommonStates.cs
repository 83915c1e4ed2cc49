/*
 * Holds app-wide connection and session state that views bind to: the selected Bluetooth
 * connection, connection flags, security level, UI language and a subtitle string. Each of these
 * raises PropertyChanged only when its value actually changes. Setting SelectedConnection
 * normalizes the adapter's inline flag and fade value, and also announces the serial number
 * derived from it. The plug name and IO-Link device name are read-only and are written only by
 * FormFullPlugName, FormFullIOLinkDeviceName and ResetSelectedPlugName, which raise no change
 * events, so bound views see new names only when they re-read them. Static helpers strip
 * characters outside ASCII, decimal digits or hex digits from user input.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using DrateMex.Classes;
using Plugin.CrossBluetooth;

namespace DrateMex.Models
{
    public class CommonStates : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SubtitleDeviceComParamString; it may hold null, which the getter
        /// reports as an empty string.
        /// </summary>
        private string _subtitleNodeId;
        private string _selectedConnectionFullPlugName;
        private string _selectedConnectedIOLinkDeviceName;
        private Plugin.CrossBluetooth.BluetoothConnection selectedConnection;
        private bool _isBluetoothDeviceConnected;
        private bool _isConnectedToMultiAdapter;
        private SecurityLevel _security;
        private string _uiLanguage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SubtitleDeviceComParamString
        {
            get
            {
                // Never returns null: a null or empty field gives "", so views always receive a
                // string.
                if (string.IsNullOrEmpty(_subtitleNodeId))
                {
                    return "";
                }
               return _subtitleNodeId;
            }

            set
            {
                // Ordinal, case-sensitive comparison; setting null while the field holds "" still
                // counts as a change and raises the event, even though the getter returns "" both
                // times.
                if (string.Equals(_subtitleNodeId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subtitleNodeId = value;
                OnPropertyChanged(nameof(this.SubtitleDeviceComParamString));
            }
        }
        
        /// <summary>
        /// Serial number represented as a string value for display.
        /// </summary>
        public string SelectedConnectionSerialNumber
        {
            get
            {
                string serial = String.Empty;
                // Takes the last space-separated word of the device name, e.g. "Sensor Adapter
                // 00123" gives "00123"; a name ending in a space splits into a trailing empty
                // word.
                string deviceName = SelectedConnection?.DeviceName;

                if (!string.IsNullOrWhiteSpace(deviceName))
                {
                    serial = deviceName?.Split(' ')?.LastOrDefault();
                }

                // A missing connection, a missing name or an empty last word all give
                // string.Empty, so the result is never null.
                if (string.IsNullOrWhiteSpace(serial))
                {
                    return string.Empty;
                }

                return serial;
            }
        }

        public string SelectedConnectionFullPlugName
        {
            get
            {
                return _selectedConnectionFullPlugName;
            }
        }

        public string SelectedConnectionIOLinkDeviceName
        {
            get
            {
                return _selectedConnectedIOLinkDeviceName;
            }
        }

        public bool IsBluetoothDeviceConnected
        {
            get
            {
                return _isBluetoothDeviceConnected;
            }
            set
            {
                if (_isBluetoothDeviceConnected == value)
                {
                    return;
                }

                _isBluetoothDeviceConnected = value;
                OnPropertyChanged(nameof(this.IsBluetoothDeviceConnected));
            }
        }

        public Plugin.CrossBluetooth.BluetoothConnection SelectedConnection
        {
            get
            {
                return selectedConnection;
            }
            set
            {
                // Returns early when the same connection (per its Equals) is set again, so the
                // normalization and change events below run only for a new value.
                if (object.Equals(this.selectedConnection, value))
                {
                    return;
                }

                Plugin.CrossBluetooth.BluetoothConnection newValue = value;

                // Mutates the incoming connection object itself: PlugBox adapters are marked not
                // inline and P2P adapters inline, while other adapter types keep their flag;
                // FadeByValue is reset to 1.0 for every non-null connection.
                if (newValue != null)
                {
                    if (newValue.AdapterType == Plugin.CrossBluetooth.PlugType.PlugBox)
                    {
                        newValue.IsInlineAdapter = false;
                    }
                    else if (newValue.AdapterType == Plugin.CrossBluetooth.PlugType.P2P)
                    {
                        newValue.IsInlineAdapter = true;
                    }

                    newValue.FadeByValue = 1.0;
                }

                this.selectedConnection = newValue;

                // The serial number is derived from SelectedConnection and has no setter, so it
                // must be announced here for bound views to refresh.
                OnPropertyChanged(nameof(this.SelectedConnectionSerialNumber));
                OnPropertyChanged(nameof(this.SelectedConnection));
            }
        }

        public bool IsConnectedToMultiAdapter
        {
            get
            {
                return _isConnectedToMultiAdapter;
            }
            set
            {
                if (_isConnectedToMultiAdapter == value)
                {
                    return;
                }

                _isConnectedToMultiAdapter = value;
                OnPropertyChanged(nameof(this.IsConnectedToMultiAdapter));
            }
        }

        public SecurityLevel Security
        {
            get
            {
                return _security;
            }
            set
            {
                if (_security == value)
                {
                    return;
                }

                _security = value;
                OnPropertyChanged(nameof(this.Security));
            }
        }

        public string UILanguage
        {
            get
            {
                return _uiLanguage;
            }
            set
            {
                if (string.Equals(_uiLanguage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _uiLanguage = value;
                OnPropertyChanged(nameof(this.UILanguage));
            }
        }

        public CommonStates()
        {
            // Sets the initial security level through the setter; with no subscribers yet, no
            // event reaches anyone.
            this.Security = SecurityLevel.none;
        }

        // form the full plug name
        public void FormFullPlugName(string plugName)
        {
            // Null or empty input clears the name. Otherwise non-ASCII characters are stripped,
            // e.g. "Plug°1" becomes "Plug1". If nothing but whitespace remains, the previous name
            // is kept. No change event is raised in any case.
            try
            {
                if (String.IsNullOrEmpty(plugName))
                {
                    _selectedConnectionFullPlugName = string.Empty;
                }
                else
                {
                    plugName = ValidateString(plugName);
                    if (!string.IsNullOrWhiteSpace(plugName))
                    {
                        _selectedConnectionFullPlugName = plugName ??
                                                          "";
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is written to the console and swallowed, leaving the field as it
                // was.
                e.WriteExceptionToConsole(false, "FormFullPlugName");
            }
        }

        // form the full IO-Link device name
        public void FormFullIOLinkDeviceName(string ioDeviceName)
        {
            try
            {
                // A null name leaves the previous value in place; any other value, even an empty
                // one, gets the prefix, e.g. "42" gives "IO-Link Device 42" and "" gives "IO-Link
                // Device " with a trailing space.
                if (ioDeviceName != null)
                {
                    _selectedConnectedIOLinkDeviceName = $"IO-Link Device {ioDeviceName}";
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, "FormFullIOLinkDeviceName");
            }
        }


        // Remove non ASCII characters from the string
        public static string ValidateString(string aString)
        {
            // Every character above 127 has all its occurrences replaced by the placeholder 'â',
            // which is itself above 127. The string length therefore stays the same and the index
            // stays valid during the loop. The placeholder is then removed in one pass, e.g. "Aé1"
            // becomes "Aâ1" and then "A1". The input must not be null, since its Length is read.
            for (int i = 0; i < aString.Length; i++)
            {
                int aChar = aString[i];
                if (aChar > 127)
                {
                    aString = aString.Replace(aString[i], 'â');
                }
            }

            //after the loop removes all placeholder characters
            aString = Regex.Replace(aString, "â", "");
            return aString;
        }

        // Remove non decimal characters to prevent user from entering non decimals when using the device utilities ui.
        public static string ValidateDecimalString(string aString)
        {
            for (int i = 0; i < aString.Length; i++)
            {
                int charAsInt = aString[i];
                // Keeps only '0' to '9'; signs, decimal points, spaces and everything else are
                // removed, e.g. "-1.5" gives "15".
                if (!Enumerable.Range('0', 10).Contains(charAsInt))
                {
                    aString = aString.Replace(aString[i], 'â');
                }
            }

            //after the loop removes all placeholder characters
            aString = Regex.Replace(aString, "â", "");
            return aString;
        }

        // Remove non hex characters to prevent user from entering non hex characters when using the device utilities ui.
        public static string ValidateHexString(string hString)
        {
            for (int i = 0; i < hString.Length; i++)
            {
                int charAsInt = hString[i];

                // Keeps 0-9, A-F and a-f with their case preserved, e.g. "0x1G" gives "01".
                if ((!Enumerable.Range('0', 10).Contains(charAsInt)) && (!Enumerable.Range('A', 6).Contains(charAsInt)) && (!Enumerable.Range('a', 6).Contains(charAsInt)))
                {
                    hString = hString.Replace(hString[i], 'â');
                }
            }

            //after the loop removes all placeholder characters
            hString = Regex.Replace(hString, "â", "");
            return hString;
        }

        public void ResetSelectedPlugName()
        {
            // Restores both names to their cleared state: an empty plug name, and the bare
            // "IO-Link Device" prefix without a suffix; no change events are raised.
            _selectedConnectionFullPlugName = string.Empty;
            _selectedConnectedIOLinkDeviceName = "IO-Link Device";
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
