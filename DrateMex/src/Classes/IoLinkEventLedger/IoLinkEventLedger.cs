/*
 * Keeps a single, process-wide ledger of IO-Link events for one port. It subscribes to device
 * events, turns each raw hex payload into an event code, state and mode, looks up the translated
 * name in the device's IODD data, and files the event into an active list or a past list. An event
 * that appears stays active until a matching disappear event moves it to the past list, and a
 * single-shot event is moved there by a one-time 2-second timer. After each parsed event, and
 * whenever the timer moves an event, EventUpdateReceived hands subscribers the ledger's own two
 * lists. StartListeningToIoLinkEvents must run before events arrive, because it creates the lists
 * that Dispose later clears and sets to null.
 */
using Xamarin.Forms;
using DrateMex.Models;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Classes.IoTCore;
using DrateMex.Resources.Localization;
using Plugin.CrossLogger;
using PlugCommandApi;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DrateMex.Classes.IoLinkEventLedger
{
    /// <summary>
    /// Centralized ledger of the Io-Link device's events.
    /// </summary>
    public class IoLinkEventLedger
    {
        /// <summary>
        /// Created on first Instance access and reset to null by Dispose, so the next access builds
        /// a new ledger.
        /// </summary>
        private static IoLinkEventLedger _instance = null;
        private static readonly object _lock = new object();
        /// <summary>
        /// Active events, newest first, since new entries are inserted at index 0.
        /// </summary>
        private List<DeviceEventsModel> EventsAvailable { get; set; } = null;
        /// <summary>
        /// Finished events, kept in descending EventTime order by the insertion index search.
        /// </summary>
        private List<DeviceEventsModel> PastEvents { get; set; } = null;
        /// <summary>
        /// Set by Dispose so that pending single-shot timers stop without touching the cleared
        /// lists.
        /// </summary>
        private bool ShouldStopTimer { get; set; } = false;
        public event EventHandler<DeviceIoLinkEventSummary> EventUpdateReceived;

        /// <summary>
        /// Function that notifies the registered subscribers
        /// </summary>
        private void RaiseEventUpdateReceived()
        {
            // Passes references to the live lists, so subscribers also see later changes to them.
            EventUpdateReceived?.Invoke(this, new DeviceIoLinkEventSummary
            {
                EventsAvailable = this.EventsAvailable,
                PastEvents = this.PastEvents
            });
        }

        /// <summary>
        /// Gets the single instance of the Event Ledger
        /// </summary>
        public static IoLinkEventLedger Instance
        {
            get
            {
                // Two threads racing on first access still get the same instance.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new IoLinkEventLedger();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Function to subscribe to Event Listening
        /// Note: Only one connection can be supported at a time.
        /// </summary>
        /// <param name="portNo"></param>
        public void StartListeningToIoLinkEvents(int portNo)
        {
            try
            {
                // Fresh lists on every start discard the events of any earlier session.
                EventsAvailable = new List<DeviceEventsModel>();

                PastEvents = new List<DeviceEventsModel>();

                // Re-enables the timers in case Dispose ran before.
                ShouldStopTimer = false;
                IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent((short)portNo, new Action<DeviceServiceResponseClass>(HandleIoLinkEventUpdates));
                
            }
            catch (Exception e)
            {
                CrossLogger.Current.Error(e.Message);
            }
        }

        /// <summary>
        /// Function to stop from listening to io link events.
        /// </summary>
        public void StopisteningToIoLinkEvents(int portNo)
        {
            try
            {
                // Dropping all subscribers means each view must subscribe again after listening
                // restarts.
                EventUpdateReceived = null;
                IoTIoLinkDeviceService.Instance.UnsubscribeFromDeviceIoLinkEvents((short)portNo);
            }
            catch (Exception e){
                CrossLogger.Current.Error(e.Message);
            }
        }

        /// <summary>
        /// Parsing of the message raw the message.
        /// </summary>
        /// <param name="obj">The response object</param>
        private void HandleIoLinkEventUpdates(DeviceServiceResponseClass obj)
        {
            // Responses without an event or payload are ignored.
            if (obj == null || obj.IoLinkDeviceEvent == null)
                return;

            if (string.IsNullOrEmpty(obj.IoLinkDeviceEvent.EventValueInHex))
                return;

            byte[] bytes = Util.ToByteArray(obj.IoLinkDeviceEvent.EventValueInHex);
            // The device on the reporting port supplies the vendor and device IDs for the IODD
            // lookup, so events from a port with no connected device are dropped.
            PlugCommandApi.IoTCommandServices.Models.IoLinkDevice ioLinkDevice = IoTMasterService.Instance.ConnectedMaster.ConnectedDevices.FirstOrDefault
                (x => x.PortNo == obj.IoLinkDeviceEvent.PortNo);
            if (ioLinkDevice == null)
                return;
            this.ParseAndAddEventFromIoTCore(bytes, ioLinkDevice.VendorId, ioLinkDevice.DeviceId, ioLinkDevice.ArticleNumber, cmnLocalization.pvrResource.Culture.Name);
        }

        /// <summary>
        /// Disposal of the model
        /// </summary>
        public void Dispose()
        {
            IoTIoLinkDeviceService.Instance.RemoveCallback(new Action<DeviceServiceResponseClass>(HandleIoLinkEventUpdates));
            this.ShouldStopTimer = true;

            if (EventsAvailable != null)
                EventsAvailable.Clear();
            EventsAvailable = null;

            if (PastEvents != null)
                PastEvents.Clear();
            PastEvents = null;
            EventUpdateReceived = null;
            _instance = null;
        }

        /// <summary>
        /// Parsing of the event code
        /// </summary>
        /// <param name="eventData"></param>
        /// <param name="vendorId"></param>
        /// <param name="deviceId"></param>
        /// <param name="productid"></param>
        /// <param name="locale"></param>
        private void ParseAndAddEventFromIoTCore(byte[] eventData, string vendorId, string deviceId, string productid, string locale)
        {
            try
            {
                // The IODD service factory is initialised on the first parsed event if nothing has
                // initialised it yet.
                if (!IoddServiceFactory.CheckInit())
                {
                    IoddServiceFactory.Init("YOUR_APP_ID", "YOUR_APP_SECRET");
                }

                string eventCodeHex = "0x";
                // Bytes 6 and 5 form the 16-bit event code, high byte first: bytes 0x12 and 0x34
                // give 0x1234 and the string "0x1234". A payload shorter than 7 bytes throws here,
                // and the exception is only logged.
                int currentValutInt = CombineBytes(eventData[6], eventData[5]);
                eventCodeHex = eventCodeHex + currentValutInt.ToString("X4");

                IoddServiceFactory iodd = IoddServiceFactory.GetInstance();
                List<IoddEventDto> eventsAvailable = iodd.GetIoddServiceEvents().GetEventsByDevice(vendorId, deviceId, locale);


                // Convert.ToUInt32 with base 16 accepts the 0x prefix, so "0x1234" becomes 4660
                // for matching against EventCode.
                uint eventCodeInt = Convert.ToUInt32(eventCodeHex, 16);
                // Null when the device's IODD lists no such code, in which case the event is still
                // recorded with an empty name and description.
                IoddEventDto eventData1 = eventsAvailable.FirstOrDefault(x => x.EventCode == eventCodeInt);
                EventState eventState = EventState.Reserved;
                // Bits 4 and 5 of byte 2 pick the state: 0x35 & 0x30 is 0x30, which maps to Error.
                currentValutInt = eventData[2] & 0x30;
                switch (currentValutInt)
                {
                    case 0x00:
                        eventState = EventState.Reserved;
                        break;
                    case 0x10:
                        eventState = EventState.Notification;
                        break;
                    case 0x20:
                        eventState = EventState.Warning;
                        break;
                    case 0x30:
                        eventState = EventState.Error;
                        break;
                }
                EventMode eventMode = EventMode.Reserved;
                // The top two bits of byte 1 pick the mode: 0xC4 & 0xC0 is 0xC0, and shifting
                // right by 6 gives 3, which maps to Appears.
                currentValutInt = (eventData[1] & 0xC0) >> 6;
                switch (currentValutInt)
                {
                    case 0x0:
                        eventMode = EventMode.Reserved;
                        break;
                    case 0x1:
                        eventMode = EventMode.SingleShotEvent;
                        break;
                    case 0x2:
                        eventMode = EventMode.Disappears;
                        break;
                    case 0x3:
                        eventMode = EventMode.Appears;
                        break;
                }
                // The event time is the local clock at parsing, not a value from the payload.
                DateTime eventdatetime = DateTime.Now;

                AddEventToList(eventCodeHex, eventData1 != null ? eventData1.NameTranslated : "", eventMode, eventState, eventdatetime, eventData1 != null ? eventData1.DescriptionTranslated : "");
                RaiseEventUpdateReceived();
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteCustomLogsToConsole(ex.Message, "ParseAndAddEventFromIoTCore");
            }
        }

        /// <summary>
        /// Adding of event to the model for view.
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="name"></param>
        /// <param name="mode"></param>
        /// <param name="state"></param>
        /// <param name="eventTime"></param>
        /// <param name="description"></param>
        private void AddEventToList(string eventCode, string name, EventMode mode, EventState state, DateTime eventTime, string description)
        {
            var newEvent = new DeviceEventsModel(eventCode, name, mode, state, eventTime, description);
            // An appearing event becomes active and goes to the front of EventsAvailable.
            if (mode == EventMode.Appears)
            {
                var eventData = new DeviceEventsModel(eventCode, name, mode, state, eventTime, description);
                eventData.IsActive = true;
                if (eventData != null)
                    EventsAvailable.Insert(0, eventData);
            }
            else if (mode == EventMode.Disappears)
            {
                DeviceEventsModel activatingEvent = null;
                try
                {
                    // First throws when no active Appears entry has this code, and then the
                    // exception is logged and the disappear event is ignored.
                    activatingEvent = EventsAvailable.First(x => x.EventCode == eventCode && x.Mode == EventMode.Appears);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, "AddEventToList");
                }
                if (activatingEvent != null)
                {
                    activatingEvent.IsActive = false;
                    EventsAvailable.Remove(activatingEvent);
                    var diconnectedEvent = new DeviceEventsModel(eventCode, name, mode, state, eventTime, description);
                    // The original Appears entry moves to PastEvents, not the disappear event.
                    // Inserting it before the first older past event keeps the list newest first,
                    // and -1 means it is the oldest and goes to the end.
                    int indexToInsert = PastEvents.FindIndex(0, x => x.EventTime < activatingEvent.EventTime);

                    if (indexToInsert == -1)
                        PastEvents.Add(activatingEvent);
                    else
                        PastEvents.Insert(indexToInsert, activatingEvent);
                }
            }
            else
            {
                //Single Shot Event
                var eventData = new DeviceEventsModel(eventCode, name, mode, state, eventTime, description);
                if (eventData != null)
                    EventsAvailable.Insert(0, eventData);

                // Both the single-shot and Reserved modes land here. Each event starts its own
                // 2-second timer, and because the callback returns false, each timer fires only
                // once.
                Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, 2000), ActiveEventsCallback);
            }
        }

        /// <summary>
        /// Clearing of the single shot events after a time interval.
        /// </summary>
        /// <returns></returns>
        private bool ActiveEventsCallback()
        {
            if (this.ShouldStopTimer)
                return false;

            // New events go to index 0, so the last single-shot entry is the oldest and each timer
            // retires one event in arrival order. Reserved-mode entries are never matched here and
            // stay active.
            var singleShotEvent = EventsAvailable.LastOrDefault(x => x?.Mode == EventMode.SingleShotEvent);

            if (singleShotEvent != null)
            {
                EventsAvailable.Remove(singleShotEvent);
                // Uses the same newest-first placement as for disappearing events, and null
                // entries compare as false.
                int indexToInsert = PastEvents.FindIndex(0, x => x?.EventTime < singleShotEvent.EventTime);
                if (indexToInsert == -1)
                    PastEvents.Add(singleShotEvent);
                else
                    PastEvents.Insert(indexToInsert, singleShotEvent);

                RaiseEventUpdateReceived();
            }

            return false;
        }

        private int CombineBytes(byte v1, byte v2)
        {
            // v1 is the high byte, so 0x12 and 0x34 give 0x1234.
            return (v1 << 8) | v2;
        }
    }
}
