/*
 * Supplies fixed data for a simulated IO-Link master and defines the data shapes used to save and
 * load mock device profiles. ALMasterMock returns a hard-coded master description as JSON text.
 * JsonSchema, IoLinkParmeter and IoLinkEvent are plain property bags that Json.NET maps to and
 * from JSON by property name.
 */
using System;
using System.Collections.Generic;

namespace DeviceMocks.DeviceClasses
{
    /// <summary>
    /// Has no state, so every call returns the same master data.
    /// </summary>
    public class ALMasterMock
    { 
        
        public string GetMasterDetails()
        {
                // Describes eight ports, of which only port 2 and port 7 report IsDeviceAvailable
                // true; the others carry zero IDs and empty strings. TotalPortsAvailable is 0 in
                // the text even though two ports have devices.
                return "{\"IpAddress\":\"169.254.239.222\",\"SerialNumber\":null,\"MasterArticleNumber\":\"AL1342\",\"AppSpecTag\":\"AL1342\",\"PortList\":[{\"PortNo\":1,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 1\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false},{\"PortNo\":2,\"DeviceId\":595,\"DeviceIdString\":\"595\",\"VendorIdString\":\"310\",\"VendorId\":310,\"PortNumber\":\"Port 2\",\"ApplicationTag\":\"test\",\"ArticleNumber\":\"MVQ101\",\"ProcessValueIn\":\"155.6°\",\"IsDeviceAvailable\":true,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":true},{\"PortNo\":3,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 3\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false},{\"PortNo\":4,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 4\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false},{\"PortNo\":5,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 5\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false},{\"PortNo\":6,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 6\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false},{\"PortNo\":7,\"DeviceId\":1243,\"DeviceIdString\":\"1243\",\"VendorIdString\":\"310\",\"VendorId\":310,\"PortNumber\":\"Port 7\",\"ApplicationTag\":\"***\",\"ArticleNumber\":\"E30484\",\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":true,\"IsMultiConnectedToThisPort\":true,\"IsIoDDFileAvailable\":false},{\"PortNo\":8,\"DeviceId\":0,\"DeviceIdString\":\"\",\"VendorIdString\":null,\"VendorId\":0,\"PortNumber\":\"Port 8\",\"ApplicationTag\":null,\"ArticleNumber\":null,\"ProcessValueIn\":\"\",\"IsDeviceAvailable\":false,\"IsMultiConnectedToThisPort\":false,\"IsIoDDFileAvailable\":false}],\"TotalPortsAvailable\":0}";
        }
        
    }

    /// <summary>
    /// Shape of a mock device profile. DataRecorder fills the three lists while recording, and
    /// MockDataReader rebuilds a profile from stored JSON. DataRecorder itself never sets the three
    /// string fields, so a recorded profile serializes them as null.
    /// </summary>
    public class JsonSchema
    {
        public string DeviceId { get; set; }
        public string VendorId { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Each entry is the JSON text of one port 2 process-data sample, kept in arrival order.
        /// </summary>
        public List<String> ProcessValues { get; set; }
        public List<IoLinkParmeter> IoLinkParameters { get; set; }
        /// <summary>
        /// Each entry is the JSON text of one port 2 event payload, kept in arrival order.
        /// </summary>
        public List<string> IoLinkEvents { get; set; }
    }

    /// <summary>
    /// Index and Subindex come from the matched read request, and Value is the raw value string
    /// from the response.
    /// </summary>
    public class IoLinkParmeter
    {
        public int Index { get; set; }
        public int Subindex { get; set; }
        public string Value { get; set; }
    }

    public class IoLinkEvent
    {
        public string EventCode { get; set; }
    }
}
