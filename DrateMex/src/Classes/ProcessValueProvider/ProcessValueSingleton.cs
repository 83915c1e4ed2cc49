/*
 * Keeps one shared instance that subscribes to the selected port's process-data changes and raises
 * decoded results. SubscribeToIoTEvents must run first. It hooks the queue processor's response
 * stream, sends a subscribe request under subscription id /pdval1 with command id 1 and one for the
 * port's IO-Link events under the port's event command id, and registers both ids so the stream
 * lets their responses through. Each response with id 1 has its hex input and
 * output data decoded with the device's description. Input updates are raised at most once per 900
 * ms, while output updates are raised every time. Responses for any other listened id are
 * forwarded as device events. UnsubscribeFromIoTCoreEvents sends the matching unsubscribe requests
 * and disposes the stream subscriptions.
 */
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.IoTCore;
using DrateMex.Resources.Localization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace DrateMex.Classes.ProcessValueProvider
{
    public class ProcessValueSingleton
    {

        /// <summary>
        /// Created on the first read of Instance and returned for every later read.
        /// </summary>
        private static ProcessValueSingleton _instance;
        public static ProcessValueSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProcessValueSingleton();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Holds the Rx subscriptions made by AddIoTCoreEventSubscriber, each of which
        /// DisposeOffSubscriptions disposes.
        /// </summary>
        private List<IDisposable> SubscriptionList { get; set; } = new List<IDisposable>();
        /// <summary>
        /// Command ids whose responses the stream passes on; the Where filter reads this list for
        /// every incoming response.
        /// </summary>
        private List<int> EventIdsToListen = new List<int>();

        /// <summary>
        /// Pairs each subscription id with the command id it was sent under.
        /// </summary>
        private List<EventSubscription> EventCommandIds = new List<EventSubscription>();


        private ProcessValueSingleton()
        {

        }

        /// <summary>
        /// Raised with a ProcessValueEventArgs that carries either decoded input values (PDList,
        /// plus the raw hex in ResponseData) or decoded output values (PDOutList), never both in
        /// one call. Handlers run on a new-thread scheduler, not on the thread that raised the
        /// response.
        /// </summary>
        public event EventHandler OnProcessValueChange;

        protected virtual void OnProcessValueChanged(EventArgs e)
        {
            OnProcessValueChange?.Invoke(this, e);
        }

        /// <summary>
        /// Raised with an IOLinkEventArgs whose Data is the raw data token of the port's event
        /// entry.
        /// </summary>
        public event EventHandler OnEventReceived;

        protected virtual void OnEventReceivedHandler(EventArgs e)
        {
            OnEventReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Earliest time the next input update may be raised, and null until the first one is
        /// raised.
        /// </summary>
        DateTime? LastSentTime;

        /// <summary>
        /// subscribes the application to IoT.CoreEvents.
        /// </summary>
        public void SubscribeToIoTEvents()
        {

            // Hooking the stream before the request goes out means responses to that request are
            // already observed.
            AddIoTCoreEventSubscriber();

            SubscribeToPdinEvent();
            SubscribeToIoLinkEvents();
        }

        /// <summary>
        /// Subscribes to the process data.
        /// </summary>
        private void SubscribeToPdinEvent()
        {
            // Builds one request that watches the selected port's pdin and pdout paths together,
            // so one response can carry both.
            IoTCoreRequest PDSubscriptionMsg = new IoTCoreRequest();

            PDSubscriptionMsg.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
            PDSubscriptionMsg.CommandName = "sub_pdin";
            List<string> values = new List<string>();
            values.Add($"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/pdin");
            if (ProcessValueParser.DeviceIDInDecimal != Constants.MVQ_DEVICE_ID && ProcessValueParser.DeviceIDInDecimal != Constants.TCC_DEVICE_ID)
            {
                values.Add($"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/pdout");
            }

            // UnsubscribedPdinEvent reuses this subscription id and command id 1, so they must
            // change together.
            string subId = "/pdval1";

            PDSubscriptionMsg.Data = new { subscriptionId = subId, paths = values.ToArray() };
            PDSubscriptionMsg.CommandId = 1;
            PDSubscriptionMsg.SendCommand(true);

            // Id 1 is what the observer treats as process data; any other listened id is read as a
            // device event.
            EventIdsToListen.Add(PDSubscriptionMsg.CommandId);
            EventCommandIds.Add(new EventSubscription(subId, PDSubscriptionMsg.CommandId));
        }

        private void SubscribeToIoLinkEvents()
        {
            IoTCoreRequest subscribeToSensorEvent = new IoTCoreRequest();

            subscribeToSensorEvent.Url = $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/iolinkevent/datachanged/subscribe";
            subscribeToSensorEvent.CommandName = "sub_pdin";
            // The subscription id is built from the selected port number, the same way
            // UnsubscribedIoLinkEvent rebuilds it.
            var subId = $"soeevnt{App.SelectedPortNumber}";
            subscribeToSensorEvent.Data = new { subscriptionId = subId, paths = new List<string>() { "null" } };
            // Command id comes from a per-port table indexed by the selected port number.
            subscribeToSensorEvent.CommandId = PlugCommandApi.Classes.Constants.IoLinkEventCommandIds[App.SelectedPortNumber.Value];
            EventIdsToListen.Add(subscribeToSensorEvent.CommandId);
            subscribeToSensorEvent.SendCommand(true);
        }




        /// <summary>
        /// Unsubscribes the recent subscription of the User.
        /// </summary>
        public void UnsubscribeFromIoTCoreEvents()
        {
            // Sends the unsubscribe request for /pdval1 first, then detaches the local stream
            // subscriptions.
            UnsubscribedPdinEvent();
            UnsubscribedIoLinkEvent();

            DisposeOffSubscriptions();
        }

        private void UnsubscribedPdinEvent()
        {
            // Uses the same subscription id and command id 1 as SubscribeToPdinEvent.
            IoTCoreRequest request = new IoTCoreRequest();
            request.Url = $"/iolinkmaster/iolinklbevent/datachanged/unsubscribe";
            string subId = "/pdval1";

            request.CommandId = 1;
            request.Data = new { subscriptionId = subId };
            request.SendCommand(true);
        }

        private void UnsubscribedIoLinkEvent()
        {
            IoTCoreRequest request = new IoTCoreRequest();
            var subId = $"soeevnt{App.SelectedPortNumber}";
            request.CommandId = PlugCommandApi.Classes.Constants.IoLinkEventCommandIds[App.SelectedPortNumber.Value];
            request.Url = $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/iolinkevent/datachanged/unsubscribe";
            request.Data = new { subscriptionId = subId };
            request.SendCommand(true);
        }

        private void AddIoTCoreEventSubscriber()
        {

            // Only responses whose content is a JObject with a payload and response code 200 or 80
            // are handled; anything else returns without raising.
            var Observer = System.Reactive.Observer.Create<IoTCommandResponseEventArgs>(result =>
            {
                var obj = result.Content as JObject;
                if (obj == null)
                    return;

                var payload = obj["payload"];
                if (payload != null)
                {
                    if ((result.ResponseCode == 200) || (result.ResponseCode == 80))
                    {
                        if (result.CommandId == 1)
                        {
                            // The entry is looked up by the same path string that was subscribed.
                            // A missing or non-object entry skips input decoding, but output
                            // decoding below still runs.
                            var PortPdin = (payload as JObject)[$"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/pdin"];
                            if (PortPdin is JObject)
                            {
                                var code = (int)PortPdin["code"];
                                var PDin = PortPdin["data"];
                                // Decoding needs both vendor and device ids to be positive, so
                                // data arriving before the parser has them is dropped.
                                if (ProcessValueParser.DeviceIDInDecimal > 0 && ProcessValueParser.VendorIDInDecimal > 0 && PDin != null)
                                {
                                    // Labels come back in the culture of the app's localization
                                    // resources.
                                    var pdlist = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(PDin.ToString(),
                                                                                                                                      ProcessValueParser.VendorIDInDecimal.ToString(),
                                                                                                                                      ProcessValueParser.DeviceIDInDecimal.ToString(),
                                                                                                                                      "",
                                                                                                                                      cmnLocalization.pvrResource.Culture.Name, null);
                                    if (pdlist != null && pdlist.Count > 0)
                                    {
                                        ProcessValueEventArgs args = new ProcessValueEventArgs { PDList = pdlist, ResponseData = PDin.ToString() };

                                        // Updates arriving inside the 900 ms window are dropped,
                                        // not queued, so the next raised update carries whatever
                                        // data arrives then.
                                        if (!LastSentTime.HasValue || LastSentTime.Value < DateTime.Now)
                                        {
                                            OnProcessValueChanged(args);
                                            // The window is set after the handlers return, so
                                            // their run time adds to it. Example: raised at t with
                                            // handlers taking 300 ms, the next update is allowed
                                            // after t + 1200 ms.
                                            LastSentTime = DateTime.Now.AddMilliseconds(900);
                                        }


                                    }
                                }
                            }

                            // Output data is read from the same payload independently of input
                            // data, and it is not throttled.
                            var PortPdout = (payload as JObject)[$"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/pdout"];
                            if (PortPdout is JObject)
                            {
                                var PDout = PortPdout["data"];

                                if (ProcessValueParser.DeviceIDInDecimal > 0 && ProcessValueParser.VendorIDInDecimal > 0 && PDout != null)
                                {
                                    var pdOutlist = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataOutHexValue(PDout.ToString(),
                                                                                                                                          ProcessValueParser.VendorIDInDecimal.ToString(),
                                                                                                                                          ProcessValueParser.DeviceIDInDecimal.ToString(),
                                                                                                                                          "",
                                                                                                                                          cmnLocalization.pvrResource.Culture.Name, null);
                                    // Raised whenever at least one output value is decoded, so
                                    // only an empty list is not forwarded.
                                    if (pdOutlist != null && pdOutlist.Count > 0)
                                    {
                                        ProcessValueEventArgs args = new ProcessValueEventArgs { PDOutList = pdOutlist };
                                        OnProcessValueChanged(args);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For any other listened command id, the selected port's iolinkevent
                            // entry is read as a device event.
                            var port_iolinkevent = (payload as JObject)[$"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/iolinkevent"] as JObject;
                            var code = (int)port_iolinkevent["code"];

                            var iolinkEvent = port_iolinkevent["data"];

                            var eventParser = new IOLinkEventArgs { Data = iolinkEvent };
                            OnEventReceivedHandler(eventParser);
                        }
                    }
                }

            }, onerror =>
            {

            }, () =>
            {

            });

            // Turns the queue processor's CommandResponseReceived event into a stream, keeps only
            // listened command ids, and moves handling onto a new thread before the observer runs.
            var subscriptionProcessSubscribe = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                                      .Where(x => EventIdsToListen.Contains(x.EventArgs.CommandId))
                                      .Select(x => x.EventArgs)
                                      .ObserveOn(NewThreadScheduler.Default)
                                      .Subscribe(response =>
                                      {
                                          // A response that cannot be decoded (no IODD of the device, or the IODD
                                          // library refusing) is dropped, as the observer drops its errors, not
                                          // thrown on the scheduler's thread.
                                          try
                                          {
                                              Observer.OnNext(response);
                                          }
                                          catch (Exception exception)
                                          {
                                              exception.WriteExceptionToConsole(false, nameof(AddIoTCoreEventSubscriber));
                                          }
                                      });
            SubscriptionList.Add(subscriptionProcessSubscribe);
        }

        /// <summary>
        /// Disposing each subscription stops the observer from receiving further responses.
        /// </summary>
        private void DisposeOffSubscriptions()
        {
            if (SubscriptionList == null)
                return;

            SubscriptionList.ForEach(sub =>
            {
                sub.Dispose();
            });
            EventCommandIds.Clear();
        }
    }
}
