/*
 * Keeps a thread-safe table of IODD parser cache entries keyed by vendor and device ID, so callers
 * can fetch, replace or remove the entry for one device. Every key is built by CreateLookupId, and
 * each caller here passes null for the product ID, so keys take the form "vendor:device".
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml.XPath;
using System.Collections.Concurrent;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
    class VendorDeviceIoddLookup
    {
        /*  private */
        private ConcurrentDictionary<string, IoddParserFileCacheEntry> vendorDeviceLUT = new ConcurrentDictionary<string, IoddParserFileCacheEntry>();

        /* internal */
        internal void ClearLookupTable()
        {
            vendorDeviceLUT.Clear();
        }

        internal ICollection<IoddParserFileCacheEntry> GetValues()
        {
            return vendorDeviceLUT.Values;
        }

        internal int GetCount()
        {
            return vendorDeviceLUT.Count;
        }

        /*  private */
        private string CreateLookupId(string vendorId, string deviceId, string productId)
        {
            // A null or empty vendor or device ID throws ArgumentNullException, so lookups with
            // missing IDs fail rather than return null; vendor "12" and device "34" give the key
            // "12:34".
            if (String.IsNullOrEmpty(vendorId) || String.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException();
            }
            if (String.IsNullOrEmpty(productId))
            {
                return vendorId + ":" + deviceId;
            }
            else
            {
                return vendorId + ":" + deviceId + ":" + productId;
            }
        }

        /* internal*/
        internal IoddParserFileCacheEntry GetIoddFileEntry(string vendorId, string deviceId)
        {
            string lookupId = CreateLookupId(vendorId, deviceId, null);
            IoddParserFileCacheEntry cacheEntry;
            bool success = this.vendorDeviceLUT.TryGetValue(lookupId, out cacheEntry);
            if (success)
            {
                return cacheEntry;
            }
            // A device with no stored entry yields null, not an exception.
            return null;
        }

        internal void DeleteIoddFileEntry(IoddParserFileCacheEntry entry)
        {
            string lookupId = CreateLookupId(entry.VendorId, entry.DeviceId, null);
            IoddParserFileCacheEntry cacheEntry;
            // Removing a key that is absent does nothing, and the removed entry is discarded.
            this.vendorDeviceLUT.TryRemove(lookupId, out cacheEntry);
        }

        internal void UpdateIoddFileEntry(IoddParserFileCacheEntry entry)
        {
            string lookupId = CreateLookupId(entry.VendorId, entry.DeviceId, null);
            // An entry already stored for the same vendor and device is replaced by the new one,
            // so the last write wins.
            this.vendorDeviceLUT.AddOrUpdate(lookupId, entry, (entryKey, oldVal) => { return entry; });
        }

    }
}
