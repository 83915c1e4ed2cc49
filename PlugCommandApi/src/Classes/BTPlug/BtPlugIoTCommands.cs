/*
 * Maps each plug command to the resource address the plug serves it at, and finds that address for
 * a given device type. The table is a static list shared by every instance, and the indexer
 * searches it in order, so the first entry matching both command and device type wins. Entries
 * tagged Both would match any device type; every entry shown is tagged InlinePlug with no port
 * number required.
 */
using System.Collections.Generic;
using System.Linq;

using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;

namespace PlugCommandApi.Classes.BTPlug
{
     /// <summary>
     /// Instances hold no state of their own; they exist to give access to the indexer over the
     /// static list.
     /// </summary>
     public class BtPlugIoTCommands 
    {
      
        /// <summary>
        /// Public and settable, so callers can replace the list or add entries, and lookups see
        /// such changes at once. Read and write pairs use getdata and setdata suffixes on the same
        /// path, while a few commands such as GetStoredData, SetResetStoredData, SetFactoryReset
        /// and IOLinkReadAcyclic use a bare path.
        /// </summary>
        public static List<BtPlugIoTUrl> BtPlugIoTCommandList { get; set; } = new List<BtPlugIoTUrl>
        {
            new BtPlugIoTUrl(BtPlugCommandEnum.GetIdentity, "/GetIdentity",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetTree, "/gettree",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetIOTVersion,"/iiot/version/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetIOTCatalogue, "/iiot/catalogues/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetSerialNumber,"/deviceinfo/serialnumber/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetHWVersion,"/deviceinfo/hwrevision/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetSWVersion,"/deviceinfo/swrevision/getdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetBTLDVersion,"/deviceinfo/bootloaderrevision/getdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetVendorID,"/deviceinfo/vendor/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetVendorText, "/deviceinfo/vendortext/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetProductName,"/deviceinfo/productname/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetProductID,"/deviceinfo/productid/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetProductText,"/deviceinfo/producttext/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetProductCode,"/deviceinfo/productcode/getdata",DeviceType.InlinePlug,false),


            new BtPlugIoTUrl(BtPlugCommandEnum.GetPlugName,"/sniffer_device/plugname/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.SetPlugName,"/sniffer_device/plugname/setdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetStartStopRecording,"/sniffer_device/start_stop_recording/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.SetStartStopRecording,"/sniffer_device/start_stop_recording/setdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetRecordingParameter,"/sniffer_device/recording_parameter/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.SetRecordingParameter,"/sniffer_device/recording_parameter/setdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetTimeStamp, "/sniffer_device/timestamp/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.SetTimeStamp,"/sniffer_device/timestamp/setdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetStoredDataInfo,"/sniffer_device/get_stored_data_info/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetStoredData,"/sniffer_device/get_stored_data",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.SetResetStoredData,"/sniffer_device/reset_stored_data",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetKnownDeviceParameter,"/sniffer_device/known_device_parameter/getdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.SetFactoryReset, "/sniffer_device/factory_reset",DeviceType.InlinePlug,false),


            new BtPlugIoTUrl(BtPlugCommandEnum.GetPDIn,"/iolink_device/iolinkdevice_base/pdin/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetPDOut,"/iolink_device/iolinkdevice_base/pdout/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetIOLinkMode,"/iolink_device/iolinkdevice_base/iolinkmode/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetPQIIn,"/iolink_device/iolinkdevice_base/pqiin/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetPQIOut,"/iolink_device/iolinkdevice_base/pqiout/getdata",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.IOLinkReadAcyclic,"/iolink_device/iolinkdevice_base/iolreadacyclic",DeviceType.InlinePlug,false),

            new BtPlugIoTUrl(BtPlugCommandEnum.GetLiveProcessData,"/iolink_device/live_process_data/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetActiveEvents,"/iolink_device/active_event_list/getdata",DeviceType.InlinePlug,false),
            new BtPlugIoTUrl(BtPlugCommandEnum.GetIOLinkStatus,"/iolink_device/iolinkdevice_base/status/getdata",DeviceType.InlinePlug,false),
        };
        /// <summary>
        /// Returns null when nothing matches: asking for MultiPlug finds none of the shown entries,
        /// while SerialPlug has the same value as InlinePlug and finds them all. Example:
        /// this[GetPlugName, InlinePlug] yields "/sniffer_device/plugname/getdata".
        /// </summary>
        public BtPlugIoTUrl this[BtPlugCommandEnum inputCommand, DeviceType devicetype] => BtPlugIoTCommandList.FirstOrDefault(x=>x.BtPlugCommand== inputCommand && (x.DeviceType==devicetype || x.DeviceType == DeviceType.Both));


    }
}
