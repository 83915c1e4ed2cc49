/*
 * Backs a cockpit screen that shows process values. The constructor keeps only visible process
 * parameters, and the graph bounds and switch points are computed on each read from the HNO_SP and
 * FNO_SP entries. It also listens to the shared IoLink event ledger and, on the main thread, keeps
 * at most one active event in Events and sets HasEvents to match. Only the most recently
 * constructed instance stays subscribed to the ledger. The loader, popup, error and simulation
 * members are bindable state driven by callers.
 */
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Models;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DrateMex.PageModels.MultiAdapter.LRSensorPageModels
{
    public class LRCockpitProcessValuePageModel : BasePageModel
    {

        private ObservableCollection<ProcessParameterModel> _processParameterModels;
        /// <summary>
        /// Holds whichever instance currently owns the ledger subscription, so that building a new
        /// page model detaches the previous one instead of leaving several handlers updating stale
        /// models.
        /// </summary>
        private static LRCockpitProcessValuePageModel _subscribedInstance;

        public LRCockpitProcessValuePageModel(List<ProcessParameterModel> processParameterModels)
        {
            // The list must not be null, because Where throws on a null source; parameters whose
            // IsVisible is false are dropped before anything is computed from them.
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(processParameterModels.Where(a => a.IsVisible == true).ToList());
            CurrentUnit = "mm";
            // The previous instance is unsubscribed before this one subscribes, so at most one
            // handler from this class is attached through this path.
            if (_subscribedInstance != null)
                IoLinkEventLedger.Instance.EventUpdateReceived -= _subscribedInstance.Instance_EventUpdateReceived;
            _subscribedInstance = this;
            IoLinkEventLedger.Instance.EventUpdateReceived += Instance_EventUpdateReceived;
        }
        public ObservableCollection<ProcessParameterModel> ProcessParameterModels
        {
            get => _processParameterModels;
            set
            {
                if (Equals(ProcessParameterModels, value))
                    return;

                _processParameterModels = value;
                RaisePropertyChanged(nameof(ProcessParameterModels));
                // The graph and set point properties have no fields of their own and are
                // recomputed from this collection, so they are re-announced here. Adding items to
                // the existing collection does not trigger these notifications; only replacing it
                // does.
                RaisePropertyChanged(nameof(GraphHighValue));
                RaisePropertyChanged(nameof(GraphLowValue));
                RaisePropertyChanged(nameof(HNOSetPoint));
                RaisePropertyChanged(nameof(HNOResetPoint));
                RaisePropertyChanged(nameof(FNOSetPoint));
                RaisePropertyChanged(nameof(FNOResetPoint));
            }
        }

        ObservableCollection<DeviceEventsModel> _events = new ObservableCollection<DeviceEventsModel>();
        public ObservableCollection<DeviceEventsModel> Events
        {
            get => _events;
            set
            {
                if (Equals(Events, value))
                    return;

                _events = value;
                RaisePropertyChanged(nameof(Events));
            }
        }
        bool _hasEvents;
        public bool HasEvents
        {
            get => _hasEvents;
            set
            {
                if (_hasEvents == value)
                    return;

                _hasEvents = value;
                RaisePropertyChanged(nameof(HasEvents));
            }
        }
        private void Instance_EventUpdateReceived(object sender, DeviceIoLinkEventSummary e)
        {
            // The newest 50 events are selected by EventTime on the raising thread, before the UI
            // work is queued.
            var deviceEvents = e.EventsAvailable.OrderByDescending(a => a.EventTime).Take(50).ToList();
            Device.BeginInvokeOnMainThread(() =>
                {
                    // The count check uses the full list, while the selection below only looks at
                    // the 50 newest.
                    if (e.EventsAvailable.Count > 0)
                    {
                        HasEvents = true;
                        Events.Clear();
                        // Only the newest active event is shown. For example, with events at 10:00
                        // (inactive), 09:00 (active) and 08:00 (active), the 09:00 event is kept,
                        // provided its description is not empty.
                        var lastevent = deviceEvents.Where(a => a.IsActive).FirstOrDefault();
                        if (lastevent != null && !string.IsNullOrEmpty(lastevent.EventDescription))
                        {
                            Events.Add(lastevent);
                        }
                        // Events can be present yet none active or described; HasEvents is then
                        // cleared, so the flag tracks the visible list rather than the ledger.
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
        public Command OnEventItemClickedCommnad
        {
            get
            {
                // Each read builds a new Command instance that wraps OnEventItemClicked.
                return new Command<DeviceEventsModel>(OnEventItemClicked);
            }
        }
        public void OnEventItemClicked(DeviceEventsModel eventObj)
        {
            // Broadcasts the tapped event under the "GoToEventScreenMessage" key with this type as
            // sender; only subscribers registered for that sender type and key receive it.
            MessagingCenter.Send<LRCockpitProcessValuePageModel, DeviceEventsModel>(this, "GoToEventScreenMessage", eventObj);
        }

        public double GraphHighValue
        {
            get
            {
                // Both graph bounds come from the HNO_SP entry's HighValue and LowValue. A fixed
                // fallback is used when the entry or the bound is missing.
                var maxParameterValue = GetProcessParameterModel("HNO_SP");
                if (maxParameterValue == null)
                    return 1970;
                if (!maxParameterValue.HighValue.HasValue)
                    return 1970;
                return maxParameterValue.HighValue.Value;
            }
        }
        public double GraphLowValue
        {
            get
            {
                var minParameterValue = GetProcessParameterModel("HNO_SP");
                if (minParameterValue == null)
                    return 10;
                if (!minParameterValue.LowValue.HasValue)
                    return 10;
                return minParameterValue.LowValue.Value;
            }
        }

        public double HNOSetPoint
        {
            get
            {
                var hnoSetPoint = GetProcessParameterModel("HNO_SP");
                // A missing entry or ParameterValue parses "0" and yields 0; for example, a
                // ParameterValue of "1500" yields 1500.
                return double.Parse(hnoSetPoint?.ParameterValue != null ? hnoSetPoint.ParameterValue : "0");
            }
        }
        public double HNOResetPoint
        {
            get
            {
                var hnoResetPoint = GetProcessParameterModel("HNO_SP");
                // The reset point is the same HNO_SP entry's SecondParameterValue, so the set and
                // reset points come from a single parameter.
                return double.Parse(hnoResetPoint?.SecondParameterValue != null ? hnoResetPoint.SecondParameterValue : "0");
            }
        }
        public double FNOSetPoint
        {
            get
            {
                var fnoSetPoint = GetProcessParameterModel("FNO_SP");
                return double.Parse(fnoSetPoint?.ParameterValue != null ? fnoSetPoint.ParameterValue : "0");
            }
        }
        public double FNOResetPoint
        {
            get
            {
                var fnoResetPoint = GetProcessParameterModel("FNO_SP");
                return double.Parse(fnoResetPoint?.SecondParameterValue != null ? fnoResetPoint.SecondParameterValue : "0");
            }
        }

        private ProcessParameterModel GetProcessParameterModel(string parametername)
        {
            if (ProcessParameterModels != null)
            {
                // Matching uses ordinal ==, so the name must match exactly, including case. The
                // first match wins, and null is returned when nothing matches or the collection is
                // null.
                return ProcessParameterModels.Where(a => a.ParameterName == parametername).FirstOrDefault();
            }
            return null;
        }

        private string _currentUnit;
        public string CurrentUnit
        {
            get => _currentUnit;
            set
            {
                // The ordinal comparison skips the notification when the same unit is assigned
                // again.
                if (string.Equals(_currentUnit, value, StringComparison.Ordinal))
                    return;

                _currentUnit = value;
                RaisePropertyChanged(nameof(CurrentUnit));
            }
        }


        private bool _isSimulationActive;
        public bool IsSimulationActive
        {
            get => _isSimulationActive;
            set
            {
                if (_isSimulationActive == value)
                    return;

                _isSimulationActive = value;
                RaisePropertyChanged(nameof(IsSimulationActive));
            }
        }
        public void ShowLoader()
        {
            // The wait call is queued onto the main thread and not awaited, so ShowLoader returns
            // before the cursor appears; HideLoader behaves the same way.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
        }

        public void HideLoader()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
            });
        }

        private string _popupText;
        public string PopupText
        {
            get => _popupText;
            set
            {
                if (string.Equals(_popupText, value, StringComparison.Ordinal))
                    return;

                _popupText = value;
                RaisePropertyChanged(nameof(PopupText));
            }
        }

        private bool _isErrorActive;
        public bool IsErrorActive
        {
            get => _isErrorActive;
            set
            {
                if (_isErrorActive == value)
                    return;

                _isErrorActive = value;
                RaisePropertyChanged(nameof(IsErrorActive));
            }
        }
        public void SetPopupValues(string errorval)
        {
            // The text is assigned before the flag is raised, so the popup already has its message
            // when IsErrorActive turns true; nothing in this class sets the flag back to false.
            PopupText = errorval;
            IsErrorActive = true;
        }

    }
}
