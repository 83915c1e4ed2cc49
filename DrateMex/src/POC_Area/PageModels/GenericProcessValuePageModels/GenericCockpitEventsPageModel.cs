/*
 * Keeps two bindable lists for an events page, refreshed from each summary the IoLinkEventLedger
 * singleton raises: at most one currently appearing event, and up to ten past events. The
 * constructor subscribes through a weak reference, so the ledger's handler does not keep the page
 * model alive, and updates arriving after it is collected are dropped. Each update is marshalled
 * to the main thread, where both lists are cleared and refilled and HasEvents and HasPastEvents
 * tell the view whether anything is shown. Descriptions get the current time and date appended
 * once, guarded by IsTimeStampAdded.
 */
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using DrateMex.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels.GenericProcessValuePageModels
{
    public class GenericCockpitEventsPageModel : BasePageModel
    {
        #region Property

        #endregion
        private ObservableCollection<DeviceEventsModel> _activeEvents = new ObservableCollection<DeviceEventsModel>();
        public ObservableCollection<DeviceEventsModel> ActiveEvents
        {
            get
            {
                return _activeEvents;
            }
            set
            {
                if (object.Equals(ActiveEvents, value)) { return; }
                _activeEvents = value;
                RaisePropertyChanged(nameof(ActiveEvents));
            }
        }

        private ObservableCollection<DeviceEventsModel> _eventLogs = new ObservableCollection<DeviceEventsModel>();
        public ObservableCollection<DeviceEventsModel> EventLogs
        {
            get
            {
                return _eventLogs;
            }
            set
            {
                if (object.Equals(EventLogs, value)) { return; }
                _eventLogs = value;
                RaisePropertyChanged(nameof(EventLogs));
            }
        }

        private bool _hasEvents;
        public bool HasEvents
        {
            get { return _hasEvents; }
            set
            {
                if (_hasEvents == value) { return; }
                _hasEvents = value;
                RaisePropertyChanged(nameof(HasEvents));
            }
        }

        private bool _hasPastEvents;
        public bool HasPastEvents
        {
            get { return _hasPastEvents; }
            set
            {
                if (_hasPastEvents == value) { return; }
                _hasPastEvents = value;
                RaisePropertyChanged(nameof(HasPastEvents));
            }
        }

        public GenericCockpitEventsPageModel()
        {
            // The lambda captures only this weak reference, not the instance itself.
            var weakSelf = new WeakReference<GenericCockpitEventsPageModel>(this);
            IoLinkEventLedger.Instance.EventUpdateReceived += (sender, obj) =>
            {
                if (weakSelf.TryGetTarget(out var self)) { self.ParseDeviceIoLinkEvent(sender, obj); }
            };
        }

        private void ParseDeviceIoLinkEvent(object sender, DeviceIoLinkEventSummary obj)
        {
            // A null summary leaves both lists and flags as they were.
            if (obj == null) { return; }

            // The bound collections are changed only on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {

                if (obj.PastEvents.Count > 0)
                {
                    var pastEvents = obj.PastEvents;

                    HasPastEvents = true;
                    EventLogs.Clear();

                    // Only indices 0 to 9 are examined, and null entries or entries with empty
                    // descriptions are skipped but still use up a slot. For example, 12 past
                    // events with index 3 empty yield 9 log entries.
                    for (int i = 0; i < pastEvents.Count && i < 10; i++)
                    {
                        if (!string.IsNullOrEmpty(pastEvents[i]?.EventDescription))
                        {
                            // The suffix is the time this page model first saw the event, not a
                            // time from the device. The flag stops a second suffix when the same
                            // object arrives again in a later summary.
                            if (!pastEvents[i].IsTimeStampAdded)
                            {
                                pastEvents[i].EventDescription = pastEvents[i].EventDescription + "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
                                pastEvents[i].IsTimeStampAdded = true;
                            }

                            EventLogs.Add(pastEvents[i]);
                        }
                    }

                    // Reverts the earlier true when every examined entry was skipped.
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
                    var deviceEvents = obj.EventsAvailable;

                    HasEvents = true;
                    ActiveEvents.Clear();

                    // Only the first Appears event in the summary's own order is kept, so
                    // ActiveEvents holds at most one item.
                    var lastActiveEvent = deviceEvents.Where(a => a.Mode == EventMode.Appears).FirstOrDefault();

                    if (lastActiveEvent != null && !string.IsNullOrEmpty(lastActiveEvent.EventDescription))
                    {
                        if (!lastActiveEvent.IsTimeStampAdded)
                        {
                            lastActiveEvent.EventDescription = lastActiveEvent.EventDescription + "\n" + DateTime.Now.ToShortTimeString() + " / " + DateTime.Now.ToShortDateString();
                            lastActiveEvent.IsTimeStampAdded = true;
                        }
                        ActiveEvents.Add(lastActiveEvent);
                    }

                    // An available list with no appearing, described event ends up shown as no
                    // events.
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
    }
}
