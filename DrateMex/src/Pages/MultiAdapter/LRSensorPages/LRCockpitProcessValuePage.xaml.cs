/*
 * Shows live process values for one sensor port. While the view is visible it handles process-data
 * notifications from ProcessValueSingleton: it parses them into DeviceProcessValueDto entries,
 * writes the level and output texts into the bound view model and feeds the graph. Separately,
 * static delegates let the carousel holder start and stop a 2-second polling timer that queues an
 * IO-Link read tagged with command ID 125. The reply to that read sets the simulation flag and
 * copies it into a configuration command. The static IsCurrentAngleBeingFetched flag allows only
 * one read in flight: polling sets it, and a read reply, an IO-Link event or a stop clears it.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;

using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;

using DrateMex.Models;
using DrateMex.PageModels.MultiAdapter.LRSensorPageModels;
using DrateMex.Pages.MultiAdapter.Common;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Queuing;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Resources.Localization.cmnLocalization;
using static DrateMex.PageModels.MultiAdapter.LRSensorPageModels.LRCockpitCarouselHolderPageModel;
using CommandTypes = DrateMex.Classes.ParameterizationConfiguration.CommandTypes;

namespace DrateMex.Pages.MultiAdapter.LRSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LRCockpitProcessValuePage : BaseContentView
    {
        /// <summary>
        /// Static and shared by all instances; GetProcessValues queues a read only while it is
        /// true, and it starts as true.
        /// </summary>
        public static bool
          IsProcessValueBeingFetched
        {
            get; set;
        } = true;

        public List<ProcessParameterModel> _ProcessParameterModels;
        private LRCockpitProcessValuePageModel ViewModel;
        /// <summary>
        /// Static in-flight gate: while true, timer ticks queue nothing.
        /// </summary>
        public static bool IsCurrentAngleBeingFetched { get; set; } = false;
        /// <summary>
        /// Read on each timer tick; once true, the next tick ends the timer and drops the response
        /// subscription.
        /// </summary>
        private bool shouldStopProcessValueUpdate = false;
        /// <summary>
        /// Static so the carousel holder can reach a page; each constructor overwrites both
        /// delegates, so only the most recently built page is called.
        /// </summary>
        public static LRCockpitCarouselHolderPageModel.StopProcessValueUpdate StopProcessValueUpdateDelegate;
        public static LRCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate StartProcessValueDelegate;
        /// <summary>
        /// Replaced by each process-value notification.
        /// </summary>
        private List<DeviceProcessValueDto> PDList = new List<DeviceProcessValueDto>();

        public LRCockpitProcessValuePage(List<ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            ViewModel = new LRCockpitProcessValuePageModel(processParameterModels);
            InitializeComponent();
            StopProcessValueUpdateDelegate = StopProcessValueUpdate;
            StartProcessValueDelegate = StartProcessValueUpdate;
            // UpdateTempratureInUi casts BindingContext back to LRCockpitProcessValuePageModel, so
            // it must stay that type.
            BindingContext = ViewModel;
        }

        internal override void ViewIsAppearing()
        {
            // Added on appearing and removed on disappearing; appearing twice without disappearing
            // would add each handler twice.
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived += OnEventReceived;
            return;
        }

        internal override void ViewIsDisappearing()
        {
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived -= OnEventReceived;
            return;
        }
        public void InvalidateControls()
        {
            sKCanvasViewGraph.InvalidateSurface();
        }
        /// <summary>
        /// Does not cancel the timer directly; the next tick sees the flag. Clearing the gate stops
        /// an unanswered read from blocking a later start.
        /// </summary>
        private void StopProcessValueUpdate()
        {
            shouldStopProcessValueUpdate = true;
            IsCurrentAngleBeingFetched = false;
        }
        private void StartProcessValueUpdate()
        {
            // The loader is hidden by the first process-value notification or, at the latest, by
            // the 10-second timer below.
            ViewModel.ShowLoader();
            shouldStopProcessValueUpdate = false;
            StartGettingProcessValue();
            Device.StartTimer(TimeSpan.FromSeconds(10), StopLoader);
        }

        /// <summary>
        /// Returning false makes the Device timer fire only once.
        /// </summary>
        bool StopLoader()
        {
            ViewModel.HideLoader();
            return false;
        }
        private int processValueTimerGeneration;
        /// <summary>
        /// Each call raises the generation, so every older timer fails the comparison on its next
        /// tick and stops. For example, after two starts the first timer holds 1 against 2 and
        /// returns false. Because &amp;&amp; short-circuits, a stale timer never calls
        /// GetProcessValues.
        /// </summary>
        void StartGettingProcessValue()
        {
            var generation = ++processValueTimerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(2), () => generation == processValueTimerGeneration && GetProcessValues());
        }
        /// <summary>
        /// Tags the queued read so only its replies reach HandleRestoreCommandResponse.
        /// </summary>
        const int SIMULATION_COMMAND = 125;


        /// <summary>
        /// Created on the first tick that queues a read, and disposed when polling stops.
        /// </summary>
        private IDisposable _restoreCommandSubscription;

        /// <summary>
        /// Returns true to keep the 2-second timer running, and false only after a stop. The stop
        /// check comes first so the subscription is released even while a read is outstanding.
        /// </summary>
        bool GetProcessValues()
        {
            if (shouldStopProcessValueUpdate)
            {
                _restoreCommandSubscription?.Dispose();
                _restoreCommandSubscription = null;
                return false;
            }

            // Nothing here times out, so if neither a reply nor an event arrives, ticks keep
            // skipping until a stop clears the flag.
            if (IsCurrentAngleBeingFetched)
            {
                return true;
            }
            if (!IsProcessValueBeingFetched)
            {
                return true;
            }
            // Subscribes only once, and again after a stop has disposed the subscription.
            if (_restoreCommandSubscription == null)
            {
                AddResetSubscriber();
            }

            // Set before queueing so that a fast reply, which clears the flag, cannot arrive
            // before it is set.
            IsCurrentAngleBeingFetched = true;
            QueueSimulationCommand();

            return true;
        }

        private void AddResetSubscriber()
        {
            // Only onNext does any work; errors and completion are ignored.
            var restoreObserver = Observer.Create<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs>(
                onNext: (result) =>
                {
                    HandleRestoreCommandResponse(result);
                },
                onError: (onerror) =>
                {
                },
                onCompleted: () =>
                {
                });

            // Filters QueueProcessor responses down to command ID 125. ObserveOn runs the handler
            // on a new thread, not on the UI thread.
            _restoreCommandSubscription =
            Observable
                    .FromEventPattern<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs>(PlugCommandApi.Queuing.QueueProcessor.Instance, nameof(PlugCommandApi.Queuing.QueueProcessor.CommandResponseReceived))
                    .Where(x => x.EventArgs.CommandId == SIMULATION_COMMAND)
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(restoreObserver);
        }

        private void QueueSimulationCommand()
        {
            var restoreSimulationCommand = new PlugCommandApi.Classes.Models.IoTCore.Request.IoTCoreRequest()
                 .CreateIoLinkReadCommand(App.SelectedPortNumber.Value, 570, 0);
            restoreSimulationCommand.CommandId = SIMULATION_COMMAND;
            restoreSimulationCommand.SendCommand(true);
        }

        private void HandleRestoreCommandResponse(PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs result)
        {
            // data is null when Content is not a JObject or has no "value" entry.
            var data = (result.Content as Newtonsoft.Json.Linq.JObject)?.Value<string>("value");

            // A reply with any other code leaves the simulation flag unchanged but still clears
            // the gate at the end.
            if (result.CommandId == SIMULATION_COMMAND && result.ResponseCode == 200)
            {
                // Only the exact text "01" counts as active; null or any other text gives false.
                ViewModel.IsSimulationActive = data != null && data.Equals("01") == true ? true : false;
                try
                {
                    // If ConfigurationSteps has no entry 4, the indexer throws; the exception is
                    // caught and logged below.
                    var processValueConfigStep = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4];
                    if (processValueConfigStep != null)
                    {
                        // Find casts every command it checks, so a command of another type throws
                        // InvalidCastException, which is caught below.
                        var tiSOnCommand = processValueConfigStep.ConfigurationCommands.Find(
                            x => ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto.DeviceParameter.Parameter.Equals("TI_S-On_Name"));

                        if (tiSOnCommand != null)
                        {
                            // Writes the same "1" or "0" to NewValue, the DTO value and the device
                            // parameter value, so all three agree.
                            if (ViewModel.IsSimulationActive)
                            {
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.NewValue = "1";
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.DeviceParameterDto.Value = "1";
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.DeviceParameterDto.DeviceParameter.Value = "1";
                            }
                            else
                            {
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.NewValue = "0";
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.DeviceParameterDto.Value = "0";
                                ((ConfigurationCommand<CommandTypes.SingleValueCommandType<object>>)tiSOnCommand).CommandType.DeviceParameterDto.DeviceParameter.Value = "0";
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Logs and carries on, so the gate is still cleared below.
                    Plugin.CrossLogger.CrossLogger.Current.Error(exc.Message);
                }
            }
            // Runs for every reply that reaches this handler, whatever its response code.
            IsCurrentAngleBeingFetched = false;
        }

        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            // With an as-cast, a null eventData fails on the parse line, which sits outside the
            // try.
            ProcessValueEventArgs eventData = eventArgs as ProcessValueEventArgs;
            // Decodes the hex process data using the parser's vendor and device IDs and the UI
            // culture. Below, entry 0 is the level, entry 1 is OUT 1 and the optional entry 2 is
            // OUT 2.
            PDList = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(eventData.ResponseData, ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", pvrResource.Culture.Name, ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDeviceParametersDtos());
            try
            {
                ViewModel.HideLoader();
                // At least two entries are needed; with fewer, nothing is updated.
                if (PDList != null && PDList.Count > 1)
                {
                    float? actualTemprature;
                    actualTemprature = null;
                    if (PDList[0].Value != null)
                    {
                        // Rounds through text, e.g. 12.3456 gives "12.35" and then 12.35f;
                        // formatting and parsing both use the current culture.
                        actualTemprature = float.Parse(PDList[0].Value.Value.ToString("0.00"));
                        sKCanvasViewGraph.CurrentProcessValue = (float)actualTemprature;
                        ViewModel.CurrentUnit = PDList[0].Unit;
                        // Stores the unit in a shared static for other code to read.
                        ParameterConfigurationSingleton.TCCCurrentUnit = ViewModel.CurrentUnit;
                    }

                    // The level uses the formatted StringValue, while the outputs use
                    // Value.ToString(); a missing third entry becomes "".
                    var textOut1 = PDList[0].StringValue;
                    var textOut2 = PDList[1].Value?.ToString() ?? "";
                    var additionalInformation = PDList.Count > 2 ? PDList[2].Value?.ToString() ?? "" : "";

                    // Argument order maps to LEVEL, OUT 1 and OUT 2.
                    UpdateTempratureInUi(textOut1, textOut2, additionalInformation);

                    // A value outside the graph's Y limits opens the popup. A null value or an
                    // in-range value clears the error flag.
                    if (actualTemprature != null && (actualTemprature > this.sKCanvasViewGraph.YAxisHighLimit || actualTemprature < this.sKCanvasViewGraph.YAxisLowLimit))
                    {
                        ViewModel.SetPopupValues(PDList[0].StringValue);
                    }
                    else
                    {
                        ViewModel.IsErrorActive = false;
                    }
                }

            }
            catch (Exception exc)
            {
                // Hides the loader on failure too.
                ViewModel.HideLoader();
                Console.WriteLine(exc.Message);
            }

        }
        /// <summary>
        /// Looks up each model by its exact ParameterName; a missing name makes FirstOrDefault
        /// return null and the assignment throw. The last line replaces the collection with a copy,
        /// so bindings on ProcessParameterModels receive a new instance even though only item
        /// properties changed.
        /// </summary>
        private void UpdateTempratureInUi(string ActualTemprature, string Out1, string Out2)
        {
            (BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("LEVEL")).FirstOrDefault().ParameterValue = ActualTemprature;
            (BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("OUT 1")).FirstOrDefault().ParameterValue = Out1;
            (BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("OUT 2")).FirstOrDefault().ParameterValue = Out2;
            (BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels = new System.Collections.ObjectModel.ObservableCollection<ProcessParameterModel>((BindingContext as LRCockpitProcessValuePageModel).ProcessParameterModels.ToList());
        }

        public void OnEventReceived(object sender, EventArgs args)
        {
            // The event data arrives as hex text and is converted to bytes for the parser.
            string inputHex = (args as IOLinkEventArgs).Data.ToString();

            ProcessValueParser.Instance.ParseAndAddEventFromIoTCore(
                Util.ToByteArray(inputHex),
                ProcessValueParser.VendorIDInDecimal.ToString(),
                ProcessValueParser.DeviceIDInDecimal.ToString(),
                "",
                pvrResource.Culture.Name);
            // Broadcasts the parser's current active and past event lists under the message names
            // "active_event_list" and "past_event_list".
            MessagingCenter.Send(ProcessValueParser.Instance.GetAvailableEvents(), "active_event_list");
            MessagingCenter.Send(ProcessValueParser.Instance.GetPastEvents(), "past_event_list");
            // An IO-Link event also releases the gate, so a pending read does not hold up polling.
            IsCurrentAngleBeingFetched = false;
        }
    }
}
