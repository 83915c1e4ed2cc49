/*
 * Android backend for ICrossBluetooth that forwards every call to the shared
 * Android.BluetoothManager instance captured at construction. Synchronous members call the manager
 * directly, and the async ones run the same call on a task. Init stores configuration statically
 * on the manager type. Writing with a reply depends on CrossBluetooth.ConnectedDevice, which is
 * set when a SocketConnectionSuccess event is raised, so a socket must be connected before a reply
 * can be read back.
 */
using Android.Content;
using Android.Util;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Android.Util.Log;

namespace Plugin.CrossBluetooth
{
    /// <summary>
    /// Implementation fro android
    /// </summary>
    public class CrossBluetoothImplementation : ICrossBluetooth
    {
        private Android.BluetoothManager _bluetoothManager;
        /// <summary>
        /// Indicates whether api call is initialized
        /// </summary>
        internal static bool IsApiInitialized { get; set; }
        /// <summary>
        /// Created on first access to Instance and reused afterwards; CrossBluetooth.Current
        /// returns this same object when UseMock is false.
        /// </summary>
        private static CrossBluetoothImplementation _instance;
        /// <summary>
        /// Returns  instance
        /// </summary>
        public static CrossBluetoothImplementation Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CrossBluetoothImplementation();
                return _instance;
            }
        }
        /// <summary>
        /// Constructor for CrossBluetooth Impl
        /// </summary>
        public CrossBluetoothImplementation()
        {
            _bluetoothManager = Android.BluetoothManager.Instance; ;
        }

        #region ICrossBluetooth Implementation

        public Task<bool> ConnectDeviceAsync(BluetoothConnection bluetoothConnection)
        {
            // Creating the task and calling Start schedules the work on the current task
            // scheduler. Only DeviceID from the connection is passed to the manager.
            var task = new Task<bool>(() => { return _bluetoothManager.ConnectDevice(bluetoothConnection.DeviceID); });
            task.Start();
            return task;
        }
        public Task<bool> DisconnectDeviceAsync(BluetoothConnection bluetoothConnection)
        {
            var task = new Task<bool>(() => { return _bluetoothManager.CloseActiveSocket(true); });
            task.Start();
            return task;
        }

        public bool Enable()
        {
            return _bluetoothManager.EnableBluetooth();
        }

        public Task<bool> EnableAsync()
        {
            var task = new Task<bool>(() => { return _bluetoothManager.EnableBluetooth(); });
            task.Start();
            return task;
        }

        public void Init(BluetoothConfig config)
        {
            // Assigns a static property on the manager type, so the configuration is shared by
            // every manager instance rather than kept per implementation.
            Android.BluetoothManager.BluetoothConfig = config;
        }
        public bool IsBluetoothEnabled()
        {
            return _bluetoothManager.IsBluetoothEnabled();
        }

        /// <summary>
        /// Discovery for Bluetooth Devices
        /// </summary>
        /// <param name="timeout"> Time to wait for next device search.</param>
        /// <returns></returns>
        public bool ScanBluetoothDevices(int timeout)
        {
            throw new NotImplementedException();
        }

        public Task<bool> ScanBluetoothDevicesAsync(int timeout)
        {
            // Task.Run queues the scan on the thread pool, and the timeout is passed through
            // unchanged.
            return Task.Run(() => { return _bluetoothManager.ScanBluetoothDevices(timeout); });
        }
        public bool StopScanningBluetoothDevices()
        {
            return _bluetoothManager.StopScanningBluetoothDevices().Value;
        }

        public Task<bool> WriteDataToConnectedDevice(ApiRequest apiRequest)
        {
            // Reports only whether the write succeeded; no reply is read here. When Bluetooth is
            // off it returns false without attempting a write.
            var task = new Task<bool>(() =>
            {
                if (_bluetoothManager.IsBluetoothEnabled())
                {
                    return _bluetoothManager.WriteToDevice(apiRequest) ? true : false;
                }
                else
                    return false;
            });
            task.Start();                             
            return task;
         
        }
        public Task<ApiResponse<byte[]>> WriteDataToConnectedDeviceWithoutRaisingEvent(ApiRequest apiRequest)
        {
            // Writes and then reads on one pool task. A disabled adapter or a failed write returns
            // a failed response carrying the request's command id. A successful write is followed
            // by a read whose routine depends on whether ConnectedDevice is a multi adapter.
            return Task.Run(() =>
            {
                try
                {
                    if (_bluetoothManager.IsBluetoothEnabled())
                    {
                        if (_bluetoothManager.WriteToDevice(apiRequest))
                        {
                            // ConnectedDevice must already be set. If it is null, the
                            // NullReferenceException is caught below and returned as a failed
                            // response.
                            var resp = CrossBluetooth.ConnectedDevice.IsMultiAdapter() ? _bluetoothManager.ReadFromDeviceForMultiAdapter(apiRequest, false) :
                                                 _bluetoothManager.ReadFromDevice(apiRequest, false);
                            // Only a successful read is returned; a null or failed read falls
                            // through to the null return after the branches.
                            if (resp != null && resp.IsSuccess)
                            {
                                global::Android.Util.Log.Debug("CrossBluetooth", "Returning read data");
                                return resp;
                            }

                        }
                        else
                        {
                            //failure to write
                            return new ApiResponse<byte[]>()
                            {
                                CommandId = apiRequest.Commandid,
                                Data = null,
                                ErrorMessage = "Error in data writing",
                                Exception = null,
                                IsSuccess = false
                            };
                        }
                    }
                    else
                    {
                        //failure bluetooth not enable
                        return new ApiResponse<byte[]>()
                        {
                            CommandId = apiRequest.Commandid,
                            Data = null,
                            ErrorMessage = "bluetooth is not enabled",
                            Exception = null,
                            IsSuccess = false
                        };
                    }
                    // Reached only when the write succeeded but the read did not, so callers must
                    // handle a null result as well as a failed response.
                    return null;
                }
                catch (Exception ex)
                {
                    // Any exception from the manager or the ConnectedDevice lookup becomes a
                    // failed response holding the exception, with no command id or error message.
                    return new ApiResponse<byte[]>() { IsSuccess = false, Data = null, Exception = ex };
                }
            });
        }

        #endregion ICrossBluetooth Implementation

        /// <summary>
        /// Get the List of device paired/bind
        /// </summary>
        public List<BluetoothConnection> GetPairedDevices()
        {
            // Passes through the manager's list of paired devices.
            return _bluetoothManager.GetPairedDeviceList();
        }

        public BluetoothConnection GetBluetoothConnection()
        {
            // Returns the last connection recorded by a SocketConnectionSuccess event, or null if
            // none has been raised.
            return CrossBluetooth.ConnectedDevice;
        }
    }

}
