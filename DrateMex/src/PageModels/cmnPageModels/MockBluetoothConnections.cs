/*
 * Builds a fixed set of five sample Bluetooth connections, all disconnected and with FadeByValue
 * 1.0. The name "CR0032" appears twice, and only its second entry is marked as paired.
 */
using Plugin.CrossBluetooth;

namespace DrateMex.PageModels.cmnPageModels
{
    public class MockBluetoothConnections
    {
        public System.Collections.Generic.List<BluetoothConnection> BluetoothConnections { get; set; }

        public MockBluetoothConnections()
        {
        }

        /// <summary>
        /// Returns a new collection on each call, so a caller that adds or removes entries does not
        /// affect what other callers receive.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<BluetoothConnection> GetMockBluetoothConnections()
        {
           return new System.Collections.ObjectModel.ObservableCollection<BluetoothConnection>
            {
                new BluetoothConnection { DeviceName = "CR0032", IsConnected = false, FadeByValue = 1.0 },
                new BluetoothConnection { DeviceName = "PN2598", IsConnected = false, FadeByValue = 1.0 },
                new BluetoothConnection { DeviceName = "PG2709", IsConnected = false, FadeByValue = 1.0 },
                new BluetoothConnection { DeviceName = "PI2799", IsConnected = false, FadeByValue = 1.0 },
                new BluetoothConnection { DeviceName = "CR0032", IsConnected = false, IsPaired = true, FadeByValue = 1.0 }
            };
        }
    }
}
