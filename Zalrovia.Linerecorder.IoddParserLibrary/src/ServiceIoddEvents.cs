/*
 * Returns the event list from the parser that IoddFilesManager provides for a vendor and device
 * id. No product id is passed, so the lookup uses vendor and device alone, and the locale is
 * turned into a culture by ServiceIoddParameters.generateCultureInfo before the parser is
 * selected.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    internal class ServiceIoddEvents : IServiceIoddEvents
    {
        private LibraryOptions options;

        public void UpdateOptions(LibraryOptions options)
        {
            this.options = options;
        }

        public List<IoddEventDto> GetEventsByDevice(string vendorId, string deviceId, string locale)
        {
            return IoddFilesManager
                .GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, ServiceIoddParameters.generateCultureInfo(locale))
                .getEvents();
        }


    }
}
