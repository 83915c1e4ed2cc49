using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// The events of a device (its IODD and the standard definitions) by event code.
    /// </summary>
    internal static class IoddEventHelper
    {
        public static Dictionary<int, IoddEventDto> GetEvents(string vendorId, string deviceId, string locale)
        {
            Dictionary<int, IoddEventDto> result = new Dictionary<int, IoddEventDto>();
            IoddDeviceInterface device = IoddCacheProvider.getInstance().getIoddDevice(vendorId, deviceId);
            if (device != null)
            {
                foreach (IoddEventDto eventDto in device.getEvents(locale))
                {
                    result[eventDto.EventCode] = eventDto;
                }
            }
            return result;
        }
    }
}
