/*
 * Describes one Wi-Fi network as it is shown and edited in the app: its SSID, BSSID, signal value,
 * pass phrase, a BLE flag, security type, a display text and whether it is connected. Every setter
 * compares the new value with the stored one and returns early when nothing changed, so
 * PropertyChanged fires only on real changes. String comparisons are ordinal and case-sensitive.
 * The constructor sets the defaults to no security and not connected.
 */
using System;
using System.ComponentModel;

namespace DrateMex.Models
{
    public class WifiConnection : INotifyPropertyChanged
    {
        private string _ssid;
        private string _bSSID;
        private int _signal;
        private string _passPhrase;
        private bool _bLE;
        private WifiSecurity _security;
        private string _wifiDisplayedDescription;
        private bool _isConnected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SSID
        {
            get => _ssid;
            set
            {
                // Ordinal comparison: "Lab" and "lab" are different SSIDs, and replacing one with
                // the other raises the event.
                if (string.Equals(_ssid, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._ssid = value;
                OnPropertyChanged(nameof(this.SSID));
            }
        }

        public string BSSID
        {
            get => _bSSID;
            set
            {
                if (string.Equals(_bSSID, value, StringComparison.Ordinal))
                {
                    return;
                }

                _bSSID = value;
                OnPropertyChanged(nameof(this.BSSID));
            }
        }

        public int Signal
        {
            get => _signal;
            // The signal is stored as given; no range or unit is enforced here.
            set
            {
                if (_signal == value)
                {
                    return;
                }

                _signal = value;
                OnPropertyChanged(nameof(this.Signal));
            }
        }

        public string PassPhrase
        {
            get => _passPhrase;
            set
            {
                // The pass phrase is kept as a plain string in memory and, like the other
                // properties, is announced to bound views when it changes.
                if (string.Equals(_passPhrase, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passPhrase = value;
                OnPropertyChanged(nameof(this.PassPhrase));
            }
        }

        public bool BLE
        {
            get => _bLE;
            set
            {
                if (_bLE == value)
                {
                    return;
                }

                _bLE = value;
                OnPropertyChanged(nameof(this.BLE));
            }
        }
        public WifiSecurity Security
        {
            get => _security;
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

        public string WifiDisplayedDescription
        {
            get => _wifiDisplayedDescription;
            set
            {
                if (string.Equals(_wifiDisplayedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _wifiDisplayedDescription = value;
                OnPropertyChanged(nameof(this.WifiDisplayedDescription));
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                {
                    return;
                }

                _isConnected = value;
                OnPropertyChanged(nameof(this.IsConnected));
            }
        }

        public WifiConnection()
        {
            // Security is set through its setter. IsConnected already defaults to false, so its
            // setter returns early and raises nothing.
            this.Security = WifiSecurity.None;
            this.IsConnected = false;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on the caller's thread; with no subscribers the
            // null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
