/*
 * Response shapes passed to device service callbacks. The status is always set, while device info
 * or an event value is filled only by the matching successful reply and left null otherwise.
 */
using Newtonsoft.Json;
using PlugCommandApi.Classes.Models.Enums;

namespace PlugCommandApi.IoTCommandServices.Models.Responses
{
    public class DeviceInfoResponseData
    {
        public IoLinkDevice Device { get; set; }
    }


    public class DeviceServiceResponseClass
    {
        public DeviceInfoResponseData DeviceInfoResponseData { get; set; }
        public IoTCoreResponseStatus ResponseStatus { get; set; }
        public IoLinkDeviceEvent IoLinkDeviceEvent { get; set; }
    }

    public class IoLinkDeviceEvent
    {
        public string EventValueInHex { get; set; }

        public int PortNo { get; set; }
    }
}
