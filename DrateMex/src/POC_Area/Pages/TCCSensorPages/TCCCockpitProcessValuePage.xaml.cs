/*
 * Shows a live temperature cockpit for a TCC sensor. A scrolling 60-second SkiaSharp chart plots
 * the actual and reference temperature, a CCL tolerance band, red zones where the two curves drift
 * apart by at least the band, and dashed AEP and ASP marker lines. The carousel holder starts and
 * stops polling through two static delegates. While polling, a two-second timer queues a read
 * command whose filtered response sets the view model's simulation flag and a stored configuration
 * command. Process values arrive through ProcessValueSingleton events; each batch updates the
 * popup, the static GraphPoints buffer and the bound parameter list, then requests a redraw.
 */
namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
    using Zalrovia.Linerecorder.IoddParserLibrary;
    using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
    using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
    using DrateMex.Classes;
    using DrateMex.Classes.BTPlug.ProcessValueParser;
    using DrateMex.Classes.ParameterClasses.TCCParameterClasses;
    using DrateMex.Classes.ParameterizationConfiguration;
    using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
    using DrateMex.Classes.ProcessValueProvider;
    using DrateMex.Models;
    using DrateMex.Pages.MultiAdapter.Common;
    using DrateMex.POC_Area.PageModels;
    using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
    using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
    using DrateMex.Resources.Localization.cmnLocalization;
    using Newtonsoft.Json.Linq;
    using Plugin.CrossLogger;
    using PlugCommandApi.Classes.BTPlug;
    using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
    using PlugCommandApi.Classes.Models.IoTCore.Request;
    using PlugCommandApi.Queuing;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Timers;
    using UIComponent.Shared.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using LineChartData = UIComponent.Shared.Models.LineChartData;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCCockpitProcessValuePage : BaseContentView
    {
        #region Private variables
        /// <summary>
        /// Pixel margins of the chart. WidthOffset and HeightOffset are subtracted from the canvas
        /// size to get the plot extent, HeightOffset is also the top margin and the right-hand
        /// inset of horizontal lines, and PaddingWidth is the x position of the vertical axis.
        /// </summary>
        private const int WidthOffset = 150;
        private const int HeightOffset = 50;
        private const int PaddingWidth = 100;
        private const int PaddingHight = 50;
        /// <summary>
        /// Static, so every instance and AddNewChartData share one buffer. A new sample enters at
        /// XValue 60, the right edge, and each later sample shifts older ones one unit to the left.
        /// </summary>
        public static List<LineChartData> GraphPoints = new List<LineChartData>();
        /// <summary>
        /// Number of x units across the plot; WidthForEachValue is the plot width divided by this.
        /// </summary>
        private const int XMaxValue = 60;
        /// <summary>
        /// Grid lines and labels are drawn every 10th x unit and every 30th y unit.
        /// </summary>
        private const int GapInXAxis = 10;
        private const int GapInYAxis = 30;
        private float widthForEachValue;
        private float heightForEachValue;
        private int widthofbar;
        private int heightofBar;
        /// <summary>
        /// Limits read by GetLimits. AEPHighLimit is the value shown at the top of the plot, and
        /// every y pixel is computed as (AEPHighLimit - value) * HeightForEachValue + HeightOffset.
        /// </summary>
        private float _aEPHighLimit;
        private float _ASPLowLimit;
        private float _cCLLowLimit;
        private float _cCLHighLimit;
        private float _yMaxVaue;
        /// <summary>
        /// Set by GetASPandAEPValues when OU2 holds the off code; while true the AEP and ASP marker
        /// lines are not drawn.
        /// </summary>
        private bool CurrentOff;
        public List<ProcessParameterModel> _ProcessParameterModels;
        /// <summary>
        /// Configured AEP and ASP parameter values parsed from _ProcessParameterModels; they place
        /// the dashed marker lines. A failed parse leaves 0.
        /// </summary>
        private float AEPValue;
        private float ASPValue;
        private TCCCockpitProcessValuePageModel ViewModel;
        /// <summary>
        /// Set by StopProcessValueUpdate; the next timer tick disposes the response subscription
        /// and returns false, which ends the timer.
        /// </summary>
        private bool shouldStopProcessValueUpdate;
        /// <summary>
        /// Reassigned by each constructor, so both delegates point at the most recently built
        /// instance.
        /// </summary>
        public static TCCCockpitCarouselHolderPageModel.StopProcessValueUpdate StopProcessValueUpdateDelegate;
        public static TCCCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate StartProcessValueDelegate;
        /// <summary>
        /// Command id given to the queued read; the response subscription keeps only responses
        /// carrying this id.
        /// </summary>
        private const int SIMULATION_COMMAND = 125;
        /// <summary>
        /// Null means no response subscription exists. GetSimulationMode creates it lazily, and it
        /// is disposed and cleared when polling stops.
        /// </summary>
        private IDisposable RestoreCommandSubscription;
        /// <summary>
        /// Null until a batch delivers a numeric value at the matching position; plotting and the
        /// TEMP update wait for ActualTemprature.
        /// </summary>
        private float? ActualTemprature;
        private float? ReferenceTemprature;
        private double OUT2Value;
        /// <summary>
        /// Half-height of the tolerance band in value units, recomputed for each point during paint
        /// from the CCL parameter.
        /// </summary>
        private float CCLBandValue;
        #endregion

        #region Properties

        /// <summary>
        /// Each of the following properties stores into its backing field and raises
        /// OnPropertyChanged only when the value changes. This keeps the per-paint assignments in
        /// SKCanvasView_PaintSurface from notifying unless the size or the limits actually differ.
        /// </summary>
        public float AEPHighLimit
        {
            get => _aEPHighLimit;
            set
            {
                if (_aEPHighLimit == value)
                    return;
                _aEPHighLimit = value;
                OnPropertyChanged();
            }
        }

        public float ASPLowLimit
        {
            get => _ASPLowLimit;
            set
            {
                if (_ASPLowLimit == value)
                    return;
                _ASPLowLimit = value;
                OnPropertyChanged();
            }
        }

        public float CCLLowLimit
        {
            get => _cCLLowLimit;
            set
            {
                if (_cCLLowLimit == value)
                    return;
                _cCLLowLimit = value;
                OnPropertyChanged();
            }
        }

        public float CCLHighLimit
        {
            get => _cCLHighLimit;
            set
            {
                if (_cCLHighLimit == value)
                    return;
                _cCLHighLimit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Vertical range in value units, set by GetLimits and used as the divisor of
        /// HeightForEachValue. It stays at the float default of 0 until GetLimits succeeds.
        /// </summary>
        public float YMaxVaue
        {
            get => _yMaxVaue;
            set
            {
                if (_yMaxVaue == value)
                    return;
                _yMaxVaue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plot extent in pixels, recomputed from the canvas size on every paint.
        /// </summary>
        public int Widthofbar
        {
            get => widthofbar;
            set
            {
                if (widthofbar == value)
                    return;
                widthofbar = value;
                OnPropertyChanged();
            }
        }

        public int HeightofBar
        {
            get => heightofBar;
            set
            {
                if (heightofBar == value)
                    return;
                heightofBar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pixels per x unit and per value unit, recomputed on every paint.
        /// </summary>
        public float WidthForEachValue
        {
            get => widthForEachValue;
            set
            {
                if (widthForEachValue == value)
                    return;
                widthForEachValue = value;
                OnPropertyChanged();
            }
        }

        public float HeightForEachValue
        {
            get => heightForEachValue;
            set
            {
                if (heightForEachValue == value)
                    return;
                heightForEachValue = value;
                OnPropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Labels drawn at the right end of the AEP and ASP lines; GetASPandAEPValues swaps them
        /// when OU2 holds the on code.
        /// </summary>
        private string ASPcurrent = "4mA";
        private string AEPcurrent = "20mA";
        /// <summary>
        /// OU2 codes returned by GetOUTCompareValue; the first pair applies when UNIT is "0", the G
        /// pair when UNIT is "1".
        /// </summary>
        private string InEg = "10";
        private string IOFF = "16";
        private string InEgG = "10";
        private string IOFFG = "16";
        private List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto> PDList = new List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto>();
        /// <summary>
        /// Tells the alarm-zone drawing to start border2 with a fresh MoveTo. It is set again when
        /// the gap changes or falls below the band.
        /// </summary>
        private bool IsFirstEntry = true;
        /// <summary>
        /// Static gates read by the timer callback. A new read is queued only while process values
        /// are being fetched and no earlier read is still pending.
        /// </summary>
        public static bool IsProcessValueBeingFetched { get; set; } = true;
        public static bool IsCurrentAngleBeingFetched { get; set; } = false;

        /// <summary>
        /// The field must be assigned before GetAndSetASPAEP, which reads it. Limits are loaded
        /// before InitializeComponent and before the binding context is set, so the first paint and
        /// binding already see them.
        /// </summary>
        public TCCCockpitProcessValuePage(List<ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            GetAndSetASPAEP();
            ViewModel = new TCCCockpitProcessValuePageModel(processParameterModels);
            InitializeComponent();
            StopProcessValueUpdateDelegate = new TCCCockpitCarouselHolderPageModel.StopProcessValueUpdate(StopProcessValueUpdate);
            StartProcessValueDelegate = new TCCCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate(StartProcessValueUpdate);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Handlers are attached on every appearance and removed on disappearance, so they never
        /// pile up when the view is shown again.
        /// </summary>
        internal override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived += OnEventReceived;
        }

        internal override void ViewIsDisappearing()
        {
            base.ViewIsDisappearing();
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived -= OnEventReceived;
        }

        public static bool IsResetDone = false;
        /// <summary>
        /// Expects entries named AEP, ASP, OU2 and UNIT in the parameter list; if one is missing,
        /// FirstOrDefault yields null and the access throws. In the off branch the current labels
        /// keep whatever values they had before. When UNIT is neither "0" nor "1", both comparisons
        /// use an empty string, so any OU2 value that is not empty takes the default branch.
        /// </summary>
        private void GetASPandAEPValues()
        {
            float.TryParse(_ProcessParameterModels.Where(a => a.ParameterName.Equals("AEP")).FirstOrDefault().ParameterValue, out AEPValue);
            float.TryParse(_ProcessParameterModels.Where(a => a.ParameterName.Equals("ASP")).FirstOrDefault().ParameterValue, out ASPValue);
            if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("OU2")).FirstOrDefault().ParameterValue.Equals(GetOUTCompareValue(true)))
            {
                CurrentOff = false;
                ASPcurrent = "20mA";
                AEPcurrent = "4mA";
            }
            else if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("OU2")).FirstOrDefault().ParameterValue.Equals(GetOUTCompareValue(false)))
                CurrentOff = true;
            else
            {
                CurrentOff = false;
                ASPcurrent = "4mA";
                AEPcurrent = "20mA";
            }
        }


        /// <summary>
        /// Picks the OU2 code to compare against from UNIT and the requested state. For example,
        /// UNIT "1" with isOn false returns IOFFG. Any other UNIT value returns an empty string.
        /// </summary>
        private string GetOUTCompareValue(bool isOn)
        {
            if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("UNIT")).FirstOrDefault().ParameterValue.Equals("0") && isOn)
            { return InEg; }
            else if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("UNIT")).FirstOrDefault().ParameterValue.Equals("0") && !isOn)
            { return IOFF; }
            else if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("UNIT")).FirstOrDefault().ParameterValue.Equals("1") && isOn)
            { return InEgG; }
            else if (_ProcessParameterModels.Where(a => a.ParameterName.Equals("UNIT")).FirstOrDefault().ParameterValue.Equals("1") && !isOn)
            { return IOFFG; }
            else return string.Empty;
        }

        /// <summary>
        /// Only sets flags; the running timer notices shouldStopProcessValueUpdate on its next
        /// tick. Clearing the pending flag lets a later restart queue at once.
        /// </summary>
        private void StopProcessValueUpdate()
        {
            shouldStopProcessValueUpdate = true;
            IsCurrentAngleBeingFetched = false;
        }

        /// <summary>
        /// Limits and output settings are read again first, so a restart picks up parameters
        /// changed since construction.
        /// </summary>
        private void StartProcessValueUpdate()
        {
            GetAndSetASPAEP();
            shouldStopProcessValueUpdate = false;
            StartGettingProcessValue();
        }
        private void GetAndSetASPAEP()
        {
            GetLimits();
            GetASPandAEPValues();
        }

        /// <summary>
        /// The callback runs every two seconds for as long as it returns true.
        /// </summary>
        private void StartGettingProcessValue()
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), GetSimulationMode);
        }

        /// <summary>
        /// Requests a repaint and reloads the AEP, ASP and OU2 settings from the parameter list.
        /// </summary>
        public void InvalidateControls()
        {
            sKCanvasViewGraph.InvalidateSurface();
            GetASPandAEPValues();
        }

        /// <summary>
        /// Timer callback. It returns false only after a stop request, disposing the subscription
        /// first. Otherwise it skips the tick while a read is pending or fetching is paused. Trace:
        /// with both flags allowing it, the subscription is created if absent, the pending flag is
        /// raised and one read is queued. That read blocks further reads until a matching response
        /// or an event clears the flag.
        /// </summary>
        private bool GetSimulationMode()
        {
            if (shouldStopProcessValueUpdate)
            {
                RestoreCommandSubscription?.Dispose();
                RestoreCommandSubscription = null;
                return false;
            }
            else
            {
                if (IsCurrentAngleBeingFetched == true)
                    return true;
                if (IsProcessValueBeingFetched == false)
                    return true;

                if (RestoreCommandSubscription == null)
                    AddResetSubscriber();

                IsCurrentAngleBeingFetched = true;
                QueueSimulationCommand();
                return true;
            }
        }

        /// <summary>
        /// Wraps the queue processor's CommandResponseReceived event. It keeps only responses with
        /// SIMULATION_COMMAND as id and handles them on a new thread, so
        /// HandleRestoreCommandResponse runs off the UI thread. Errors and completion are ignored.
        /// </summary>
        private void AddResetSubscriber()
        {
            IObserver<IoTCommandResponseEventArgs> observer = System.Reactive.Observer.Create<IoTCommandResponseEventArgs>(
                result => HandleRestoreCommandResponse(result),
                onerror => { },
                () => { });
            RestoreCommandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => x.EventArgs.CommandId == SIMULATION_COMMAND)
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observer);
        }

        private void QueueSimulationCommand()
        {

            // IO-Link read on the currently selected port with the fixed arguments 570 and 0.
            var simulationCommand = new IoTCoreRequest().CreateIoLinkReadCommand((int)App.SelectedPortNumber, 570, 0);
            simulationCommand.CommandId = SIMULATION_COMMAND;
            simulationCommand.SendCommand(true);
        }

        /// <summary>
        /// Handles only successful (200) responses for this command id. For any other code the
        /// pending flag is left set, so the timer keeps skipping until OnEventReceived clears it.
        /// </summary>
        private void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
        {
            var responseValue = (result.Content as JObject)?.Value<string>("value");
            if (result.CommandId == SIMULATION_COMMAND && result.ResponseCode == 200)
            {
                // A value of exactly "01" means active; a missing or different value means
                // inactive.
                ViewModel.IsSimulationActive = responseValue != null && responseValue.Equals("01");
                try
                {
                    // Takes the configuration step at index 4 and finds the command for parameter
                    // "TI_S-On_Name". A wrong index or a command of another type throws, and the
                    // catch only logs the message.
                    var stepSixConfig = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4];
                    if(stepSixConfig != null)
                    {
                        var simulationConfig = stepSixConfig.ConfigurationCommands.Find(x => ((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto.DeviceParameter.Parameter.Equals("TI_S-On_Name"));
                        if (simulationConfig != null)
                        {

                            // NewValue, the DTO value and the device parameter value are all set
                            // to the same "1" or "0", so the stored configuration matches the
                            // state read from the device.
                            if (ViewModel.IsSimulationActive)
                            {
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.NewValue = "1";
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.DeviceParameterDto.Value = "1";
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.DeviceParameterDto.DeviceParameter.Value = "1";

                            }
                            else
                            {
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.NewValue = "0";
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.DeviceParameterDto.Value = "0";
                                ((ConfigurationCommand<SingleValueCommandType<object>>)simulationConfig).CommandType.DeviceParameterDto.DeviceParameter.Value = "0";
                            }
                        }
                    }                    
                }
                catch (Exception e)
                {
                    CrossLogger.Current.Error(e.Message);
                }
                // Cleared after a successful response even when the configuration update failed,
                // so polling goes on.
                IsCurrentAngleBeingFetched = false;
            }
        }

        /// <summary>
        /// Copies each entry field by field into the converter library's DTO type before use.
        /// Positions are fixed: 0 is the actual temperature, 1 the reference temperature and 3
        /// OUT2. The batch is also published through
        /// ParameterConfigurationSingleton.TCCCurrentProcessValue.
        /// </summary>
        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            ProcessValueEventArgs processValueEventArgs = eventArgs as ProcessValueEventArgs;
            List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto> dtolist = new List<zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto>();
            foreach (var item in processValueEventArgs.PDList)
            {
                zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto dtolistItem = new zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries.DeviceProcessValueDto();
                dtolistItem.DataType = item.DataType;
                dtolistItem.Name = item.Name;
                dtolistItem.StringValue = item.StringValue;
                dtolistItem.SubIndex = item.SubIndex;
                dtolistItem.Unit = item.Unit;
                dtolistItem.Value = item.Value;
                dtolist.Add(dtolistItem);
            }
            // Any exception here is written to the console, and the plot and UI updates below
            // still run with the previously stored values.
            try
            {
                if (dtolist != null && dtolist.Count > 1)
                {

                    ParameterConfigurationSingleton.TCCCurrentProcessValue = dtolist;
                    OUT2Value = Convert.ToDouble(dtolist[3].Value.Value);
                    if (dtolist[0].Value != null)
                    {
                        // Values are unit-converted and then checked against [ASPLowLimit,
                        // AEPHighLimit]. With limits -50 and 150, an actual value of 160 opens the
                        // popup with "160", while 20 clears IsErrorActive. A missing value opens
                        // the popup with the entry's StringValue.
                        ActualTemprature = (float)BasePageModel.ConvertValueAsPerUnit(dtolist[0].Value.Value);
                        if (ActualTemprature > AEPHighLimit || ActualTemprature < ASPLowLimit)
                            ViewModel.SetPopupValues(ActualTemprature.ToString());
                        else
                            ViewModel.IsErrorActive = false;
                    }
                    else
                        ViewModel.SetPopupValues(dtolist[0].StringValue);
                    if (dtolist[1].Value != null)
                    {
                        // An out-of-range reference value also opens the popup, but an in-range
                        // one does not clear the error flag; only the actual temperature clears
                        // it.
                        ReferenceTemprature = (float)BasePageModel.ConvertValueAsPerUnit(dtolist[1].Value.Value);
                        if (ReferenceTemprature > AEPHighLimit || ReferenceTemprature < ASPLowLimit)
                            ViewModel.SetPopupValues(ReferenceTemprature.ToString());
                    }
                    else
                        ViewModel.SetPopupValues(dtolist[1].StringValue);


                }
            }
            catch (Exception ex)

            {
                Console.WriteLine(ex?.Message);
            }
            PlotGraphValue();
            UpdateTempratureInUi();
        }

        /// <summary>
        /// Parses the event payload for the current vendor, device and UI culture. It then
        /// publishes the active and past event lists under "active_event_list" and
        /// "past_event_list" for other views to pick up.
        /// </summary>
        public void OnEventReceived(object sender, EventArgs args)
        {
            string events = (args as IOLinkEventArgs).Data.ToString();
            ProcessValueParser.Instance.ParseAndAddEventFromIoTCore(Util.ToByteArray(events), ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "", cmnLocalization.pvrResource.Culture.Name);

            try
            {
                MessagingCenter.Send<List<DeviceEventsModel>>(ProcessValueParser.Instance.GetAvailableEvents(), "active_event_list");
                MessagingCenter.Send<List<DeviceEventsModel>>(ProcessValueParser.Instance.GetPastEvents(), "past_event_list");
            }
            catch (Exception e)
            {
                CrossLogger.Current.Error(e.Message);
            }

            // An incoming event also releases the pending-read gate, so the timer can queue its
            // next read.
            IsCurrentAngleBeingFetched = false;

        }

        /// <summary>
        /// Expects parameters named TEMP, REF. TEMP and OUT 2 in the bound list. Temperatures are
        /// written with two decimals, for example 23.456 becomes "23.46", and the reference is
        /// written only when the actual value is known. Assigning a new ObservableCollection copy
        /// replaces the bound instance, so the binding picks up the changed values.
        /// </summary>
        private void UpdateTempratureInUi()
        {
             if (ActualTemprature != null)
            {
                (BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("TEMP")).FirstOrDefault().ParameterValue = ActualTemprature.Value.ToString("0.00");
                if (ReferenceTemprature != null)
                    (BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("REF. TEMP")).FirstOrDefault().ParameterValue = ReferenceTemprature.Value.ToString("0.00");
            }
            
            (BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("OUT 2")).FirstOrDefault().ParameterValue = OUT2Value.ToString();

            (BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels = new System.Collections.ObjectModel.ObservableCollection<ProcessParameterModel>((BindingContext as TCCCockpitProcessValuePageModel).ProcessParameterModels.ToList());
        }


        /// <summary>
        /// Adds a sample at x = 60, the right edge. When an error is active, the buffer only shifts
        /// and no point is added. If ReferenceTemprature is still null, its text is empty,
        /// float.Parse throws and the catch skips the sample. The redraw is posted to the main
        /// thread because this runs from the process-value event.
        /// </summary>
        private void PlotGraphValue()
        {
            try
            {
                if (ActualTemprature != null)
                {
                        AddNewChartData(new UIComponent.Shared.Models.LineChartData(60f, float.Parse(ActualTemprature.ToString()),
                            float.Parse(ReferenceTemprature.ToString())),ViewModel.IsErrorActive);
                    Device.BeginInvokeOnMainThread(() => { sKCanvasViewGraph.InvalidateSurface(); });
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Gap from the previous alarm check; when a new gap differs, border2 starts afresh.
        /// </summary>
        private decimal PastDiffTemp;

        /// <summary>
        /// Removes one null entry and shifts every point one unit left. Points pushed below 0 are
        /// dropped, the new sample is appended unless iserror is set, and the first (oldest) point
        /// is removed once the count reaches 62. Example: points at 60 and 0 become 59 and -1; the
        /// -1 point is dropped and the new one enters at 60.
        /// </summary>
        public static void AddNewChartData(UIComponent.Shared.Models.LineChartData chartitem , bool iserror)
        {
            try
            {
                Console.WriteLine("Total Points ==" + GraphPoints.Count.ToString());
                Console.WriteLine("Current Time ==" + DateTime.Now.ToString("hh:mm:ss.fff"));

                GraphPoints.Remove(null);

                foreach (var item in GraphPoints.OrderByDescending(a => a.XValue).ToList())
                    item.XValue -= 1;

                GraphPoints.RemoveAll(a => a.XValue < 0);
                if(!iserror)
                GraphPoints.Add(chartitem);

                if (GraphPoints.Count >= 62)
                    GraphPoints.RemoveAt(0);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Worked geometry for a 1000 x 500 canvas with AEPHighLimit 150 and YMaxVaue 200.
        /// Widthofbar is 850, HeightofBar is 450, WidthForEachValue is about 14.17 and
        /// HeightForEachValue is (450 - 50) / 200 = 2. So 150 maps to y = 50 (top) and -50 maps to
        /// y = 450 (the x axis).
        /// </summary>
        private void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            Widthofbar = info.Width - WidthOffset;
            HeightofBar = info.Height - HeightOffset;
            WidthForEachValue = Widthofbar / (float)XMaxValue;
            HeightForEachValue = (HeightofBar - HeightOffset) / YMaxVaue;
            // The typeface is created on the first paint and reused afterwards.
            if (_sKTypeface == null) _sKTypeface = SKTypeface.FromFamilyName(RobotoText);
            canvas.Clear();
            // Nothing past the cleared canvas is drawn when the canvas is no wider than
            // WidthOffset.
            if (WidthForEachValue <= 0) return;

            SKPoint zeroPoint = new SKPoint(PaddingWidth, HeightofBar);
            SKPaint axisPaint = new SKPaint
            {
                Color = Util.GetColor("GraphAxisColor").ToSKColor().WithAlpha(76),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5
            };
            SKPaint webLines = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Util.GetColor("GraphAxisColor").ToSKColor().WithAlpha(25),
                StrokeWidth = 1
            };
            SKPaint valuesPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 1,
                Typeface = _sKTypeface
            };

            int count = 0;
            // Walks one x unit at a time and draws a vertical grid line every tenth unit. Labels
            // run 60, 50, … 0 from left to right, because the newest sample sits at x = 60.
            for (float x = PaddingWidth; x < info.Width; x += WidthForEachValue)
            {
                if (count <= XMaxValue && count % GapInXAxis == 0)
                {
                    canvas.DrawLine(x, HeightOffset, x, HeightofBar, webLines);
                    canvas.DrawText((XMaxValue - count).ToString(), x, info.Height - 20, valuesPaint);
                }
                count++;
            }
            int count1 = 0;
            // Horizontal grid lines every 30 value units, labelled downward from AEPHighLimit, for
            // example 150, 120, 90 when AEPHighLimit is 150.
            for (float y = HeightOffset; y < HeightofBar; y += HeightForEachValue)
            {
                if (count1 <= YMaxVaue && count1 % GapInYAxis == 0)
                {
                    canvas.DrawLine(PaddingWidth, y, info.Width - HeightOffset, y, webLines);
                    canvas.DrawText((AEPHighLimit - count1).ToString(), 30, y, valuesPaint);
                }
                count1++;
            }
            SKPaint textPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                TextSize = 25,
                StrokeWidth = 8,
                Typeface = _sKTypeface
            };
            canvas.DrawText("Sec", info.Width - 40, info.Height - 50, textPaint);
            canvas.DrawText(ParameterConfigurationSingleton.TCCCurrentUnit, PaddingWidth - 20, HeightOffset - 20, textPaint);

            // All four paths start at the oldest point. line is the actual curve, line2 the dashed
            // reference, border the CCL band and border2 the red alarm zone.
            if (GraphPoints != null && GraphPoints.Count > 0)
            {
                var localPoitns = GraphPoints[0];

                SKPath line = new SKPath();
                line.MoveTo(localPoitns.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - localPoitns.YValue) * HeightForEachValue + HeightOffset);
                SKPath line2 = new SKPath();
                line2.MoveTo(localPoitns.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - localPoitns.RefYValue) * HeightForEachValue + HeightOffset);

                SKPath border = new SKPath();
                border.MoveTo(localPoitns.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - localPoitns.YValue) * HeightForEachValue + HeightOffset);

                SKPath border2 = new SKPath();
                border2.MoveTo(localPoitns.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - localPoitns.RefYValue) * HeightForEachValue + HeightOffset);


                foreach (LineChartData point in GraphPoints.ToList())
                {
                    if (point != null)
                    {
                        SKPaint fillPaint = new SKPaint { Color = Color.FromHex("#7CA8E1").ToSKColor() };

                        // Strips the first degree sign of either form from the CCL text and parses
                        // the rest. The band is that number minus CCLLowLimit, plus 32 when the
                        // unit is ºF. Example: "5º" with CCLLowLimit 1 gives 4. With an empty
                        // parameter list the band keeps its last value.
                        if (_ProcessParameterModels != null && _ProcessParameterModels.Count > 0)
                        {
                            string strvalue = "";
                            var currentProcessValue = _ProcessParameterModels.Where(a => a.ParameterName.Equals("CCL")).FirstOrDefault().ParameterValue;
                            var radiandPos = currentProcessValue.IndexOf("º");
                            if (radiandPos == -1)
                                radiandPos = currentProcessValue.IndexOf("°");
                            if (radiandPos > 0)
                                strvalue = currentProcessValue.Substring(0, radiandPos);
                            else
                                strvalue = currentProcessValue;
                            CCLBandValue = float.Parse(strvalue) - CCLLowLimit;
                            if (!string.IsNullOrEmpty(ParameterConfigurationSingleton.TCCCurrentUnit) && ParameterConfigurationSingleton.TCCCurrentUnit.Trim().Equals("ºF"))
                                CCLBandValue += 32;
                            fillPaint.StrokeWidth = 3;
                        }

                        fillPaint.Style = SKPaintStyle.Fill;
                        fillPaint.StrokeJoin = SKStrokeJoin.Round;
                        fillPaint.StrokeCap = SKStrokeCap.Round;
                        fillPaint.BlendMode = SKBlendMode.Lighten;

                        // Restyles webLines for the actual curve; the grid lines were already
                        // drawn with the thin style. The dashed marker style is applied later,
                        // after the loop.
                        webLines.Color = Color.FromHex("#6D8CB5").ToSKColor();
                        webLines.StrokeWidth = 3;
                        webLines.Style = SKPaintStyle.Stroke;
                        webLines.StrokeJoin = SKStrokeJoin.Round;
                        webLines.IsAntialias = true;

                        float temperature = AEPHighLimit - point.YValue;

                        float temperature1 = AEPHighLimit - point.RefYValue;

                        line.LineTo(point.XValue * WidthForEachValue + PaddingWidth, temperature * HeightForEachValue + HeightOffset);


                        // For each point after the first, the segment from the previous point is
                        // split into 50 pixel positions. At each position a closed vertical stroke
                        // of plus and minus the band height is added, so the band fills as many
                        // thin slices. The first point gets a single vertical stroke.
                        if (GraphPoints.IndexOf(point) > 0)
                        {
                            var pointBefore = GraphPoints[GraphPoints.IndexOf(point) - 1];
                            if (pointBefore != null && point != null)
                            {
                                var morePoints = CreateMorePoints(pointBefore, point);
                                border.MoveTo(morePoints[0].X, morePoints[0].Y);
                                foreach (var pnt in morePoints)
                                {
                                    border.LineTo(pnt.X, pnt.Y + CCLBandValue * HeightForEachValue);
                                    border.LineTo(pnt.X, pnt.Y - CCLBandValue * HeightForEachValue);
                                    border.Close();
                                }
                            }
                        }
                        else
                        {
                            border.LineTo(point.XValue * WidthForEachValue + PaddingWidth, (temperature + CCLBandValue) * HeightForEachValue + HeightOffset);
                            border.LineTo(point.XValue * WidthForEachValue + PaddingWidth, (temperature - CCLBandValue) * HeightForEachValue + HeightOffset);
                        }
                        border.Close();
                        // The path grows by one segment per point and is drawn again each
                        // iteration, so the last draw covers the whole curve.
                        canvas.DrawPath(line, webLines);
                        SKPaint fillPaint2 = new SKPaint
                        {
                            PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3),
                            Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                            StrokeWidth = 3,
                            Style = SKPaintStyle.Stroke,
                            StrokeJoin = SKStrokeJoin.Round,
                            IsAntialias = true,
                        };


                        line2.LineTo(point.XValue * WidthForEachValue + PaddingWidth, temperature1 * HeightForEachValue + HeightOffset);

                        canvas.DrawPath(line2, fillPaint2);

                        canvas.DrawPath(border, fillPaint);

                        // Gap in value units between actual and reference. Example: 100 against 92
                        // with a band of 4 gives a gap of 8, which is at least 4, so a red zone is
                        // drawn for this point.
                        float gap = (temperature > temperature1) ? (temperature - temperature1) : (temperature1 - temperature);
                        if (gap >= CCLBandValue)
                        {
                            fillPaint2.Color = SKColors.Red;
                            fillPaint2.Style = SKPaintStyle.Fill;
                            if ((decimal)gap != PastDiffTemp)
                            {
                                IsFirstEntry = true;
                                PastDiffTemp = (decimal)gap;
                            }
                            if (IsFirstEntry)
                            {
                                
                                // border2 starts at the band edge on the side facing the reference
                                // curve: above the actual line when temperature is greater, below
                                // it otherwise.
                                if (temperature > temperature1)
                                    border2.MoveTo(point.XValue * WidthForEachValue + PaddingWidth, temperature * HeightForEachValue + HeightOffset - CCLBandValue * HeightForEachValue);
                                else
                                    border2.MoveTo(point.XValue * WidthForEachValue + PaddingWidth, temperature * HeightForEachValue + HeightOffset + CCLBandValue * HeightForEachValue);
                                IsFirstEntry = false;
                            }

                            // CreateZonePoints gives 20 steps in value units that are already
                            // inverted. At each step, border2 gets a closed segment from the band
                            // edge to the reference curve. A new subpath is also started on border
                            // at the first zone point.
                            if (GraphPoints.IndexOf(point) > 0)
                            {
                                var pointBefore = GraphPoints[GraphPoints.IndexOf(point) - 1];
                                var zonePoints = CreateZonePoints(pointBefore ?? point, point);

                                if (temperature > temperature1)
                                    border.MoveTo(zonePoints[0].XValue * WidthForEachValue + PaddingWidth, zonePoints[0].YValue * HeightForEachValue + HeightOffset - CCLBandValue * HeightForEachValue);
                                else
                                    border.MoveTo(zonePoints[0].XValue * WidthForEachValue + PaddingWidth, zonePoints[0].YValue * HeightForEachValue + HeightOffset + CCLBandValue * HeightForEachValue);
                                foreach (var pnt in zonePoints)
                                {
                                    if (temperature > temperature1)
                                        border2.LineTo(pnt.XValue * WidthForEachValue + PaddingWidth, pnt.YValue * HeightForEachValue + HeightOffset - CCLBandValue * HeightForEachValue);
                                    else
                                        border2.LineTo(pnt.XValue * WidthForEachValue + PaddingWidth, pnt.YValue * HeightForEachValue + HeightOffset + CCLBandValue * HeightForEachValue);
                                    border2.LineTo(pnt.XValue * WidthForEachValue + PaddingWidth, pnt.RefYValue * HeightForEachValue + HeightOffset);
                                    border2.Close();                                    
                                }
                            }

                            canvas.DrawPath(border2, fillPaint2);
                        }
                        else
                        {
                            // Below the band, the next alarm starts a new border2 subpath.
                            IsFirstEntry = true;
                        }
                    }

                }
            }
            webLines.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            webLines.StrokeWidth = 5;
            webLines.Color = Util.GetColor("DefaultTextColor").ToSKColor();

            // The configured AEP and ASP values are drawn as dashed lines with their mA labels at
            // the right. Example: AEPValue 100 with AEPHighLimit 150 and 2 pixels per unit gives y
            // = 150.
            if (!CurrentOff)
            {
                valuesPaint.TextSize = 17;
                float aEPLowLimitValue = (AEPHighLimit - AEPValue) * HeightForEachValue + HeightOffset;

                canvas.DrawLine(PaddingWidth, aEPLowLimitValue, info.Width - HeightOffset, aEPLowLimitValue, webLines);
                canvas.DrawText("AEP", 40, aEPLowLimitValue, valuesPaint);
                canvas.DrawText(AEPcurrent, info.Width - HeightOffset, aEPLowLimitValue, valuesPaint);


                float aSPLowLimitValue = (AEPHighLimit - ASPValue) * HeightForEachValue + HeightOffset;


                canvas.DrawLine(PaddingWidth, aSPLowLimitValue, info.Width - HeightOffset, aSPLowLimitValue, webLines);
                canvas.DrawText("ASP", 40, aSPLowLimitValue, valuesPaint);
                canvas.DrawText(ASPcurrent, info.Width - HeightOffset, aSPLowLimitValue, valuesPaint);
            }
            // The axes are drawn last, so they lie on top of the curves and band.
            SKPath path = new SKPath();
            path.MoveTo(zeroPoint);
            path.LineTo(PaddingWidth, HeightOffset);
            canvas.DrawPath(path, axisPaint);

            SKPath path2 = new SKPath();
            path2.MoveTo(zeroPoint);
            path2.LineTo(info.Width - HeightOffset, HeightofBar);
            canvas.DrawPath(path2, axisPaint);
        }

        /// <summary>
        /// Draws one dashed diagonal from the top-left to the bottom-right corner of its own
        /// canvas, in the text color also used for the dashed reference line.
        /// </summary>
        private void DashedLineSKSurfaceHandler(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            SKPath path = new SKPath();
            path.MoveTo(info.Rect.Left, info.Rect.Top);
            path.LineTo(info.Rect.Right, info.Rect.Bottom);

            SKPaint axisPaint1 = new SKPaint
            {
                PathEffect = SKPathEffect.CreateDash(new float[] { 10, 10 }, 3),
                Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                StrokeWidth = 6,
                Style = SKPaintStyle.Stroke,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true,
            };
            canvas.DrawPath(path, axisPaint1);
        }

        /// <summary>
        /// Interpolates 50 pixel positions from pointOne towards pointTwo. The start is excluded
        /// and the last position equals pointTwo. Example: x from 100 to about 114.17 moves about
        /// 0.283 pixels per step.
        /// </summary>
        private List<SKPoint> CreateMorePoints(LineChartData pointOne, LineChartData pointTwo)
        {
            var more = new List<SKPoint>();

            var temperaturePoint1 = AEPHighLimit - pointOne.YValue;
            var temperaturePoint2 = AEPHighLimit - pointTwo.YValue;
            int levels = 50;

            float xValue = pointOne.XValue * WidthForEachValue + PaddingWidth;
            float xValue2 = pointTwo.XValue * WidthForEachValue + PaddingWidth;
            float yValue = (temperaturePoint1) * HeightForEachValue + HeightOffset;
            float yValue2 = (temperaturePoint2) * HeightForEachValue + HeightOffset;
            float xstep = (xValue2 - xValue) / levels;
            float ystep = (yValue2 - yValue) / levels;
            for (int i = 1; i <= levels; i++)
            {
                xValue += xstep;
                yValue += ystep;
                more.Add(new SKPoint(xValue, yValue));
            }
            return more;
        }

        /// <summary>
        /// Interpolates 20 steps in chart units rather than pixels. YValue and RefYValue of the
        /// returned points hold AEPHighLimit minus the temperature, so callers multiply by
        /// HeightForEachValue without subtracting again. The start point is excluded.
        /// </summary>
        private List<UIComponent.Shared.Models.LineChartData> CreateZonePoints(LineChartData pointOne, LineChartData pointTwo)
        {
            var zonePoints = new List<UIComponent.Shared.Models.LineChartData>();
            float levelsInXAxis = 20;
            float xValue = pointOne.XValue;

            float temperaturePoint1 = AEPHighLimit - pointOne.YValue;
            float temperaturePoint2 = AEPHighLimit - pointTwo.YValue;

            float temperaturePoint1Ref = AEPHighLimit - pointOne.RefYValue;
            float temperaturePoint2Ref = AEPHighLimit - pointTwo.RefYValue;

            float xStep = (pointTwo.XValue - pointOne.XValue) / levelsInXAxis;
            float yStep = (temperaturePoint2 - temperaturePoint1) / levelsInXAxis;
            float yStepRef = (temperaturePoint2Ref - temperaturePoint1Ref) / levelsInXAxis;
            for (int i = 1; i <= levelsInXAxis; i++)
            {
                xValue += xStep;

                temperaturePoint1 += yStep;
                temperaturePoint1Ref += yStepRef;

                zonePoints.Add(new UIComponent.Shared.Models.LineChartData(xValue, temperaturePoint1, temperaturePoint1Ref));
            }
            return zonePoints;
        }

        /// <summary>
        /// Loads edit entries with default values for the current vendor and device ids, for
        /// "TCC231" and the UI culture. It takes the AEP maximum, the ASP minimum and the CCL
        /// range, each unit-converted. Example: 150 and -50 give YMaxVaue 200. On any exception the
        /// message goes to the console and the limits keep their earlier values, 0 on the first
        /// call.
        /// </summary>
        private void GetLimits()
        {
            try

            {
                List<DeviceParameterEditEntryDto> listAEPAndASPLimits = IoddServiceFactory.GetInstance().GetIoddServiceParameters().GetParameterEditEntriesByDeviceWithDefaultValues(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), "TCC231", cmnLocalization.pvrResource.Culture.Name);
                TCCParamClass tCCParam = new TCCParamClass(1);
                AEPHighLimit = (float)BasePageModel.ConvertValueAsPerUnit(listAEPAndASPLimits.Where(a => a.DeviceParameter.Parameter.Equals(tCCParam.AEPTemperature)).FirstOrDefault().MaxValue.Value);
                ASPLowLimit = (float)BasePageModel.ConvertValueAsPerUnit(listAEPAndASPLimits.Where(a => a.DeviceParameter.Parameter.Equals(tCCParam.ASPTemperature)).FirstOrDefault().MinValue.Value);
                CCLHighLimit = (float)BasePageModel.ConvertValueAsPerUnit(listAEPAndASPLimits.Where(a => a.DeviceParameter.Parameter.Equals(tCCParam.CCLValue)).FirstOrDefault().MaxValue.Value);
                CCLLowLimit = (float)BasePageModel.ConvertValueAsPerUnit(listAEPAndASPLimits.Where(a => a.DeviceParameter.Parameter.Equals(tCCParam.CCLValue)).FirstOrDefault().MinValue.Value);
                YMaxVaue = AEPHighLimit + Math.Abs(ASPLowLimit);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
