/*
 * Keeps two bound lists for a page: the single active event to highlight and up to ten past
 * events. They are fed from two sources: the ledger's EventUpdateReceived event, and
 * MessagingCenter messages named "active_event_list" and "past_event_list". Every handler moves
 * its work to the main thread, clears and refills the list, and appends the local receipt time and
 * date to each shown event's description once. HasEvents and HasPastEvents follow whether anything
 * was actually added. A static field holds the most recently constructed instance, so only that
 * instance stays attached to the ledger event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using DrateMex.Models;
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.DataAnnotations;

namespace DrateMex.POC_Area.PageModels
{
	internal class CockpitProcessEventPageModel : BasePageModel
	{
		bool _hasEvents;
		bool _hasPastEvents;
		public ObservableCollection<DeviceEventsModel> ActiveEvents
		{
			get
			{
				return _activeEvents;
			}
			set
			{
				if (Equals(ActiveEvents, value))
				{
					return;
				}
				_activeEvents = value;
				RaisePropertyChanged("ActiveEvents");
			}
		}

		public ObservableCollection<DeviceEventsModel> EventLogs
		{
			get
			{
				return _eventLogs;
			}
			set
			{
				if (Equals(EventLogs, value))
				{
					return;
				}
				_eventLogs = value;
				RaisePropertyChanged("EventLogs");
			}
		}

		public bool HasEvents
		{
			get
			{
				return _hasEvents;
			}

			set
			{
				if (_hasEvents == value)
					return;

				_hasEvents = value;
				RaisePropertyChanged(nameof(HasEvents));
			}
		}
		public bool HasPastEvents
		{
			get
			{
				return _hasPastEvents;
			}

			set
			{
				if (_hasPastEvents == value)
					return;

				_hasPastEvents = value;
				RaisePropertyChanged(nameof(HasPastEvents));
			}
		}

		ObservableCollection<DeviceEventsModel> _activeEvents = new ObservableCollection<DeviceEventsModel>();
		ObservableCollection<DeviceEventsModel> _eventLogs = new ObservableCollection<DeviceEventsModel>();
		/// <summary>
		/// The last constructed instance, used only so the next constructor can detach that
		/// instance's ledger handler.
		/// </summary>
		static CockpitProcessEventPageModel _subscribedInstance;


		/// <summary>
		/// Detaches the previous instance's handler before attaching this one, so pages created
		/// again do not keep earlier instances refilling their own lists on each ledger update.
		/// </summary>
		public CockpitProcessEventPageModel()
		{
			if (_subscribedInstance != null)
				IoLinkEventLedger.Instance.EventUpdateReceived -= _subscribedInstance.ParseDeviceIoLinkEvent;
			_subscribedInstance = this;
			IoLinkEventLedger.Instance.EventUpdateReceived += ParseDeviceIoLinkEvent;
			Xamarin.Forms.MessagingCenter.Subscribe<List<DeviceEventsModel>>(this, "active_event_list", ErrorEventReceived);
			Xamarin.Forms.MessagingCenter.Subscribe<List<DeviceEventsModel>>(this, "past_event_list", EventLogReceived);
		}


		void ParseDeviceIoLinkEvent(object sender, DeviceIoLinkEventSummary obj)
		{
			if (obj == null)
				return;

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				// Only the first ten entries are examined, and entries with a null or empty
				// description still use up one of those ten. For example, 12 events where index 3
				// has no description give 9 shown entries. HasPastEvents is set before the loop
				// and cleared afterwards if nothing was added.
				if (obj.PastEvents.Count > 0)
				{
					List<DeviceEventsModel> deviceEvents = obj.PastEvents;

					HasPastEvents = true;
					EventLogs.Clear();

					for (int i = 0; i < deviceEvents.Count && i < 10; i++)
					{
						if (!string.IsNullOrEmpty(deviceEvents[i]?.EventDescription))
						{
							// The IsTimeStampAdded flag stops the same event object from being
							// stamped again when it arrives in a later update. The stamp is the
							// time it was received here, not a time taken from the event.
							if (!deviceEvents[i].IsTimeStampAdded)
							{
								deviceEvents[i].EventDescription += "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
								deviceEvents[i].IsTimeStampAdded = true;
							}
							EventLogs.Add(deviceEvents[i]);
						}
					}
					if (EventLogs.Count == 0)
					{
						HasPastEvents = false;
					}
				}
				else
				{
					EventLogs.Clear();
					HasPastEvents = false;
				}

				if (obj.EventsAvailable.Count > 0)
				{
					List<DeviceEventsModel> deviceEvents = obj.EventsAvailable;

					HasEvents = true;

					ActiveEvents.Clear();

					// Only the first event whose Mode is Appears is shown, and all others are
					// ignored. If there is none, or its description is empty, the list stays empty
					// and HasEvents drops back to false.
					DeviceEventsModel focusEvent = deviceEvents.Where(a => a.Mode == EventMode.Appears).FirstOrDefault();

					if (focusEvent != null && !string.IsNullOrEmpty(focusEvent.EventDescription))
					{
						if (!focusEvent.IsTimeStampAdded)
						{
							focusEvent.EventDescription += "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
							focusEvent.IsTimeStampAdded = true;
						}
						ActiveEvents.Add(focusEvent);
					}

					if (ActiveEvents.Count == 0)
					{
						HasEvents = false;
						return;
					}
				}
				else
				{
					ActiveEvents.Clear();
					HasEvents = false;
				}
			});
		}

		/// <summary>
		/// Applies the same rules as the past-events branch of ParseDeviceIoLinkEvent to a list
		/// sent with the "past_event_list" message.
		/// </summary>
		void EventLogReceived(List<DeviceEventsModel> events)
		{
			List<DeviceEventsModel> deviceEvents = events;

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				if (events.Count > 0)
				{

					HasPastEvents = true;
					EventLogs.Clear();

					for (int i = 0; i < deviceEvents.Count && i < 10; i++)
					{
						if (!string.IsNullOrEmpty(deviceEvents[i]?.EventDescription))
						{
							if (!deviceEvents[i].IsTimeStampAdded)
							{
								deviceEvents[i].EventDescription += "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
								deviceEvents[i].IsTimeStampAdded = true;
							}
							EventLogs.Add(deviceEvents[i]);
						}
					}
					if (EventLogs.Count == 0)
					{
						HasPastEvents = false;
					}
				}
				else
				{
					EventLogs.Clear();
					HasPastEvents = false;
				}
				Console.WriteLine(deviceEvents);
			});

		}

		/// <summary>
		/// Applies the same rules as the active-events branch of ParseDeviceIoLinkEvent to a list
		/// sent with the "active_event_list" message. A null list is dropped before anything is
		/// dispatched.
		/// </summary>
		void ErrorEventReceived(List<DeviceEventsModel> events)
		{
			List<DeviceEventsModel> deviceEvents = events;
			if (deviceEvents == null)
				return;

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				if (events.Count > 0)
				{
					HasEvents = true;

					ActiveEvents.Clear();

					DeviceEventsModel focusEvent = deviceEvents.Where(a => a.Mode == EventMode.Appears).FirstOrDefault();

					if (focusEvent != null && !string.IsNullOrEmpty(focusEvent.EventDescription))
					{
						if (!focusEvent.IsTimeStampAdded)
						{
							focusEvent.EventDescription += "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
							focusEvent.IsTimeStampAdded = true;
						}
						ActiveEvents.Add(focusEvent);
					}
					if (ActiveEvents.Count == 0)
					{
						HasEvents = false;
					}
				}
				else
				{
					ActiveEvents.Clear();
					HasEvents = false;
				}

				Console.WriteLine(deviceEvents);
			});
		}
	}
}
