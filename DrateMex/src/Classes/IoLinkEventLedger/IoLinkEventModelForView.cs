/*
 * Wraps the ledger's two event lists in observable collections so that a view can bind to the
 * active and past events.
 */
using PlugCommandApi.IoTCommandServices.Models;
using System.Collections.Generic;
using DrateMex.Models;

namespace DrateMex.Classes.IoLinkEventLedger
{
    /// <summary>
    /// Io-Link Device View Model
    /// </summary>
    public class IoLinkEventModelForView
    {
        public ObservableCollectionFast<DeviceEventsModel> EventsAvailable { get; }
        public ObservableCollectionFast<DeviceEventsModel> PastEvents { get; }

        /// <summary>
        /// The properties have no setters, so the collection objects built here stay fixed for the
        /// object's lifetime.
        /// </summary>
        public IoLinkEventModelForView(List<DeviceEventsModel> eventsAvailable, List<DeviceEventsModel> pastEvents)
        {
            this.EventsAvailable = new ObservableCollectionFast<DeviceEventsModel>(eventsAvailable);
            this.PastEvents = new ObservableCollectionFast<DeviceEventsModel>(pastEvents);
        }
    }
}
