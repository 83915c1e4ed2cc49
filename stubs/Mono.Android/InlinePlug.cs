/*
 * Stand-in for the inline plug: the Bluetooth adapter (name prefix E30446) that sits in the line of one
 * IO-Link device and talks to the app over the serial port profile. While DRATEMEX_INLINE_PLUG
 * ("<vendorId>:<deviceId>") names the device it carries, the plug is in reach of the Android Bluetooth
 * stand-in (Bluetooth.cs): discovery finds it, pairing with its PIN bonds it, and an RFCOMM socket on the
 * serial port profile opens its link. On the link each request frame (the frame's length in 4 bytes,
 * big-endian; the type byte 1; the JSON {adr, code, cid, data}) gets a reply frame of the same form,
 * {adr, code, cid, data: {value}}, answered from the plug's own state: its identity, and of its device the
 * status, the parameters by ISDU index (the identification as text; index 0, the direct parameter page 1,
 * in hex), the process data (a sine of 10 s in the upper word of 4 bytes, as the simulation service's)
 * and the active events (0x8C10 while that value is in the upper half of its range).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Android.Bluetooth
{
  internal class InlinePlug
  {
    internal const string Setting = "DRATEMEX_INLINE_PLUG";
    internal const string SerialPortProfile = "00001101-0000-1000-8000-00805f9b34fb";
    internal static readonly byte[] Pin = Encoding.ASCII.GetBytes("0000");
    internal const string SerialNumber = "000100001";

    /// <summary>Process variable range overrun, qualified as a warning of the device's application that appears.</summary>
    const int RangeOverrunEvent = 0x8C10;
    const byte AppearingWarning = 0xE4;

    static InlinePlug inReach;

    readonly string setting;
    readonly DateTime started = DateTime.UtcNow;

    /// <summary>
    /// What the plug answers from: its own values by the address they are read under, and its device's
    /// parameters by ISDU index.
    /// </summary>
    readonly Dictionary<string, string> values;
    readonly Dictionary<int, string> parameters;

    InlinePlug(string setting, int vendorId, int deviceId)
    {
      this.setting = setting;
      Device = new BluetoothDevice("00:02:01:00:00:01", "E30446 " + SerialNumber);
      values = new Dictionary<string, string>
      {
        ["/deviceinfo/serialnumber/getdata"] = SerialNumber,
        ["/deviceinfo/hwrevision/getdata"] = "AA",
        ["/deviceinfo/swrevision/getdata"] = "1.0.0",
        ["/deviceinfo/vendor/getdata"] = "Plug Vendor",
        ["/deviceinfo/vendortext/getdata"] = "www.vendor.example",
        ["/deviceinfo/productname/getdata"] = "E30446",
        ["/deviceinfo/producttext/getdata"] = "IO-Link Bluetooth inline adapter",
        ["/sniffer_device/plugname/getdata"] = Device.Name,
        // The device communicates (operate).
        ["/iolink_device/iolinkdevice_base/status/getdata"] = "2",
      };
      // Direct parameter page 1: IO-Link revision 1.1, 4 octets of process data in, vendor id in
      // bytes 7-8 and device id in bytes 9-11.
      var page = new byte[16];
      page[4] = 0x11;
      page[5] = 0x83;
      page[7] = (byte)(vendorId >> 8);
      page[8] = (byte)vendorId;
      page[9] = (byte)(deviceId >> 16);
      page[10] = (byte)(deviceId >> 8);
      page[11] = (byte)deviceId;
      parameters = new Dictionary<int, string>
      {
        [0] = Convert.ToHexString(page),
        [16] = $"Vendor {vendorId}",
        [17] = $"Devices of vendor {vendorId}",
        [18] = $"Device {deviceId}",
        [19] = deviceId.ToString(),
        [20] = $"IO-Link device {deviceId}",
        [21] = $"{vendorId:D5}{deviceId:D7}",
        [22] = "1.0",
        [23] = "1.0",
        [24] = "***",
        [25] = "***",
        [26] = "***",
      };
    }

    /// <summary>The plug the setting puts in reach (the same one while the setting stays), or null.</summary>
    internal static InlinePlug InReach
    {
      get
      {
        var setting = Environment.GetEnvironmentVariable(Setting);
        var ids = setting?.Split(':');
        if (ids?.Length != 2 || !int.TryParse(ids[0], out var vendorId) || !int.TryParse(ids[1], out var deviceId))
          return inReach = null;
        if (inReach?.setting != setting)
          inReach = new InlinePlug(setting, vendorId, deviceId);
        return inReach;
      }
    }

    internal BluetoothDevice Device { get; }

    /// <summary>Opens the plug's end of a new link: each complete request frame written is answered at once.</summary>
    internal SocketStream Open()
    {
      var received = new List<byte>();
      SocketStream link = null;
      link = new SocketStream(bytes =>
      {
        lock (received)
        {
          received.AddRange(bytes);
          int length;
          while (received.Count >= 5 && received.Count >= (length = (received[0] << 24) | (received[1] << 16) | (received[2] << 8) | received[3]))
          {
            var request = JsonNode.Parse(Encoding.Latin1.GetString(received.ToArray(), 5, length - 5));
            received.RemoveRange(0, length);
            link.Deliver(Frame(Reply(request)));
          }
        }
      });
      return link;
    }

    JsonObject Reply(JsonNode request)
    {
      var adr = (string)request["adr"];
      string value = null;
      lock (values)
      {
        switch (adr)
        {
          case "/iolink_device/iolinkdevice_base/iolreadacyclic":
            parameters.TryGetValue((int)request["data"]["index"], out value);
            break;
          case "/iolink_device/live_process_data/getdata":
            value = ((uint)ProcessValue() << 16).ToString("X8");
            break;
          case "/iolink_device/active_event_list/getdata":
            // Three bytes an event: its qualifier, then its code, low byte first.
            value = ProcessValue() > 16000 ? $"{AppearingWarning:X2}{RangeOverrunEvent & 0xFF:X2}{RangeOverrunEvent >> 8:X2}" : string.Empty;
            break;
          default:
            values.TryGetValue(adr, out value);
            break;
        }
      }
      var reply = new JsonObject { ["adr"] = adr, ["code"] = value == null ? 404 : 200, ["cid"] = request["cid"]?.DeepClone() };
      if (value != null)
        reply["data"] = new JsonObject { ["value"] = value };
      return reply;
    }

    /// <summary>The device's process value now: 16000 ± 15000 over a period of 10 s.</summary>
    int ProcessValue() => (int)Math.Round(16000 + 15000 * Math.Sin(2 * Math.PI * ((DateTime.UtcNow - started).TotalSeconds % 10) / 10));

    static byte[] Frame(JsonObject reply)
    {
      var body = Encoding.Latin1.GetBytes(reply.ToJsonString());
      var frame = new byte[body.Length + 5];
      var length = frame.Length;
      frame[0] = (byte)(length >> 24);
      frame[1] = (byte)(length >> 16);
      frame[2] = (byte)(length >> 8);
      frame[3] = (byte)length;
      frame[4] = 0x01;
      body.CopyTo(frame, 5);
      return frame;
    }
  }

  /// <summary>
  /// The app's end of the plug's RFCOMM link (the socket's input and output stream): what the app
  /// writes goes to the plug, what the plug sends back is read here; a read waits for data.
  /// </summary>
  internal class SocketStream : Stream
  {
    readonly Queue<byte> incoming = new Queue<byte>();
    readonly Action<byte[]> send;
    bool closed;

    internal SocketStream(Action<byte[]> send) => this.send = send;

    internal int Available
    {
      get { lock (incoming) return incoming.Count; }
    }

    internal void Deliver(byte[] bytes)
    {
      lock (incoming)
      {
        foreach (var b in bytes)
          incoming.Enqueue(b);
        Monitor.PulseAll(incoming);
      }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      lock (incoming)
      {
        while (incoming.Count == 0 && !closed)
          Monitor.Wait(incoming);
        var read = 0;
        while (read < count && incoming.Count > 0)
          buffer[offset + read++] = incoming.Dequeue();
        return read;
      }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      if (closed)
        throw new Java.IO.IOException("Broken pipe");
      send(buffer.AsSpan(offset, count).ToArray());
    }

    protected override void Dispose(bool disposing)
    {
      lock (incoming)
      {
        closed = true;
        Monitor.PulseAll(incoming);
      }
      base.Dispose(disposing);
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
  }
}
