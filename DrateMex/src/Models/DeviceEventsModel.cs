/*
 * Carries one device event's code, name, mode, state, time and description, plus display flags
 * such as fade amount, visibility and whether a timestamp was added. Objects are either filled by
 * the six-argument constructor or created empty and then set property by property.
 */
using System;

namespace DrateMex.Models
{
    public class DeviceEventsModel
    {
        /// <summary>
        /// Only six properties are set here; fade amount, frequency, action text and the remaining
        /// flags keep their defaults until they are assigned.
        /// </summary>
        public DeviceEventsModel(string code, string name, EventMode mode, EventState state, DateTime time,
           string eventDescription)
        {
            EventCode = code;
            EventName = name;
            Mode = mode;
            EventState = state;
            EventTime = time;
            EventDescription = eventDescription;
            IsDescriptionVisible = false;
        }

        public DeviceEventsModel()
        {
        }

        public double FadeByValue { get; set; }
        public bool IsActive { get; set; }
        public string EventCode { get; set; }
        public string EventDescription { get; set; }
        public string EventName { get; set; }
        public string EventDescriptionAction { get; set; }
        public int EventFrequency { get; set; }
        public EventState EventState { get; set; }
        public bool IsDisappeared { get; set; }
        public EventMode Mode { get; set; }
        public DateTime EventTime { get; set; }
        public bool IsDescriptionVisible { get; set; }
        public bool IsTimeStampAdded { get; set; }
    }
}
