/*
 * Drives a settings page for recording on a multi adapter. It reads the recording status,
 * duration, sample rate, selected ports, ring-buffer mode and remaining time and space from the
 * adapter, lets the user edit them, and writes them back to start or stop a recording. Every
 * exchange is a request queued with a fixed command id; replies come through a filtered
 * subscription on the shared queue processor, and HandleObserverResponse dispatches them by id,
 * often queuing the next request in a chain. A list of pending ids, guarded by a static lock,
 * tells when the wait cursor can close, and a 10-second timer closes it anyway if replies stop.
 * While recording, a 5-second timer polls status and remaining capacity, and timers and
 * subscriptions live only while the view is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DrateMex.PageModels.Common;
using DrateMex.Classes;
using PlugCommandApi.Constants;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Plugin.CrossLogger;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.BTPlug;
using DrateMex.Resources.Localization;
using DrateMex.Resources.Localization.cmnLocalization;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Plugin.CrossBluetooth;
using System.Timers;
using PlugCommandApi.Classes.Models.IoTCore;
using PlugCommandApi.Queuing;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using DrateMex.Interfaces;
using DrateMex.PageModels;
using DrateMex.Classes.Messages.BackButtonPressedMessages;
using DrateMex.POC_Area.PageModels;
using DrateMex.POC_Area.Pages;
using DrateMex.Services.GenericParameters;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices;
using DrateMex.PageModels.MultiAdapter;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Reflection;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.PageModels.MultiAdapter.Common;
using UIComponent;
using DrateMex.Pages.MultiAdapter;
using Plugin.Connectivity;
using DrateMex.Services;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;

namespace DrateMex.Pages.MultiAdapter.Common
{
    public class MultiAdapterRecordingSettingsPageModel : BaseRecordingSettingsPageModel
    {
        /// <summary>
        /// Base for every command id below, so each id is this offset plus a small number; for
        /// example the plain status read is 999 + 101 = 1100, and the ids run from 1100 to 1116.
        /// All seventeen appear in the filter list built in AddQueueSubscription.
        /// </summary>
        private const int OFFSET = 999;

        // get dat from queue
        const int RECORD_STATUS_GET_COMMAND_ID = OFFSET + 101;
        const int RECORD_DURATION_GET_COMMAND_ID = OFFSET + 102;
        const int RECORD_SAMPLE_RATE_GET_COMMAND_ID = OFFSET + 103;
        const int RECORD_PORTS_GET = OFFSET + 104;

        // Commands
        const int RECORD_START = OFFSET + 105;
        const int RECORD_STOP = OFFSET + 106;

        // set data to queue
        const int RECORD_DURATION_SET_COMMAND_ID = OFFSET + 107;
        const int RECORD_SAMPLE_RATE_SET_COMMAND_ID = OFFSET + 108;
        const int RECORD_PORTS_SET = OFFSET + 109;
        const int RECORD_RING_BUFFER_GET = OFFSET + 110;
        const int RECORD_RING_BUFFER_SET = OFFSET + 111;
        const int RECORD_RESET = OFFSET + 112;
        const int RECORD_REMANING_TIME_COMMAND_ID = OFFSET + 113;
        const int RECORD_REMANING_FLASH_COMMAND_ID = OFFSET + 114;

        /// <summary>
        /// Three ids (the plain status read, this one and the next) go to the same status URL; only
        /// the id tells the reply handler whether the reply belongs to a poll, a start check or a
        /// stop check.
        /// </summary>
        const int RECORD_STATUS_START_RECORDING = OFFSET + 115;
        const int RECORD_STATUS_STOP_RECORDING = OFFSET + 116;
        const int RECORD_TIMESTAMP_SET = OFFSET + 117;

        /// <summary>
        /// Static, so one lock object is shared by every instance of this page model; it guards the
        /// pending command-id list and the stop bookkeeping. Monitor locks re-enter on the same
        /// thread, which lets StatusTimerElapsed call GetRemainingTimeAndSpace while already
        /// holding it.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Fallback window after a batch of requests: if the pending list has not drained within
        /// 10000 ms, the wait popup is hidden anyway.
        /// </summary>
        private readonly double _fetchRecordingParametersDurationInMilliseconds = TimeSpan.FromSeconds(10).TotalMilliseconds;
        private Timer _fetchRecordingParametersTimer;
        /// <summary>
        /// Set true by HandleObserverResponse once every pending id has been answered, and set
        /// false whenever a reply leaves ids outstanding.
        /// </summary>
        private bool _initialDefaultParametersLoaded;

        /// <summary>
        /// Polling period while a recording runs: every 5000 ms the status and the remaining time
        /// and space are requested again.
        /// </summary>
        private readonly double _statusTimerDurationInMilliseconds = TimeSpan.FromSeconds(5).TotalMilliseconds;
        private Timer _statusTimer;

        private bool _isFromGenericDashboard;

        /// <summary>
        /// Set from Init and passed on as text to several pages below; NavigateToParameterization
        /// also uses it to choose the generic parameterization page.
        /// </summary>
        public bool IsFromGenericDashboard
        {
            get => _isFromGenericDashboard;

            set
            {
                if (_isFromGenericDashboard == value)
                {
                    return;
                }

                _isFromGenericDashboard = value;
                RaisePropertyChanged(nameof(IsFromGenericDashboard));
            }
        }

        /// <summary>
        /// The backing field starts as true, so the page reports itself as multi-adapter unless a
        /// caller sets it to false.
        /// </summary>
        public override bool IsFromMultiAdaptor
        {
            get => _isFromMultiAdaptor;

            set
            {
                if (_isFromMultiAdaptor == value)
                {
                    return;
                }

                _isFromMultiAdaptor = value;
                RaisePropertyChanged(nameof(IsFromMultiAdaptor));
            }
        }

        /// <summary>
        /// Set when the user confirms a stop and cleared in DisableStartRecording. While it is set,
        /// a running or init status from a poll does not put the page back into recording state,
        /// and HandleStopRecordingStatus only sends the stop command when it is set.
        /// </summary>
        private bool _isStopRecordingClicked;

        private ObservableCollection<RecordingPortModel> _ports;
        public ObservableCollection<RecordingPortModel> Ports
        {
            get => _ports;
            set
            {
                if (Equals(Ports, value))
                {
                    return;
                }

                _ports = value;
                RaisePropertyChanged("Ports");
            }
        }

        /// <summary>
        /// Failure lines shown to the user; replaced with a new collection when a start or stop
        /// begins, and cleared when settings are read or written.
        /// </summary>
        private ObservableCollection<string> _errors = new ObservableCollection<string>();
        public ObservableCollection<string> Errors
        {
            get => _errors;
            set
            {
                if (Equals(Errors, value))
                {
                    return;
                }

                _errors = value;
                RaisePropertyChanged("Errors");
            }
        }


        /// <summary>
        /// The _old* fields hold the last value read from the adapter or applied by a successful
        /// start, and the matching dirty properties compare the current selection against them.
        /// </summary>
        private string _oldSelectedSampleRate;
        private string _selectedSampleRate;
        public string SelectedSampleRate
        {
            get => _selectedSampleRate;
            set
            {
                if (string.Equals(_selectedSampleRate, value, StringComparison.Ordinal))
                {
                    return;
                }

                // ChoosenRateIndex is updated from the new key before the dirty flag and the
                // validation are refreshed.
                _selectedSampleRate = value;
                RaisePropertyChanged(nameof(SelectedSampleRate));
                OnSampleRateSelected(SelectedSampleRate);
                RaisePropertyChanged(nameof(IsSelectedSampleRateDirty));
                ValidateRateValue(this);
            }
        }

        /// <summary>
        /// True when a unit is selected and differs from the cached value. For example, if the
        /// adapter reported "Second" and the user picks "Minute", this is true; picking "Second"
        /// again makes it false. Before any cache is set the old value is null, so any non-empty
        /// selection counts as dirty.
        /// </summary>
        public bool IsSelectedSampleRateDirty
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedSampleRate) && !SelectedSampleRate.Equals(_oldSelectedSampleRate);
            }
        }


        /// <summary>
        /// Maps the picker key to the index used by GetSampleRateValue and SetTheUnitSelection:
        /// Millisecond 0, Second 1, Minute 2. Any other key leaves ChoosenRateIndex unchanged.
        /// </summary>
        private void OnSampleRateSelected(string selectedSampleRate)
        {
            switch (selectedSampleRate)
            {
                case "Millisecond":
                    ChoosenRateIndex = 0;
                    break;
                case "Second":
                    ChoosenRateIndex = 1;
                    break;
                case "Minute":
                    ChoosenRateIndex = 2;
                    break;
            }
        }

        private string _oldSelectedTimeRate;
        private string _selectedTimeRate;

        public string SelectedTimeRate
        {
            get => _selectedTimeRate;
            set
            {
                if (string.Equals(_selectedTimeRate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedTimeRate = value;
                RaisePropertyChanged(nameof(SelectedTimeRate));
                OnTimeRateSelected(SelectedTimeRate);
                RaisePropertyChanged(nameof(IsSelectedTimeRateDirty));
                ValidateTimeValue(this);
            }
        }

        public bool IsSelectedTimeRateDirty
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedTimeRate) && !SelectedTimeRate.Equals(_oldSelectedTimeRate);
            }
        }


        /// <summary>
        /// Maps the duration key to ChoosenTimeIndex: Minute 0, Hour 1, Day 2. Minute is index 0
        /// here but index 2 for the sample rate. Unknown keys leave the index unchanged.
        /// </summary>
        private void OnTimeRateSelected(string selectedTimeRate)
        {
            switch (selectedTimeRate)
            {
                case "Minute":
                    ChoosenTimeIndex = 0;
                    break;
                case "Hour":
                    ChoosenTimeIndex = 1;
                    break;
                case "Day":
                    ChoosenTimeIndex = 2;
                    break;
            }
        }

        /// <summary>
        /// Holds the circular-buffer option key; only "overWriteData" turns on the ring buffer in
        /// GetSelectedRingBuffer.
        /// </summary>
        private string _oldSelectedMemoryRate;
        private string _selectedMemoryRate;

        public string SelectedMemoryRate
        {
            get => _selectedMemoryRate;
            set
            {
                if (string.Equals(_selectedMemoryRate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedMemoryRate = value;
                RaisePropertyChanged(nameof(SelectedMemoryRate));
                RaisePropertyChanged(nameof(IsSelectedMemoryRateDirty));
            }
        }

        public bool IsSelectedMemoryRateDirty
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedMemoryRate) && !SelectedMemoryRate.Equals(_oldSelectedMemoryRate);
            }
        }

        private bool _isFromMultiAdaptor = true;
        IDisposable _commandSubscription;

        /// <summary>
        /// Subscribes to queue replies before InitUi queues its reads, so the replies to those
        /// reads reach the handler. Assigning null to NotifyPortChangeEvent drops every handler
        /// already attached to the shared service, which leaves this page's handler as the only
        /// one.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            AddQueueSubscription();

            InitUi();

            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            IoTPortEventService.Instance.NotifyPortChangeEvent = null;
            IoTPortEventService.Instance.NotifyPortChangeEvent += NotifyPortChangeEvent;

            base.ViewIsAppearing(sender, e);
            HamburgerSlideMenu.SetSelectedMenu(pvrResource.DlgPlugRecordingTitle);
        }

        /// <summary>
        /// Undoes what ViewIsAppearing set up (event handlers, the queue subscription and both
        /// timers), so no reply or tick updates this page while it is hidden.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            IoTPortEventService.Instance.NotifyPortChangeEvent -= NotifyPortChangeEvent;
            IoTPortEventService.Instance.NotifyPortChangeEvent = null;
            RemoveQueueSubscription();
            DeactivateTimer();
            DeactivateStatusTimer();

        }

        /// <summary>
        /// When initData is a string, it is compared case-insensitively with "true", so the "True"
        /// produced by bool.ToString in the navigation calls below also matches. The three pickers
        /// start on their first items, and First() throws if a picker list is empty. Button
        /// commands are created last.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData is string)
            {
                IsFromGenericDashboard = ((string)initData).Equals("true", StringComparison.InvariantCultureIgnoreCase);
            }

            SelectedTimeRate = Util.GetRecordingSettingsSampleTimePickerItems().First()?.Key;
            SelectedSampleRate = Util.GetRecordingSettingsSampleRatePickerItems().First()?.Key;
            SelectedMemoryRate = Util.GetRecordingSettingsCircularBufferOptions().First()?.Key;

            InitializeButtonCommands();
        }

        public async void NavigateToManagePasswordPage()
        {
            await CoreMethods.PushPageModel<MultiAdapterManagePasswordPageModel>(true);
        }

        /// <summary>
        /// Any Bluetooth disconnection while the page is shown opens the disconnection popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Reacts only once the port-change popup has closed. It requests fresh master details and
        /// shows the wait cursor; MasterDetailsUpdated then rebuilds the page.
        /// </summary>
        private void NotifyPortChangeEvent(PortEventType portEventType, int portNo, bool isPopupClosed)
        {
            if (isPopupClosed)
            {
                Device.BeginInvokeOnMainThread(async () =>
                   {
                       IoTMasterService.Instance.GetIoLinkMasterDetail(MasterDetailsUpdated);
                       await ShowWaitCursor();

                   });
            }
        }

        /// <summary>
        /// Callback of GetIoLinkMasterDetail. When master details are present, it hides the wait
        /// popup and calls InitUi, which rebuilds Ports from the current connected devices and
        /// re-reads all settings. With null details the wait cursor stays up until something else
        /// hides it.
        /// </summary>
        private void MasterDetailsUpdated(MasterDetailResult obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (obj?.MasterDetail != null)
                {
                    await HideWaitPopup();
                    InitUi();
                }
            });
        }

        /// <summary>
        /// Taken while entries are added to Ports in SetupThePortsForSelection.
        /// </summary>
        private static readonly object _portsLock = new object();

        /// <summary>
        /// Puts the page into recording state: it starts the 5-second status poll (which does
        /// nothing if the poll already runs), disables the start button and every port, and clears
        /// the stop flag. It is called both after a successful start and whenever a poll reports
        /// running or init.
        /// </summary>
        private async void DisableStartRecording()
        {
            ActivateStatusTimer();
            Device.BeginInvokeOnMainThread(() =>
            {
                IsStartRecordingEnabled = false;

                if (Ports != null)
                {
                    Ports.ForEach(x =>
                    {
                        x.IsEnabled = false;
                    });
                }

                _isStopRecordingClicked = false;
            });
        }

        /// <summary>
        /// Leaves recording state: it stops polling, enables start, and re-enables only ports
        /// marked connected, so unconnected ports stay disabled.
        /// </summary>
        private async void EnableStartRecording()
        {
            DeactivateStatusTimer();
            Device.BeginInvokeOnMainThread(() =>
            {
                IsStartRecordingEnabled = true;
                foreach (RecordingPortModel item in Ports)
                {
                    if (item.IsPortConnected)
                    {
                        item.IsEnabled = true;
                    }
                }
            });
        }

        /// <summary>
        /// Broadcasts the new recording state: true after a successful start, false after a
        /// successful stop.
        /// </summary>
        private void SendRecordingStatusChangedMessage(bool recodingStatus)
        {
            // Send Message for BackPress
            MessagingCenter.Send(new RecordingStatusBackPressedMessage()
            {
                IsRecordingStarted = recodingStatus
            }, "RecordingStatusReceivedMessage");
        }

        /// <summary>
        /// Binds the UI commands; called from Init.
        /// </summary>
        private void InitializeButtonCommands()
        {
            StartPlugRecordingCommand = new Command<object>(StartPlugRecording);
            StopPlugRecordingCommand = new Command(StopPlugRecording);
            SelectItem = new Command(SaveFullMemoryPreference);
            ValidateRateValueCommand = new Command(ValidateRateValue);
            ValidateTimeValueCommand = new Command(ValidateTimeValue);
        }

        /// <summary>
        /// First step of stopping. Taps repeated within the bounce window are ignored, then the
        /// user is asked for confirmation. The stop chain itself starts in
        /// FactoryResetConfirmationPopupClosed when the user accepts.
        /// </summary>
        private async void StopPlugRecording(object data)
        {
            try
            {
                if (DisableMultiClick())
                {
                    return;
                }

                var dialog = new zennetraDialogObject
                {
                    Caption = pvrResource.CmnStopRecordingWarning,
                    IsCancelAvailable = true,
                    PosButtonText = pvrResource.CmnDlgYes,
                    NegButtonText = pvrResource.CmnDlgNo,
                };

                dialog.PopupPageClosed += FactoryResetConfirmationPopupClosed;
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialog));
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Handles the closing of the stop confirmation. The handler is detached first, so a later
        /// close of the same dialog object does not call it again. On yes, it stops the status poll
        /// and requests the current status with the stop-check id; HandleStopRecordingStatus sends
        /// the stop command only if the adapter reports running.
        /// </summary>
        private async void FactoryResetConfirmationPopupClosed(object sender, EventArgs e)
        {
            var dialog = sender as zennetraDialogObject;
            dialog.PopupPageClosed -= FactoryResetConfirmationPopupClosed;
            if (!dialog.PosResult)
            {
                return;
            }

            Errors = new ObservableCollection<string>();
            await ShowWaitCursor();

            //stop
            lock (_lock)
            {
                // Done under _lock, which StatusTimerElapsed also takes, so a poll tick cannot
                // queue a status read between stopping the timer and setting the stop flag.
                DeactivateStatusTimer();

                // Write command - get status
                CommandIdsToListen.Add(QueueCommand(RECORD_STATUS_STOP_RECORDING, "RecordStatusGet", "/multi_adapter/record/status/getdata"));

                _isStopRecordingClicked = true;
            }
        }

        /// <summary>
        /// Start chain, step 1. It checks the rate and time inputs and that at least one port is
        /// selected, then queues a status read with the start-check id. The chain continues in
        /// HandleStartRecordingStatus (reset if idle), then in the replies to RECORD_RESET (write
        /// settings), RECORD_PORTS_SET (send start) and RECORD_START (enter recording state).
        /// </summary>
        private async void StartPlugRecording(object data)
        {
            Errors = new ObservableCollection<string>();

            // When both inputs are invalid, one dialog shows both messages on separate lines
            // instead of two dialogs.
            if (RateValueError && TimeValueError)
            {
                ShowErrorDialog($"{pvrResource.DlgEnterValidRateValue}\n{pvrResource.DlgEnterValidTimeValue}");
                return;
            }

            if (RateValueError)
            {
                ShowErrorDialog($"{pvrResource.DlgEnterValidRateValue}");
                return;
            }

            if (TimeValueError)
            {
                ShowErrorDialog($"{pvrResource.DlgEnterValidTimeValue}");
                return;
            }

            // An empty string means no port is selected; only this case also records the message
            // in Errors.
            var ports = GetSelectedPorts();
            if (string.IsNullOrEmpty(ports))
            {
                ShowErrorDialog($"{pvrResource.ErrorSelectPort}");
                Errors.Add(pvrResource.ErrorSelectPort);
                return;
            }


            await ShowWaitCursor();
            GetRecordingStatusFromAdapter();
        }


        /// <summary>
        /// Both methods wrap the base GetSamplesTime helper, passing the chosen unit index, the
        /// numeric value and different flag combinations. The results are written as the duration
        /// and sample-rate values in QueueSetRecordingSettingsCommands.
        /// </summary>
        private String GetSampleTimeValue()
        {
            return GetSamplesTime(ChoosenTimeIndex, SampleTimeValueAsNumeric, true, true, false);
        }

        private String GetSampleRateValue()
        {
            return GetSamplesTime(ChoosenRateIndex, SampleRateValueAsNumeric, false, true, true);
        }

        /// <summary>
        /// True only for the "overWriteData" key; null or any other key, such as "stopRecording",
        /// gives false.
        /// </summary>
        private bool GetSelectedRingBuffer()
        {
            return SelectedMemoryRate != null && SelectedMemoryRate.Equals("overWriteData") ? true : false;
        }

        /// <summary>
        /// Joins the Ids of selected ports with commas, in list order. For example, ports with Ids
        /// 1 and 3 selected give "1,3", and nothing selected gives "". SetSelectionOfPorts parses
        /// the same format back.
        /// </summary>
        private string GetSelectedPorts()
        {
            String creatingSlectedPorts = "";

            for (int i = 0; i < Ports.Count; i++)
            {
                if (Ports[i].IsSelected == true)
                {
                    if (creatingSlectedPorts.Length == 0)
                    {
                        creatingSlectedPorts += Ports[i].Id;
                    }
                    else
                    {
                        creatingSlectedPorts = creatingSlectedPorts + ',' + Ports[i].Id;
                    }
                }
            }

            return creatingSlectedPorts;
        }

        /// <summary>
        /// Replaces any existing fetch timer, so each new batch of requests gets a full 10 s before
        /// the fallback fires.
        /// </summary>
        private void ActivateTimer()
        {
            DeactivateTimer();
            _fetchRecordingParametersTimer = new Timer(_fetchRecordingParametersDurationInMilliseconds);
            _fetchRecordingParametersTimer.Elapsed += FetchRecordingParametersTimerElapsed;
            _fetchRecordingParametersTimer.Enabled = true;
        }

        private void DeactivateTimer()
        {
            try
            {
                if (_fetchRecordingParametersTimer != null)
                {
                    _fetchRecordingParametersTimer.Enabled = false;
                    _fetchRecordingParametersTimer.Elapsed -= FetchRecordingParametersTimerElapsed;
                    _fetchRecordingParametersTimer = null;
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Warn(e.Message);
            }
        }

        /// <summary>
        /// Unlike ActivateTimer, this keeps an existing status timer, so the repeated calls made
        /// for each running status do not reset the 5 s period.
        /// </summary>
        private void ActivateStatusTimer()
        {
            if (_statusTimer == null)
            {
                _statusTimer = new Timer(_statusTimerDurationInMilliseconds);
                _statusTimer.Elapsed += StatusTimerElapsed;
                _statusTimer.Enabled = true;
            }
        }

        private void DeactivateStatusTimer()
        {
            try
            {
                if (_statusTimer != null)
                {
                    _statusTimer.Enabled = false;
                    _statusTimer.Elapsed -= StatusTimerElapsed;
                    _statusTimer = null;
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Warn(e.Message);
            }
        }
        /// <summary>
        /// Fallback when a batch does not finish. If some pending ids are still unanswered when the
        /// timer fires, the wait popup is hidden and the timer stopped, but those ids stay in the
        /// list. If loading already finished, the tick does nothing.
        /// </summary>
        private async void FetchRecordingParametersTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!_initialDefaultParametersLoaded)
            {
                await HideWaitPopup();
                DeactivateTimer();
            }
        }

        /// <summary>
        /// Each poll queues a plain status read plus reads of remaining time and space, adding
        /// three ids to the pending list.
        /// </summary>
        private void StatusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                CommandIdsToListen.Add(QueueCommand(RECORD_STATUS_GET_COMMAND_ID, "RecordStatusGet", "/multi_adapter/record/status/getdata"));
                GetRemainingTimeAndSpace();
            }
        }

        /// <summary>
        /// Rebuilds the port list before the reads are queued, because the RECORD_PORTS_GET reply
        /// is applied by matching Ids in Ports.
        /// </summary>
        private async void InitUi()
        {
            // get the connected devices list and set it to the UI
            SetupThePortsForSelection();

            await ShowWaitCursor();
            QueueGetRecordSettingsCommands();
        }

        /// <summary>
        /// Queues seven reads: status, duration, sample rate, ports, ring buffer, remaining time
        /// and remaining space. Each reply removes one id, and the wait cursor shown by InitUi
        /// closes when the list is empty or after the 10 s fallback.
        /// </summary>
        private void QueueGetRecordSettingsCommands()
        {
            Errors.Clear();

            // Write command - get status
            CommandIdsToListen.Add(QueueCommand(RECORD_STATUS_GET_COMMAND_ID, "RecordStatusGet", "/multi_adapter/record/status/getdata"));

            // write command - get Duration
            CommandIdsToListen.Add(QueueCommand(RECORD_DURATION_GET_COMMAND_ID, "RecordDurationGet", "/multi_adapter/record/duration/getdata"));

            // write command - get SampleRate
            CommandIdsToListen.Add(QueueCommand(RECORD_SAMPLE_RATE_GET_COMMAND_ID, "RecordSampleRateGet", "/multi_adapter/record/sample_rate/getdata"));

            // write command - get Ports
            CommandIdsToListen.Add(QueueCommand(RECORD_PORTS_GET, "RecordPortGet", "/multi_adapter/record/ports/getdata"));

            // write command - get Circular Buffer
            CommandIdsToListen.Add(QueueCommand(RECORD_RING_BUFFER_GET, "RecordCircularBufferGet", "/multi_adapter/record/circular_buffer/getdata"));

            GetRemainingTimeAndSpace();

            // activate the 10 sec timer 
            ActivateTimer();
        }

        /// <summary>
        /// Uses the field directly rather than the property; both refer to the same list.
        /// </summary>
        private void GetRemainingTimeAndSpace()
        {
            lock (_lock)
            {
                //write command - get Remaning time
                _commandIdsToListen.Add(QueueCommand(RECORD_REMANING_TIME_COMMAND_ID, "RecordRemaningTime", "/multi_adapter/record/remaining_time/getdata"));

                //write command - get Remaning space
                _commandIdsToListen.Add(QueueCommand(RECORD_REMANING_FLASH_COMMAND_ID, "RecordRemaningFlash", "/multi_adapter/record/remaining_space/getdata"));
            }
        }

        /// <summary>
        /// Uses the start-check id, so the reply goes to HandleStartRecordingStatus instead of the
        /// plain status handler.
        /// </summary>
        private void GetRecordingStatusFromAdapter()
        {
            //write command - get the record status
            CommandIdsToListen.Add(QueueCommand(RECORD_STATUS_START_RECORDING, "RecordStatusGet", "/multi_adapter/record/status/getdata"));
        }

        /// <summary>
        /// Writes the settings after a successful reset. RECORD_PORTS_SET is queued last, and only
        /// its 200 reply triggers the start command; replies to the other writes only add errors.
        /// Errors is cleared on the main thread because this runs from the reply handler's
        /// background thread.
        /// </summary>
        private void QueueSetRecordingSettingsCommands()
        {
            Device.BeginInvokeOnMainThread(() => Errors.Clear());

            // write command - set Duration
            CommandIdsToListen.Add(QueueCommand(RECORD_DURATION_SET_COMMAND_ID, "RecordDurationSet", "/multi_adapter/record/duration/setdata", GetSampleTimeValue()));

            // write commands - set SampleRate
            CommandIdsToListen.Add(QueueCommand(RECORD_SAMPLE_RATE_SET_COMMAND_ID, "RecordSampleRateSet", "/multi_adapter/record/sample_rate/setdata", GetSampleRateValue()));

            // write commands - set Ring Bufer
            CommandIdsToListen.Add(QueueCommand(RECORD_RING_BUFFER_SET, "RecordCircularBufferSet", "/multi_adapter/record/circular_buffer/setdata", GetSelectedRingBuffer()));

            // write commands - set timestamp
            CommandIdsToListen.Add(QueueCommand(RECORD_TIMESTAMP_SET, "RecordTimeSet", "/multi_adapter/record/time/setdata", GetCurrentTimeStamp()));

            // write commands - set Ports status
            CommandIdsToListen.Add(QueueCommand(RECORD_PORTS_SET, "RecordPortSet", "/multi_adapter/record/ports/setdata", GetSelectedPorts()));


            // reactivate the 10 sec timer
            ActivateTimer();
        }

        /// <summary>
        /// Local time as year.month.day hour.minute.second, using a 24-hour clock and dots as
        /// separators within the date and the time.
        /// </summary>
        private String GetCurrentTimeStamp()
        {
            return DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss");
        }

        /// <summary>
        /// Rebuilds Ports from the connected master's devices. Each Id is the device's 1-based
        /// position in the list found by IndexOf, not its PortNo, and GetSelectedPorts sends these
        /// Ids. Devices with a non-empty DeviceId other than the three listed ones become
        /// connected, selectable ports; the rest are listed as not connected. Null entries are
        /// skipped but still count for position, so [A, null, B] yields Ids 1 and 3. With no
        /// connected master, Ports stays empty.
        /// </summary>
        private void SetupThePortsForSelection()
        {
            List<IoLinkDevice> connectedDevices = IoTMasterService.Instance.ConnectedMaster?.ConnectedDevices;
            Ports = new ObservableCollection<RecordingPortModel>();

            if (connectedDevices != null)
            {
                connectedDevices.ForEach(device =>
                {
                    if (device != null)
                    {
                        if (!string.IsNullOrEmpty(device.DeviceId) && !device.DeviceId.Equals("1317") && !device.DeviceId.Equals("1243") && !device.DeviceId.Equals("1313"))
                        {
                            lock (_portsLock)
                            {
                                Ports.Add(new RecordingPortModel()
                                {
                                    Id = (connectedDevices.IndexOf(device) + 1).ToString(),
                                    IsSelected = false,
                                    Name = $"{pvrResource.TxtPort} {Convert.ToString(device.PortNo)}: {device.ArticleNumber}",
                                    IsPortConnected = true
                                });
                            }

                        }
                        else
                        {
                            lock (_portsLock)
                            {
                                Ports.Add(new RecordingPortModel()
                                {
                                    Id = (connectedDevices.IndexOf(device) + 1).ToString(),
                                    IsSelected = false,
                                    Name = !string.IsNullOrEmpty(device.ArticleNumber) ? $"{pvrResource.TxtPort} {device.PortNo}: {device.ArticleNumber}" : $"{pvrResource.TxtPort} {(connectedDevices.IndexOf(device) + 1).ToString()}",
                                    IsPortConnected = false
                                });
                            }
                        }
                    }
                });
                RaisePropertyChanged(nameof(Ports));
            }
        }

        /// <summary>
        /// Debounce flag. The first tap sets it, and a one-shot timer clears it after
        /// App.BouncePreventionTime milliseconds; any tap in between is ignored.
        /// </summary>
        bool _lockCommand;
        private bool DisableMultiClick()
        {
            if (_lockCommand)
            {
                return true;
            }
            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        /// <summary>
        /// Returning false stops Device.StartTimer after this single tick.
        /// </summary>
        bool TimerElapsed()
        {
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// Pending command ids. Each request's id from QueueCommand is added, and
        /// HandleObserverResponse removes one occurrence per reply. Duplicates are allowed: a poll
        /// and InitUi both adding the plain status id leave two entries that need two replies. The
        /// getter's lock only covers returning the reference; additions and removals that must not
        /// interleave take _lock around them.
        /// </summary>
        List<int> _commandIdsToListen = new List<int>();
        List<int> CommandIdsToListen
        {
            get
            {
                lock (_lock)
                {
                    return _commandIdsToListen;
                }
            }

            set
            {
                if (Equals(CommandIdsToListen, value))
                {
                    return;
                }

                lock (_lock)
                {
                    _commandIdsToListen = value;
                }
                RaisePropertyChanged(nameof(CommandIdsToListen));
            }
        }

        /// <summary>
        /// Subscribes only once while a subscription exists. It listens to the shared queue
        /// processor's response event, keeps only replies whose id is one of this class's seventeen
        /// ids, and hands each reply to HandleObserverResponse on a new thread. The error and
        /// completion callbacks do nothing, and failures during setup are only logged.
        /// </summary>
        private void AddQueueSubscription()
        {
            try
            {
                if (_commandSubscription == null)
                {
                    var commandObserver = Observer.Create<IoTCommandResponseEventArgs>(result =>
                    {
                        HandleObserverResponse(result);
                    },
                    onerror =>
                    {
                        return;
                    },
                    () =>
                    {
                    });
                    List<int> listOfCommands = new List<int>
                    {
                        RECORD_STATUS_GET_COMMAND_ID,
                        RECORD_REMANING_TIME_COMMAND_ID,
                        RECORD_REMANING_FLASH_COMMAND_ID,
                        RECORD_DURATION_GET_COMMAND_ID,
                        RECORD_SAMPLE_RATE_GET_COMMAND_ID,
                        RECORD_PORTS_GET,
                        RECORD_START,
                        RECORD_STOP,
                        RECORD_DURATION_SET_COMMAND_ID,
                        RECORD_SAMPLE_RATE_SET_COMMAND_ID,
                        RECORD_PORTS_SET,
                        RECORD_RING_BUFFER_GET,
                        RECORD_RING_BUFFER_SET,
                        RECORD_RESET,
                        RECORD_STATUS_START_RECORDING,
                        RECORD_STATUS_STOP_RECORDING,
                        RECORD_TIMESTAMP_SET
                    };

                    _commandSubscription = Observable.FromEventPattern
                    <EventHandler<IoTCommandResponseEventArgs>, IoTCommandResponseEventArgs>
                    (
                        handler => QueueProcessor.Instance.CommandResponseReceived += handler,
                        handler => QueueProcessor.Instance.CommandResponseReceived -= handler
                    )
                    .Where(x => listOfCommands.Contains(x.EventArgs.CommandId))
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(commandObserver);
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Error(e.Message);
            }
        }

        /// <summary>
        /// Disposing the Rx subscription detaches the handler from the queue processor. The field
        /// is cleared so the next AddQueueSubscription creates a fresh subscription.
        /// </summary>
        private void RemoveQueueSubscription()
        {
            if (_commandSubscription != null)
            {
                _commandSubscription.Dispose();
                _commandSubscription = null;
            }
        }

        /// <summary>
        /// Central dispatcher for every reply. It removes the id from the pending list under _lock,
        /// reads the "value" string from the JSON content (null when the content is not a JObject
        /// or lacks it), and routes by id. Read replies update page state, write replies only
        /// report failures, and reset, ports-set, start, stop and status-check replies advance the
        /// start and stop chains.
        /// </summary>
        private async void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {

            var value = string.Empty;

            lock (_lock)
            {
                if (CommandIdsToListen.Count > 0 && CommandIdsToListen.Contains(result.CommandId))
                {
                    // Remove drops only the first occurrence, so one reply matches one queued
                    // request.
                    CommandIdsToListen.Remove(result.CommandId);
                }
            }

            value = (result.Content as JObject)?.Value<string>("value");

            switch (result.CommandId)
            {
                // A successful reset is the point where the new settings are written; a failed
                // reset ends the start chain with an error entry.
                case RECORD_RESET:
                    if (result.ResponseCode == 200)
                    {
                        QueueSetRecordingSettingsCommands();
                    }
                    else
                    {
                        CollectErrors("Reset", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    }
                    break;

                case RECORD_STATUS_GET_COMMAND_ID:
                    //Get the recording status - running/finished/init/error/ then we have to handle the recording button status
                    HandleRecordingStatus(value);
                    break;

                case RECORD_REMANING_TIME_COMMAND_ID:
                    HandleRecordingRemaningTime(value);
                    break;

                case RECORD_REMANING_FLASH_COMMAND_ID:
                    HandleRecordingRemaningFlash(value);
                    break;

                case RECORD_DURATION_GET_COMMAND_ID:
                    SetDurationParameter(value);
                    break;

                case RECORD_SAMPLE_RATE_GET_COMMAND_ID:
                    SetSampleRateParameter(value);
                    break;

                case RECORD_PORTS_GET:
                    SetSelectionOfPorts(value);
                    break;

                case RECORD_DURATION_SET_COMMAND_ID:
                    CollectErrors("Time", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    break;

                case RECORD_SAMPLE_RATE_SET_COMMAND_ID:
                    CollectErrors("Sample rate", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    break;

                // The start command is sent only when the port write succeeded. The other writes
                // were queued before it, and their failures are reported separately.
                case RECORD_PORTS_SET:
                    if (result.ResponseCode == 200)
                    {
                        CommandIdsToListen.Add(QueueCommand(RECORD_START, "RecordStart", "/multi_adapter/record/status/start"));
                    }
                    else
                    {
                        CollectErrors("Ports", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    }
                    break;

                case RECORD_RING_BUFFER_GET:
                    SetSelectionOfRingBuffer(value);
                    break;

                case RECORD_RING_BUFFER_SET:
                    CollectErrors("Ring buffer", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    break;

                // On success, the chosen units are stored, the current selections become the new
                // clean baseline, the page enters recording state and the started message is sent.
                case RECORD_START:
                    if (result.ResponseCode == 200)
                    {
                        SetTheUnitSelection();
                        SetTheParametersInCache();
                        DisableStartRecording();
                        SendRecordingStatusChangedMessage(true);
                    }
                    else
                    {
                        CollectErrors("Start record", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    }
                    break;

                case RECORD_STOP:
                    if (result.ResponseCode == 200)
                    {
                        EnableStartRecording();
                        SendRecordingStatusChangedMessage(false);
                    }
                    else
                    {
                        CollectErrors("Stop record", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    }
                    break;

                case RECORD_STATUS_START_RECORDING:
                    HandleStartRecordingStatus(value);
                    break;

                case RECORD_STATUS_STOP_RECORDING:
                    HandleStopRecordingStatus(value);
                    break;

                case RECORD_TIMESTAMP_SET:
                    CollectErrors("Timestamp", result.ResponseCode, (result.Content as JObject)?.Value<string>("errormsg"));
                    break;

            }

            // Checked after the dispatch above, which may have queued follow-up commands. For
            // example, a successful RESET adds five write ids, so the wait popup stays up until
            // their replies arrive.
            if (CommandIdsToListen.Count == 0)
            {
                _initialDefaultParametersLoaded = true;
                DeactivateTimer();
                await HideWaitPopup();
            }
            else
            {
                _initialDefaultParametersLoaded = false;
            }
        }

        /// <summary>
        /// Makes the values just used for a successful start the baseline for all five dirty flags,
        /// then raises the flags so bound views re-read them.
        /// </summary>
        private void SetTheParametersInCache()
        {
            _oldSelectedMemoryRate = SelectedMemoryRate;
            _oldSelectedSampleRate = SelectedSampleRate;
            _oldSelectedTimeRate = SelectedTimeRate;
            _oldSampleRateValue = SampleRateValue;
            _oldSampleTimeValue = SampleTimeValue;
            RaisePropertyChanged(nameof(IsSelectedMemoryRateDirty));
            RaisePropertyChanged(nameof(IsSelectedSampleRateDirty));
            RaisePropertyChanged(nameof(IsSelectedTimeRateDirty));
            RaisePropertyChanged(nameof(IsSampleRateDirty));
            RaisePropertyChanged(nameof(IsSampleTimeDirty));

        }

        private async void SetTheUnitSelection()
        {
            // Add the selected Units - samples and sample rates to Application properties to change the plot axis
            await ExtensionMethodHelper.AddValueToApplicationProperties("SampleRateUnitMulti", Util.SampleRateUnits[ChoosenRateIndex]);
            await ExtensionMethodHelper.AddValueToApplicationProperties("SampleTimeUnitMulti", Util.SampleTimeUnits[ChoosenTimeIndex]);
        }

        /// <summary>
        /// Applies a duration read from the adapter: the value and unit become both the current and
        /// the cached value, so nothing is dirty afterwards. A null from the converter leaves the
        /// fields unchanged. Setting SelectedTimeRate also re-runs OnTimeRateSelected, which sets
        /// ChoosenTimeIndex again from the key.
        /// </summary>
        private void SetDurationParameter(String value)
        {
            var sampleTimeParameter = Util.ConvertToSampleTimeParameter(value);
            if (sampleTimeParameter != null)
            {
                SampleTimeValue = sampleTimeParameter.SampleTimeValue.ToString();
                _oldSampleTimeValue = SampleTimeValue;

                ChoosenTimeIndex = (int)sampleTimeParameter.SampleTimeUnit;
                SelectedTimeRate = GetSelectedSampleTime(sampleTimeParameter.SampleTimeUnit);
                _oldSelectedTimeRate = SelectedTimeRate;
                // Raised again because the setter raised it before the cache was updated.
                RaisePropertyChanged(nameof(IsSelectedTimeRateDirty));
            }
        }

        /// <summary>
        /// Returns the picker key for the unit. First throws if the picker list lacks that key, and
        /// any other enum value gives an empty string, which the dirty check treats as no
        /// selection.
        /// </summary>
        private string GetSelectedSampleTime(SampleTimeEnum sampleTime)
        {
            switch (sampleTime)
            {
                case SampleTimeEnum.Day:
                    return Util.GetRecordingSettingsSampleTimePickerItems().First(x => x.Key.Equals("Day")).Key;

                case SampleTimeEnum.Hour:
                    return Util.GetRecordingSettingsSampleTimePickerItems().First(x => x.Key.Equals("Hour")).Key;

                case SampleTimeEnum.Minute:
                    return Util.GetRecordingSettingsSampleTimePickerItems().First(x => x.Key.Equals("Minute")).Key;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Same pattern as SetDurationParameter, for the sample rate: value and unit become both
        /// current and cached, and a null parse result changes nothing.
        /// </summary>
        private void SetSampleRateParameter(String value)
        {
            var sampleTimeParameter = Util.ConvertToSampleRateParameter(value);
            if (sampleTimeParameter != null)
            {
                SampleRateValue = sampleTimeParameter.SampleRateValue.ToString();
                _oldSampleRateValue = SampleRateValue;

                ChoosenRateIndex = (int)sampleTimeParameter.SampleRateUnit;
                SelectedSampleRate = GetSelectedSampleRate(sampleTimeParameter.SampleRateUnit);
                _oldSelectedSampleRate = SelectedSampleRate;
                RaisePropertyChanged(nameof(IsSelectedSampleRateDirty));
            }
        }

        private string GetSelectedSampleRate(SampleRateEnum sampleTime)
        {
            switch (sampleTime)
            {
                case SampleRateEnum.Millisecond:
                    return Util.GetRecordingSettingsSampleRatePickerItems().First(x => x.Key.Equals("Millisecond")).Key;

                case SampleRateEnum.Minute:
                    return Util.GetRecordingSettingsSampleRatePickerItems().First(x => x.Key.Equals("Minute")).Key;

                case SampleRateEnum.Second:
                    return Util.GetRecordingSettingsSampleRatePickerItems().First(x => x.Key.Equals("Second")).Key;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Records only non-200 codes. For example, code 400 for ports adds "Failed to set Ports |
        /// 400 " followed by the error message. The list is changed on the main thread, while the
        /// log entry is written at once.
        /// </summary>
        private void CollectErrors(String parameter, int responseCode, String errorMessage = "")
        {
            if (responseCode != 200)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Errors.Add($"Failed to set {parameter} | {responseCode} {errorMessage}");
                    RaisePropertyChanged("Errors");
                });
                CrossLogger.Current.Error($"Writing parameter failed:: {parameter} | {responseCode} {errorMessage}");
            }
        }

        /// <summary>
        /// Only a case-insensitive "True" selects overwriting; null, "false" or anything else
        /// selects the "stopRecording" option. The result is set as both the current and the cached
        /// value.
        /// </summary>
        private void SetSelectionOfRingBuffer(String value)
        {
            if (value != null && value.Equals("True", StringComparison.InvariantCultureIgnoreCase))
            {
                SelectedMemoryRate = Util.GetRecordingSettingsCircularBufferOptions().Find(x => x.Key.Equals("overWriteData")).Key;
            }
            else
            {
                SelectedMemoryRate = Util.GetRecordingSettingsCircularBufferOptions().Find(x => x.Key.Equals("stopRecording")).Key;
            }

            _oldSelectedMemoryRate = SelectedMemoryRate;
            RaisePropertyChanged(nameof(IsSelectedMemoryRateDirty));
        }

        /// <summary>
        /// Marks the ports listed by the adapter; for example, "1,3" marks entries with Id "1" and
        /// "3". Only connected ports are selected, and they are also enabled when the page is not
        /// recording. Unknown Ids and null or empty input change nothing, and existing selections
        /// are never cleared here.
        /// </summary>
        private void SetSelectionOfPorts(String value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var selectedPorts = value.Split(',');

                foreach (var port in selectedPorts)
                {
                    foreach (var item in Ports)
                    {
                        if (item.Id.Equals(port))
                        {
                            if (IsStartRecordingEnabled && item.IsPortConnected)
                            {
                                item.IsSelected = true;
                                item.IsEnabled = true;
                            }
                            else if (item.IsPortConnected == true)
                            {
                                item.IsSelected = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the initial and periodic status reads. Idle states enable start; active states
        /// disable it unless the user has just confirmed a stop, so a poll cannot undo a stop in
        /// progress. Unknown values are ignored.
        /// </summary>
        private void HandleRecordingStatus(String value)
        {
            switch (value)
            {
                case "stopped":
                case "finished":
                case "error":
                    EnableStartRecording();
                    break;

                case "running":
                case "init":
                    if (!_isStopRecordingClicked)
                    {
                        DisableStartRecording();
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Start chain, step 2. An idle adapter is reset before the settings are written. An
        /// adapter that is running, initialising or in error cannot start, and a dialog is shown.
        /// </summary>
        private async void HandleStartRecordingStatus(String value)
        {
            switch (value)
            {
                case "stopped":
                case "finished":
                    CommandIdsToListen.Add(QueueCommand(RECORD_RESET, "RecordReset", "/multi_adapter/record/status/reset"));
                    break;

                case "error":
                case "running":
                case "init":
                    ShowErrorDialog(pvrResource.TxtFailedToStartRecordingWithReasons);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stop chain, step 2. The stop command is sent only when the adapter is running, the user
        /// confirmed a stop and the page is in recording state. An adapter that is already idle
        /// just returns the page to idle.
        /// </summary>
        private async void HandleStopRecordingStatus(String value)
        {
            switch (value)
            {
                case "stopped":
                case "finished":
                    EnableStartRecording();
                    break;

                case "error":
                    ShowErrorDialog(pvrResource.TxtFailedToStopRecording);
                    break;

                case "init":
                    ShowErrorDialog(pvrResource.TxtFailedToStopRecordingWithReasons);
                    break;

                case "running":
                    if (_isStopRecordingClicked && !IsStartRecordingEnabled)
                    {
                        CommandIdsToListen.Add(QueueCommand(RECORD_STOP, "RecordStop", "/multi_adapter/record/status/stop"));
                    }
                    break;
            }
        }

        /// <summary>
        /// The value is shown as received, including null.
        /// </summary>
        private void HandleRecordingRemaningTime(String value)
        {
            RemainingTime = value;
        }

        /// <summary>
        /// The value is treated as used bytes and converted to MB by dividing by 1048576 (1024 ×
        /// 1024), then measured against a fixed 32 MB. For example, "8388608" gives 8.00 used and
        /// shows "24.00 mb/32.00 mb". double.Parse follows the current culture and throws on
        /// non-numeric text; null shows "NaN".
        /// </summary>
        private void HandleRecordingRemaningFlash(String value)
        {
            if (value != null)
            {
                int default_min_flash = 32;
                var val = double.Parse(value) / 1048576;
                var remaning_flash = default_min_flash - val;

                RemainingSpace = remaning_flash.ToString("0.00");
                RemainingSpace += " mb";
                RemainingSpace += "/";
                RemainingSpace += default_min_flash.ToString("0.00");
                RemainingSpace += " mb";
            }
            else
            {
                RemainingSpace = "NaN";
            }
        }

        /// <summary>
        /// Builds and sends one request and returns its command id, which callers add to the
        /// pending list. A non-empty url addresses the request directly; otherwise an IO-Link read
        /// of index and subIndex on App.SelectedPortNumber is built, though every call here passes
        /// a url. Non-null data is wrapped in an object with a single value property, so the ports
        /// string "1,3" becomes { value = "1,3" }. The returned id is the one passed in.
        /// </summary>
        private int QueueCommand(int commandId, string commandName, string url = "", object data = null, int index = 0, int subIndex = 0)
        {
            var cmd = new IoTCoreRequest();

            if (!string.IsNullOrEmpty(url))
            {
                cmd.Url = url;
            }
            else
            {
                cmd = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);
            }

            cmd.CommandId = commandId;
            cmd.CommandName = commandName;
            if (data != null)
            {
                cmd.Data = new { value = data };
            }
            cmd.SendCommand(false);

            return cmd.CommandId;
        }

        public async void NavigateToAdaptorInfoPage()
        {
            await CoreMethods.PushPageModel<MultiAdapterInfoPageModel>(true);
        }

        public void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        /// <summary>
        /// Removes any existing data page from navigation before pushing a new one, and passes the
        /// dashboard flag as "True" or "False".
        /// </summary>
        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(IsFromGenericDashboard.ToString());
        }

        public async void NavigateToAdapterUpdate()
        {
            await CoreMethods.PushPageModel<MultiAdapterUpdatePageModel>(true);
        }

        /// <summary>
        /// Exceptions from NavigateToParameterization are written to the console only if thrown
        /// before its first await, since that method is async void.
        /// </summary>
        public void OnParameterizationSelected()
        {
            try
            {
                NavigateToParameterization();
            }
            catch (System.Exception ex)
            {
               System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removes any existing simulation page, then pushes a new one with this page model itself
        /// as init data.
        /// </summary>
        public async void OnSimulationSelected()
        {
            CoreMethods.RemoveFromNavigation<SimulationJSONUIPageModel>();
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(this);
        }

        public void OnCockPitScreenSelected()
        {
            NavigateToSpecificPage(CurrentPage, 3);
        }

        public async void OnDeviceInfoClicked()
        {
           CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>();
           await CoreMethods.PushPageModel<DeviceInfoPageModel>(IsFromGenericDashboard.ToString());
        }

        public async void OnDisconnectClicked()
        {
            var dialog = new zennetraDialogObject
            {
                Title = pvrResource.DlgDisconnectTitle,
                Caption = pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = pvrResource.DlgDisconnectButton,
                NegButtonText = pvrResource.CmnDlgCancel,
            };

            dialog.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialog)).ConfigureAwait(true);
        }

        /// <summary>
        /// Detaches itself first, then navigates only when the user confirmed.
        /// </summary>
        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            ((zennetraDialogObject)sender).PopupPageClosed -= DisconnectPopupPageClosed;
            if (!((zennetraDialogObject)sender).PosResult)
            {
                return;
            }

            NavigateToSpecificPage(CurrentPage, 1);
        }

        /// <summary>
        /// Chooses the parameterization page. Devices that support the template architecture always
        /// get the JSON UI page. Otherwise, outside the generic dashboard only the MVQ and TCC
        /// device ids lead to a page, compared as decimal strings, and any other id does nothing.
        /// From the generic dashboard the generic page is used. Each branch first removes existing
        /// instances of its target pages from the stack.
        /// </summary>
        private async void NavigateToParameterization()
        {
            if (Util.DoesSupportTemplateArchitecture(ProcessValueParser.DeviceIDInDecimal))
            {
                ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationJSONUIPageModel>(Application.Current.MainPage.Navigation);
                await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
                return;
            }

            if (!IsFromGenericDashboard)
            {
                if (ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.MVQ_DEVICE_ID.ToString()))
                {
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationCarouselPageModel>(Application.Current.MainPage.Navigation);
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationPageModel>(Application.Current.MainPage.Navigation);
                    await CoreMethods.PushPageModel<ParameterizationPageModel>(true);
                }
                else if (ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.TCC_DEVICE_ID.ToString()))
                {
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationCarouselPageModel>(Application.Current.MainPage.Navigation);
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationPageModel>(Application.Current.MainPage.Navigation);
                    await CoreMethods.PushPageModel<TCCParameterizationPageModel>(true);
                }
            }
            else
            {
                ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<GenericParameterizationPageModel>(Application.Current.MainPage.Navigation);
                await CoreMethods.PushPageModel<GenericParameterizationPageModel>(true);
            }
        }

        public async void NavigateToBLOBTransferPage()
        {
            CoreMethods.RemoveFromNavigation<BLOBTransferPageModel>();
            await CoreMethods.PushPageModel<BLOBTransferPageModel>(this.IsFromGenericDashboard.ToString());
        }
    }
}
