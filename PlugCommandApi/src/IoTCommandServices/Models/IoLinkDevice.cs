/*
 * Describes one IO-Link device on a master port: identity strings, its process value and type,
 * whether the port has a device, and a ConversationRule, a ConvertedUnit and converted parameter
 * DTOs. The device info reply fills only the identity fields and the port.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using PlugCommandApi.Constants;

namespace PlugCommandApi.IoTCommandServices.Models
{
    public class IoLinkDevice
    {
        public int PortNo { get; set; }
        public string DeviceId { get; set; }
        public string VendorId { get; set; }
        public string ApplicationTag { get; set; }
        public string ArticleNumber { get; set; }
        public string ProcessValue { get; set; }
        public IoLinkProcessDataType ProcessDataType { get; set; }
        public bool IsDeviceConnectedToPort { get; set; }
        public DeviceParameterConversationRuleDto ConversationRule { get; set; }
        public string ConvertedUnit { get; set; }
        public List<DeviceParameterDto> ConvertedParameterDto { get; set; }
    }
}
