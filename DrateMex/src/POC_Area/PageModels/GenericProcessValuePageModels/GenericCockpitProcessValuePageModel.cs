/*
 * Feeds a cockpit page with live process values and the most recent appearing event of the
 * selected device. The carousel reaches it through two static delegates that the constructor
 * points at this instance. SubscribeEvents attaches handlers to the ProcessValueSingleton and
 * IoLinkEventLedger singletons and starts the device feed, and UnsubscribeEvents detaches them and
 * stops it. Process-value frames are decoded into DTOs and merged by name into ProcessValueList.
 * Event frames are parsed, republished through MessagingCenter and shown as LastEvent with
 * ActiveEventsPresent. The handlers queue their view updates onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;

using Xamarin.Forms;

using DrateMex.Models;
using FreshMvvm;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Services;
using DrateMex.Classes;
using DrateMex.Resources.Localization;
using DrateMex.Classes.ProcessValueProvider;

using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Services.GenericParameters;
using DrateMex.Classes.IoLinkEventLedger.Models;
using DrateMex.Classes.IoLinkEventLedger;

namespace DrateMex.POC_Area.PageModels.GenericProcessValuePageModels
{
    public class GenericCockpitProcessValuePageModel : CockpitProcessValueAbstractPageModel
    {
        #region Property

        #endregion   

        #region Public Methods

        /// <summary>
        /// Static, so one delegate pair exists for all instances. Each new instance overwrites it,
        /// so the most recently constructed page model is the one the carousel starts and stops.
        /// </summary>
        public static GenericCockpitCarouselPageModel.UnsubscribeEvents UnsubscribeEvents;

        public static GenericCockpitCarouselPageModel.SubscribeEvents SubscribeEvents;

        public GenericCockpitProcessValuePageModel()
        {
            ProcessValueList = new ObservableCollection<ProcessValueModel>();
            UnsubscribeEvents = UnsubscribeEventsCallback;
            SubscribeEvents = SubscribeEventsCallback;
        }


        /// <summary>
        /// This called when the page is visible
        /// </summary>
        private void SubscribeEventsCallback()
        {
            StartFetchingData("true");
        }

        /// <summary>
        /// This called when the page is not visible
        /// </summary>
        private void UnsubscribeEventsCallback()
        {
            StopFetchingData("true");
        }

        private void StartFetchingData(string obj)
        {
            // Replaces the list and LastEvent so a page that becomes visible again starts empty.
            // Calls must alternate with StopFetchingData, because each call adds the three
            // handlers again with +=.
            ProcessValueList = new ObservableCollection<ProcessValueModel>();
            LastEvent = new DeviceEventsModel();

            ProcessValueSingleton.Instance.OnProcessValueChange += Instance_OnProcessValueChange;
            ProcessValueSingleton.Instance.OnEventReceived += Instance_OnEventReceived;
            IoLinkEventLedger.Instance.EventUpdateReceived += Instance_EventUpdateReceived;

            //Initialize the Communication with the Device and Events
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        }



        private void Instance_EventUpdateReceived(object sender, DeviceIoLinkEventSummary obj)
        {
            if (obj == null) { return; }


            // A null summary or event list leaves LastEvent and ActiveEventsPresent unchanged.
            if (obj.EventsAvailable == null) { return; }

            // Any exception while sorting or queuing is caught and ignored, leaving the display
            // unchanged.
            try
            {
                // Sorts newest first by EventTime and keeps 50, so the first Appears entry found
                // below is the most recent appearing event among those 50.
                var deviceEvents = obj.EventsAvailable.OrderByDescending(a => a.EventTime).Take(50).ToList();


                Device.BeginInvokeOnMainThread(() =>
                {

                    // The count is read from the full list, not from the capped copy.
                    if (obj.EventsAvailable.Count > 0)
                    {
                        ActiveEventsPresent = true;

                        var lastActiveEvent = deviceEvents.Where(a => a.Mode == EventMode.Appears).FirstOrDefault();

                        if (lastActiveEvent != null && !string.IsNullOrEmpty(lastActiveEvent.EventDescription))
                        {
                            LastEvent = lastActiveEvent;
                        }
                        else
                        {
                            // Events exist but none is appearing with a description: the flag goes
                            // false while LastEvent keeps its previous value.
                            ActiveEventsPresent = false;
                        }
                    }
                    else
                    {
                        ActiveEventsPresent = false;
                    }

                    Console.WriteLine(deviceEvents);
                });

            }
            catch (Exception)
            { }

        }


        /// <summary>
        /// A new Command is built each time the property is read.
        /// </summary>
        public Command OnEventItemClickedCommnad => new Command(OnEventItemClicked);

        public void OnEventItemClicked()
        {
            // Navigation is left to whatever subscribes to this message.
            MessagingCenter.Send<GenericCockpitProcessValuePageModel>(this, "GoToEventScreenMessage");
        }

        private void Instance_OnEventReceived(object sender, EventArgs e)
        {
            // Get bytedata
            IOLinkEventArgs args = e as IOLinkEventArgs;

            if (args.Data == null)
                return;

            // The payload's string form is what gets converted to bytes for parsing.
            string result = args.Data.ToString();

            // The parser singleton parses the bytes with the device's vendor and device IDs in
            // decimal and the current UI culture name. Its active and past lists are then
            // broadcast under "active_event_list" and "past_event_list".
            ProcessValueParser.Instance.ParseAndAddEventFromIoTCore(Util.ToByteArray(result), ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", cmnLocalization.pvrResource.Culture.Name);
            MessagingCenter.Send(ProcessValueParser.Instance.GetAvailableEvents(), "active_event_list");
            MessagingCenter.Send(ProcessValueParser.Instance.GetPastEvents(), "past_event_list");
            ProcessValueParser.Instance.EventsAvailable.Reverse();
            var data = ProcessValueParser.Instance.EventsAvailable;

            if (data == null) { return; }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (data.Count > 0)
                {
                    // After the Reverse call, the first entry is shown as the last event.
                    LastEvent = data[0];

                    ActiveEventsPresent = true;

                }
                else
                {
                    ActiveEventsPresent = false;
                }
            });
        }

        void Instance_OnProcessValueChange(object sender, EventArgs eventArgs)
        {
            ProcessValueEventArgs args = eventArgs as ProcessValueEventArgs;


            // Decodes the hex response into name/value DTOs using the vendor and device IDs, the
            // culture name and the generic parameter DTOs. When no IGenericParametersProvider
            // resolves, null is passed for the DTOs.
            var processdata = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(args.ResponseData, ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", cmnLocalization.pvrResource.Culture.Name, ServiceProvider.Resolve<IGenericParametersProvider>()?.GetDeviceParametersDtos());


            if (processdata != null 
                && processdata.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                // ToList iterates over a snapshot of the decoded values.
                foreach (var pdata in processdata.ToList())
                {
                    lock (ProcessValueList)
                    {
                        // Names are matched trimmed and lower-cased, so " Pressure" matches
                        // "pressure". With two "Pressure" rows the count is 2, the first row is
                        // removed and the second is updated; a third copy would survive this pass.
                        var count = ProcessValueList.Count(x => x.Desc.ToLower().Trim() == pdata.Name.ToLower().Trim());

                        if (count > 1)
                        {
                            var pditem = ProcessValueList.FirstOrDefault(x => x.Desc.ToLower().Trim() == pdata.Name.ToLower().Trim());

                            // Inside the main-thread callback IsInvokeRequired is false, so the
                            // removal runs at once, before the lookup below.
                            RunOnMainThread(() =>
                            {
                                ProcessValueList.Remove(pditem);
                            });

                        }



                        var pdValue = ProcessValueList.FirstOrDefault(x => x.Desc.ToLower().Trim() == pdata.Name.ToLower().Trim());

                        if (pdValue != null)
                        {
                           
                                RunOnMainThread(() =>
                                {
                                    // The device-status row, matched by its English name in any
                                    // case or by its German label, is converted through
                                    // Util.GetDeviceStatus. Other rows take the numeric value's
                                    // text or, when there is none, StringValue.
                                    if (pdata.Name.ToUpper().Equals("DEVICE STATUS") || pdata.Name.Equals("Gerätestatus"))
                                    {
                                        pdValue.Value = Util.GetDeviceStatus(pdata.Value.ToString());
                                    }
                                    else
                                    {
                                        var value = pdata.Value.HasValue ? pdata.Value.ToString() : pdata.StringValue;

                                        pdValue.Value = value;
                                    }

                                });
                            


                        }
                        else
                        {
                            // A name with no matching row is added as a new row.
                            InsertProcessValue(pdata);
                        }
                    }

                }
                });
            }
        }


        private void StopFetchingData(string obj)
        {
            // Removing a handler that is not attached does nothing, so a second stop leaves the
            // subscriptions unchanged.
            ProcessValueSingleton.Instance.OnProcessValueChange -= Instance_OnProcessValueChange;
            ProcessValueSingleton.Instance.OnEventReceived -= Instance_OnEventReceived;
            IoLinkEventLedger.Instance.EventUpdateReceived -= Instance_EventUpdateReceived;

            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
        }

        #endregion


        #region Constructors

        public override void Init(object initData)
        {
            base.Init(initData);
            try
            {
                // An int becomes App.SelectedPortNumber, and null leaves it unchanged. Any other
                // type makes the cast throw; the exception is caught, which also leaves it
                // unchanged.
                if (initData != null)
                {
                    App.SelectedPortNumber = (int)initData;
                }

            }
            catch (Exception)
            {
            }
        }

        #endregion Constructors

        #region Private Methods

        protected override void FetchProcessValue()
        {

        }

        #region Helper Method

        private void InsertProcessValue(DeviceProcessValueDto pdInValue)
        {
            RunOnMainThread(() =>
            {
                // insertIndex always ends up equal to Count, so the row is appended: with three
                // rows it goes in at index 3, and with none at 0.
                int insertIndex = 0;
                if (ProcessValueList.Count > 0)
                {
                    insertIndex = ProcessValueList.Count;
                }

                string value = pdInValue.Value.HasValue ? pdInValue.Value.ToString() : pdInValue.StringValue;

                // A missing value is stored as an empty string rather than null.
                ProcessValueList.Insert(insertIndex, new ProcessValueModel(pdInValue.Name, value == null ? string.Empty : value, pdInValue.Unit, true));

                base.RaisePropertyChanged("ProcessValueList");
            });
        }

        /// <summary>
        /// Runs the action inline when already on the main thread and queues it otherwise, so
        /// callers on either thread get the same effect.
        /// </summary>
        private static void RunOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        #endregion

        #endregion

        protected override void FetchEvents()
        {

        }
    }
}
