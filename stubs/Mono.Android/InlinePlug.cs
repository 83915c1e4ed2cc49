/*
 * Stand-in for the inline plug: the Bluetooth adapter (name prefix E30446) that sits in the line of one
 * IO-Link device and talks to the app over the serial port profile. While DRATEMEX_INLINE_PLUG
 * ("<vendorId>:<deviceId>") names the device it carries, the plug is in reach of the Android Bluetooth
 * stand-in (Bluetooth.cs): discovery finds it, pairing with its PIN bonds it, and an RFCOMM socket on the
 * serial port profile opens its link. On the link each request frame (the frame's length in 4 bytes,
 * big-endian; the type byte 1; the JSON {adr, code, cid, data}) gets a reply frame of the same form,
 * {adr, code, cid, data: {value}}, answered from the plug's own state: its identity, and of its device the
 * status, the parameters by ISDU index (the identification as text; index 0, the direct parameter page 1,
 * in hex), the process data (a sine of 10 s in the upper word of 4 bytes in, as the simulation service's;
 * 1 byte out, zero) and the active events (0x8C10 while that value is in the upper half of its range).
 * The plug's own settings (its name, its recording parameters) can be set, and a factory reset brings
 * back their first state. A recording started through the recording parameters runs on the plug's clock
 * (set by the start) until stopped or its time is up; the plug then holds what it recorded (a start time
 * stamp, then at each sample the device's process data, out before in, and each change of its events)
 * and hands it out as stored data until it is erased: the stored-data info, then sector by sector, each
 * sector as its number, byte count, bytes and their CRC-16/XMODEM, in raw bytes rather than a reply frame.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    const byte DisappearingWarning = 0xA4;
    /// <summary>The port the plug's recordings name its device on, and the size of a sector of its stored data.</summary>
    const byte Port = 1;
    const int SectorSize = 4096;

    static InlinePlug inReach;

    readonly string setting;
    readonly DateTime started = DateTime.UtcNow;
    readonly int vendorId, deviceId;
    Recording recording;

    /// <summary>
    /// What the plug answers from: its own values by the address they are read under, and its device's
    /// parameters by ISDU index.
    /// </summary>
    readonly Dictionary<string, string> values;
    readonly Dictionary<int, string> parameters;

    InlinePlug(string setting, int vendorId, int deviceId)
    {
      this.setting = setting;
      this.vendorId = vendorId;
      this.deviceId = deviceId;
      Device = new BluetoothDevice("00:02:01:00:00:01", "E30446 " + SerialNumber);
      values = FirstState();
      // Direct parameter page 1: IO-Link revision 1.1, 4 octets of process data in and 8 bits out, vendor
      // id in bytes 7-8 and device id in bytes 9-11.
      var page = new byte[16];
      page[4] = 0x11;
      page[5] = 0x83;
      page[6] = 0x08;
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

    /// <summary>The plug's values as it leaves the factory: its identity, its name and recording parameters (1000 ms, 60 min, stop when full).</summary>
    Dictionary<string, string> FirstState() => new Dictionary<string, string>
    {
      ["/deviceinfo/serialnumber/getdata"] = SerialNumber,
      ["/deviceinfo/hwrevision/getdata"] = "AA",
      ["/deviceinfo/swrevision/getdata"] = "1.0.0",
      ["/deviceinfo/vendor/getdata"] = "Plug Vendor",
      ["/deviceinfo/vendortext/getdata"] = "www.vendor.example",
      ["/deviceinfo/productname/getdata"] = "E30446",
      ["/deviceinfo/producttext/getdata"] = "IO-Link Bluetooth inline adapter",
      ["/sniffer_device/plugname/getdata"] = Device.Name,
      ["/sniffer_device/recording_parameter/getdata"] = "000003E80000003C01",
      // The device communicates (operate).
      ["/iolink_device/iolinkdevice_base/status/getdata"] = "2",
    };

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
            link.Deliver(Reply(request));
          }
        }
      });
      return link;
    }

    byte[] Reply(JsonNode request)
    {
      var adr = (string)request["adr"];
      var newValue = request["data"]?["newvalue"];
      string value = null;
      lock (values)
      {
        switch (adr)
        {
          case "/iolink_device/iolinkdevice_base/iolreadacyclic":
            parameters.TryGetValue((int)request["data"]["index"], out value);
            break;
          case "/iolink_device/live_process_data/getdata":
            value = ((uint)ProcessValue(DateTime.UtcNow) << 16).ToString("X8");
            break;
          case "/iolink_device/active_event_list/getdata":
            // Three bytes an event: its qualifier, then its code, low byte first.
            value = EventActive(DateTime.UtcNow) ? $"{AppearingWarning:X2}{RangeOverrunEvent & 0xFF:X2}{RangeOverrunEvent >> 8:X2}" : string.Empty;
            break;
          case "/sniffer_device/plugname/setdata":
            value = values["/sniffer_device/plugname/getdata"] = (string)newValue;
            break;
          case "/sniffer_device/recording_parameter/setdata":
            value = (string)newValue;
            Record(Convert.FromHexString(value));
            break;
          case "/sniffer_device/start_stop_recording/getdata":
            value = Status();
            break;
          case "/sniffer_device/get_stored_data_info/getdata":
            value = Status() + (Recorded() is byte[] recorded ? Convert.ToHexString(RecordingInfo(recorded.Length)) : string.Empty);
            break;
          case "/sniffer_device/get_stored_data":
            return Sector((int)newValue);
          case "/sniffer_device/reset_stored_data":
            recording = null;
            value = string.Empty;
            break;
          case "/sniffer_device/factory_reset":
            foreach (var first in FirstState())
              values[first.Key] = first.Value;
            recording = null;
            value = string.Empty;
            break;
          default:
            values.TryGetValue(adr, out value);
            break;
        }
      }
      var reply = new JsonObject { ["adr"] = adr, ["code"] = value == null ? 404 : 200, ["cid"] = request["cid"]?.DeepClone() };
      if (value != null)
        reply["data"] = new JsonObject { ["value"] = value };
      return Frame(reply);
    }

    /// <summary>The device's process value at a time: 16000 ± 15000 over a period of 10 s.</summary>
    int ProcessValue(DateTime at) => (int)Math.Round(16000 + 15000 * Math.Sin(2 * Math.PI * ((at - started).TotalSeconds % 10) / 10));

    /// <summary>Whether the device's event 0x8C10 stands at a time: while its process value is in the upper half of its range.</summary>
    bool EventActive(DateTime at) => ProcessValue(at) > 16000;

    /// <summary>
    /// The recording parameters set: 01, the rate in ms and the time in min (4 bytes each), the stop-when-full
    /// byte and the plug's clock (the year in 2 bytes, then month to second) start a recording; 00 stops it.
    /// </summary>
    void Record(byte[] set)
    {
      if (set[0] == 0)
      {
        if (recording != null && recording.End == null)
          recording.Stop();
        return;
      }
      values["/sniffer_device/recording_parameter/getdata"] = Convert.ToHexString(set, 1, 9);
      recording = new Recording
      {
        Rate = (int)BinaryPrimitives.ReadUInt32BigEndian(set.AsSpan(1)),
        Minutes = (int)BinaryPrimitives.ReadUInt32BigEndian(set.AsSpan(5)),
        StopWhenFull = set[9] != 0,
        Clock = new DateTime(BinaryPrimitives.ReadUInt16BigEndian(set.AsSpan(10)), set[12], set[13], set[14], set[15], set[16]),
      };
    }

    /// <summary>The recording status: 04 while recording, 05 when a recording is stored, 06 when there is none.</summary>
    string Status() => recording == null ? "06" : recording.End == null ? "04" : "05";

    /// <summary>
    /// What the ended recording holds: a time stamp of its start for all ports (information byte, type, port
    /// byte, the year low byte first, month to second), then at each sample a process data object (information
    /// byte, the port with the validity of in and out, the process data out, then in), each change of the
    /// device's events before it as an event object (information byte, port, the event's three bytes).
    /// </summary>
    byte[] Recorded()
    {
      var end = recording?.End;
      if (end == null || recording.Data != null)
        return recording?.Data;
      var clock = recording.Clock;
      var data = new List<byte> { 0x02, 0x00, 0x3C, (byte)clock.Year, (byte)(clock.Year >> 8), (byte)clock.Month, (byte)clock.Day, (byte)clock.Hour, (byte)clock.Minute, (byte)clock.Second };
      var active = false;
      for (var at = recording.Began; at < end.Value; at = at.AddMilliseconds(recording.Rate))
      {
        var value = ProcessValue(at);
        if (EventActive(at) != active)
        {
          active = !active;
          data.AddRange(new byte[] { 0x01, Port << 2, active ? AppearingWarning : DisappearingWarning, RangeOverrunEvent & 0xFF, RangeOverrunEvent >> 8 });
        }
        data.AddRange(new byte[] { 0x00, Port << 2 | 0x03, 0x00, (byte)(value >> 8), (byte)value, 0, 0 });
      }
      return recording.Data = data.ToArray();
    }

    /// <summary>
    /// The size of the recorded data and its sector count, then the recording info: rate and time (4 bytes
    /// each), the circular-buffer byte, and the recorded port: device id (4 bytes), vendor id (2), port number.
    /// </summary>
    byte[] RecordingInfo(int size)
    {
      var info = new byte[22];
      BinaryPrimitives.WriteInt32BigEndian(info, size);
      BinaryPrimitives.WriteUInt16BigEndian(info.AsSpan(4), (ushort)((size + SectorSize - 1) / SectorSize));
      BinaryPrimitives.WriteInt32BigEndian(info.AsSpan(6), recording.Rate);
      BinaryPrimitives.WriteInt32BigEndian(info.AsSpan(10), recording.Minutes);
      info[14] = (byte)(recording.StopWhenFull ? 0 : 1);
      BinaryPrimitives.WriteInt32BigEndian(info.AsSpan(15), deviceId);
      BinaryPrimitives.WriteUInt16BigEndian(info.AsSpan(19), (ushort)vendorId);
      info[21] = Port;
      return info;
    }

    /// <summary>A sector of the recorded data: its number and byte count (2 bytes each), the bytes, then the CRC-16/XMODEM of all of them.</summary>
    byte[] Sector(int number)
    {
      var bytes = (Recorded() ?? Array.Empty<byte>()).Skip(number * SectorSize).Take(SectorSize).ToArray();
      var sector = new byte[bytes.Length + 6];
      BinaryPrimitives.WriteUInt16BigEndian(sector, (ushort)number);
      BinaryPrimitives.WriteUInt16BigEndian(sector.AsSpan(2), (ushort)bytes.Length);
      bytes.CopyTo(sector, 4);
      ushort crc = 0;
      foreach (var b in sector.Take(sector.Length - 2))
      {
        crc ^= (ushort)(b << 8);
        for (var bit = 0; bit < 8; bit++)
          crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1);
      }
      BinaryPrimitives.WriteUInt16BigEndian(sector.AsSpan(sector.Length - 2), crc);
      return sector;
    }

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
  /// A recording of the inline plug: its rate in ms and time in min, the plug's clock at its start, and in real
  /// time when it began and ended (stopped, or its time up); once ended, what it recorded.
  /// </summary>
  internal class Recording
  {
    internal int Rate, Minutes;
    internal bool StopWhenFull;
    internal DateTime Clock;
    internal readonly DateTime Began = DateTime.UtcNow;
    internal byte[] Data;
    DateTime? stopped;

    internal DateTime? End => stopped ?? (DateTime.UtcNow >= Began.AddMinutes(Minutes) ? Began.AddMinutes(Minutes) : null);

    internal void Stop() => stopped = DateTime.UtcNow;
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
