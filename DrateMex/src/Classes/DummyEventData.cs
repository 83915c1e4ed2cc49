/*
 * Builds a fixed two-entry list of sample device events, one warning and one error. Each call
 * creates a new list and stamps it with the current time.
 */
using System.Collections.Generic;
using DrateMex.Models;

namespace DrateMex.Classes
{
	public class DummyEventData
	{
        public static List<DeviceEventsModel> GetEventList()
		{
			return new List<DeviceEventsModel>
			{
				new DeviceEventsModel("0x600", "Device Software Fault", EventMode.Disappears, EventState.Warning,System.DateTime.Now, "event description"),
				new DeviceEventsModel("0x632", "Parameter Error", EventMode.Appears, EventState.Error,System.DateTime.Now, "event description"),
			};
		}
	}
}
