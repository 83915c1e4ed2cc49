/*
 * Keeps the ids of the IO-Link device the app works with (VendorIDInDecimal, DeviceIDInDecimal),
 * decodes its process data through the IODD library and keeps its IO-Link events: an event that
 * appears is active, its disappearing moves it to the past events, and a single-shot event moves
 * there after two seconds. For an inline plug it also polls the live process data and the active
 * events once a second while IsTimerActive, and reports them through MessagingCenter; the ids of the
 * plug's device it reads first, from the device's direct parameter page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrateMex.Classes.Messages;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using PlugCommandApi.Enums;
using Xamarin.Forms;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;

namespace DrateMex.Classes.BTPlug.ProcessValueParser
{
    public class ProcessValueParser
    {
        private const int PollingIntervalInMilliseconds = 1000;
        private const int SingleShotEventDisplayInMilliseconds = 2000;
        private static readonly object _lock = new object();
        private static ProcessValueParser _instance;
        private CancellationTokenSource _pollingCancellation;

        public static int VendorIDInDecimal { get; set; }

        public static int DeviceIDInDecimal { get; set; }

        public static IServiceIoddProcessItems ServiceIoddProcessItems => IoddServiceFactory.GetInstance().GetIoddServiceProcessItems();

        public static ProcessValueParser Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ProcessValueParser();
                    }
                }
                return _instance;
            }
        }

        public List<DeviceEventsModel> EventsAvailable { get; set; } = new List<DeviceEventsModel>();

        public List<DeviceEventsModel> PastEvents { get; set; } = new List<DeviceEventsModel>();

        public DeviceEventsModel lastEvent { get; private set; }

        public bool IsTimerActive { get; set; }

        public bool shouldGetActiveEvents { get; set; }

        public List<DeviceEventsModel> GetAvailableEvents()
        {
            lock (_lock)
            {
                return new List<DeviceEventsModel>(EventsAvailable);
            }
        }

        public List<DeviceEventsModel> GetPastEvents()
        {
            lock (_lock)
            {
                return new List<DeviceEventsModel>(PastEvents);
            }
        }

        /// <summary>
        /// False also when the IODD library refuses to serve (its licence gate): no IODD can be read then.
        /// </summary>
        public bool IsIoddAvailable(int vendorId, int deviceId)
        {
            try
            {
                return IoddServiceFactory.GetInstance().GetIoddServiceFiles().IsIoddInstalled(vendorId.ToString(), deviceId.ToString());
            }
            catch (ZennetraDefaultException exception)
            {
                exception.WriteExceptionToConsole(false, nameof(IsIoddAvailable));
                return false;
            }
        }

        /// <summary>
        /// Reads an IoT-Core IO-Link event: byte 1 carries the mode in bits 7-6, byte 2 the type
        /// in bits 5-4, and bytes 6 and 5 the event code, high byte first.
        /// </summary>
        public void ParseAndAddEventFromIoTCore(byte[] eventData, string vendorId, string deviceId, string productId, string locale)
        {
            try
            {
                AddEvent((eventData[6] << 8) | eventData[5], eventData[1], eventData[2], vendorId, deviceId, locale);
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, nameof(ParseAndAddEventFromIoTCore));
            }
        }

        /// <summary>
        /// Decodes a PDin hex string with the IODD of the current device.
        /// </summary>
        public List<ProcessValueModel> DecodePDInHex(string processDataInHex, bool isValid)
        {
            return ServiceIoddProcessItems
                .GetProcessValuesFromProcessDataInHexValue(processDataInHex, VendorIDInDecimal.ToString(), DeviceIDInDecimal.ToString(), string.Empty, cmnLocalization.pvrResource.Culture.Name, null)
                .Select(x => new ProcessValueModel(x.Name, x.StringValue ?? string.Empty, x.Unit, isValid))
                .ToList();
        }

        public void InitiateProcessValueDisplay()
        {
            CleanUpResources();
            _pollingCancellation = new CancellationTokenSource();
            CancellationToken token = _pollingCancellation.Token;
            IsTimerActive = true;
            Task.Run(() => PollInlinePlug(token));
        }

        public void CleanUpResources()
        {
            _pollingCancellation?.Cancel();
            _pollingCancellation = null;
        }

        private async Task PollInlinePlug(CancellationToken token)
        {
            bool firstFetch = true;
            while (!token.IsCancellationRequested)
            {
                if (IsTimerActive)
                {
                    try
                    {
                        FetchProcessValues(firstFetch);
                        firstFetch = false;
                        if (shouldGetActiveEvents)
                        {
                            FetchActiveEvents();
                        }
                    }
                    catch (Exception exception)
                    {
                        exception.WriteExceptionToConsole(false, nameof(PollInlinePlug));
                    }
                }
                await Task.Delay(PollingIntervalInMilliseconds).ConfigureAwait(false);
            }
        }

        private void FetchProcessValues(bool firstFetch)
        {
            if (firstFetch)
            {
                ReadInlineDeviceIds();
            }
            if (!IsIoddAvailable(VendorIDInDecimal, DeviceIDInDecimal))
            {
                IsTimerActive = false;
                MessagingCenter.Send(new IODDNotAvailableMessage(), Constants.MessagingKeyIODDNotAvailable, DeviceIDInDecimal.ToString());
                return;
            }

            string processDataInHex = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.GetLiveProcessData, 0)?.Content?.ToString();
            if (string.IsNullOrWhiteSpace(processDataInHex))
            {
                MessagingCenter.Send(new DeviceIOLinkErrorMessage(), Constants.MessagingKeyDeviceIOLinkError, new Dictionary<string, object>
                {
                    { "ErrorInFetchingFirstTime", firstFetch },
                    { "IsDeviceConnected", false }
                });
                return;
            }

            MessagingCenter.Send(new ProcessValueReceivedMessage(), "ProcessValueReceived", DecodePDInHex(processDataInHex, true));
        }

        /// <summary>
        /// The direct parameter page 1 (index 0) holds the vendor id in bytes 7-8 and the device id in bytes 9-11.
        /// </summary>
        private static void ReadInlineDeviceIds()
        {
            string page = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.IOLinkReadAcyclic, new { index = 0, subindex = 0 })?.Content?.ToString();
            byte[] bytes = Convert.FromHexString(page ?? string.Empty);
            if (bytes.Length >= 12)
            {
                VendorIDInDecimal = (bytes[7] << 8) | bytes[8];
                DeviceIDInDecimal = (bytes[9] << 16) | (bytes[10] << 8) | bytes[11];
            }
        }

        /// <summary>
        /// The plug answers its active events as a hex string of three bytes per event, the
        /// qualifier and then the event code, low byte first, as in its recordings.
        /// </summary>
        private void FetchActiveEvents()
        {
            string eventsInHex = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.GetActiveEvents, 0)?.Content?.ToString();
            byte[] events = Convert.FromHexString(eventsInHex ?? string.Empty);
            for (int i = 0; i + 2 < events.Length; i += 3)
            {
                int eventCode = (events[i + 2] << 8) | events[i + 1];
                if (!EventsAvailable.Any(x => x.EventCode == FormatEventCode(eventCode) && x.IsActive))
                {
                    AddEvent(eventCode, events[i], events[i], VendorIDInDecimal.ToString(), DeviceIDInDecimal.ToString(), cmnLocalization.pvrResource.Culture.Name);
                }
            }
            MessagingCenter.Send(new InlineEventsProcessedMessage(), "EventProcessed");
            MessagingCenter.Send(new EventsProcessedMessage(), "EventProcessed");
        }

        private void AddEvent(int eventCode, byte modeByte, byte typeByte, string vendorId, string deviceId, string locale)
        {
            string code = FormatEventCode(eventCode);
            IoddEventDto ioddEvent = null;
            try
            {
                ioddEvent = IoddServiceFactory.GetInstance().GetIoddServiceEvents().GetEventsByDevice(vendorId, deviceId, locale).FirstOrDefault(x => x.EventCode == eventCode);
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, nameof(AddEvent));
            }

            EventMode mode = (EventMode)((modeByte & 0xC0) >> 6);
            EventState state = (EventState)((typeByte & 0x30) >> 4);
            var deviceEvent = new DeviceEventsModel(code, ioddEvent?.NameTranslated ?? string.Empty, mode, state, DateTime.Now, ioddEvent?.DescriptionTranslated ?? string.Empty);

            lock (_lock)
            {
                if (mode == EventMode.Disappears)
                {
                    DeviceEventsModel appearedEvent = EventsAvailable.FirstOrDefault(x => x.EventCode == code && x.Mode == EventMode.Appears);
                    if (appearedEvent != null)
                    {
                        MoveToPastEvents(appearedEvent);
                    }
                }
                else
                {
                    deviceEvent.IsActive = mode == EventMode.Appears;
                    EventsAvailable.Insert(0, deviceEvent);
                    if (mode == EventMode.SingleShotEvent)
                    {
                        Device.StartTimer(TimeSpan.FromMilliseconds(SingleShotEventDisplayInMilliseconds), () =>
                        {
                            lock (_lock)
                            {
                                MoveToPastEvents(deviceEvent);
                            }
                            return false;
                        });
                    }
                }
                lastEvent = EventsAvailable.FirstOrDefault();
            }
        }

        /// <summary>
        /// Past events are kept newest first.
        /// </summary>
        private void MoveToPastEvents(DeviceEventsModel deviceEvent)
        {
            if (!EventsAvailable.Remove(deviceEvent))
            {
                return;
            }
            deviceEvent.IsActive = false;
            int index = PastEvents.FindIndex(x => x.EventTime < deviceEvent.EventTime);
            PastEvents.Insert(index == -1 ? PastEvents.Count : index, deviceEvent);
            lastEvent = EventsAvailable.FirstOrDefault();
        }

        private static string FormatEventCode(int eventCode)
        {
            return "0x" + eventCode.ToString("X4");
        }
    }
}
