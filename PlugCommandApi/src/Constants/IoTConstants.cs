/*
 * Holds the address strings that an IoTCoreRequest can carry in its "adr" field, plus a few JSON
 * key names, grouped by the area of the device they reach. Entries containing {0} are format
 * strings that need a port number filled in first: "/iolinkmaster/port[{0}]/iolinkdevice/pdin"
 * with port 2 becomes "/iolinkmaster/port[2]/iolinkdevice/pdin". Addresses ending in getdata or
 * setdata name the read or write service of a data point. Bare addresses name the data point
 * itself.
 */
namespace PlugCommandApi.Constants
{
    /// <summary>
    /// The six top-level strings are JSON key names, not addresses, so they are never prefixed or
    /// formatted.
    /// </summary>
    public class IoTConstants
    {
        public const string IoTIdentifier = "identifier";

        public const string IoTData = "data";

        public const string IoTSubs = "subs";

        public const string IoTType = "type";

        public const string IoTProfiles = "profiles";

        public const string IoTFormat = "format";

        /// <summary>
        /// Only PortEventResponseKey here has a {0} port placeholder, so it must pass through
        /// string.Format before use. The rest are complete paths with no /remotemaster or
        /// /multi_adapter prefix.
        /// </summary>
        public static class CommonIoTUrls
        {
            public const string ProductCodeUrl = "/deviceinfo/productcode";

            public const string SerialNumberUrl = "/deviceinfo/serialnumber";

            public const string IPAddressUrl = "/iotsetup/network/ipaddress";

            public const string MacAddressUrl = "/iotsetup/network/macaddress";

            public const string SubnetMaskUrl = "/iotsetup/network/subnetmask";

            public const string DefaultGatewayUrl = "/iotsetup/network/ipdefaultgateway";

            public const string HostNameUrl = "/iotsetup/network/hostname";

            public const string DhcpUrl = "/iotsetup/network/dhcp";

            public const string AppSpecUrl = "/devicetag/applicationtag";

            public const string SoftwareFirmwareVersion = "/deviceinfo/swrevision";

            public const string PortEventResponseKey = "/iolinkmaster/port[{0}]/portevent";

            public const string FirmwareSignalUrl = "/firmware/signal";

            public const string ChangeNetworkSettingsUrl = "/iotsetup/network/setblock";

        }

        /// <summary>
        /// Each data point appears twice. One form carries the /remotemaster prefix and /getdata
        /// suffix and is ready to send as a read. The other is the bare path.
        /// IoTCoreRequest.IsIOLinkMasterRequest prepends "/remotemaster" without checking what is
        /// already there. So a request built from a prefixed constant should not also have that
        /// flag set to true.
        /// </summary>
        public static class IoLinkDeviceUrls
        {
            // Get data urls

            public const string DeviceIdUrlWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/deviceid/getdata";

            public const string VendorIdUrlWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/vendorid/getdata";

            public const string ApplicationSpecTagWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/applicationspecifictag/getdata";

            public const string ProductNameUrlWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/productname/getdata";

            public const string PdinUrlWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/pdin/getdata";

            public const string PdouturlWithGetData = "/remotemaster/iolinkmaster/port[{0}]/iolinkdevice/pdout/getdata";

            public const string DeviceIdUrl = "/iolinkmaster/port[{0}]/iolinkdevice/deviceid";

            public const string VendorIdUrl = "/iolinkmaster/port[{0}]/iolinkdevice/vendorid";

            public const string ApplicationSpecTag = "/iolinkmaster/port[{0}]/iolinkdevice/applicationspecifictag";

            public const string ProductNameUrl = "/iolinkmaster/port[{0}]/iolinkdevice/productname";

            public const string PdinUrl = "/iolinkmaster/port[{0}]/iolinkdevice/pdin";

            public const string PdoutUrl = "/iolinkmaster/port[{0}]/iolinkdevice/pdout";

            /// <summary>
            /// Unlike the other bare addresses in this class, the serial number has no getdata
            /// counterpart.
            /// </summary>
            public const string SerialNumberUrl = "/iolinkmaster/port[{0}]/iolinkdevice/serial";

        }

        /// <summary>
        /// Already carries the /remotemaster prefix. IoTCoreRequest.CreateGetDataMultiRequest sets
        /// the bare "/getdatamulti" instead and relies on the master flag to add the prefix.
        /// </summary>
        public static class MasterIoTUrls
        {
            public const string GetDataMulti = "/remotemaster/getdatamulti";
        }

        /// <summary>
        /// Addresses of the adapter itself, under /multi_adapter. GetPlugIdentity and GetMultiTree
        /// are the exceptions: a bare name and a single path segment.
        /// </summary>
        public static class MultiPlugIoTUrls
        {
            public const string GetPlugIdentity = "GetIdentity";
            public const string GetMultiTree = "/GetTree";

            public const string GetSerialnumber = "/multi_adapter/deviceinfo/serialnumber/getdata";
            public const string GetHwRevision = "/multi_adapter/deviceinfo/hwrevision/getdata";
            public const string GetSwRevision = "/multi_adapter/deviceinfo/swrevision/getdata";
            public const string GetBootloaderrevision = "/multi_adapter/deviceinfo/bootloaderrevision/getdata";
            public const string GetVendor = "/multi_adapter/deviceinfo/vendor/getdata";
            public const string GetVendortext = "/multi_adapter/deviceinfo/vendortext/getdata";
            public const string GetProductName = "/multi_adapter/deviceinfo/productname/getdata";
            public const string GetProductText = "/multi_adapter/deviceinfo/producttext/getdata";
            public const string GetProductCode = "/multi_adapter/deviceinfo/productcode/getdata";

            /// <summary>
            /// Factory reset and reboot are called as services, with no getdata or setdata suffix.
            /// </summary>
            public const string FwFactoryReset = "/multi_adapter/adapter_settings/factoryreset";
            public const string FwReboot = "/multi_adapter/adapter_settings/reboot";

            public const string GetBluetoothName = "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/getdata";
            public const string SetBluetoothName = "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/setdata";

            /// <summary>
            /// Security mode can be read and written, but the password only has a setdata address.
            /// </summary>
            public const string SetSecurityMode = "/multi_adapter/adapter_settings/security/securitymode/setdata";
            public const string GetSecurityMode = "/multi_adapter/adapter_settings/security/securitymode/getdata";
            public const string SetSecurityPassword = "/multi_adapter/adapter_settings/security/password/setdata";

            //FW download
            public const string FwUpdatePreinstall = "/multi_adapter/firmware/preinstall";
            public const string FwInstall = "/multi_adapter/firmware/install";
            /// <summary>
            /// The firmware container addresses read its size, chunk size and maximum size. Next to
            /// them are the stream_set, start_stream_set and getcrc services on the same container.
            /// </summary>
            public const string FWsize = "/multi_adapter/firmware/container/size/getdata";
            public const string FWchunksize = "/multi_adapter/firmware/container/chunksize/getdata";
            public const string FWmaxsize = "/multi_adapter/firmware/container/maxsize/getdata";
            public const string FWstreamSet = "/multi_adapter/firmware/container/stream_set";
            public const string FWstart_stream_set = "/multi_adapter/firmware/container/start_stream_set";
            public const string FwGetCRC = "/multi_adapter/firmware/container/getcrc";
            public const string FwGetInstallstatus = "/multi_adapter/firmware/installstatus";
            public const string FwGetVersion = "/multi_adapter/firmware/version/getdata";
            public const string FwGetType = "/multi_adapter/firmware/type/getdata";

            //Recording
            public const string RecordDurationGet = "/multi_adapter/record/duration/getdata";
            /// <summary>
            /// Record settings come in Get/Set pairs of getdata and setdata addresses. Status is
            /// read with getdata and changed through separate start, stop and reset services.
            /// </summary>
            public const string RecordDurationSet = "/multi_adapter/record/duration/setdata";
            public const string RecordSampleRateGet = "/multi_adapter/record/sample_rate/getdata";
            public const string RecordSampleRateSet = "/multi_adapter/record/sample_rate/setdata";
            public const string RecordCircularBufferGet = "/multi_adapter/record/circular_buffer/getdata";
            public const string RecordCircularBufferSet = "/multi_adapter/record/circular_buffer/setdata";
            public const string RecordPortGet = "/multi_adapter/record/ports/getdata";
            public const string RecordPortSet = "/multi_adapter/record/ports/setdata";
            public const string RecordStatusGet = "/multi_adapter/record/status/getdata";
            public const string RecordStart = "/multi_adapter/record/status/start";
            public const string RecordStop = "/multi_adapter/record/status/stop";
            public const string RecordReset = "/multi_adapter/record/status/reset";
            /// <summary>
            /// Recorded data is described by a size and a chunk size and read through the
            /// getblobdata service.
            /// </summary>
            public const string RecordBlobSizeGet = "/multi_adapter/record/recorded_data/size/getdata";
            public const string RecordBlobChunksizeGet = "/multi_adapter/record/recorded_data/chunksize/getdata";
            public const string RecordBlobGetBlobdata = "/multi_adapter/record/recorded_data/getblobdata";
            public const string RecordGetDataInfo = "/multi_adapter/record/recorded_data_info/getdata";
            public const string RecordTimeValidityGet = "/multi_adapter/record/time/validity/getdata";
            public const string RecordTimeGet = "/multi_adapter/record/time/getdata";
            public const string RecordTimeSet = "/multi_adapter/record/time/setdata";
            /// <summary>
            /// These two read the remaining_time and remaining_space data points of the recording.
            /// </summary>
            public const string RecordRemaningTime = "/multi_adapter/record/remaining_time/getdata";
            public const string RecordRemaningFlash = "/multi_adapter/record/remaining_space/getdata";

        }
    }
}
