/*
 * Plain data holder describing one adapter as the backends report it. It has a helper that
 * classifies its plug type and a private countdown that derives availability from AvaibilityTimer.
 */
using System.Linq;

namespace Plugin.CrossBluetooth
{
    /// <summary>
    /// Representation of BluetoothConnection
    /// </summary>
    public class BluetoothConnection
    {
        /// <summary>
        /// Unique identifier for Device from Adapter
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// GEts or sets the Name of the device
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the name of the Adapter(Plug by vendor)
        /// </summary>
        public string AdapterFullName { get; set; }
        /// <summary>
        /// Gets or sets wether device is connected
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Get or sets wether device is paired
        /// </summary>
        public bool IsPaired { get; set; }
        /// <summary>
        /// Gets or sets wether Device is new
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// Gets or sets wether device is available
        /// </summary>
        public bool IsAvailable { get; set; }
        /// <summary>
        /// Gets or sets wether Device is bonded
        /// </summary>
        public bool IsBonded { get; set; }
        /// <summary>
        /// Default setting for will change color on faded event
        /// </summary>
        public double FadeByValue { get; set; }
        /// <summary>
        /// Gets or sets the device Avaibility timer
        /// </summary>
        public int AvaibilityTimer { get; set; }
        /// <summary>
        /// Gets or sets the type of adapter
        /// </summary>
        public PlugType AdapterType { get; set; }
        /// <summary>
        /// Gets or sets the value if it is InlineAdapter type
        /// </summary>
        public bool IsInlineAdapter { get; set; }
        /// <summary>
        /// Gets or sets the device UUID if any
        /// </summary>
        public string DeviceUuid { get; set; }
        /// <summary>
        /// Constructor for BluetoothConnection
        /// </summary>
        public BluetoothConnection()
        {
            // Each new instance starts with 0.3; the other numbers and flags keep their type
            // defaults until a backend fills them.
            FadeByValue = 0.3; //Default value
        }
        /// <summary>
        /// Check the Availability of Device
        /// </summary>
        private bool CheckAvailability()
        {
            // Each call counts the timer down by one and marks the device available while the
            // timer is still positive. With a timer of 2: available, leaving 1; available, leaving
            // 0; then unavailable, reset to 0 and decremented to -1. The result is always true.
            if (AvaibilityTimer <= 0)
            {
                IsAvailable = false;
                AvaibilityTimer = 0;
            }
            else
                IsAvailable = true;

            // The decrement runs on both branches, so an expired timer ends one call at -1, which
            // the next call clamps back to 0 before decrementing again.
            AvaibilityTimer--;
            return true;

        }
        /// <summary>
        /// Returns boolean if connection is of type: Multi
        /// </summary>
        public bool IsMultiAdapter()
        {
            // The Android write path checks this on ConnectedDevice to choose the multi-adapter
            // read routine over the single one.
            return AdapterType == PlugType.Multi;
        }
    }
}
