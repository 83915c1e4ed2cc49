/*
 * Holds one Bluetooth device's state and keeps IsAvailable in step with a countdown, where setting
 * AvaibilityTimer above zero starts a one-second timer that ticks it down and clears IsAvailable
 * when it runs out.
 */
using System;
using Plugin.CrossBluetooth;
using Xamarin.Forms;

namespace DrateMex.Models
{
    public class BluetoothConnection
    {
        public string DeviceID { get; set; }

        public string DeviceName { get; set; }

        public bool IsConnected { get; set; }

        public bool IsPaired { get; set; }

        public bool IsNew { get; set; }

        public bool IsAvailable { get; set; }

        public bool IsBonded { get; set; }

        public double FadeByValue { get; set; }

        private int _avaibilityTimer;
        private bool _timerRunning;

        public int AvaibilityTimer
        {
            get { return _avaibilityTimer; }
            set
            {
                _avaibilityTimer = value;
                if (value > 0 && !_timerRunning)
                {
                    _timerRunning = true;
                    // The flag keeps a second callback chain from starting when the count is
                    // raised while a timer is already ticking.
                    Device.StartTimer(new TimeSpan(0, 0, 1), CheckAvailability);
                }
            }
        }

        public PlugType AdapterType { get; set; }

        public bool IsInlineAdapter { get; set; }

        public BluetoothConnection()
        {
            FadeByValue = 0.3;
            _timerRunning = true;
            // The count starts at zero, so the first tick marks the device unavailable and stops
            // this timer.
            Device.StartTimer(new TimeSpan(0, 0, 1), CheckAvailability);
        }

        /// <summary>
        /// For a count of 2, the first two ticks mark the device available and leave 1, then 0, and
        /// the third tick marks it unavailable and returns false to stop the timer.
        /// </summary>
        private bool CheckAvailability()
        {
            if (AvaibilityTimer <= 0)
            {
                IsAvailable = false;
                AvaibilityTimer = 0;
                _timerRunning = false;
            }
            else
            {
                IsAvailable = true;
            }
            // This runs in both branches, so a stopped timer leaves the count at -1.
            AvaibilityTimer--;
            return _timerRunning;
        }

    }
}
