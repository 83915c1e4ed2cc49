/*
 * One recorded port of an adapter: the port number and the vendor and device ids of its device
 * as the recording info holds them, the device's IODD data (names, PDin/PDout items and their
 * converters), the identification read from the device, and the data objects decompressed for
 * this port.
 */
using System.Collections.Generic;
using DrateMex.Classes.RecordingClasses;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class RecordedPort
    {
        public byte port;
        public uint device_id;
        public ushort vendor_id;
        public string vendor_name = "";
        public string product_name = "";
        public string device_description = "";
        public string device_family = "";
        public string vendor_url = "";
        public DEVICE_PARAMETERS DeviceParameters = new DEVICE_PARAMETERS();
        public List<DeviceProcessItemDto> processValueItems_in = new List<DeviceProcessItemDto>();
        public List<DeviceProcessItemDto> processValueItems_out = new List<DeviceProcessItemDto>();
        public zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter ioddProcessDataConverter_in;
        public zennetra.Suite.Libraries.IoddProcessDataConverter.IoddProcessDataConverter ioddProcessDataConverter_out;
        public List<RepeatCompressionObject> lstDecompressedDataObjects = new List<RepeatCompressionObject>();
    }
}
