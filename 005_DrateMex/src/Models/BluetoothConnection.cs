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

        public int AvaibilityTimer { get; set; }

        public PlugType AdapterType { get; set; }

        public bool IsInlineAdapter { get; set; }

        public BluetoothConnection()
        {
            FadeByValue = 0.3;
            Device.StartTimer(new TimeSpan(0, 0, 1), CheckAvailability);
        }

        private bool CheckAvailability()
        {
            if (AvaibilityTimer <= 0)
            {
                IsAvailable = false;
                AvaibilityTimer = 0;
            }
            else
            {
                IsAvailable = true;
            }
            AvaibilityTimer--;
            return true;
        }

    }
}
