using DrateMex.Models;
using System.Collections.Generic;

namespace DrateMex.Classes.IoLinkEventLedger.Models
{
    /// <summary>
    /// Model of the underlying event ledger.
    /// </summary>
    public class DeviceIoLinkEventSummary
    {
        /// <summary>
        /// Currently active events
        /// </summary>
        public List<DeviceEventsModel> EventsAvailable { get; set; }

        /// <summary>
        /// Past events
        /// </summary>
        public List<DeviceEventsModel> PastEvents { get; set; }
    }
}
