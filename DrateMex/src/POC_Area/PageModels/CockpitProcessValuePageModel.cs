/*
 * Backs a cockpit page that shows process parameters and the latest device event. The constructor
 * keeps the full parameter list, exposes only the visible entries for binding, and colours them
 * with UpdateCurrentAngle. It then moves the IoLinkEventLedger subscription from any earlier
 * instance to itself through the static activeInstance field. Incoming event summaries are reduced
 * to at most one displayed event, on the UI thread, through Events and HasEvents. Commands switch
 * between pie and graph views and forward a tapped event through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.IoLinkEventLedger;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;

namespace DrateMex.POC_Area.PageModels
{
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Windows.Input;

    using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;

    using Xamarin.Forms;

    internal class CockpitProcessValuePageModel : BasePageModel
    {
        #region Fields
        /// <summary>
        /// Full parameter list including hidden entries; UpdateCurrentAngle reads colour codes from
        /// it that the visible collection may not contain.
        /// </summary>
        public List<CockpitProcessValuePage.ProcessParameterModel> processParameterModelsList;

        private bool _hasEvents;

        private ObservableCollection<CockpitProcessValuePage.ProcessParameterModel>
            processParameterModels;

        private bool _isPieChartSelected = true;

        /// <summary>
        /// Last constructed instance; the constructor uses it to detach the previous page model's
        /// handler before attaching its own.
        /// </summary>
        private static CockpitProcessValuePageModel activeInstance;

        #endregion

        #region Constructors and Destructors

        public CockpitProcessValuePageModel(
            List<CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            this.processParameterModelsList = processParameterModels;

            this.ProcessParameterModels =
                new ObservableCollection<CockpitProcessValuePage.ProcessParameterModel>(
                    processParameterModels.Where(a => a.IsVisible).ToList());
            // With a null list, only the default (non-activated) colours are applied here.
            UpdateCurrentAngle(ParameterConfigurationSingleton.CurrentProcessValue, null);

            // Detaching first means a rebuilt page model stops the older one from also receiving
            // ledger updates.
            if (activeInstance != null)
            {
                IoLinkEventLedger.Instance.EventUpdateReceived -= activeInstance.HandleEvents;
            }

            activeInstance = this;
            IoLinkEventLedger.Instance.EventUpdateReceived += this.HandleEvents;
        }

        /// <summary>
        /// Keeps the newest 50 events, sorted by EventTime descending. The first event with Mode
        /// Appears in that order is the most recent appearing event. It is the only one shown, and
        /// only if its description is non-empty.
        /// </summary>
        private void HandleEvents(object sender, DeviceIoLinkEventSummary obj)
        {
            List<DeviceEventsModel> DeviceEvents;

            if (obj == null)
            {
                return;
            }

            if (obj.EventsAvailable == null)
            {
                return;
            }

          

            try
            {
                // The snapshot is taken before dispatching, so the UI lambda works on a fixed list
                // even if the summary changes later.
                DeviceEvents = obj.EventsAvailable.OrderByDescending(a => a.EventTime).Take(50).ToList();

                // Events is bound to the UI, so it is cleared and filled on the main thread.
                Device.BeginInvokeOnMainThread(
                    () =>
                        {
                            if (obj.EventsAvailable.Count > 0)
                            {
                                this.HasEvents = true;
                                this.Events.Clear();
                          
                                var firstDefaultItem = DeviceEvents.Where(a => a.Mode == EventMode.Appears)
                                    .FirstOrDefault();

                                if (firstDefaultItem!=null && !string.IsNullOrEmpty(firstDefaultItem.EventDescription))
                                {
                                    Events.Add(firstDefaultItem);
                                }
                                // Events exist but none qualifies (no Appears event, or an empty
                                // description), so the event area is hidden.
                                if (Events.Count == 0)
                                {
                                    this.HasEvents = false;
                                }
                            }
                            else
                            {
                                this.Events.Clear();
                                this.HasEvents = false;
                            }

                            Console.WriteLine(DeviceEvents);
                        });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows the same steps as HandleEvents but sorts ascending. The shown item is therefore
        /// the oldest Appears event among the 50 oldest, not the newest.
        /// </summary>
        private void ErrorEventReceived(List<DeviceEventsModel> events)
        {
            List<DeviceEventsModel> DeviceEvents;

            if (events == null)
            {
                return;
            }

            try
            {
                DeviceEvents = events.OrderBy(a => a.EventTime).Take(50).ToList();

                Device.BeginInvokeOnMainThread(
                    () =>
                        {
                            if (events.Count > 0)
                            {
                                this.HasEvents = true;
                                this.Events.Clear();

                                var firstDefaultItem = DeviceEvents.Where(a => a.Mode == EventMode.Appears)
                                    .FirstOrDefault();

                                if (firstDefaultItem != null && !string.IsNullOrEmpty(firstDefaultItem.EventDescription))
                                {
                                    Events.Add(firstDefaultItem);
                                }
                                if (Events.Count == 0)
                                {
                                    this.HasEvents = false;
                                }
                            }
                            else
                            {
                                this.Events.Clear();
                                this.HasEvents = false;
                            }

                            Console.WriteLine(DeviceEvents);
                        });
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A new Command is built on each read; it takes the tapped DeviceEventsModel as its
        /// parameter.
        /// </summary>
        public Command OnEventItemClickedCommnad
        {
            get
            {
                return new Command<DeviceEventsModel>(OnEventItemClicked);
            }
        }

        public void OnEventItemClicked(DeviceEventsModel eventObj)
        {
            // Subscribers to "GoToEventScreenMessage" receive this page model as sender and the
            // tapped event as argument.
            MessagingCenter.Send(this, "GoToEventScreenMessage", eventObj);
        }

        /// <summary>
        /// True means the pie view is selected, which is the initial state; SelectGraphChartCommand
        /// sets it to false.
        /// </summary>
        public bool IsPieChartSelected
        {
            get
            {
                return this._isPieChartSelected;
            }
            set
            {
                if (this._isPieChartSelected == value)
                {
                    return;
                }

                this._isPieChartSelected = value;
                this.RaisePropertyChanged("IsPieChartSelected");
            }
        }

        public ICommand SelectPieChartCommand
        {
            get
            {
                return new Command(() => this.SelectGraph());
            }
        }

        public ICommand SelectGraphChartCommand
        {
            get
            {
                return new Command(this.SelectBarChar);
            }
        }

        private void SelectBarChar(object obj)
        {
            this.IsPieChartSelected = false;
        }

        private void SelectGraph()
        {
            this.IsPieChartSelected = true;
        }

        private ObservableCollection<DeviceEventsModel> _events = new ObservableCollection<DeviceEventsModel>();

        public ObservableCollection<DeviceEventsModel> Events
        {
            get
            {
                return this._events;
            }
            set
            {
                // object.Equals on collections compares references, so only assigning a different
                // collection instance raises the notification.
                if (object.Equals(this.Events, value))
                {
                    return;
                }

                this._events = value;
                this.RaisePropertyChanged("Events");
            }
        }

        public bool HasEvents
        {
            get
            {
                return this._hasEvents;
            }
            set
            {
                if (this._hasEvents == value)
                {
                    return;
                }

                this._hasEvents = value;
                this.RaisePropertyChanged("HasEvents");
            }
        }

        public ObservableCollection<CockpitProcessValuePage.ProcessParameterModel>
            ProcessParameterModels
        {
            get
            {
                return this.processParameterModels;
            }
            set
            {
                if (object.Equals(this.ProcessParameterModels, value))
                {
                    return;
                }

                this.processParameterModels = value;
                this.RaisePropertyChanged("ProcessParameterModels");
            }
        }

        /// <summary>
        /// The first visible entry receives the current process value as text. Each other visible
        /// entry with a value and a non-zero IndexForSSC is then coloured. Its colour code comes
        /// from the full list: the entries sharing its IndexForSSC, ordered by CommandId, and the
        /// fourth of these. For example, CommandIds 10, 11, 12, 13 give the code from the CommandId
        /// 13 entry.
        /// </summary>
        public void UpdateCurrentAngle(
            float currentProcessValue,
            List<DeviceProcessValueDto> pdlist)
        {
            if (this.ProcessParameterModels != null
                && this.ProcessParameterModels.Count > 0)
            {
                // This writes into index 0 before the loop, so that entry is included in the
                // non-null ParameterValue filter.
                ProcessParameterModels[0].ParameterValue = currentProcessValue.ToString();
                foreach (CockpitProcessValuePage.ProcessParameterModel item in this
                    .ProcessParameterModels.Where(a => a.IsVisible && a.ParameterValue != null)
                    .Select(a =>
                        {
                            return a;
                        }))
                {
                    int indexofitem = item.IndexForSSC;
                    // Entries with IndexForSSC 0 have no colour group and keep their current
                    // colours.
                    if (indexofitem == 0)
                    {
                        continue;
                    }

                    // The group must contain at least four entries and the fourth must hold an
                    // integer string. Otherwise indexing or int.Parse throws.
                    int bgc = int.Parse(
                        this.processParameterModelsList
                            .Where(a => a.IndexForSSC == indexofitem)
                            .OrderBy(x => x.CommandId).ToList()[3].ParameterValue);
                    // Default state: neutral background with the alpha variant of the group
                    // colour; the code below switches to the activated look.
                    item.StackBackgroundColor = DrateMex.Classes.Util.GetColor("ProcessValueFlexlayoutBgColor");
                    item.ParameterColor = Color.FromHex(DrateMex.Classes.Util.GetAlphaColorFromCode(bgc));
                    // Angle entries never switch to the activated look, and with no process data
                    // every entry keeps the default.
                    if (item.ParameterName.ToUpper() != "ANGLE" && item.ParameterValue != null && pdlist!=null && pdlist.Count>0)
                    {
                        foreach (var item1 in pdlist)
                        {
                            // ParameterStatus is matched case-insensitively with its parentheses
                            // removed, so "(Switch1)" matches a process value named "switch1".
                            if (item1.Name.ToUpper().Equals(item.ParameterStatus.Replace("(", "").Replace(")", "").ToUpper()))
                            {
                                // Only "TRUE" or "1", in any letter case, counts as active; any
                                // other string leaves the default colours.
                                if (item1.StringValue.ToUpper().Equals("TRUE") || item1.StringValue.ToUpper().Equals("1"))
                                {
                                    item.StackBackgroundColor = DrateMex.Classes.Util.GetColor("ProcessValueActivatedColor");
                                    item.ParameterColor = Color.FromHex(DrateMex.Classes.Util.GetColorFromCode(bgc));
                                }
                            }
                        }
                    }
                }

                // Wrapping the items in a new collection passes the reference check in the setter
                // and raises PropertyChanged. This makes bound views pick up the changed colours
                // and value.
                ProcessParameterModels = new ObservableCollection<CockpitProcessValuePage.ProcessParameterModel>(
                   ProcessParameterModels.ToList());
            }
        }
        #endregion
    }
}
