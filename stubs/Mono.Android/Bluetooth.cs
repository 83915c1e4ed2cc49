/*
 * Stand-in for the Android Bluetooth API (part of Mono.Android, which is not served here).
 * This machine has a radio but no Bluetooth adapter is in reach: discovery starts, finds no
 * device and finishes, broadcasting the same intents Android does; no device is bonded, and
 * connecting a socket fails as it does when the remote device does not answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Bluetooth
{
  public class BluetoothAdapter : IDisposable
  {
    public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
    public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
    public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";

    static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();

    public static BluetoothAdapter DefaultAdapter => defaultAdapter;

    public bool IsEnabled { get; private set; } = true;

    public bool IsDiscovering { get; private set; }

    public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice>();

    public bool Enable()
    {
      IsEnabled = true;
      return true;
    }

    public bool StartDiscovery()
    {
      if (!IsEnabled || IsDiscovering)
        return false;
      IsDiscovering = true;
      Task.Run(() =>
      {
        ManifestReceivers.Send(new Intent(ActionDiscoveryStarted));
        // The inquiry finds no device in reach, so no ActionFound is sent before it ends.
        CancelDiscovery();
      });
      return true;
    }

    public bool CancelDiscovery()
    {
      if (!IsDiscovering)
        return true;
      IsDiscovering = false;
      ManifestReceivers.Send(new Intent(ActionDiscoveryFinished));
      return true;
    }

    public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);

    public void Dispose()
    {
    }
  }

  public class BluetoothDevice
  {
    public const string ActionFound = "android.bluetooth.device.action.FOUND";
    public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
    public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
    public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
    public const string ActionPairingRequest = "android.bluetooth.device.action.PAIRING_REQUEST";
    public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

    internal BluetoothDevice(string address) => Address = address;

    public string Address { get; }

    /// <summary>The name is only known once the device has answered, which none does here.</summary>
    public string Name => null;

    public Java.Lang.Class Class => new Java.Lang.Class();

    public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket();

    public bool SetPin(byte[] pin) => false;

    public bool CreateBond() => false;
  }

  public class BluetoothSocket
  {
    public bool IsConnected { get; private set; }

    public Stream InputStream => Stream.Null;

    public Stream OutputStream => Stream.Null;

    public void Connect() => throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");

    public void Close() => IsConnected = false;
  }
}

namespace Android.Content
{
  /// <summary>
  /// Delivers a broadcast to the receivers the app declares with [BroadcastReceiver] and
  /// [IntentFilter], as Android does for receivers listed in the manifest.
  /// </summary>
  internal static class ManifestReceivers
  {
    internal static void Send(Intent intent)
    {
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (System.Reflection.ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
        foreach (var type in types)
        {
          if (type.IsAbstract || !typeof(BroadcastReceiver).IsAssignableFrom(type))
            continue;
          var receiver = (BroadcastReceiverAttribute)Attribute.GetCustomAttribute(type, typeof(BroadcastReceiverAttribute));
          var filter = (Android.App.IntentFilterAttribute)Attribute.GetCustomAttribute(type, typeof(Android.App.IntentFilterAttribute));
          if (receiver != null && receiver.Enabled && filter != null && Array.IndexOf(filter.Actions, intent.Action) >= 0)
            ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Android.App.Application.Context, intent);
        }
      }
    }
  }
}
