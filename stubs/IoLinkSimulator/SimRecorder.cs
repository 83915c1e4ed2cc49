// Part of the IO-Link simulation stand-in (see Program.cs): the recording of a simulated master's multi adapter
// (/multi_adapter/record/*). Its settings (time, duration in min, sample rate in ms, ports, circular buffer) are
// kept as set. A start records, until stopped or its duration is up, at each sample (the set rate) the process data
// of the set ports as their simulated values are then, and each event they send, in the layout the app decodes
// (MultiRecordedDataHelper): a start time stamp for all ports (information byte 2, type 0, port byte 15 << 2, the
// set time: year low byte first, month to second), per sample a process data object (information byte 0, then per
// port with process data the port << 2 with the validity bits, its process data out, then in) and per event an
// event object (information byte 1, the port << 2, qualifier, code low byte, high byte). recorded_data_info holds the
// rate and duration (4 bytes each), the circular-buffer byte and per port its device id (4), vendor id (2) and number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace IoLinkSimulator
{
    public class SimRecorder
    {
        private const int ChunkSize = 512;

        private readonly List<byte> recorded = new List<byte>();
        private List<SimPort> ports = new List<SimPort>();
        private string time = string.Empty;
        private int duration = 60;
        private int sampleRate = 1000;
        private string portList = string.Empty;
        private bool circularBuffer;
        private DateTime began;
        private DateTime nextSample;

        /// <summary>
        /// The master whose ports are recorded.
        /// </summary>
        public SimMaster Master { get; set; }

        /// <summary>
        /// stopped (nothing held), running, or finished (a recording held).
        /// </summary>
        public string Status { get; private set; } = "stopped";

        /// <summary>
        /// The reply's code and data to a request at the address under /multi_adapter/record/.
        /// </summary>
        public (int Code, JsonNode Data) Answer(string address, JsonNode data)
        {
            lock (this)
            {
                Sample(DateTime.UtcNow);
                var value = data?["value"]?.ToString();
                switch (address)
                {
                    case "time/getdata":
                        return SimAdapter.Value(time);
                    case "time/setdata":
                        time = value;
                        return (200, null);
                    case "duration/getdata":
                        return SimAdapter.Value(duration.ToString());
                    case "duration/setdata":
                        if (!int.TryParse(value, out var minutes))
                        {
                            return (400, null);
                        }
                        duration = minutes;
                        return (200, null);
                    case "sample_rate/getdata":
                        return SimAdapter.Value(sampleRate.ToString());
                    case "sample_rate/setdata":
                        if (!int.TryParse(value, out var milliseconds) || milliseconds <= 0)
                        {
                            return (400, null);
                        }
                        sampleRate = milliseconds;
                        return (200, null);
                    case "ports/getdata":
                        return SimAdapter.Value(portList);
                    case "ports/setdata":
                        portList = value ?? string.Empty;
                        return (200, null);
                    case "circular_buffer/getdata":
                        return SimAdapter.Value(circularBuffer);
                    case "circular_buffer/setdata":
                        if (!bool.TryParse(value, out var circular))
                        {
                            return (400, null);
                        }
                        circularBuffer = circular;
                        return (200, null);
                    case "status/getdata":
                        return SimAdapter.Value(Status);
                    case "status/start":
                        Start();
                        return (200, null);
                    case "status/stop":
                        Status = Status == "running" ? "finished" : Status;
                        return (200, null);
                    case "status/reset":
                        recorded.Clear();
                        Status = "stopped";
                        return (200, null);
                    case "remaining_time/getdata":
                        var left = Status == "running" ? began.AddMinutes(duration) - DateTime.UtcNow : TimeSpan.Zero;
                        return SimAdapter.Value(TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds)).ToString());
                    case "remaining_space/getdata":
                        // The page shows its 32 MB less this value as the free flash: the bytes the recording holds.
                        return SimAdapter.Value(recorded.Count);
                    case "recorded_data_info/getdata":
                        return SimAdapter.Value(Convert.ToBase64String(Info()));
                    case "recorded_data/size/getdata":
                        return SimAdapter.Value(recorded.Count);
                    case "recorded_data/chunksize/getdata":
                        return SimAdapter.Value(ChunkSize);
                    case "recorded_data/getblobdata":
                        var pos = (int)((double?)data?["data"]?["pos"] ?? 0);
                        var length = (int)((double?)data?["data"]?["length"] ?? 0);
                        return (200, new JsonObject { ["data"] = Convert.ToBase64String(recorded.Skip(pos).Take(length).ToArray()) });
                    default:
                        return (404, null);
                }
            }
        }

        /// <summary>
        /// While running, records the samples due up to now (ended when the duration is up).
        /// </summary>
        public void Sample(DateTime now)
        {
            lock (this)
            {
                if (Status != "running")
                {
                    return;
                }
                var end = began.AddMinutes(duration);
                for (; nextSample <= now && nextSample < end; nextSample = nextSample.AddMilliseconds(sampleRate))
                {
                    recorded.Add(0x00);
                    foreach (var port in ports.Where(p => p.ProcessDataBytes + p.ProcessDataOutBytes > 0))
                    {
                        recorded.Add((byte)(port.Config.PortNo << 2 | 0x03));
                        recorded.AddRange(new byte[port.ProcessDataOutBytes]);
                        recorded.AddRange(Convert.FromHexString(Master.ProcessValue(port, nextSample)));
                    }
                }
                if (now >= end)
                {
                    Status = "finished";
                }
            }
        }

        /// <summary>
        /// Records an event a port sends (with the qualifier the master sends it with) while that port is recorded.
        /// </summary>
        public void Event(int portNo, int eventCode, int qualifier)
        {
            lock (this)
            {
                Sample(DateTime.UtcNow);
                if (Status == "running" && ports.Any(p => p.Config.PortNo == portNo))
                {
                    recorded.AddRange(new byte[] { 0x01, (byte)(portNo << 2), (byte)qualifier, (byte)eventCode, (byte)(eventCode >> 8) });
                }
            }
        }

        // A start drops what was held and records the set ports the master has, from the set time on.
        private void Start()
        {
            ports = portList.Split(',').Select(p => int.TryParse(p, out var n) && Master.Ports.TryGetValue(n, out var port) ? port : null).Where(p => p != null).ToList();
            var clock = DateTime.TryParseExact(time, "yyyy.MM.dd HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var set) ? set : DateTime.Now;
            recorded.Clear();
            recorded.AddRange(new byte[] { 0x02, 0x00, 15 << 2, (byte)clock.Year, (byte)(clock.Year >> 8), (byte)clock.Month, (byte)clock.Day, (byte)clock.Hour, (byte)clock.Minute, (byte)clock.Second });
            began = nextSample = DateTime.UtcNow;
            Status = "running";
        }

        private byte[] Info()
        {
            var info = new List<byte>();
            info.AddRange(BigEndian(sampleRate, 4));
            info.AddRange(BigEndian(duration, 4));
            info.Add((byte)(circularBuffer ? 1 : 0));
            foreach (var port in ports)
            {
                info.AddRange(BigEndian(int.Parse(port.Config.DeviceId), 4));
                info.AddRange(BigEndian(int.Parse(port.Config.VendorId), 2));
                info.Add((byte)port.Config.PortNo);
            }
            return info.ToArray();
        }

        private static IEnumerable<byte> BigEndian(int value, int bytes)
        {
            return Enumerable.Range(0, bytes).Select(i => (byte)(value >> (8 * (bytes - 1 - i))));
        }
    }
}
