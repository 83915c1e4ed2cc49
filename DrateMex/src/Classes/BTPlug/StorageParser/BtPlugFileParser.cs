/*
 * Reads what an inline plug has stored. The stored-data info answer holds the status, the data
 * size and the sector count in its first seven bytes; the recording info follows in the layout
 * the multi adapter answers for recorded_data_info (record rate and duration, four bytes each,
 * high byte first; the circular-buffer byte; then per port the device id in four bytes, the
 * vendor id in two and the port number in one). The recorded data itself is decompressed and
 * written to CSV by MultiRecordedDataHelper, once the IODD data of each port is loaded.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrateMex.Classes.RecordingClasses;

namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class BtPlugFileParser
    {
        private const int StoredDataInfoLength = 7;
        private const int TimeStampObjectLength = 10;

        public static StoredDataInfo StoredDataInfoInstance { get; } = new StoredDataInfo();

        public static RecordedDataInfo HeaderData { get; private set; } = new RecordedDataInfo();

        internal event EventHandler<FileLoadingInfo> LoadingFileProgressChanged;

        /// <summary>
        /// The first recorded port names the device whose IODD the recording needs.
        /// </summary>
        public void DecompressHeader(byte[] storedDataInfo)
        {
            var header = new RecordedDataInfo();
            int offset = StoredDataInfoLength;
            header.record_rate = ReadUInt32(storedDataInfo, offset);
            header.record_duration = ReadUInt32(storedDataInfo, offset + 4);
            header.circular_buffer = storedDataInfo[offset + 8] != 0;
            offset += 9;

            for (int i = 0; i < header.ports.Length && offset + 7 <= storedDataInfo.Length; i++, offset += 7)
            {
                header.ports[i] = new RecordedPort
                {
                    device_id = ReadUInt32(storedDataInfo, offset),
                    vendor_id = (ushort)((storedDataInfo[offset + 4] << 8) + storedDataInfo[offset + 5]),
                    port = storedDataInfo[offset + 6]
                };
            }

            header.PlugParameters.PlugName = App.CommonStates.SelectedConnectionFullPlugName;
            header.PlugParameters.SerialNumber = App.CommonStates.SelectedConnectionSerialNumber;
            header.AdaptorName = header.PlugParameters.PlugName;
            HeaderData = header;

            if (header.ports[0] != null)
            {
                ProcessValueParser.ProcessValueParser.VendorIDInDecimal = header.ports[0].vendor_id;
                ProcessValueParser.ProcessValueParser.DeviceIDInDecimal = (int)header.ports[0].device_id;
            }
        }

        /// <summary>
        /// True when the IODD of the recorded device is installed or the user had it downloaded.
        /// </summary>
        public async Task<bool> CheckIfIoddIsPresent(string downloadConfirmationText)
        {
            int vendorId = ProcessValueParser.ProcessValueParser.VendorIDInDecimal;
            int deviceId = ProcessValueParser.ProcessValueParser.DeviceIDInDecimal;
            if (vendorId <= 0 && deviceId <= 0)
            {
                return false;
            }
            if (ProcessValueParser.ProcessValueParser.Instance.IsIoddAvailable(vendorId, deviceId))
            {
                return true;
            }
            return await new DownloadIODD().DownloadIODDFromInternet(downloadConfirmationText, deviceId, vendorId, true);
        }

        /// <summary>
        /// Loads the IODD data of each recorded port, then writes one CSV per port. The CSV's start
        /// time is the time stamp the recording begins with.
        /// </summary>
        public bool CreateAndSaveCSV(byte[] recordedData, bool showProgress, string fileName, CancellationToken token, RecordedDataInfo recordedDataInfo)
        {
            RecordedDataInfo recordInformation = recordedDataInfo ?? HeaderData;
            var multiRecordedDataHelper = new MultiRecordedDataHelper();
            RecordedPort[] ports = recordInformation.ports.TakeWhile(x => x != null).ToArray();

            for (int i = 0; i < ports.Length; i++)
            {
                if (token.IsCancellationRequested || !multiRecordedDataHelper.SetDataOfRecordingPort(ports[i]).GetAwaiter().GetResult())
                {
                    return false;
                }
                if (showProgress)
                {
                    LoadingFileProgressChanged?.Invoke(this, new FileLoadingInfo(50 * (i + 1) / ports.Length, null));
                }
            }

            bool result = multiRecordedDataHelper.CreateCSV(recordedData, recordInformation, fileName, GetStartTime(recordedData).ToString());
            if (showProgress)
            {
                LoadingFileProgressChanged?.Invoke(this, new FileLoadingInfo(100, null));
            }
            return result;
        }

        /// <summary>
        /// A time stamp object is the information byte, the time stamp type, the port byte, the
        /// year (low byte first), month, day, hour, minute and second.
        /// </summary>
        private static DateTime GetStartTime(byte[] recordedData)
        {
            if (recordedData.Length < TimeStampObjectLength || (eDataObjectType)(recordedData[0] & 0x03) != eDataObjectType.TimeStamp)
            {
                return DateTime.Now;
            }
            return new DateTime(recordedData[3] | (recordedData[4] << 8), recordedData[5], recordedData[6], recordedData[7], recordedData[8], recordedData[9]);
        }

        private static uint ReadUInt32(byte[] bytes, int offset)
        {
            return ((uint)bytes[offset] << 24) + ((uint)bytes[offset + 1] << 16) + ((uint)bytes[offset + 2] << 8) + bytes[offset + 3];
        }
    }
}
