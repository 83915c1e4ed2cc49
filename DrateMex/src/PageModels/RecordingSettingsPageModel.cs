/*
 * Drives a screen for configuring and controlling recording on a Bluetooth plug, talking to the
 * device through the PlugCommandApi singleton. When the view appears it subscribes to
 * disconnection and messaging events, reads the current recording state and parameters, and starts
 * a five-second poll that keeps the start and stop buttons in step with the device. The user's
 * sample-rate and sample-time entries are turned into one hex command string that starts
 * recording, while a single zero byte stops it. Both go through
 * CommandResponse_CommandResponseReceived, which either refreshes the displayed parameters or
 * flips the button states. Side-menu commands close the drawer and push other page models, and the
 * disappearing handler undoes the subscriptions and disposes the timer.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Helpers;
using DrateMex.Interfaces;
using DrateMex.Models;
using DrateMex.PageModels.Common;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using Newtonsoft.Json;
using Plugin.CrossBluetooth;
using PlugCommandApi;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

using IRightSideMasterDetailPage = DrateMex.Pages.IRightSideMasterDetailPage;
using EventContentType = PlugCommandApi.Enums.EventContentType;
using PlugType = Plugin.CrossBluetooth.PlugType;

namespace DrateMex.PageModels
{
    public class RecordingSettingsPageModel : BaseRecordingSettingsPageModel, ISenderPage
    {
        /// <summary>
        /// Interval of the polling timer created in ActivateTimerToFetchRecordingParameters: five
        /// seconds, held as 5000 milliseconds because System.Timers.Timer takes a millisecond
        /// interval.
        /// </summary>
        private readonly double _fetchRecordingParametersDurationInMilliseconds = TimeSpan.FromSeconds(5).TotalMilliseconds;
        /// <summary>
        /// Set while the Bluetooth-disconnected popup is on screen, so repeated disconnection
        /// messages do not stack more popups; cleared when that popup closes.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        /// <summary>
        /// Set by StartPlugRecording and cleared by the stop path. On a Success response it decides
        /// whether the buttons switch to the recording state.
        /// </summary>
        private bool _isStartRecordingClicked;
        private bool _isStopRecordingClicked;
        /// <summary>
        /// Keeps ShowMessage from pushing a second sensor-disconnected popup until
        /// SensorDisconnectedPopupPageClosed clears it.
        /// </summary>
        private bool _sensorDisconnectedPopupShown;
        /// <summary>
        /// True while GetStartStopRecordingForLatestState is querying the device, so
        /// CheckDeviceSensorStatus skips sending its own command in that window.
        /// </summary>
        private bool _statusFetchRecording;
        private zennetraPopupWaitPage _wait;
        /// <summary>
        /// Last state read from the device by either read of the start/stop parameter. ValidateUi
        /// maps it onto the start and stop button states.
        /// </summary>
        private PlugRecordingParametersEnum _currentPlugRecordingState;


        #region Auto start recording 

        private Timer _fetchRecordingParametersTimer;
        /// <summary>
        /// Stays false until ViewIsAppearing has finished its first load, so timer ticks that
        /// arrive earlier do not poll the device.
        /// </summary>
        private bool _initialDefaultParametersLoaded;
        /// <summary>
        /// Works as a one-shot latch: once it is true, CheckDeviceSensorStatus no longer shows its
        /// message. The device-disconnected handler also sets it.
        /// </summary>
        private bool _isSensorConnected;
        private IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        public IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return _iRightSideMasterDetailPage; }
            set
            {
                // Skipping unchanged values avoids raising change notifications for no reason.
                if (Equals(_iRightSideMasterDetailPage, value))
                {
                    return;
                }

                _iRightSideMasterDetailPage = value;
                // CloseDrawerMenuCommand depends on this page, so its binding is told to refresh
                // as well.
                RaisePropertyChanged(nameof(CloseDrawerMenuCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }



        #endregion

        /// <summary>
        /// Each of these expression-bodied properties builds a new Command every time a binding
        /// reads it.
        /// </summary>
        public ICommand CloseDrawerMenuCommand => new Command(CloseDrawerMenu);

        public ICommand OnDeviceInfoSelectedCommand => new Command(NavigateToDeviceInfo);

        public ICommand OnAdapterinfoSelectedCommand => new Command(NavigateToAdapterInfo);

        public ICommand OnRecordedDataSelectedCommand => new Command(NavigateToRecordedData);

        public ICommand OnDisconnectClickedCommand => new Command(OnDisconnectClicked);

        public ICommand OnCockPitScreenSelectedCommand => new Command(OnCockPitScreenSelected);

        public override void Init(object initData)
        {
            base.Init(initData);
            NavigationPage.SetBackButtonTitle(CurrentPage, "");
            // The "as" cast leaves SelectedConnection null when the navigation data is not a
            // BluetoothConnection.
            SelectedConnection = initData as DrateMex.Models.BluetoothConnection;
            // Commands are created here, before the view appears, so bindings have them when the
            // page is first shown.
            InitializeCommands();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Undoes the subscriptions made in ViewIsAppearing, so a hidden page no longer reacts
            // to disconnections, polling or messages.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            DeactivateAllTimer();
            UnsubscribeToMessagingCenterEvents();
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            try
            {
                // Shows a wait cursor that covers the startup sequence; GetStartStopRecording
                // hides it again.
                await ShowWaitCursor();
                CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
                SubscribeToMessagingCenterEvents();
                // Fixed two-second pause before the first device command. Everything that follows
                // runs only after it.
                await Task.Delay(2000).ConfigureAwait(true);

                // Runs before any rate or time calculation, because UpdateSampleRateRequired and
                // UpdateSampleTimeRequired both use _pdBytes.
                await GetPDBytesSizeFromIODD().ConfigureAwait(true);
                GetStartStopRecording();
                // Sizes the full-memory option list to its rows plus 10. For example, two options
                // with a row height of 44 give 98.
                FullMemoryOptionsListHeight = FullMemoryOptionsList.Count * CommonHelpers.ListItemHeight(1) + 10;
                LoadDefaults();
                // The timer starts ticking here, but its ticks do nothing until
                // _initialDefaultParametersLoaded is set two lines below.
                ActivateTimerToFetchRecordingParameters();
                // Restores the logging method that Perform saved under this key, which may be null
                // if none was ever chosen.
                SelectedDataLoggingMethod = ExtensionMethodHelper.GetValueFromApplicationProperties<string>("ChoosenDataLoggingOption");
                _initialDefaultParametersLoaded = true;
                HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.DlgPlugRecordingTitle);
            }
            catch (Exception ex)
            {
                // On failure the wait popup is hidden and the error only logged, so the page stays
                // open with whatever loaded before the exception.
                await HideWaitPopup().ConfigureAwait(true);
                ex.WriteExceptionToConsole();
            }
        }

        /// <summary>
        ///     For checking IO link sensor is connected   or not
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckDeviceSensorStatus(object sender, ElapsedEventArgs e)
        {
            // Skipped while the poll in GetStartStopRecordingForLatestState is in flight, so the
            // two commands are not sent at the same time.
            if (!_statusFetchRecording)
            {
                Task.Run(async () =>
                {
                    var commandResponseEventArgs = PlugCommandApi.PlugCommandApi.GetInstance()
                        .SendCommand(BtPlugCommandEnum.ReadIoLinkSensorStatus);

                    if (commandResponseEventArgs != null)
                    {
                        // The response content is taken as an integer status code and compared
                        // with the Communicating value of IoLinkSensorStatusEnum.
                        var sensorStatus = Convert.ToInt32(commandResponseEventArgs.Content);

                        if (sensorStatus != (int)IoLinkSensorStatusEnum.Communicating)
                        {
                            // Any status other than Communicating shows the message, but only the
                            // first time, because the flag is then latched to true.
                            if (!_isSensorConnected)
                                await ShowMessage(cmnLocalization.pvrResource.CmnDlgSensorDisconnected).ConfigureAwait(true);

                            _isSensorConnected = true;
                        }
                    }
                });
            }
        }

        /// <summary>
        ///     To show alert message which is passed from app
        /// </summary>
        /// <param name="title">title name for alert dialog</param>
        private async Task ShowMessage(string title)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    // A popup that is already showing wins, so a second call returns without doing
                    // anything.
                    if (_sensorDisconnectedPopupShown)
                        return;
                    _sensorDisconnectedPopupShown = true;
                    // Existing popups, such as a wait cursor, are closed first so the alert is not
                    // hidden behind them.
                    await this.PopAllPopupAsync().ConfigureAwait(true);
                    var dialogObject = new zennetraDialogObject
                    {
                        Caption = title,
                        PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
                    };
                    // The closed handler clears the guard flag, disconnects and navigates away, so
                    // it must be attached before the popup is pushed.
                    dialogObject.PopupPageClosed += SensorDisconnectedPopupPageClosed;

                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject), true).ConfigureAwait(true);
                }
            }
            catch (Exception err)
            {
                err.WriteExceptionToConsole();
            }
        }

        private async void SensorDisconnectedPopupPageClosed(object sender, EventArgs e)
        {
            // The guard is cleared before the sender check, so a later alert can still be shown
            // even if the sender is of an unexpected type.
            _sensorDisconnectedPopupShown = false;
            if (!(sender is zennetraDialogObject dialog))
                return;
            // Detaching the handler keeps the dialog object from holding a reference back to this
            // page model.
            dialog.PopupPageClosed -= SensorDisconnectedPopupPageClosed;
            if (App.CommonStates.SelectedConnection != null)
            {
                // Disconnects only when a connection is recorded app-wide; the navigation below
                // runs either way.
                await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection).ConfigureAwait(true);
            }
            NavigateToSpecificPage(CurrentPage, 1);
        }

        /// <summary>
        /// Registered in ViewIsAppearing and removed in UnsubscribeToMessagingCenterEvents with the
        /// same message types and keys; the two must stay in step or handlers will leak or stay
        /// active.
        /// </summary>
        private void SubscribeToMessagingCenterEvents()
        {
            //Messages from background  service
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected",
                BluetoothDisconnectionMessageReceived);
            MessagingCenter.Subscribe<PlugRecordingPageBackPressedMessage>(this,
                "PlugRecordingPageBackPressedMessage", PlugRecordingPageBackPressedMessageReceived);
            //Failure message from device info function
            MessagingCenter.Subscribe<IODDNotAvailableMessage, string>(this, Constants.MessagingKeyIODDNotAvailable,
                IODDNotAvailableMethod);
        }

        private void UnsubscribeToMessagingCenterEvents()
        {
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this,
                "BluetoothDisconnected");
            MessagingCenter.Unsubscribe<PlugRecordingPageBackPressedMessage>(this,
                "PlugRecordingPageBackPressedMessage");
            MessagingCenter.Unsubscribe<IODDNotAvailableMessage, string>(this, Constants.MessagingKeyIODDNotAvailable);
        }

        private void IODDNotAvailableMethod(IODDNotAvailableMessage sender, string args)
        {
            try
            {
                // Reports a missing IODD to the user and then leaves the page through the error
                // popup's closed handler.
                ShowErrorAndNavigateBack(cmnLocalization.pvrResource.DlgNoIODD);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private void ShowErrorAndNavigateBack(string errorMessage)
        {
            try
            {
                // The closed handler pops this page off the navigation stack once the user
                // dismisses the error.
                var msg = new zennetraDialogObject(errorMessage);
                msg.PopupPageClosed += ErrorPopupClosed;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Closes the wait popup first, then waits one second before pushing the error,
                    // so the two popup operations do not overlap.
                    CloseWaitingPopup();
                    await Task.Delay(1000).ConfigureAwait(true);
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(msg), true).ConfigureAwait(true);
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private void CloseWaitingPopup()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Pops only the top popup, and only if one exists, so an empty popup stack is
                    // left alone.
                    if (PopupNavigation.Instance.PopupStack.Any())
                    {
                        await this.PopPopupAsync().ConfigureAwait(true);
                    }
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }


        private async void ErrorPopupClosed(object sender, EventArgs e)
        {
            try
            {
                if (sender is zennetraDialogObject dialog)
                {
                    dialog.PopupPageClosed -= ErrorPopupClosed;
                    // Pops the current page when the navigation stack has entries, taking the user
                    // back after the error.
                    if (CurrentPage.Navigation.NavigationStack.Any())
                    {
                        await CurrentPage.Navigation.PopAsync().ConfigureAwait(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

#pragma warning disable IDE0051 // Remove unused private members
        private void ErrorMessagePopupClosed(object sender, EventArgs e)
#pragma warning restore IDE0051 // Remove unused private members
        {
            try
            {
                (sender as zennetraDialogObject).PopupPageClosed -= ErrorMessagePopupClosed;
                // Only the positive button leads on to NavigateToEditPlugPage; any other choice
                // just detaches the handler.
                if ((sender as zennetraDialogObject).PosResult)
                {
                    NavigateToEditPlugPage();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private async void NavigateToEditPlugPage()
        {
            try
            {
                // The popup removal is queued on the main thread and not awaited, so the page pop
                // below may start before the popups are gone.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopAllPopupAsync().ConfigureAwait(true);
                });
                if (CurrentPage.Navigation.NavigationStack.Any())
                {
                    await CurrentPage.Navigation.PopAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }


        private void ValidateRateAndTimeInput(string chosenMethod)
        {
            // Choosing by rate derives the time from the rate entry and resets the time unit to
            // index 0. Choosing by time does the reverse for the rate. Any other value changes
            // nothing.
            if (chosenMethod == cmnLocalization.pvrResource.DlgByRate)
            {
                SampleTimeValue = UpdateSampleTimeRequired();
                ChoosenTimeIndex = 0;
            }
            else if (chosenMethod == cmnLocalization.pvrResource.DlgByTime)
            {
                SampleRateValue = UpdateSampleRateRequired();
                ChoosenRateIndex = 0;
            }
        }


        private string UpdateSampleRateRequired()
        {
            // Converts the time entry to minutes using the selected time unit, then scales by the
            // record size (_pdBytes plus 3) and a fixed constant to get the matching rate value.
            var sampleTimeInMin = GetTimeValInMins(Util.SampleTimeUnits[ChoosenTimeIndex], SampleTimeValueAsNumeric);
            var rateRequired = (_pdBytes + 3) * 60 * 1000 * sampleTimeInMin /
                               ConvertToUInt32("33554432");
            return rateRequired.ToString();
        }

        private string UpdateSampleTimeRequired()
        {
            uint.TryParse(SampleRateValue, out var sampTimeRequired);
            var timeInMs = GetValInMs(sampTimeRequired, Util.SampleRateUnits[ChoosenRateIndex]);

            // A zero or unparsable rate is treated as 10 ms, which keeps the division below from
            // being by zero.
            if (timeInMs == 0)
            {
                timeInMs = 10;
            }

            // Records per minute times the record size. For example, 100 ms and _pdBytes of 5 give
            // 60000 / 100 = 600, times 8 = 4800, and the constant divided by 4800 is about 6990.
            long recordsPermin = 60000u / timeInMs * (_pdBytes + 3);
            // When the product is zero, the rate entry is flagged as an error and "0" is returned
            // instead of dividing by zero.
            if (recordsPermin == 0)
            {
                RateValueError = true;
                return "0";
            }

            var timeRequired = ConvertToUInt32("33554432") / recordsPermin;
            return timeRequired.ToString();
        }

        private void GetStartStopRecording()
        {
            try
            {
                // The device read runs off the UI thread. The UI update is then sent back to the
                // main thread, and after a one-second pause the full parameter read follows.
                Task.Run(async () =>
                {
                    var commandResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ReadStartAndStopParameter);
                    if (commandResponse != null)
                    {
                        ExtensionMethodHelper.WriteCustomLogsToConsole($"Command response : {commandResponse.Content}");
                        // The response content is cast straight to the state enum, so it must hold
                        // a value of that enum type.
                        _currentPlugRecordingState = (PlugRecordingParametersEnum)commandResponse.Content;
                        ExtensionMethodHelper.WriteCustomLogsToConsole($"Plug recording state GetStartStopRecording : {_currentPlugRecordingState}");
                    }

                    Device.BeginInvokeOnMainThread(ValidateUi);
                    await Task.Delay(1000).ConfigureAwait(true);
                    GetRecordingParameters();
                });
                // Hides the wait popup as soon as the task is started, without waiting for the
                // device reads to finish.
                _ = HideWaitPopup();
            }
            catch (Exception ex)
            {
                _ = HideWaitPopup();
                ex.WriteExceptionToConsole();
            }
        }

        private void LoadDefaults()
        {
            if (DataLogginOptionList != null && DataLogginOptionList.Count > 0)
            {
                // Marks the first entry of each option list as the default; the device values
                // loaded later may replace the full-memory choice.
                DataLogginOptionList.FirstOrDefault().IsSelected = true;
            }

            if (FullMemoryOptionsList != null && FullMemoryOptionsList.Count > 0)
            {
                FullMemoryOptionsList.FirstOrDefault().IsSelected = true;
            }
        }

        private void InitializeCommands()
        {
            LoadDataLoggingScreenCommand = new Command(LoadDataLoggingScreen);
            SelectItem = new Command(SaveFullMemoryPreference);
            StartPlugRecordingCommand = new Command(StartPlugRecording);
            StopPlugRecordingCommand = new Command(StopPlugRecording);
            ValidateRateValueCommand = new Command(ValidateRateValue);
            ValidateTimeValueCommand = new Command(ValidateTimeValue);
        }

        private void LoadDataOptionList()
        {
            SelectedDataLoggingMethod =
                ExtensionMethodHelper.GetValueFromApplicationProperties<string>("ChoosenDataLoggingOption");
        }

        private void GetRecordingParameters()
        {
            try
            {
                // The command is sent on a background thread, and a null response leaves the
                // displayed values unchanged.
                Task.Run(() =>
                {
                    var commandResponse =
                        PlugCommandApi.PlugCommandApi.GetInstance()
                            .SendCommand(BtPlugCommandEnum.GetCurrentRecordingParameters);
                    if (commandResponse != null)
                    {
                        ConvertRecordingParametersToDisplayForm(commandResponse);
                    }
                });
            }
            catch (Exception ex)
            {
                HideWaitPopup();
                ex.WriteExceptionToConsole();
            }
        }

        private void ConvertRecordingParametersToDisplayForm(CommandResponseEventArgs e)
        {
            try
            {
                if (e.Content != null)
                {
                    // The content is turned into a string and parsed as JSON into the parameter
                    // response. The sample rate and sample time are then split into value and unit
                    // through Util.
                    var response = JsonConvert.DeserializeObject<GetRecordingParameterResponse>(e.Content.ToString());
                    var sampleTimeParameter = Util.ConvertToSampleTimeParameter(response.SampleTime);
                    if (sampleTimeParameter != null)
                    {
                        SampleTimeValue = sampleTimeParameter.SampleTimeValue.ToString();
                        // The unit enum value is used directly as the picker index, so the enum
                        // order must match the order of the unit lists.
                        ChoosenTimeIndex = (int)sampleTimeParameter.SampleTimeUnit;
                    }

                    var sampleRateParameter = Util.ConvertToSampleRateParameter(response.SampleRate);
                    if (sampleRateParameter != null)
                    {
                        SampleRateValue = sampleRateParameter.SampleRateValue.ToString();
                        ChoosenRateIndex = (int)sampleRateParameter.SampleRateUnit;
                    }

                    // Clears every full-memory option first, so exactly one, stop or overwrite, is
                    // selected afterwards if its entry exists.
                    foreach (var option in FullMemoryOptionsList)
                    {
                        option.IsSelected = false;
                    }

                    if (response.ShouldStopRecordingWhenMemoryFull)
                    {
                        var item = FullMemoryOptionsList.FirstOrDefault(x => x.Name == cmnLocalization.pvrResource.DlgStopRecording);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        var item = FullMemoryOptionsList.FirstOrDefault(x => x.Name == cmnLocalization.pvrResource.DlgOverwriteOldData);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HideWaitPopup();
                ex.WriteExceptionToConsole();
            }
        }

        private async void ValidateAndSetRecordingOptions()
        {
            // Any rate or time validation error cancels the start request without sending anything
            // to the device.
            if (RateValueError || TimeValueError)
                return;
            var sampleRateInMs = GetSamplesTime(ChoosenRateIndex, SampleRateValueAsNumeric, false, true, true);
            var sampleTimeInMin = GetSamplesTime(ChoosenTimeIndex, SampleTimeValueAsNumeric, true, true, false);
            // Packs the converted rate and time, the full-memory choice and the current device
            // time into one hex string.
            var requestCommand = GetParameterRequestCommandString(sampleRateInMs, sampleTimeInMin);

            await Task.Run(() =>
            {
                // The hex string is sent as the HexString property of an anonymous object, and the
                // response goes through the shared handler below.
                var commandResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.SetRecordingParameters, new { HexString = requestCommand });
                if (commandResponse != null)
                {
                    CommandResponse_CommandResponseReceived(commandResponse);
                }
            });
        }

        private async void CommandResponse_CommandResponseReceived(CommandResponseEventArgs e)
        {
            // A Command response carrying parameters refreshes the form. A Success response
            // confirms a start or stop, and any other content type is ignored.
            if (e.ContentType == EventContentType.Command)
            {
                if (!(e.Content is GetRecordingParameterResponse response))
                    return;
                // The form properties are bound to the view, so they are updated on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetRecordingParameters(response);
                    SelectedDataLoggingMethod = UpdateLastSelectedDataLoggingMethod(SelectedDataLoggingMethod);
                    UpdateEntryLableStates(SelectedDataLoggingMethod);
                    FullMemoryOptionsList.ToList().ForEach(x => { x.IsSelected = false; });
                    if (response.ShouldStopRecordingWhenMemoryFull)
                    {
                        var item = FullMemoryOptionsList.FirstOrDefault(x => x.Name == cmnLocalization.pvrResource.DlgStopRecording);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        var item = FullMemoryOptionsList.FirstOrDefault(x => x.Name == cmnLocalization.pvrResource.DlgOverwriteOldData);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                });
            }
            else if (e.ContentType == EventContentType.Success)
            {
                // On success the chosen unit names are saved, so SetRecordingParameters can pick
                // the same units again the next time parameters are shown.
                await ExtensionMethodHelper.AddValueToApplicationProperties("SampleRateUnit",
                    Util.SampleRateUnits[ChoosenRateIndex]);
                await ExtensionMethodHelper.AddValueToApplicationProperties("SampleTimeUnit",
                    Util.SampleTimeUnits[ChoosenTimeIndex]);
                // The flags set by the start or stop handlers decide which way the buttons flip
                // once the device confirms.
                if (_isStartRecordingClicked)
                    DisableStartRecording();
                if (_isStopRecordingClicked)
                    EnableStartRecording();
            }
        }

        private void UpdateEntryLableStates(string selectedDataLoggingMethod)
        {
            // By rate leaves only the rate entry editable and by time only the time entry. An
            // unknown or empty method leaves both editable.
            if (selectedDataLoggingMethod == cmnLocalization.pvrResource.DlgByRate)
            {
                IsTimeValueEnabled = false;
                IsRateValueEnabled = true;
            }
            else if (selectedDataLoggingMethod == cmnLocalization.pvrResource.DlgByTime)
            {
                IsRateValueEnabled = false;
                IsTimeValueEnabled = true;
            }
            else
            {
                IsRateValueEnabled = true;
                IsTimeValueEnabled = true;
            }
        }

        private string UpdateLastSelectedDataLoggingMethod(string selectedDataLoggingMethod)
        {
            // Clears every item, then selects the match. An empty method falls back to by-rate,
            // which is also the returned value.
            DataLogginOptionList.ForEach(x => { x.IsSelected = false; });
            SelectableMenuItem item = null;
            if (!string.IsNullOrEmpty(selectedDataLoggingMethod))
            {
                item = DataLogginOptionList.FirstOrDefault(x => x.Name == selectedDataLoggingMethod);
            }
            else
            {
                selectedDataLoggingMethod = cmnLocalization.pvrResource.DlgByRate;
                item = DataLogginOptionList.FirstOrDefault(x => x.Name == cmnLocalization.pvrResource.DlgByRate);
            }
            if (item != null)
            {
                item.IsSelected = true;
            }

            return selectedDataLoggingMethod;
        }

        private void SetRecordingParameters(GetRecordingParameterResponse response)
        {
            var chosenSampleRateUnitFromLocalCache =
                ExtensionMethodHelper.GetValueFromApplicationProperties<string>("SampleRateUnit");
            var chosenSampleTimeUnitFromLocalCache =
                ExtensionMethodHelper.GetValueFromApplicationProperties<string>("SampleTimeUnit");
            // Unit indexes come from the unit names cached on the last successful send. A missing
            // or unknown name gives -1, which is replaced by 0 for the rate and 2 for the time.
            ChoosenRateIndex = Util.SampleRateUnits.ToList().IndexOf(chosenSampleRateUnitFromLocalCache);
            ChoosenTimeIndex = Util.SampleTimeUnits.ToList()
                .IndexOf(chosenSampleTimeUnitFromLocalCache);

            if (ChoosenRateIndex == -1)
            {
                ChoosenRateIndex = 0;
            }

            if (ChoosenTimeIndex == -1)
            {
                ChoosenTimeIndex = 2;
            }

            // The raw device values are converted back into the chosen units before being shown.
            SampleRateValue = GetSamplesTimeReversed(ChoosenRateIndex, response.SampleRate, true).ToString();
            SampleTimeValue = GetSamplesTimeReversed(ChoosenTimeIndex, response.SampleTime, false).ToString();
        }

        private void ValidateUi()
        {
            ExtensionMethodHelper.WriteCustomLogsToConsole($"Plug recording state : {_currentPlugRecordingState}");
            // Recording on and stopped-on-memory-full both keep Start disabled. The three other
            // stop reasons enable Start, and any other state leaves the buttons as they are.
            switch (_currentPlugRecordingState)
            {
                case PlugRecordingParametersEnum.RecordingOn:
                    DisableStartRecording();
                    break;
                case PlugRecordingParametersEnum.StoppedOnMemoryFull:
                    DisableStartRecording();
                    break;
                case PlugRecordingParametersEnum.StoppedOnCableDisconnected:
                    EnableStartRecording();
                    break;
                case PlugRecordingParametersEnum.StoppedByPowerOff:
                    EnableStartRecording();
                    break;
                case PlugRecordingParametersEnum.StoppedByRecordingStopped:
                    EnableStartRecording();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Start and Stop are always set as opposites here and in EnableStartRecording.
        /// </summary>
        private void DisableStartRecording()
        {
            IsStartRecordingEnabled = false;
            IsStopRecordingEnabled = true;
        }

        private void EnableStartRecording()
        {
            IsStartRecordingEnabled = true;
            IsStopRecordingEnabled = false;
        }

        private async void StopPlugRecording(object obj)
        {
            try
            {
                // Ignores taps that arrive within the bounce-prevention window of an earlier tap.
                if (DisableMultiClick())
                {
                    return;
                }
                var stopWarningPopup = new zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.CmnStopRecordingWarning,
                    IsCancelAvailable = true,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgYes,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgNo
                };
                // Stopping happens only in this handler, after the user confirms the warning.
                stopWarningPopup.PopupPageClosed += FactoryResetConfirmationPopupClosed;

                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(stopWarningPopup), true)
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        private async void FactoryResetConfirmationPopupClosed(object sender, EventArgs e)
        {
            var dialog = sender as zennetraDialogObject;
            dialog.PopupPageClosed -= FactoryResetConfirmationPopupClosed;
            // Any answer other than the positive button leaves recording running.
            if (dialog.PosResult == false)
                return;
            _isStartRecordingClicked = false;
            _isStopRecordingClicked = true;
            // A single byte 00 is the whole stop payload, sent with the same command that the
            // start path uses with a leading 01.
            var requestCommand = Convert.ToByte(0).ToString("X2");// Passing false when needs to stop recording

            await Task.Run(() =>
            {
                var commandResponse =
                    PlugCommandApi.PlugCommandApi.GetInstance()
                        .SendCommand(BtPlugCommandEnum.SetRecordingParameters, new { HexString = requestCommand });
                if (commandResponse != null)
                {
                    CommandResponse_CommandResponseReceived(commandResponse);
                }
            });
        }

        private void StartPlugRecording(object obj)
        {
            // The start path records which button was pressed before sending, so the Success
            // response switches the buttons to the recording state.
            _isStartRecordingClicked = true;
            _isStopRecordingClicked = false;
            ValidateAndSetRecordingOptions();
        }

        private string GetParameterRequestCommandString(string sampleRateInMs, string sampleTimeInMin)
        {
            DateTime deviceTime = DateTime.Now;
            // True only when the selected full-memory option is stop-recording; no selection or
            // overwrite gives false, which Convert.ToByte turns into 00.
            var isExtensiblePopulated = FullMemoryOptionsList.FirstOrDefault(x => x.IsSelected)?.Name == cmnLocalization.pvrResource.DlgStopRecording;
            var requestCommand = Convert.ToByte(1).ToString("X2");
            // Layout: 01, the rate as 8 hex digits, the time as 8 hex digits, then the flag byte.
            // For example, rate 100 and time 60 with stop selected give 01 00000064 0000003C 01.
            requestCommand = requestCommand + ConvertToUInt32(sampleRateInMs).ToString("X8") +
                             ConvertToUInt32(sampleTimeInMin).ToString("X8") +
                             Convert.ToByte(isExtensiblePopulated).ToString("X2");
            // Appends the phone's local time as a 4-digit hex year followed by 2-digit hex month,
            // day, hour, minute and second. For example, hour 14 becomes 0E. The whole command is
            // 34 hex characters.
            requestCommand += deviceTime.Year.ToString("X4") + deviceTime.Month.ToString("X2") + deviceTime.Day.ToString("X2") + deviceTime.Hour.ToString("X2") + deviceTime.Minute.ToString("X2") + deviceTime.Second.ToString("X2");
            return requestCommand;
        }

        private void LoadDataLoggingScreen(object obj)
        {
            if (DisableMultiClick())
            {
                return;
            }

            // The selector reports the user's choice back through Perform on this page, since the
            // page is passed in as the sender.
            var pm = new RadioOptionSelector(cmnLocalization.pvrResource.DlgDataLogging,
                "DataLoggingMethodChosen", this) { MenuItemList = DataLogginOptionList };

            CoreMethods.PushPageModel<RadioOptionSelectorPageModel>(pm);
        }

        private bool _lockCommand;

        /// <summary>
        /// Returns true while locked. Otherwise it takes the lock, starts a one-shot timer of
        /// App.BouncePreventionTime milliseconds to release it, and returns false.
        /// </summary>
        private bool DisableMultiClick()
        {
            if (_lockCommand == true)
            {
                return true;
            }

            _lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime),
                TimerElapsed);
            return false;
        }

        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false stops Device.StartTimer after this single run.
            return false;
        }

        public void OnBackButtonPressed()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            // Setting the latch keeps the sensor-status message from also appearing after a
            // Bluetooth disconnection.
            _isSensorConnected = true;
            await ShowDisconnectionPopup();
        }

        private async void PlugRecordingPageBackPressedMessageReceived(PlugRecordingPageBackPressedMessage obj)
        {
            await this.PopAllPopupAsync().ConfigureAwait(true);
            // Returns to the root page only when a Bluetooth disconnection message was raised; the
            // flag is cleared so it acts once.
            if (StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated)
            {
                StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                await CurrentPage.Navigation.PopToRootAsync().ConfigureAwait(true);
            }
        }

        #region Bluetooth connection

        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            // While the disconnection popup is showing, later messages are dropped.
            if (_bluetoothDisconnectionPopupShown)
            {
                return;
            }

            _bluetoothDisconnectionPopupShown = true;
            await this.PopAllPopupAsync().ConfigureAwait(true);
            var dialogObject = new zennetraDialogObject
            {
                Caption = cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
            };
            dialogObject.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;

            await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject), true);
        }

        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            // Both flags are reset before navigating, so a later disconnection can show the popup
            // again.
            _bluetoothDisconnectionPopupShown = false;
            StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
            if (!(sender is zennetraDialogObject dialog))
                return;
            dialog.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
            // After a lost connection the user is taken back to the root page.
            await CurrentPage.Navigation.PopToRootAsync();
        }

        #endregion

        #region Class timer

        /// <summary>
        ///     This function will activate a timer to call some operation with some interval
        /// </summary>
        private void ActivateTimerToFetchRecordingParameters()
        {
            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats every
                // five seconds until it is disabled.
                _fetchRecordingParametersTimer = new Timer(_fetchRecordingParametersDurationInMilliseconds);
                _fetchRecordingParametersTimer.Elapsed += FetchRecordingParametersTimerElapsed;
                _fetchRecordingParametersTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private void DeactivateAllTimer()
        {
            try
            {
                // If the appearing sequence failed before the timer was created, the field is
                // null, and the resulting exception is caught and logged.
                _fetchRecordingParametersTimer.Enabled = false;
                _fetchRecordingParametersTimer.Elapsed -= FetchRecordingParametersTimerElapsed;
                _fetchRecordingParametersTimer.Dispose();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private void FetchRecordingParametersTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Polls only after the first full load has completed in ViewIsAppearing.
                if (_initialDefaultParametersLoaded)
                {
                    GetStartStopRecordingForLatestState();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        private async void GetStartStopRecordingForLatestState()
        {
            try
            {
                // The flag is cleared only after the awaited task returns, so
                // CheckDeviceSensorStatus stays blocked for the whole device exchange.
                _statusFetchRecording = true;
                await Task.Run(() =>
                {
                    var commandResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ReadStartAndStopParameter);
                    if (commandResponse != null)
                    {
                        ExtensionMethodHelper.WriteCustomLogsToConsole($"GetStartStopRecording command response for frequent calls  : {commandResponse.Content}");
                        _currentPlugRecordingState = (PlugRecordingParametersEnum)commandResponse.Content;
                        ExtensionMethodHelper.WriteCustomLogsToConsole($"Plug recording state GetStartStopRecordingForLatestState : {_currentPlugRecordingState}");
                    }

                    // Only the button states are refreshed on each poll; the rate and time entries
                    // are not reloaded.
                    Device.BeginInvokeOnMainThread(ValidateUi);
                });
                _statusFetchRecording = false;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        #endregion

        #region Implementation of sending page interface

        public async void Perform(string messageIdentifier, string messageValue)
        {
            // Called by the logging-method selector with the chosen option name. It stores the
            // choice, recalculates the other value, toggles which entries are editable and
            // persists the choice for the next visit.
            SelectedDataLoggingMethod = messageValue;
            ValidateRateAndTimeInput(messageValue);
            UpdateEntryLableStates(messageValue);
            await ExtensionMethodHelper.AddValueToApplicationProperties("ChoosenDataLoggingOption", messageValue);
        }

        #endregion


        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                // The drawer is closed whichever button the user picked.
                CloseDrawerMenu(null);
                var dialog = sender as zennetraDialogObject;
                dialog.PopupPageClosed -= DisconnectPopupPageClosed;
                if (dialog.PosResult == false)
                    return;
                // Disconnects and navigates only when there is no recorded connection or it is a
                // BT plug; other adapter types stay on this page.
                if (App.CommonStates.SelectedConnection == null || App.CommonStates.SelectedConnection.AdapterType == PlugType.BT_Plug)
                {
                    if (App.CommonStates.SelectedConnection != null)
                    {
                        await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection).ConfigureAwait(true);
                    }
                    NavigateToSpecificPage(CurrentPage, 1);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        #region Side Menu

        public async void OnDisconnectClicked()
        {

            var disconnectPopup = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            disconnectPopup.PopupPageClosed += DisconnectPopupPageClosed;
            // This confirmation uses DialogPopupPage, unlike the other popups here, and the
            // disconnect itself happens in DisconnectPopupPageClosed.
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(disconnectPopup), true).ConfigureAwait(true); ;
        }

        public void CloseDrawerMenu(object obj)
        {
            // Requires IRightSideMasterDetailPage to have been set; every menu action calls this
            // first.
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        public async void OnCockPitScreenSelected()
        {
            CloseDrawerMenu(null);
            // Each menu entry closes the drawer before pushing its target page model.
            await CoreMethods.PushPageModel<CockpitCarouselPageModel>();
        }

        public async void NavigateToRecordedData()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<RecordingDataPageModel>();
        }

        public async void NavigateToAdapterInfo()
        {
            try
            {
                CloseDrawerMenu(null);
                await CoreMethods.PushPageModel<AdapterInfoPageModel>();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        public async void NavigateToDeviceInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<InlineDeviceInfoPageModel>();
        }
        #endregion

    }
}
