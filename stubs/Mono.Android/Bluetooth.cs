/*
 * Stand-in for the Android Bluetooth API (part of Mono.Android, which is not served here).
 * This machine has a radio but no Bluetooth adapter is in reach: discovery starts, finds no
 * device and finishes, broadcasting the same intents Android does; no device is bonded, and
 * connecting a socket fails as it does when the remote device does not answer. The one
 * exception is the inline plug stand-in (InlinePlug.cs) while its setting puts it in reach:
 * discovery finds it, a socket connect first asks to pair with it (the pairing request
 * intent; the PIN set then bonds it), and a connected socket's streams reach the plug.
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

    public ICollection<BluetoothDevice> BondedDevices => InlinePlug.InReach?.Device.IsBonded == true ? new List<BluetoothDevice> { InlinePlug.InReach.Device } : new List<BluetoothDevice>();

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
        // The inquiry finds the inline plug if one is in reach, else no device, before it ends.
        var plug = InlinePlug.InReach;
        if (plug != null)
          ManifestReceivers.Send(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, plug.Device));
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

    public BluetoothDevice GetRemoteDevice(string address) => InlinePlug.InReach?.Device.Address == address ? InlinePlug.InReach.Device : new BluetoothDevice(address);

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

    byte[] pin;

    internal BluetoothDevice(string address, string name = null)
    {
      Address = address;
      Name = name;
    }

    public string Address { get; }

    /// <summary>The name is only known once the device has answered: only the inline plug in reach does.</summary>
    public string Name { get; }

    internal bool IsBonded { get; private set; }

    public Java.Lang.Class Class => new Java.Lang.Class();

    public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);

    public bool SetPin(byte[] pin)
    {
      this.pin = pin;
      return true;
    }

    /// <summary>Bonds with the inline plug in reach when the PIN set is its own.</summary>
    public bool CreateBond() => IsBonded = InlinePlug.InReach?.Device == this && pin != null && pin.AsSpan().SequenceEqual(InlinePlug.Pin);
  }

  public class BluetoothSocket
  {
    readonly BluetoothDevice device;
    readonly Java.Util.UUID uuid;
    Stream stream = Stream.Null;

    internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
    {
      this.device = device;
      this.uuid = uuid;
    }

    public bool IsConnected { get; private set; }

    public Stream InputStream => stream;

    public Stream OutputStream => stream;

    public void Connect()
    {
      var plug = InlinePlug.InReach;
      if (plug?.Device == device && uuid.ToString() == InlinePlug.SerialPortProfile)
      {
        if (!device.IsBonded)
          ManifestReceivers.Send(new Intent(BluetoothDevice.ActionPairingRequest).PutExtra(BluetoothDevice.ExtraDevice, device));
        if (device.IsBonded)
        {
          stream = plug.Open();
          IsConnected = true;
          return;
        }
      }
      throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
    }

    public void Close()
    {
      IsConnected = false;
      stream.Close();
    }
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
