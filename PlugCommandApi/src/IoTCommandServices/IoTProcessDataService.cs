/*
 * Keeps one shared subscription to IO-Link process data change events and passes each change to a
 * caller's callback as a list of per-port values. SubscribeToProcessData drops any earlier
 * subscription and splits the requested ports over at most two subscribe requests. For each
 * request id it records the callback in ActiveCommands and the port-to-URL mapping in
 * CommandDataMapForRequest. AddObserver listens to QueueProcessor responses and keeps only those
 * whose id is in ActiveCommands; on a new thread, ParseProcessValue turns the JSON into
 * ProcessValueEventData using the recorded mapping. Both collections are guarded by _syncLock, and
 * a Bluetooth disconnect or Dispose detaches everything and clears the singleton.
 */
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Plugin.CrossLogger;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using PlugCommandApi.Queuing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace PlugCommandApi.IoTCommandServices
{
    public class IoTProcessDataService
    {
        #region Private Members

        /// <summary>
        /// Records, for one port in a subscribe request, which URLs were asked for and which
        /// process data type they carry, so values in a response can be labelled with port and
        /// type.
        /// </summary>
        private class CommandDataMap
        {
            public int PortNo { get; set; }
            public List<string> UrlsRequested { get; set; }
            public IoLinkProcessDataType IoLinkProcessDataType { get; set; }
        }

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Created lazily under the static lock; after a disconnect or Dispose sets _instance to
        /// null, the next access builds a new service with empty collections and a new response
        /// subscription.
        /// </summary>
        public static IoTProcessDataService Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new IoTProcessDataService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Disposing it removes the handler from QueueProcessor's CommandResponseReceived event.
        /// </summary>
        private System.IDisposable commandSubscription;
        /// <summary>
        /// Guards ActiveCommands and CommandDataMapForRequest, which are read and changed both by
        /// callers and by the response thread.
        /// </summary>
        private readonly object _syncLock = new object();
        private static readonly object _lock = new object();
        private static IoTProcessDataService _instance;

        /// <summary>
        /// One entry per subscribe request sent, holding its command id and callback; the response
        /// filter drops any response whose id is not here.
        /// </summary>
        private List<IoTCoreRequestQueueModel<IoTEventResponse<List<ProcessValueEventData>>, EventType>>
                ActiveCommands
        { get; set; }

        /// <summary>
        /// Maps each subscribe command id to the ports it covers, in the order their URLs were
        /// sent; ParseProcessValue walks it to label the values in a response.
        /// </summary>
        private Dictionary<int, List<CommandDataMap>> CommandDataMapForRequest { get; set; }

        #endregion Public Members

        #region Constructors & Destructors

        /// <summary>
        /// ResetVariables also starts the response subscription, so each new instance listens from
        /// construction.
        /// </summary>
        private IoTProcessDataService()
        {
            ResetVariables();
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
        }

        /// <summary>
        /// Unhooks itself, stops listening for responses and clears the singleton, so a later
        /// Instance call starts over with no active subscriptions.
        /// </summary>
        private void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            _instance = null;
        }

        private void ResetVariables()
        {
            ActiveCommands = new List<IoTCoreRequestQueueModel<IoTEventResponse<List<ProcessValueEventData>>, EventType>>();
            CommandDataMapForRequest = new Dictionary<int, List<CommandDataMap>>();
            AddObserver();
        }

        /// <summary>
        /// Matches on the declaring type and method name of the delegate, not on its target, so the
        /// same method on another instance is removed too. Returns true whether or not anything
        /// matched, and false only if an exception is thrown, for example when callback is null.
        /// </summary>
        public bool RemoveCallback(Action<IoTEventResponse<List<ProcessValueEventData>>> callback)
        {
            try
            {
                lock (_syncLock)
                {
                    for (int i = 0; i < ActiveCommands.Count; i++)
                    {
                        var command = ActiveCommands[i];
                        if (command.Callback.Method.DeclaringType == callback.Method.DeclaringType
                            && command.Callback.Method.Name == callback.Method.Name)
                        {
                            ActiveCommands.Remove(command);
                            CommandDataMapForRequest.Remove(command.CommandId);
                            // Steps back because Remove shifted the later entries down one place;
                            // without this the entry after a removed one would be skipped.
                            i--;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Called once per instance, from ResetVariables.
        /// </summary>
        private void AddObserver()
        {
            IObserver<IoTCommandResponseEventArgs> observer = Observer.Create<IoTCommandResponseEventArgs>(
                result =>
                {
                    IoTCoreRequestQueueModel<IoTEventResponse<List<ProcessValueEventData>>, EventType> command;
                    Dictionary<int, List<CommandDataMap>> commandDataMapForRequest;
                    // The dictionary is copied under the lock so parsing can run outside it while
                    // another call clears or refills the original; the copy is shallow, so the
                    // port lists themselves are shared.
                    lock (_syncLock)
                    {
                        command = ActiveCommands.FirstOrDefault(x => x.CommandId == result.CommandId);
                        commandDataMapForRequest = new Dictionary<int, List<CommandDataMap>>(CommandDataMapForRequest);
                    }
                    // The command may have been removed between the Where filter and this point,
                    // in which case the response is ignored.
                    if (command == null)
                    {
                        return;
                    }

                    switch (command.CommandName)
                    {
                        case EventType.ProcessValue:
                            {
                                ParseProcessValue(result, command, commandDataMapForRequest);
                                break;
                            }
                    }
                },
                onerror =>
                {
                },
                () =>
                {
                });

            // FromEventPattern attaches the handler when Subscribe runs and detaches it when
            // commandSubscription is disposed. ObserveOn moves each response onto a new thread, so
            // callbacks run there rather than on the thread that raised the event.
            this.commandSubscription =
                Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                (handler) =>
                {
                    QueueProcessor.Instance.CommandResponseReceived += handler;
                },
                (handler) =>
                {
                    QueueProcessor.Instance.CommandResponseReceived -= handler;
                })
                .Where(x =>
                {
                    lock (_syncLock)
                    {
                        return ActiveCommands.Any(y => y.CommandId == x.EventArgs.CommandId);
                    }
                })
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observer);
        }

        #endregion Constructors & Destructors

        /// <summary>
        /// Produces one ProcessValueEventData per URL recorded for the command, in port order and,
        /// for Both, pdin before pdout; for example, port 1 as PDIn and port 2 as Both give three
        /// values, for ports 1, 2 and 2.
        /// </summary>
        private void ParseProcessValue(IoTCommandResponseEventArgs result,
            IoTCoreRequestQueueModel<IoTEventResponse<List<ProcessValueEventData>>, EventType> command,
            Dictionary<int, List<CommandDataMap>> commandDataMapForRequest)
        {
            var dataReceivedJson = result.Content as JObject;

            // Invalid data recevied.
            if (result.HasError || dataReceivedJson == null)
            {
                // An error or a non-object payload still reaches the callback, with null Data and
                // the response code cast to a status.
                command.Callback?.Invoke(new IoTEventResponse<List<ProcessValueEventData>>()
                {
                    EventType = EventType.ProcessValue,
                    ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode,
                    Data = null
                });

                return;
            }
            // The indexer throws if the id has no entry; every place that adds or removes an
            // active command does the same to this map under the same lock.
            var commandInputList = commandDataMapForRequest[command.CommandId];
            var processValues = new List<ProcessValueEventData>();

            foreach (var commandInput in commandInputList)
            {
                foreach (var url in commandInput.UrlsRequested)
                {
                    // Looks up the value for this exact URL in the response JSON, so values are
                    // matched by URL rather than by position.
                    var data = dataReceivedJson.GetDataValueForIoTEventData(url);

                    processValues.Add(new ProcessValueEventData
                    {
                        ProcessDataType = commandInput.IoLinkProcessDataType,
                        Value = data,
                        PortNo = commandInput.PortNo
                    });
                }
            }

            var response = new IoTEventResponse<List<ProcessValueEventData>>()
            {
                EventType = EventType.ProcessValue,
                Data = processValues,
                ResponseStatus = (IoTCoreResponseStatus)result.ResponseCode
            };

            command.Callback?.Invoke(response);
            return;
        }

        #region Public API

        /// <summary>
        /// Ports are given as (port number, data type) pairs. The previous subscription is dropped
        /// first, which also empties both collections so the ids added below do not collide with
        /// old entries. Returns false, after logging, if any exception escapes.
        /// </summary>
        public bool SubscribeToProcessData(List<(int, IoLinkProcessDataType)> ports, Action<IoTEventResponse<List<ProcessValueEventData>>> callback)
        {
            try
            {
                UnsubscribeFromIoTCoreProcessValueEvents();

                int subscriptionIndex = 0;

                var currentIndex = 0;
                // Builds at most two requests; each pass takes ports not yet covered until the URL
                // limit is hit, and the loop ends once every port is covered or two requests have
                // been sent.
                do
                {
                    var commandProdval = new IoTCoreRequest();

                    commandProdval.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
                    commandProdval.CommandName = "sub_pdin";

                    List<string> urls = new List<string>();
                    List<CommandDataMap> commandDataMaps = new List<CommandDataMap>();

                    foreach (var port in ports)
                    {
                        // With the mock connection, skipping and the URL limit do not apply, so
                        // every port goes into the first request.
                        if (!CrossBluetooth.UseMock)
                        {
                            // A port is skipped when its number is not greater than the count of
                            // ports already taken, which treats port numbers as running 1, 2, 3 in
                            // list order. Example: with ports 1 to 8 all PDIn, the first pass
                            // takes ports 1 to 7 and stops at port 8; the second skips 1 to 7 and
                            // takes port 8, making currentIndex 8 and ending the loop.
                            if (port.Item1 <= currentIndex)
                            {
                                continue;
                            }

                            // The limit is checked before a port's URLs are added, so a Both port
                            // can bring a request to eight URLs.
                            if (urls.Count >= 7)
                            {
                                break;
                            }
                        }

                        currentIndex++;
                        List<string> tempUrls = new List<string>();

                        switch (port.Item2)
                        {
                            case IoLinkProcessDataType.PDIn:
                                tempUrls.Add($"/iolinkmaster/port[{port.Item1}]/iolinkdevice/pdin");
                                break;

                            case IoLinkProcessDataType.PDOut:
                                tempUrls.Add($"/iolinkmaster/port[{port.Item1}]/iolinkdevice/pdout");
                                break;

                            case IoLinkProcessDataType.Both:
                                tempUrls.Add($"/iolinkmaster/port[{port.Item1}]/iolinkdevice/pdin");
                                tempUrls.Add($"/iolinkmaster/port[{port.Item1}]/iolinkdevice/pdout");
                                break;
                        }

                        urls.AddRange(tempUrls);

                        commandDataMaps.Add(new CommandDataMap
                        {
                            PortNo = port.Item1,
                            IoLinkProcessDataType = port.Item2,
                            UrlsRequested = tempUrls
                        });
                    }

                    // The first request uses event /pdval1 with the first id, the second uses
                    // /pdval2 with the second id; UnsubscribeFromIoTCoreProcessValueEvents uses
                    // the same pairs.
                    var urlpdval = subscriptionIndex == 0 ? "/pdval1" : "/pdval2";

                    commandProdval.Data
                    = new
                    {
                        iolmi_event = urlpdval,
                        urls = urls.ToArray()
                    };

                    commandProdval.CommandId = subscriptionIndex == 0 ? Classes.Constants.PdSubscriptionCommunicationIdFirst : Classes.Constants.PdSubscriptionCommunicationIdSecond;

                    // State is recorded before sending so that a response arriving straight away
                    // already passes the filter.
                    lock (_syncLock)
                    {
                        ActiveCommands?.Add(new IoTCoreRequestQueueModel<IoTEventResponse<List<ProcessValueEventData>>, EventType>()
                        {
                            Callback = callback,
                            CommandName = EventType.ProcessValue,
                            CommandId = commandProdval.CommandId,
                        });

                        CommandDataMapForRequest.Add(commandProdval.CommandId, commandDataMaps);
                    }

                    commandProdval.SendCommand(true);

                    try
                    {
                        subscriptionIndex++;
                        // Once every port has been counted the loop stops after this request;
                        // otherwise a second pass runs.
                        if (currentIndex == ports.Count)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("PlugCommandApi :: IoTEventService :: " + ex.Message);
                    }
                } while (subscriptionIndex < 2);

                return true;
            }
            catch (NullReferenceException ex)
            {
                Console.WriteLine("PlugCommandApi :: IoTEventService :: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("PlugCommandApi :: IoTEventService :: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears local state first so responses still arriving for old ids are filtered out, then
        /// sends unsubscribe for both event names whether or not a second request was ever made.
        /// </summary>
        public void UnsubscribeFromIoTCoreProcessValueEvents()
        {
            lock (_syncLock)
            {
                ActiveCommands?.Clear();
                CommandDataMapForRequest?.Clear();
            }

            for (int subscriptionIndex = 0; subscriptionIndex < 2; subscriptionIndex++)
            {
                var urlpdval = subscriptionIndex == 0 ? "/pdval1" : "/pdval2";
                var commandId = subscriptionIndex == 0 ? Classes.Constants.PdSubscriptionCommunicationIdFirst : Classes.Constants.PdSubscriptionCommunicationIdSecond;
                var commandProdval = new IoTCoreRequest()
                {
                    CommandId = commandId,
                    Url = "/iolinkmaster/iolinklbevent/datachanged/unsubscribe",
                    Data = new
                    {
                        iolmi_event = urlpdval
                    }
                };

                commandProdval.SendCommand(true);
            }
        }

        /// <summary>
        /// Does the same teardown as a disconnect, so the next Instance access creates a new
        /// service.
        /// </summary>
        public void Dispose()
        {
            CrossLogger.Current.Debug("Disposing IoTProcessDataService");
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            commandSubscription?.Dispose();
            _instance = null;
        }

        #endregion Public API
    }
}
