/*
 * Page model for a cockpit process-value view: it exposes the visible process parameters, derives
 * graph bounds and set/reset points from the entries named "HNO_SP" and "FNO_SP", and mirrors one
 * recent active IO-Link event into a bindable list. The constructor filters the supplied list to
 * visible items, reads the current unit from the configuration singleton, and moves the ledger
 * subscription from any earlier instance onto itself. Because of that, only the newest instance
 * reacts to ledger updates. Event handlers sort on the raising thread but change bindable state on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using Xamarin.Forms;


namespace DrateMex.PageModels.MultiAdapter.TNSensorPageModels
{
    public class TNCockpitProcessValuePageModel : BasePageModel
    {
        /// <summary>
        /// Holds the full list passed in, hidden entries included; ProcessParameterModels is a
        /// filtered copy, so later changes to this list are not reflected.
        /// </summary>
        public List<ProcessParameterModel> _processParameterModels;


        private ObservableCollection<ProcessParameterModel> processParameterModels;
        private bool _hasEvents = false;
        string currentUnit;
        /// <summary>
        /// Shared across instances: remembers the single instance whose handler is attached to the
        /// ledger singleton, so the next constructor can detach it.
        /// </summary>
        private static TNCockpitProcessValuePageModel _subscribedInstance;

        public TNCockpitProcessValuePageModel(List<ProcessParameterModel> processParameterModels)
        {
            _processParameterModels = processParameterModels;
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(_processParameterModels
                .Where(a => a.IsVisible == true)
                .ToList());
            CurrentUnit = ParameterConfigurationSingleton.TCCCurrentUnit;

            // Detaching the previous instance keeps older page models from still reacting to
            // updates and from staying reachable through the ledger's event.
            if (_subscribedInstance != null)
                IoLinkEventLedger.Instance.EventUpdateReceived -= _subscribedInstance.Instance_EventUpdateReceived;
            _subscribedInstance = this;
            IoLinkEventLedger.Instance.EventUpdateReceived += Instance_EventUpdateReceived; ;
        }

        private void Instance_EventUpdateReceived(object sender, DeviceIoLinkEventSummary e)
        {
            // Newest first, capped at 50, so the first active match below is the newest active
            // event; e.g. active events at times 3 and 7 yield the one at 7.
            var deviceEvents = e.EventsAvailable.OrderByDescending(a => a.EventTime).Take(50).ToList();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {

                // Checks the uncapped count; if every kept event is inactive or has an empty
                // description, Events ends empty and HasEvents is reset to false.
                if (e.EventsAvailable.Count > 0)
                {
                    HasEvents = true;
                    Events.Clear();

                    var resultRecentevent = deviceEvents.Where(a => a.IsActive == true).FirstOrDefault();
                    if (resultRecentevent != null && !(string.IsNullOrEmpty(resultRecentevent.EventDescription)))
                    {
                        Events.Add(resultRecentevent);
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
                System.Console.WriteLine(deviceEvents);

            });
        }

        public ObservableCollection<ProcessParameterModel> ProcessParameterModels
        {
            get => processParameterModels;
            set
            {
                // Reference equality for collections, so assigning the same instance raises
                // nothing.
                if (object.Equals(this.ProcessParameterModels, value))
                {
                    return;
                }

                processParameterModels = value;

                // The graph and set-point properties are computed from this collection, so each
                // must be re-raised here; edits inside the existing collection raise none of them.
                this.RaisePropertyChanged("ProcessParameterModels");
                RaisePropertyChanged("GraphHighValue");
                RaisePropertyChanged("GraphLowValue");
                RaisePropertyChanged("HNOSetPoint");
                RaisePropertyChanged("HNOResetPoint");
                RaisePropertyChanged("FNOSetPoint");
                RaisePropertyChanged("FNOResetPoint");

            }
        }

        ObservableCollection<DeviceEventsModel> _events = new ObservableCollection<DeviceEventsModel>();
        public ObservableCollection<DeviceEventsModel> Events
        {
            get => _events;
            set
            {
                if (object.Equals(Events, value))
                {
                    return;
                }

                _events = value;

                this.RaisePropertyChanged("Events");
            }
        }

        public bool HasEvents
        {
            get => _hasEvents;
            set
            {
                if (_hasEvents == value)
                    return;
                _hasEvents = value;
                this.RaisePropertyChanged(nameof(HasEvents));
            }
        }


        /// <summary>
        /// Same flow as the ledger handler but sorted oldest first, so the 50 kept are the earliest
        /// events and the chosen one is the earliest active among them.
        /// </summary>
        private void ErrorEventReceived(List<DeviceEventsModel> events)
        {

            var deviceEvents = events.OrderBy(a => a.EventTime).Take(50).ToList();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {

                if (events.Count > 0)
                {
                    HasEvents = true;
                    Events.Clear();

                    var resultRecentevent = deviceEvents.Where(a => a.IsActive == true).FirstOrDefault();
                    if (resultRecentevent != null && !(string.IsNullOrEmpty(resultRecentevent.EventDescription)))
                    {
                        Events.Add(resultRecentevent);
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
                System.Console.WriteLine(deviceEvents);

            });
        }

        public Command OnEventItemClickedCommnad
        {
            // Builds a new typed command on every read; it forwards the tapped event to
            // OnEventItemClicked.
            get { return new Command<DeviceEventsModel>(OnEventItemClicked); }
        }

        public void OnEventItemClicked(DeviceEventsModel eventObj)
        {
            // Subscribers must register for this sender type and the "GoToEventScreenMessage" key
            // to receive the tapped event.
            MessagingCenter.Send<TNCockpitProcessValuePageModel, DeviceEventsModel>(this, "GoToEventScreenMessage", eventObj);
        }
        /// <summary>
        /// Upper graph bound from the "HNO_SP" entry's HighValue; 0 when the entry or its HighValue
        /// is missing.
        /// </summary>
        public double GraphHighValue
        {
            get
            {
                if (GetGraphValues("HNO_SP") == null)
                    return 0;
                if (GetGraphValues("HNO_SP").HighValue == null)
                    return 0;
                return GetGraphValues("HNO_SP").HighValue.Value;
            }
        }

        /// <summary>
        /// Lower graph bound, also taken from the "HNO_SP" entry rather than a separate one.
        /// </summary>
        public double GraphLowValue
        {
            get
            {
                if (GetGraphValues("HNO_SP") == null)
                    return 0;
                if (GetGraphValues("HNO_SP").LowValue == null)
                    return 0;
                return GetGraphValues("HNO_SP").LowValue.Value;
            }
        }

        public double HNOSetPoint
        {
            get
            {
                // A missing entry or null value falls back to "0", giving 0; a non-numeric string,
                // including an empty one, makes double.Parse throw FormatException. Parsing uses
                // the current culture.
                return double.Parse(GetGraphValues("HNO_SP")?.ParameterValue ?? "0");
            }
        }

        public double HNOResetPoint
        {
            get
            {
                // Reset point comes from SecondParameterValue of the same "HNO_SP" entry.
                return double.Parse(GetGraphValues("HNO_SP")?.SecondParameterValue ?? "0");
            }
        }

        /// <summary>
        /// Returns the first visible parameter whose name matches exactly (case-sensitive), or
        /// null. A null collection throws inside Where, and the catch turns that into null, so
        /// callers fall back to 0.
        /// </summary>
        private ProcessParameterModel GetGraphValues(string filter)
        {
            try
            {
                return ProcessParameterModels.Where((a) => a.ParameterName == filter).FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                return null;
            }
        }

        public double FNOSetPoint
        {
            get
            {
                // Queries the collection directly instead of GetGraphValues, so a null collection
                // throws here instead of yielding 0.
                return double.Parse(ProcessParameterModels.Where((a) => a.ParameterName == "FNO_SP").FirstOrDefault()?.ParameterValue ?? "0");
            }
        }

        public double FNOResetPoint
        {
            get
            {
                return double.Parse(ProcessParameterModels.Where((a) => a.ParameterName == "FNO_SP").FirstOrDefault()?.SecondParameterValue ?? "0");
            }
        }

        #region Public Properties

        /// <summary>
        /// Property to display the current unit.
        /// </summary>
        public string CurrentUnit
        {
            get { return currentUnit; }
            set
            {
                // Ordinal comparison: units differing only in letter case count as a change and
                // raise a notification.
                if (string.Equals(currentUnit, value, StringComparison.Ordinal))
                {
                    return;
                }
                currentUnit = value;

                // Update bindings, no broadcast
                RaisePropertyChanged(nameof(CurrentUnit));
            }
        }
        #endregion

        #region Internal Members
        /// <summary>
        /// Method to show the loader Until the background process is in buffer state.
        /// </summary>
        public void ShowLoader()
        {
            // Safe to call from any thread; it returns at once, before the loader is shown.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
        }

        /// <summary>
        /// Method to hide the loader
        /// </summary>
        public void HideLoader()
        {
            // Also queued on the main thread, so calls made in order run in order there.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
            });
        }
        #endregion
    }
}
