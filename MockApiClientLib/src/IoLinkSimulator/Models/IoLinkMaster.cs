/*
 * Data shapes for a simulated master's network identity and the devices attached to it, plus
 * per-port process data replies. Device details reuse IoLinkDevice from the client library's
 * models namespace. Each MasterProcessValueResponse pairs one port number with that port's input
 * and output values as strings.
 */
using MockApiClientLib.ClientMasterConfig.Models;
using System.Collections.Generic;

namespace IoLinkSimulator.Models
{
    public class IoLinkMaster
    {
        public string IoLinkMasterId { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string MacAddress { get; set; }
        public int Dhcp { get; set; }
        public string SerialNumber { get; set; }

        public string ProductCode { get; set; }
        public string AppSpecTag { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// Holds one IoLinkDevice per entry, and each entry records its own PortNo.
        /// </summary>
        public List<IoLinkDevice> DevicesDetails { get; set; }
    }

    public class MasterProcessValueResponse
    {
        public int PortNo { get; set; }

        public ProcessValues ProcessValues { get; set; }
    }

    public class ProcessValues
    {
        public string PDIN { get; set; }

        public string PDOUT { get; set; }

    }
}
