using Plugin.CrossBluetooth.Shared.Classes.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.CrossBluetooth
{
    ///<summary>
    ///Interfaces for the cross-platform Bluetooth plugin
    ///</summary>
    public interface ICrossBluetooth
    {
        /// <summary>
        /// 1)Initialize the Bluetooth settings
        /// 2)Enable Bluetooth
        /// 3)Scan for paired devices and attempting to connect to it
        /// </summary>
        /// <param name="config">BluetoothConfig</param>
        void Init(BluetoothConfig config);

        ///<summary>
        ///Enables Bluetooth (async and returns bool)
        ///</summary>
        Task<bool> EnableAsync();

        /// <summary>
        /// Enable Bluetooth
        /// </summary>
        bool Enable();

        /// <summary>
        /// Scan available Bluetooth devices in range (async)
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <returns>true on success</returns>
        Task<bool> ScanBluetoothDevicesAsync(int timeout);

        /// <summary>
        /// Scan available Bluetooth devices in range
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <returns>true on success</returns>
        bool ScanBluetoothDevices(int timeout);

        /// <summary>
        /// Stop scanning for devices
        /// </summary>
        bool StopScanningBluetoothDevices();

        /// <summary>
        /// Connect to a device (async)
        /// </summary>
        /// <param name="bluetoothConnection">BluetoothConnection</param>
        /// <returns>true on success</returns>
        Task<bool> ConnectDeviceAsync(BluetoothConnection bluetoothConnection);

        /// <summary>
        /// Disconnect a device (async)
        /// </summary>
        /// <returns>true on success</returns>
        Task<bool> DisconnectDeviceAsync(BluetoothConnection bluetoothConnection);

        /// <summary>
        /// Write data to Bluetooth device
        /// </summary>
        /// <param name="apiRequest">the data</param>
        Task<bool> WriteDataToConnectedDevice(ApiRequest apiRequest);
        Task<ApiResponse<byte[]>> WriteDataToConnectedDeviceWithoutRaisingEvent(ApiRequest apiRequest);

        /// <summary>
        /// Returns if Bluetooth is enabled
        /// </summary>
        bool IsBluetoothEnabled();

        /// <summary>
        /// Returns paired devices
        /// </summary>
        List<BluetoothConnection> GetPairedDevices();

        /// <summary>
        /// Returns a predefined BluetoothConnection
        /// </summary>
        BluetoothConnection GetBluetoothConnection();
    }

    public enum PlugType
    {
        Inline, Multi,
        // Names the app uses for the same adapter kinds
        BT_Inline = Inline, BtInline = Inline, Basic = Inline, BT_Plug = Inline, BluetoothFD = Inline, Ble = Inline, Hart = Inline, USB = Inline, P2P = Inline,
        BT = Multi, Bluetooth = Multi, PlugBox = Multi
    }
}
