/*
 * An Android broadcast receiver that turns system Bluetooth intents into CrossBluetooth events.
 * OnReceive switches on the intent action. An ACL disconnection, or the adapter being switched
 * off, raises DeviceDisconnected; switching the adapter on raises BluetoothEnabled. Discovery
 * results from configured devices raise DeviceFound, and finished discovery raises
 * ScanningStopped. Pairing requests from configured devices are answered with a fixed PIN and a
 * bond request. IsConfiguredDevice is the shared filter for these branches and matches device
 * names against the prefixes in BluetoothManager.BluetoothConfig.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Util;
using Plugin.CrossLogger;

namespace Plugin.CrossBluetooth.Android.BluetoothReceiver
{
  [BroadcastReceiver(Enabled = true)]
  [IntentFilter(new[] { BluetoothDevice.ActionAclDisconnected,
    BluetoothDevice.ActionFound,
    BluetoothAdapter.ActionStateChanged,
    BluetoothAdapter.ActionDiscoveryStarted,
    BluetoothAdapter.ActionDiscoveryFinished,
    BluetoothDevice.ActionBondStateChanged,
    BluetoothDevice.ActionPairingRequest,
    BluetoothDevice.ActionAclConnected })]
  public class BluetoothReceiver : global::Android.Content.BroadcastReceiver
  {
    private const string DebugTag = "CrossBluetooth";

    public override void OnReceive(Context context, Intent intent)
    {
			// Fixed PIN used only by the pairing branch below, where it is sent as its ASCII
			// bytes.
			string pin = "0000";

			string action = intent.Action;

			Log.Debug(DebugTag, "INTENT ACTION: " + action);

			switch (action)
			{
				case BluetoothDevice.ActionAclDisconnected:     // When bluetooth loses connection with external Bluetooth device
					BluetoothDevice disconnectedDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
					Log.Debug(DebugTag, "Calling ProceeedWithBTDisconnection from ActionAclDisconnected");

					// The event carries a BluetoothConnection built from the intent's device, with
					// the device name used for both DeviceName and AdapterFullName.
					CrossBluetooth.RaiseBluetoothEvent(
						CrossBluetooth.BluetoothEvent.DeviceDisconnected,
						new BluetoothConnection { DeviceID = disconnectedDevice.Address, DeviceName = disconnectedDevice.Name, AdapterFullName = disconnectedDevice.Name }, null, string.Empty, true);

					// raiseEvent is false because DeviceDisconnected has just been raised above
					// for this device.
					BluetoothManager.Instance.CloseActiveSocket(raiseEvent: false);

					break;

				case BluetoothAdapter.ActionStateChanged:   // When the built-in bluetooth adapter state has changes
					  BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
					// DefaultAdapter is null on hardware without Bluetooth, and then the broadcast
					// is ignored.
					if (adapter != null)
					{
						Log.Debug(DebugTag, $"LogMessage: Bluetooth adapter is enabled: {adapter.IsEnabled}");

						if (adapter.IsEnabled)
						{
							CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.BluetoothEnabled, true, null, string.Empty, true);
						}
						else
						{
							Log.Debug(DebugTag, "Calling ProceeedWithBTDisconnection from ActionStateChanged");
							// The flag is cleared before the event is raised, so handlers that
							// read it see the disconnected state. The event reports
							// CrossBluetooth.ConnectedDevice because this intent carries no
							// device.
							BluetoothManager.IsBluetoothDeviceConnected = false;

							CrossBluetooth.RaiseBluetoothEvent(
								CrossBluetooth.BluetoothEvent.DeviceDisconnected,
								CrossBluetooth.ConnectedDevice, null, string.Empty, true);
						}
					}
					break;

				case BluetoothDevice.ActionFound:           // When discovery finds a device


					BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);


						// Both sides are lower-cased before the match, so with the prefix "ab" a
						// device named "AB-12" passes. Devices with blank names never pass.
						if (IsConfiguredDevice(device))
						{

					

							var bluetoothDevice =  new BluetoothConnection
							{
								DeviceName = device.Name,
								DeviceID = device.Address,
								AdapterFullName = device.Name,
							};

							CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.DeviceFound, bluetoothDevice, null, string.Empty, true);
						}
					


					break;

				case BluetoothAdapter.ActionDiscoveryFinished:
					Log.Debug(DebugTag, "LogMessage: Discovery is finished in broadcast receiver .......");
					CrossBluetooth.RaiseBluetoothEvent(CrossBluetooth.BluetoothEvent.ScanningStopped, true, null, string.Empty, true);
					break;

				case BluetoothDevice.ActionPairingRequest:
					//to automatically bond with device.
					BluetoothDevice pairingDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
					//Auto-pair without the user entering the number, only for configured device names
					if (IsConfiguredDevice(pairingDevice))
					{
					// SetPin answers the request without user input. Its result is only logged,
					// and CreateBond is called whatever it returned.
					var PinSetResult = pairingDevice.SetPin(System.Text.Encoding.ASCII.GetBytes(pin));

						Log.Debug(DebugTag, $"Set PIN result: {PinSetResult}");

					pairingDevice.CreateBond();
					}

					break;
			}
    }

    // A device whose name starts with one of the configured prefixes (case ignored).
    private static bool IsConfiguredDevice(BluetoothDevice device) =>
      device != null && !string.IsNullOrWhiteSpace(device.Name) &&
      BluetoothManager.BluetoothConfig != null &&
      BluetoothManager.BluetoothConfig.FilterScannedDeviceBy.Any(x => device.Name.ToLower().StartsWith(x.ToLower()));
  }
}
