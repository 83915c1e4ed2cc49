/*
 * Shows the visible subset of a sensor's process parameters and tracks the newest active IO-Link
 * event for display. The constructor filters the parameter list and attaches ErrorEventReceived to
 * the ledger singleton, detaching whichever instance attached before, so only the newest page
 * model listens. Each ledger update is sorted and copied, then applied to Events and HasEvents on
 * the main thread. Tapping an event publishes it through MessagingCenter, and SetPopupValues turns
 * on the error popup state.
 */
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    internal class TCCCockpitProcessValuePageModel : BasePageModel
    {
        /// <summary>
        /// Full list as passed to the constructor, hidden entries included; ProcessParameterModels
        /// holds only the visible ones.
        /// </summary>
        public List<ProcessParameterModel> _processParameterModels;
        private ObservableCollection<ProcessParameterModel> processParameterModels;
        private bool _hasEvents;
        private bool _isSimulationActive;
        private string _popupText;
        private bool _isErrorActive;

        private ObservableCollection<DeviceEventsModel> _events = new ObservableCollection<DeviceEventsModel>();
        /// <summary>
        /// Instance whose handler is currently attached to the ledger singleton, kept so the next
        /// constructor can detach it and at most one handler from this class stays attached.
        /// </summary>
        private static TCCCockpitProcessValuePageModel _subscribedInstance;

        public TCCCockpitProcessValuePageModel(List<ProcessParameterModel> processParameterModels)
        {
            _processParameterModels = processParameterModels;
            // Only entries with IsVisible true go into the bound collection; three parameters with
            // one hidden give a collection of two.
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>((_processParameterModels.Where(a => a.IsVisible)).ToList());
            // Detaching first means an older page model stops receiving updates once a new one is
            // created.
            if (_subscribedInstance != null)
                IoLinkEventLedger.Instance.EventUpdateReceived -= _subscribedInstance.ErrorEventReceived;
            _subscribedInstance = this;
            IoLinkEventLedger.Instance.EventUpdateReceived += ErrorEventReceived;
        }

        private void ErrorEventReceived(object sender, DeviceIoLinkEventSummary e)
        {
            // A null list leaves Events and HasEvents as they were; an empty list is handled below
            // by clearing both.
            if (e.EventsAvailable == null)
                return;

            // Sorts newest first and keeps at most 50, copied into a new list before the UI
            // dispatch.
            var deviceEvents = e.EventsAvailable?.OrderByDescending(_ => _.EventTime).Take(50).ToList();

            // Events and HasEvents are bound to the view, so they are changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.EventsAvailable.Count > 0)
                {
                    HasEvents = true;

                    Events.Clear();

                    // Picks the newest active event: with an inactive event at 10:05 and an active
                    // one at 10:03, the 10:03 one is chosen, so at most one event is ever listed.
                    var availableEvent = deviceEvents.Where(_ => _.IsActive).FirstOrDefault();
                    // An active event with an empty description is not listed, and HasEvents then
                    // falls back to false below.
                    if (availableEvent != null && !string.IsNullOrEmpty(availableEvent.EventDescription))
                    {
                        Events.Add(availableEvent);
                    }

                    if (Events.Count == 0)
                    {
                        HasEvents = false;
                    }
                }
                else
                {
                    Events.Clear();
                    HasEvents = false;
                }
                Console.WriteLine(deviceEvents);
            });
        }

        public ObservableCollection<ProcessParameterModel> ProcessParameterModels
        {
            get => processParameterModels;
            set
            {
                // Static object.Equals compares the collections by reference here, so assigning
                // the same instance raises no change notification.
                if (Equals(ProcessParameterModels, value))
                {
                    return;
                }

                processParameterModels = value;
                RaisePropertyChanged(nameof(ProcessParameterModels));
            }
        }
        public ObservableCollection<DeviceEventsModel> Events
        {
            get => _events;
            set
            {
                if (Equals(Events, value))
                {
                    return;
                }

                _events = value;
                RaisePropertyChanged(nameof(Events));
            }
        }

        public bool HasEvents
        {
            get => _hasEvents;
            set
            {
                if (_hasEvents == value)
                {
                    return;
                }

                _hasEvents = value;
                RaisePropertyChanged(nameof(HasEvents));
            }
        }

        public bool IsSimulationActive
        {
            get => _isSimulationActive;
            set
            {
                if (_isSimulationActive == value)
                {
                    return;
                }

                _isSimulationActive = value;
                RaisePropertyChanged(nameof(IsSimulationActive));
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read, bound to OnEventItemClicked with a
        /// DeviceEventsModel parameter.
        /// </summary>
        public Command OnEventItemClickedCommnad { get => new Command<DeviceEventsModel>(OnEventItemClicked); }

        public void OnEventItemClicked(DeviceEventsModel eventObj)
        {
            // Receivers must subscribe to this message name with sender type
            // TCCCockpitProcessValuePageModel and argument type DeviceEventsModel to get the
            // tapped event.
            MessagingCenter.Send(this, "GoToEventScreenMessage", eventObj);
        }

        public string PopupText
        {
            get => _popupText;
            set
            {
                // Ordinal comparison: text differing only in letter case still counts as a change
                // and notifies.
                if (string.Equals(_popupText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _popupText = value;
                RaisePropertyChanged("PopupText");
            }
        }
        public bool IsErrorActive
        {
            get => _isErrorActive;
            set
            {
                if (_isErrorActive == value)
                {
                    return;
                }

                _isErrorActive = value;
                RaisePropertyChanged("IsErrorActive");
            }
        }
        /// <summary>
        /// PopupText is assigned before IsErrorActive, so listeners reacting to IsErrorActive
        /// already see the new text; both setters skip unchanged values, so repeating a call with
        /// the same text raises no notification.
        /// </summary>
        public void SetPopupValues(string errorval)
        {
            PopupText = errorval;
            IsErrorActive = true;
        }
    }
}
