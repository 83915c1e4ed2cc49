/*
 * Generic event response that pairs a status and an event type with typed data, plus data types
 * for port changes and process values. ProcessValueEventData holds its value as a tuple named raw
 * and value, alongside the port and process data type.
 */
using System;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Constants;

namespace PlugCommandApi.IoTCommandServices.Models.Responses
{
    public class IoTEventResponse<T>
    {
        public IoTCoreResponseStatus ResponseStatus { get; set; }
        public T Data { get; set; }
        public EventType EventType { get; set; }
    }

    public class PortChangeEventData
    {
        public int PortNo { get; set; }
        public string ProductName { get; set; }
        public PortEventType PortEventType { get; set; }
        public DateTime EventOccuranceTime { get; set; }
    }

    public class ProcessValueEventData
    {
        public int PortNo { get; set; }
        public (int raw, string value) Value { get; set; }
        public IoLinkProcessDataType ProcessDataType { get; set; }
    }

}
