// Part of the IO-Link simulation stand-in (see Program.cs): a port's BLOB channel, as the app's BLOB read drives it.
// Index 49 reads the BLOB id in transfer (0: idle). Index 50 takes the start write (F1 and the BLOB id in 4 hex digits),
// then answers reads in turn: the size (10, 4 bytes), the segments (header byte with a counter 0-15 in its low nibble,
// the last one 30), the CRC (40, 4 bytes); the finish write (F2) and the abort write (F0) make it idle again. The device
// keeps a BLOB of its own per BLOB id: 1-4 KB of random bytes made at its first read and kept.
using System;
using System.Collections.Generic;

namespace IoLinkSimulator
{
    public class SimBlob
    {
        /// <summary>
        /// Payload bytes of a segment: an ISDU carries 232 bytes, one of them the segment's header.
        /// </summary>
        const int SegmentBytes = 231;

        readonly Dictionary<short, byte[]> blobs = new Dictionary<short, byte[]>();
        short id;
        byte[] blob;
        /// <summary>
        /// Where the next read of the channel stands: -1 the size, 0 to the length the segment there, the length the CRC.
        /// </summary>
        int position;

        public static bool Serves(int index) => index == 49 || index == 50;

        /// <summary>
        /// Hex reply of a read of index 49 or 50, or null where it is refused (the channel idle, or all read).
        /// </summary>
        public string Read(int index)
        {
            if (index == 49)
            {
                return id.ToString("X4");
            }
            if (blob == null || position > blob.Length)
            {
                return null;
            }
            string reply;
            if (position < 0)
            {
                reply = "10" + blob.Length.ToString("X8");
                position = 0;
            }
            else if (position == blob.Length)
            {
                reply = "40" + Crc32(blob).ToString("X8");
                position++;
            }
            else
            {
                var length = Math.Min(SegmentBytes, blob.Length - position);
                var header = position + length == blob.Length ? 0x30 : position / SegmentBytes % 16;
                reply = header.ToString("X2") + Convert.ToHexString(blob, position, length);
                position += length;
            }
            return reply;
        }

        /// <summary>
        /// Whether the device takes the write (hex value) to index 49 or 50.
        /// </summary>
        public bool Write(int index, string value)
        {
            if (index != 50)
            {
                return false;
            }
            if (value == "F0")
            {
                (id, blob) = (0, null);
                return true;
            }
            if (value == "F2" && blob != null && position > blob.Length)
            {
                (id, blob) = (0, null);
                return true;
            }
            if (value.Length == 6 && value.StartsWith("F1") && blob == null && short.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out var started) && started != 0)
            {
                if (!blobs.TryGetValue(started, out blob))
                {
                    blob = new byte[Random.Shared.Next(1024, 4097)];
                    Random.Shared.NextBytes(blob);
                    blobs[started] = blob;
                }
                (id, position) = (started, -1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The CRC the app checks: reflected polynomial 0xEB31D82E, starting from ~1, complemented at the end.
        /// </summary>
        static uint Crc32(byte[] data)
        {
            var crc = ~1u;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc >> 1) ^ ((crc & 1) != 0 ? 0xEB31D82Eu : 0);
                }
            }
            return ~crc;
        }
    }
}
