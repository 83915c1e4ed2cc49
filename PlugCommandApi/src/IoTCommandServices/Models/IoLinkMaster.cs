/*
 * Describes an IO-Link master: network settings, serial number, product code, application tag,
 * firmware version and the devices on its ports. It is plain data with no behaviour.
 */
using System.Collections.Generic;

namespace PlugCommandApi.IoTCommandServices.Models
{
    public class IoLinkMaster
    {
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
        public string ProductCode { get; set; }
        public string AppSpecTag { get; set; }
        public List<IoLinkDevice> ConnectedDevices { get; set; }
        public string SoftwareFirmwareVersion { get; set; }
        public string HostName { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string MacAddress { get; set; }
        public string Dhcp { get; set; }
    }
}
