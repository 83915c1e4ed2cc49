/*
 * A view model for a cockpit page that shows live process values from a Bluetooth inline plug,
 * along with the device's latest event. Data arrives mostly through MessagingCenter: the
 * constructor subscribes handlers for process values, IO-Link errors, status text, device changes,
 * disconnections and processed events, and the carousel's appearing and disappearing messages
 * start or release the static ProcessValueParser. The first batch of values builds the list and
 * sizes it once; later batches update matching rows in place. Errors stop fetching and show one
 * popup at a time, guarded by _isErrorShown. StopFetching is reached through errors,
 * disconnections and the static UnsubscribeEvents callback; it removes subscriptions and releases
 * the parser.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using DrateMex.BT_Inline.PageModels;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Helpers;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.Resources.Localization;
using Newtonsoft.Json;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Command = Xamarin.Forms.Command;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Pages;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Enums;
using Constants = DrateMex.Classes.Constants;
using Localization = DrateMex.Resources.Localization.cmnLocalization;
namespace DrateMex.BT_Inline.PageModels
{
    public class CockpitProcessValuePageModel : BasePageModel
    {
        #region Private Fields

        /// <summary>
        /// Set while an error or disconnection dialog is open. ShowErrorAndNavigateBack and
        /// ShowIoLinkErrorPopup return early while it is true, so only one error dialog is pushed
        /// at a time. The popup-closed handlers clear it.
        /// </summary>
        private bool _isErrorShown;
        private TimeSpan _waitPopupTimeoutInSeconds = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Checked and cleared by CloseWaitingPopup inside its main-thread callback before it pops
        /// a popup, so repeated closes pop at most once.
        /// </summary>
        private bool _isWaitPopupShown;
        /// <summary>
        /// When true, the error popup methods return without showing a dialog, although they still
        /// stop fetching first.
        /// </summary>
        private bool _isDisappearing;
        /// <summary>
        /// Lock used by DisableMultiClick. It stays true for App.BouncePreventionTime milliseconds
        /// after a guarded command starts.
        /// </summary>
        private bool _lockCommand;
        /// <summary>
        /// Set when a disconnection is handled, so later disconnection notices return right after
        /// stopping fetching. The constructor subscribes to messages only while it is false.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        /// <summary>
        /// Once true, later batches no longer recompute ListHeight. ProcessValueDeviceChanged
        /// resets it so the next device's list is measured again.
        /// </summary>
        private bool isHeightCalculated;
        private double listHeight;
        private string _connectedDeviceName;
        private bool _activeEventsPresent;
        private bool _processValueReceivedBeforeDisappearing;
        /// <summary>
        /// Becomes true on the first response of either kind: a values batch, or an
        /// invalid-process-data error. StartTimer and EnablePDValTimer switch the parser timer on
        /// only after this.
        /// </summary>
        private bool _isProcessValueReceived;
        /// <summary>
        /// Bound list of rows. It is replaced as a whole on the first batch and on device change;
        /// otherwise its items are updated in place.
        /// </summary>
        private ObservableCollection<ProcessValueModel> _processValueList = new ObservableCollection<ProcessValueModel>();
        /// <summary>
        /// Copy of the rows decoded from hex in the invalid-process-data path, used there to size
        /// the list.
        /// </summary>
        private List<ProcessValueModel> tempList = new List<ProcessValueModel>();

        private zennetraPopupWaitPage _wait;

        /// <summary>
        /// Static, so every instance of this page model shares it. It holds
        /// ProcessValueParser.Instance while fetching and goes back to null when fetching stops,
        /// which lets InstantiateProcessValueParser initialise it again.
        /// </summary>
        private static ProcessValueParser _processValueParser;
        /// <summary>
        /// While true, StopFetching only turns off active-event polling and keeps the subscriptions
        /// and the parser alive.
        /// </summary>
        private bool _eventScreenLoading;
        private DateTime entryTime;
        /// <summary>
        /// These four back the latest-event banner and are filled by
        /// InlineEventsProcessedMessageReceived.
        /// </summary>
        private string _lastEventCode;
        private string _lastEventDescription;
        private string _lastEventMode;
        private EventState _lastEventState;
        private string _ioLinkDeviceName;
        /// <summary>
        /// Shared error text for the rows: set to the invalid or no-sensor texts, and emptied when
        /// a matched item in ProcessValueReceived is valid.
        /// </summary>
        private string _processValueErrorText;

        #endregion

        #region Properties

        /// <summary>
        /// Each property below raises PropertyChanged only when the value actually changes. The
        /// collection uses reference equality, and strings use ordinal comparison.
        /// </summary>
        public ObservableCollection<ProcessValueModel> ProcessValueList
        {
            get => _processValueList;
            set
            {
                if (Equals(ProcessValueList, value)) return;
                _processValueList = value;
                RaisePropertyChanged(nameof(ProcessValueList));
            }
        }
        public bool IsHeightCalculated
        {
            get => isHeightCalculated;
            set
            {
                if (isHeightCalculated == value) return;
                isHeightCalculated = value;
                RaisePropertyChanged(nameof(IsHeightCalculated));
            }
        }

        /// <summary>
        /// Height for the list view, in the same units as CommonHelpers.ListItemHeight.
        /// ProcessValueReceived and the invalid-data path compute it from the row count.
        /// </summary>
        public double ListHeight
        {
            get => listHeight;
            set
            {
                if (listHeight == value) return;
                listHeight = value;
                RaisePropertyChanged(nameof(ListHeight));
            }
        }

        public string ConnectedDeviceName
        {
            get => _connectedDeviceName;
            set
            {
                if (string.Equals(_connectedDeviceName, value, StringComparison.Ordinal)) return;
                _connectedDeviceName = value;
                RaisePropertyChanged(nameof(ConnectedDeviceName));
            }
        }
        public bool ActiveEventsPresent
        {
            get => _activeEventsPresent;
            set
            {
                if (_activeEventsPresent == value) return;
                _activeEventsPresent = value;
                RaisePropertyChanged(nameof(ActiveEventsPresent));
            }
        }
        public bool IsProcessValueReceived
        {
            get => _isProcessValueReceived;
            set
            {
                if (_isProcessValueReceived == value) return;
                _isProcessValueReceived = value;
                RaisePropertyChanged(nameof(IsProcessValueReceived));
            }
        }
        public string LastEventCode
        {
            get => _lastEventCode;
            set
            {
                if (string.Equals(_lastEventCode, value, StringComparison.Ordinal)) return;
                _lastEventCode = value;
                RaisePropertyChanged(nameof(LastEventCode));
            }
        }
        public string LastEventDescription
        {
            get => _lastEventDescription;
            set
            {
                if (string.Equals(_lastEventDescription, value, StringComparison.Ordinal)) return;
                _lastEventDescription = value;
                RaisePropertyChanged(nameof(LastEventDescription));
            }
        }
        public string LastEventMode
        {
            get => _lastEventMode;
            set
            {
                if (string.Equals(_lastEventMode, value, StringComparison.Ordinal)) return;
                _lastEventMode = value;
                RaisePropertyChanged(nameof(LastEventMode));
            }
        }
        public EventState LastEventState
        {
            get => _lastEventState;
            set
            {
                if (_lastEventState == value) return;
                _lastEventState = value;
                RaisePropertyChanged(nameof(LastEventState));
            }
        }

        public string IOLinkDeviceName
        {
            get => _ioLinkDeviceName;
            set
            {
                if (string.Equals(_ioLinkDeviceName, value, StringComparison.Ordinal)) return;
                _ioLinkDeviceName = value;
                RaisePropertyChanged(nameof(IOLinkDeviceName));
            }
        }

        public string ProcessValueErrorText
        {
            get => _processValueErrorText;
            set
            {
                if (string.Equals(_processValueErrorText, value, StringComparison.Ordinal)) return;
                _processValueErrorText = value;
                RaisePropertyChanged(nameof(ProcessValueErrorText));
            }
        }

        #endregion

        #region Ctor 

        /// <summary>
        /// Sets a one-row placeholder height, subscribes to messages, asks the plug for the IO-Link
        /// device name, and registers the static unsubscribe callback and the carousel handlers. An
        /// exception is swallowed, so it leaves the page model partly set up rather than failing
        /// construction.
        /// </summary>
        public CockpitProcessValuePageModel()
        {
            try
            {
                // The list is still empty here, so the first branch applies. For example, if
                // ListItemHeight(1) returns 40, ListHeight is 40.
                ListHeight = ProcessValueList.Count == 0
                    ? CommonHelpers.ListItemHeight(1)
                    : ProcessValueList.Count * CommonHelpers.ListItemHeight(1);
                ActiveEventsPresent = false;
                // The flag is still false during construction, so the subscription runs.
                if (!_bluetoothDisconnectionPopupShown)
                {
                    SubscribeToMessagingCenterEvents();
                }

                // Fire-and-forget. The async method returns at its first await, and the name is
                // filled in later from a worker thread.
                SendCommandToPlugForDeviceInformation(Constants.IOLinkDeviceNameCommandIndex);
                // The delegate is static, so the most recently constructed instance's callback
                // replaces any earlier one.
                UnsubscribeEvents = UnsubscribeEventsCallback;
                // These two subscriptions are outside
                // Subscribe/UnsubscribeToMessagingCenterEvents, so StopFetching leaves them in
                // place and only UnsubscribeEventsCallback removes them.
                MessagingCenter.Subscribe<string>(this, "InlineCarouselPageDisappearing", StopTimer);
                MessagingCenter.Subscribe<string>(this, "InlineCarouselPageAppearing", StartTimer);
            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Hides the back button title, then stops early with an error dialog if Bluetooth is off.
        /// Only when Bluetooth is on does ConnectedDeviceName get the selected plug's full name.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            NavigationPage.SetBackButtonTitle(CurrentPage, string.Empty);
            if (!CrossBluetooth.Current.IsBluetoothEnabled())
            {
                Classes.Util.ShowBluetoothOffError(this, Localization.pvrResource.DlgBluetoothError);
                return;
            }
            ConnectedDeviceName = App.CommonStates.SelectedConnectionFullPlugName;
        }

        /// <summary>
        /// Reads the given index, subindex 0, from the plug on a thread-pool thread. When the
        /// response carries string content, the text (or an empty string if it is null) goes to
        /// FormFullIOLinkDeviceName, and the composed name is copied into IOLinkDeviceName. Other
        /// responses are ignored, and exceptions from the task surface at the await and are logged.
        /// </summary>
        public async void SendCommandToPlugForDeviceInformation(int commandIndex)
        {
            try
            {
                await Task.Run(() =>
                {
                    var inputData = new {index = (ushort)commandIndex, subindex = 0};
                    CommandResponseEventArgs response = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.PLUG_CMD_READ_VIA_INDEX, inputData);
                    if (response != null && response.ContentType == PlugCommandApi.Enums.EventContentType.StringEventContent)
                    {
                        App.CommonStates.FormFullIOLinkDeviceName(response.Content?.ToString() ?? "");
                        // Runs on the worker thread, so PropertyChanged for IOLinkDeviceName is
                        // raised off the UI thread.
                        UpdateIOLinkDeviceName();
                    }

                });
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        private void UpdateIOLinkDeviceName()
        {
            IOLinkDeviceName = App.CommonStates.SelectedConnectionIOLinkDeviceName;
        }

        /// <summary>
        /// Body of the static UnsubscribeEvents delegate. It stops fetching, then drops the
        /// carousel subscriptions that StopFetching keeps.
        /// </summary>
        private void UnsubscribeEventsCallback()
        {
            StopFetching();
            MessagingCenter.Unsubscribe<string>(this, "InlineCarouselPageDisappearing");
            MessagingCenter.Unsubscribe<string>(this, "InlineCarouselPageAppearing");
        }

        /// <summary>
        /// On carousel appearing, and for BtInline adapters only, makes sure a parser exists and
        /// resumes its timer. The timer resumes only once a first response has arrived; before
        /// that, EnablePDValTimer turns it on after the first batch.
        /// </summary>
        private void StartTimer(string obj)
        {
            if (App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.BtInline)
            {
                InstantiateProcessValueParser();
                if (_processValueParser != null && IsProcessValueReceived == true)
                {
                    _processValueParser.IsTimerActive = true;
                }
            }
        }

        /// <summary>
        /// On carousel disappearing, releases the parser so the next appearing creates and
        /// initialises it afresh.
        /// </summary>
        private void StopTimer(string obj)
        {
            if (App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.BtInline)
            {
                StopFetchingProcessValues();
            }
        }

        /// <summary>
        /// Turns off the parser timer, lets the parser clean up and clears the shared reference.
        /// The final line then blocks the calling thread for up to 500 ms, the Wait timeout.
        /// </summary>
        private void StopFetchingProcessValues()
        {
            if (_processValueParser != null)
            {
                _processValueParser.IsTimerActive = false;
                _processValueParser.CleanUpResources();
                _processValueParser = null;
            }
            Task.Delay(1000).Wait(500);
        }

        /// <summary>
        /// Always turns off active-event polling on an existing parser. Removing the message and
        /// Bluetooth subscriptions and releasing the parser is skipped while _eventScreenLoading is
        /// true. This runs from errors, disconnections and the unsubscribe callback, so it may be
        /// called several times.
        /// </summary>
        public void StopFetching()
        {
            try
            {
                if (_processValueParser != null)
                {
                    _processValueParser.shouldGetActiveEvents = false;
                }
                if (!_eventScreenLoading)
                {
                    UnsubscribeToMessagingCenterEvents();
                    MessagingCenter.Unsubscribe<InlineEventsProcessedMessage>(this, "EventProcessed");
                    StopFetchingProcessValues();
                }

            }
            catch (Exception exception)
            {
                ExtensionMethodHelper.WriteCustomLogsToConsole("Process value page exception", "StopFetching");
                exception.WriteExceptionToConsole();
            }

        }

        /// <summary>
        /// Runs on the main thread, so concurrent callers are serialized and the flag check allows
        /// only one pop per wait popup.
        /// </summary>
        private void CloseWaitingPopup()
        {
            try
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!_isWaitPopupShown) return;
                    _isWaitPopupShown = false;
                    await this.PopPopupAsync();
                });

            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Static hook typed by the carousel page model's delegate. The constructor points it at
        /// UnsubscribeEventsCallback.
        /// </summary>
        public static CockpitCarouselPageModel.UnsubscribeEvents UnsubscribeEvents;

        #endregion

        #region Private Methods

        /// <summary>
        /// Every subscription here has a matching removal in UnsubscribeToMessagingCenterEvents.
        /// Keep both lists in step when adding a message, or handlers stay attached after the page
        /// stops fetching.
        /// </summary>
        private void SubscribeToMessagingCenterEvents()
        {
            MessagingCenter.Subscribe<ProcessValueReceivedMessage, List<ProcessValueModel>>(this, "ProcessValueReceived",
                ProcessValueReceived);
            MessagingCenter.Subscribe<DeviceIOLinkErrorMessage, Dictionary<string, object>>(this,
                Constants.MessagingKeyDeviceIOLinkError, ProcessDeviceIOLinkError);
            MessagingCenter.Subscribe<UpdateProcessStatusMessage, string>(this,
                Constants.MessagingKeyUpdateProcessStatus, UpdateProcessStatus);
            MessagingCenter.Subscribe<ProcessValueDeviceChangedMessage>(this, Constants.MessagingKeyProcessValueDeviceChanged, ProcessValueDeviceChanged);
            MessagingCenter.Subscribe<IODDNotAvailableMessage, string>(this, Constants.MessagingKeyIODDNotAvailable, IODDNotAvailableMethod);
            MessagingCenter.Subscribe<ProcessValuePageBackPressedMessage>(this, Constants.MessagingKeyProcessValuePageBackPressedMessage, ProcessValuePageBackPressedMessageReceived);
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected", BluetoothDisconnectionMessageReceived);
            MessagingCenter.Subscribe<PlugNameReceivedMessage>(this, "PlugNameReceivedMessage", PlugNameReceivedMessageExecuted);
            MessagingCenter.Subscribe<InlineEventsProcessedMessage>(this, "EventProcessed", InlineEventsProcessedMessageReceived);
            // DeviceDisconnected is a static event, so this instance stays referenced until the
            // handler is removed.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
        }

        /// <summary>
        /// Stops fetching first, then acts once per disconnection. While the popup flag is set,
        /// further notices return; otherwise it sets both flags, pops all popups and builds the
        /// disconnection dialog, whose close handler resets the flags.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            try
            {
                StopFetching();

                if (_bluetoothDisconnectionPopupShown) return;
                _isErrorShown = true;
                _bluetoothDisconnectionPopupShown = true;
                await this.PopAllPopupAsync();
                var popup = new zennetraDialogObject
                {
                    Caption = Localization.pvrResource.DlgBluetoothDisconnected,
                    PosButtonText = Localization.pvrResource.CmnDlgOK
                };
                popup.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UnsubscribeToMessagingCenterEvents()
        {
            MessagingCenter.Unsubscribe<ProcessValueReceivedMessage, List<ProcessValueModel>>(this,
                "ProcessValueReceived");
            MessagingCenter.Unsubscribe<DeviceIOLinkErrorMessage, Dictionary<string, object>>(this,
                Constants.MessagingKeyDeviceIOLinkError);
            MessagingCenter.Unsubscribe<UpdateProcessStatusMessage, string>(this, Constants.MessagingKeyUpdateProcessStatus);
            MessagingCenter.Unsubscribe<ProcessValueDeviceChangedMessage>(this, Constants.MessagingKeyProcessValueDeviceChanged);
            MessagingCenter.Unsubscribe<IODDNotAvailableMessage, string>(this, Constants.MessagingKeyIODDNotAvailable);
            MessagingCenter.Unsubscribe<ProcessValuePageBackPressedMessage>(this, Constants.MessagingKeyProcessValuePageBackPressedMessage);
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected");
            MessagingCenter.Unsubscribe<PlugNameReceivedMessage>(this, "PlugNameReceivedMessage");
            MessagingCenter.Unsubscribe<InlineEventsProcessedMessage>(this, "EventProcessed");
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
        }

        /// <summary>
        /// Any IODD-not-available notice ends fetching and shows the localized no-IODD error.
        /// </summary>
        private void IODDNotAvailableMethod(IODDNotAvailableMessage sender, string args)
        {
            try
            {
                ShowErrorAndNavigateBack(Localization.pvrResource.DlgNoIODD);
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Stops fetching even when no dialog will be shown. The dialog is skipped for blank text,
        /// for an already open error, or while the page is disappearing; otherwise, on the main
        /// thread, it closes the wait popup, waits one second, then pushes the dialog.
        /// </summary>
        private void ShowErrorAndNavigateBack(string errorMessage)
        {
            try
            {
                StopFetching();
                if (string.IsNullOrWhiteSpace(errorMessage)) return;
                if (_isErrorShown || _isDisappearing) return;
                // Set before the asynchronous push, so a second error arriving during the
                // one-second delay returns early.
                _isErrorShown = true;
                var popup = new zennetraDialogObject(errorMessage);
                popup.PopupPageClosed += ErrorPopupClosed;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CloseWaitingPopup();
                    await Task.Delay(1000);
                    await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(popup));
                });
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Clears the error flag before the type check, so any sender re-enables error dialogs;
        /// only a zennetraDialogObject has the handler removed.
        /// </summary>
        private void ErrorPopupClosed(object sender, EventArgs e)
        {
            try
            {
                var obj = sender as zennetraDialogObject;
                _isErrorShown = false;
                if (obj == null) return;
                obj.PopupPageClosed -= ErrorPopupClosed;
                var pageCount = CurrentPage.Navigation.NavigationStack.Any();
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Setting null first raises a change with null before the fresh empty list arrives. The
        /// empty list makes ProcessValueReceived take its build branch again, and the height reset
        /// lets that branch set ListHeight.
        /// </summary>
        private void ProcessValueDeviceChanged(ProcessValueDeviceChangedMessage sender)
        {
            ProcessValueList = null;
            ProcessValueList = new ObservableCollection<ProcessValueModel>();
            IsHeightCalculated = false;
        }

        /// <summary>
        /// Writes the status into the wait popup's label on the main thread. Nothing happens when
        /// there is no wait popup or label.
        /// </summary>
        private void UpdateProcessStatus(UpdateProcessStatusMessage arg1, string status)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_wait != null && _wait.processingStatus != null)
                    {
                        _wait.processingStatus.Text = status;
                    }

                });
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Dispatches on the dictionary's keys, on the main thread. A true ErrorInFetchingFirstTime
        /// wins: the timer stops and a generic IO-Link popup appears. With ErrMessage, the
        /// not-in-operate-mode and unknown messages pause the timer and show a popup, while invalid
        /// process data blanks existing rows or decodes rows from hex into an empty list. Without
        /// ErrMessage, a disconnected sensor or a false IsValid blanks the rows and sets an error
        /// text, with no popup.
        /// </summary>
        private void ProcessDeviceIOLinkError(DeviceIOLinkErrorMessage sender, Dictionary<string, object> args)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // ShowIoLinkErrorPopup reads its message under this same key.
                    const string key = "ErrMessage";
                    if (args.CheckIfKeyExistsInDictionary("ErrorInFetchingFirstTime") && args.GetValueOfKey<bool>("ErrorInFetchingFirstTime")) {
                        if (_processValueParser != null)
                        {
                            _processValueParser.IsTimerActive = false;
                        }
                        // The localized generic text replaces whatever ErrMessage the dictionary
                        // held.
                        ShowIoLinkErrorPopup(new Dictionary<string, object> { { key, Localization.pvrResource.DlgIoLinkError } });
                        return;
                    }
                    if (args.CheckIfKeyExistsInDictionary(key))
                    {
                        var msg = args.GetValueOfKey<string>(key);
                        if (msg.Equals(Constants.ErrorDeviceIsNotInOperateMode, StringComparison.OrdinalIgnoreCase))
                        {
                            if (_processValueParser != null)
                            {
                                _processValueParser.IsTimerActive = false;
                            }
                            ShowIoLinkErrorPopup(new Dictionary<string, object> { { key, Localization.pvrResource.DlgDeviceIsNotInOperateMode } });
                        }
                        else if (msg.Equals(Constants.ErrorPDInvalid, StringComparison.OrdinalIgnoreCase))
                        {
                            // If the list is null, nothing in this branch runs and no popup is
                            // shown.
                            if (ProcessValueList != null)
                            {
                                // Rows already exist, so they are kept but shown as invalid with
                                // empty values. The wait popup is closed because a response did
                                // arrive.
                                if (ProcessValueList.Count > 0)
                                {
                                    CloseWaitingPopup();
                                    IsProcessValueReceived = true;
                                    ProcessValueErrorText = Localization.pvrResource.TxtInvalid;
                                    // ToList iterates a snapshot of the collection, while the row
                                    // objects themselves are modified.
                                    ProcessValueList.ToList().ForEach(x => { x.Value = ""; x.IsValid = false; });
                                    return;
                                }
                                CloseWaitingPopup();
                                IsProcessValueReceived = true;
                                // Decoding needs the parser. Without it, the wait popup is closed
                                // but the list stays empty.
                                if (_processValueParser == null) return;
                                var processValue = args.GetValueOfKey<string>("ProcessDataInHex");
                                var isValid = args.GetValueOfKey<bool>("IsValid");
                                // Rows are decoded from the ProcessDataInHex string and the
                                // IsValid flag. For example, if two rows decode and
                                // ListItemHeight(1) returns 40, the first pass sets ListHeight to
                                // 2 × 40 + 10 = 90.
                                var PDList = new ObservableCollection<ProcessValueModel>(_processValueParser.DecodePDInHex(processValue, isValid));
                                tempList = new List<ProcessValueModel>(PDList);
                                if (!IsHeightCalculated)
                                {
                                    ListHeight = tempList.Count * CommonHelpers.ListItemHeight(1) + 10;
                                    IsHeightCalculated = true;
                                }

                                foreach (var item in PDList)
                                {
                                    ProcessValueList.Add(item);
                                }
                                // One-shot timer, since EnablePDValTimer returns false, that turns
                                // the parser timer on one second later.
                                Device.StartTimer(new TimeSpan(0, 0, 0, 1), EnablePDValTimer);
                                return;
                            }
                        }
                        else
                        {
                            // Any other ErrMessage is treated as a generic IO-Link error.
                            if (_processValueParser != null)
                            {
                                _processValueParser.IsTimerActive = false;
                            }
                            ShowIoLinkErrorPopup(new Dictionary<string, object> { { key, Localization.pvrResource.DlgIoLinkError } });
                        }
                    }
                    else
                    {
                        // Compared with false explicitly, so only an explicit disconnected flag
                        // blanks the rows; a missing key falls through to the IsValid check.
                        if (args.CheckIfKeyExistsInDictionary("IsDeviceConnected") && args.GetValueOfKey<bool>("IsDeviceConnected") == false)
                        {
                            if (ProcessValueList != null && ProcessValueList.Count > 0)
                            {
                                ProcessValueErrorText = Localization.pvrResource.ErrNoSensor;
                                ProcessValueList.ToList().ForEach(x => { x.Value = ""; x.IsValid = false; });
                            }
                            return;
                        }
                        // Invalid data with no rows yet does nothing here.
                        if (args.CheckIfKeyExistsInDictionary("IsValid") && args.GetValueOfKey<bool>("IsValid") == false && ProcessValueList != null && ProcessValueList.Count > 0)
                        {
                            ProcessValueErrorText = Localization.pvrResource.TxtInvalid;
                            ProcessValueList.ToList().ForEach(x => { x.Value = ""; x.IsValid = false; });
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Stops fetching and hides the event banner before the duplicate guard, so fetching stops
        /// even when no dialog appears. The dialog has only an OK button, which is its default.
        /// </summary>
        private void ShowIoLinkErrorPopup(Dictionary<string, object> arg2)
        {
            try
            {
                ActiveEventsPresent = false;
                StopFetching();

                if (_isErrorShown || _isDisappearing) return;
                _isErrorShown = true;
                // Every caller in this class builds the dictionary with the ErrMessage key.
                var popup = new zennetraDialogObject(Localization.pvrResource.DlgDeviceErrorTitle, arg2["ErrMessage"].ToString(), Localization.pvrResource.CmnDlgOK);
                popup.PopupPageClosed += ErrorMessagePopupClosed;
                popup.IsCancelAvailable = false;
                popup.IsPosButtonIsDefault = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CloseWaitingPopup();
                    await Task.Delay(1000);
                    await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(popup));
                });
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Clears the error flag and detaches itself; a positive result leads to
        /// NavigateToDeviceFunctionsPage.
        /// </summary>
        private void ErrorMessagePopupClosed(object sender, EventArgs e)
        {
            try
            {
                _isErrorShown = false;
                (sender as zennetraDialogObject).PopupPageClosed -= ErrorMessagePopupClosed;
                if ((sender as zennetraDialogObject).PosResult)
                {
                    NavigateToDeviceFunctionsPage();
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(true, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Queues the popping of all popups on the main thread without awaiting it, so this returns
        /// before the popups are gone.
        /// </summary>
        private void NavigateToDeviceFunctionsPage()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () => { await this.PopAllPopupAsync(); });
                var pageCount = CurrentPage.Navigation.NavigationStack.Any();
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// If the list is empty, the batch builds it: duplicates are dropped, the height is set
        /// once, and the parser timer is re-enabled after one second. If rows exist, each received
        /// item updates the first row with the same description, and unmatched items are ignored,
        /// so later batches never add rows. A null or empty batch leaves an empty list unchanged.
        /// </summary>
        private void ProcessValueReceived(ProcessValueReceivedMessage sender, List<ProcessValueModel> processValuesReceived)
        {
            CloseWaitingPopup();
            IsProcessValueReceived = true;
            if (ProcessValueList.Count != 0)
            {
                try
                {
                    foreach (var item in processValuesReceived)
                    {
                        // Matching is by description alone, and the first row with that
                        // description is updated.
                        var match = ProcessValueList.FirstOrDefault(x => { return x.Desc == item.Desc; });
                        if(match != null)
                        {
                            match.Value = item.Value;
                            match.Desc = item.Desc;
                            match.Unit = item.Unit;
                            match.IsValid = item.IsValid;
                            // Overwritten for each matched item, so it reflects the last matched
                            // item. For example, valid, invalid, valid leaves it empty.
                            ProcessValueErrorText = item.IsValid ? string.Empty : Localization.pvrResource.TxtInvalid;
                        }
                    }

                }
                catch (Exception exception)
                {
                    exception.WriteExceptionToConsole();
                }
            }
            else if (processValuesReceived?.Count > 0)
            {
                var processValueItems = new ObservableCollection<ProcessValueModel>();
                foreach (var item in processValuesReceived)
                {
                    // Keeps the first item for each description and unit pair. For example,
                    // (A,bar), (A,bar), (B,mm) gives two rows, A and B.
                    if (!processValueItems.Any(x => { return x.Desc == item.Desc && x.Unit == item.Unit; }))
                    {
                        processValueItems.Add(item);
                    }
                }
                if (!IsHeightCalculated)
                {
                    // The 10 is added once to the row total. For example, three rows at 40 each
                    // give 130.
                    ListHeight = processValueItems.Count * CommonHelpers.ListItemHeight(1) + 10;
                    IsHeightCalculated = true;
                }
                // Swapping the whole collection raises one ProcessValueList change rather than one
                // per added item.
                ProcessValueList = processValueItems;
                Device.StartTimer(new TimeSpan(0, 0, 0, 1), EnablePDValTimer);
            }
        }

        /// <summary>
        /// Returning false makes Device.StartTimer run this once. The parser timer is switched on
        /// only if values have arrived and the parser still exists, so a parser released in the
        /// meantime stays released.
        /// </summary>
        private bool EnablePDValTimer()
        {
            if (IsProcessValueReceived == true && _processValueParser != null)
            {
                _processValueParser.IsTimerActive = true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing while a parser is held. Otherwise it takes ProcessValueParser.Instance,
        /// gives it new empty event lists, enables active-event polling, hides the banner, and
        /// starts the display.
        /// </summary>
        public void InstantiateProcessValueParser()
        {
            try
            {
                if (_processValueParser == null)
                {
                    _processValueParser = ProcessValueParser.Instance;
                    _processValueParser.EventsAvailable = new List<DeviceEventsModel>();
                    _processValueParser.PastEvents = new List<DeviceEventsModel>();
                    _processValueParser.shouldGetActiveEvents = true;
                    ActiveEventsPresent = false;
                    _processValueParser.InitiateProcessValueDisplay();
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A new Command is created on each get.
        /// </summary>
        public Command OnEventItemClickedCommnad =>
            new Command(OnEventItemClicked);

        /// <summary>
        /// Copies the parser's last event into the banner when its EventDescription is non-empty;
        /// the banner text itself comes from EventName. Otherwise the banner is hidden, and without
        /// a parser nothing changes.
        /// </summary>
        private void InlineEventsProcessedMessageReceived(InlineEventsProcessedMessage sender)
        {
            try
            {
                if (_processValueParser != null)
                {
                    if (_processValueParser.lastEvent != null && !string.IsNullOrEmpty(_processValueParser.lastEvent.EventDescription))
                    {
                        LastEventCode = _processValueParser.lastEvent.EventCode;
                        LastEventDescription = _processValueParser.lastEvent.EventName;
                        LastEventMode = _processValueParser.lastEvent.Mode.ToString();
                        LastEventState = _processValueParser.lastEvent.EventState;
                        ActiveEventsPresent = true;
                    }
                    else
                    {
                        ActiveEventsPresent = false;
                    }
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole();
            }
        }

        /// <summary>
        /// Only sends GoToEventScreenMessage with this page model as sender; this class does not
        /// handle that message.
        /// </summary>
        public void OnEventItemClicked()
        {
            MessagingCenter.Send(this, "GoToEventScreenMessage");
        }

        #endregion 

        #region Helper Methods

        /// <summary>
        /// Returns true when a click should be skipped. The first call locks and starts a one-shot
        /// timer; calls within that window return true.
        /// </summary>
        private bool DisableMultiClick()
        {
            // If command is already locked - skip execution
            if (_lockCommand) return true;

            // Lock Command
            _lockCommand = true;

            // Set timer to unlock command after predefined time
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime),
                TimerElapsed);

            // Return value indicating if command should be executed
            // if command was locked then skip execution otherwise start command 
            return false;
        }

        private bool TimerElapsed()
        {
            // Unlock Command
            _lockCommand = false;
            return false;
        }

        /// <summary>
        /// Pops all popups and clears the static disconnection flag; the check only avoids writing
        /// false over false.
        /// </summary>
        private async void ProcessValuePageBackPressedMessageReceived(ProcessValuePageBackPressedMessage obj)
        {
            try
            {

                await this.PopAllPopupAsync();

                if (StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated)
                {
                    StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(true, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same steps as CrossBluetooth_DeviceDisconnected, reached through the
        /// BluetoothDisconnected message. The shared flag makes whichever path arrives second
        /// return after stopping fetching.
        /// </summary>
        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            try
            {
                StopFetching();

                if (_bluetoothDisconnectionPopupShown) return;
                _isErrorShown = true;
                _bluetoothDisconnectionPopupShown = true;
                await this.PopAllPopupAsync();
                var popup = new zennetraDialogObject
                {
                    Caption = Localization.pvrResource.DlgBluetoothDisconnected,
                    PosButtonText = Localization.pvrResource.CmnDlgOK
                };
                popup.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(true, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Resets both local flags and the static helper flag before the type check, so a later
        /// disconnection can be handled again.
        /// </summary>
        private void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                _isErrorShown = false;
                _bluetoothDisconnectionPopupShown = false;
                StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                var obj = sender as zennetraDialogObject;
                if (obj == null) return;
                obj.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(true, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Refreshes the shown plug name from app state whenever the message arrives; the message
        /// content is not used.
        /// </summary>
        private void PlugNameReceivedMessageExecuted(PlugNameReceivedMessage sender)
        {
            try
            {
                ConnectedDeviceName = App.CommonStates.SelectedConnectionFullPlugName;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }

        #endregion
        
    }
}
