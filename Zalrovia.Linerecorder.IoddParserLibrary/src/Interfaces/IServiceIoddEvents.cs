using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Interfaces
{
    public interface IServiceIoddEvents
    {
        List<IoddEventDto> GetEventsByDevice(string vendorId, string deviceId, string locale);
    }
}
