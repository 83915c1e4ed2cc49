/*
 * Shows a network master's settings (IP address, subnet mask, default gateway, MAC address, host
 * name and application tag) from a MasterOverviewModel, lets the user edit the three static
 * addresses, and writes them back to the master. Each editable address keeps an Org_ baseline; its
 * command compares the edit with that baseline, marks the field changed and runs a dotted-quad
 * check, and any failing check blocks the write. The write and the blink signals are queued
 * through QueueCommand, and their ids go into a list guarded by a lock. AddQueueSubscription
 * filters QueueProcessor responses down to those ids and hands them to HandleObserverResponse,
 * which shows the write result and drops the subscription once no ids remain. Blinking is driven
 * by a 2.1-second timer that queues up to 30 signal commands, and leaving the page stops that
 * timer and detaches the disconnection handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using DrateMex.Classes;
using DrateMex.Classes.IoTCoreClasses.Models;
using DrateMex.Pages;
using DrateMex.POC_Area.Classes.IoTCoreClasses.Models;
using DrateMex.Resources.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace DrateMex.PageModels
{
    /// <summary>
    /// Expects Init to supply the model before the view appears, because UpdateMasterDetails does
    /// nothing without one.
    /// </summary>
    public class MasterParameterPageModel : BasePageModel
    {
        #region Member variables
        /// <summary>
        /// List does not override Equals, so this compares references: assigning a new list with
        /// the same items still raises a change.
        /// </summary>
        private List<object> _dhcpStaticIPPickerList;

        public List<object> DhcpStaticIPPickerList
        {
            get { return _dhcpStaticIPPickerList; }
            set
            {
                if (Equals(DhcpStaticIPPickerList, value)) return;
                _dhcpStaticIPPickerList = value;
                RaisePropertyChanged(nameof(DhcpStaticIPPickerList));
            }
        }

        // Static IP Address
        private string _ipAddress;

        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                // Ordinal comparison treats null and "" as different. Every distinct assignment,
                // including the copy made while loading, marks the page dirty and sets
                // _isIPAddressChanged. Raising the notification for IPAddressCommand makes
                // bindings read the command again, and its getter builds a new Command each time.
                if (string.Equals(_ipAddress, value, StringComparison.Ordinal)) return;
                _ipAddress = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(IPAddressCommand));
                RaisePropertyChanged(nameof(IPAddress));
                IsDirtyChange = true;
                _isIPAddressChanged = true;
            }
        }

        private string _org_IPAddress;

        /// <summary>
        /// Baseline taken right after loading; IPAddressCommandClicked compares the current edit
        /// against it.
        /// </summary>
        public string Org_IPAddress
        {
            get { return _org_IPAddress; }
            set
            {
                if (string.Equals(_org_IPAddress, value, StringComparison.Ordinal)) return;
                _org_IPAddress = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(IPAddressCommand));
                RaisePropertyChanged(nameof(Org_IPAddress));
            }
        }

        /// <summary>
        /// Set by the IPAddress setter for any distinct value and cleared at the end of
        /// UpdateMasterDetails.
        /// </summary>
        public bool _isIPAddressChanged;

        private bool _isIPAddressValueChanged;
        /// <summary>
        /// True while the edited IP differs from Org_IPAddress, as decided by
        /// IPAddressCommandClicked; WriteToDeiveCommandClicked clears it after queuing the write.
        /// </summary>
        public bool IsIPAddressValueChanged
        {
            get { return _isIPAddressValueChanged; }
            set
            {
                if (_isIPAddressValueChanged == value) return;
                _isIPAddressValueChanged = value;
                RaisePropertyChanged(nameof(IsIPAddressValueChanged));
            }
        }

        // Static Subnet Mask
        private string _subnetMask;

        /// <summary>
        /// Same pattern as IPAddress: a distinct value marks the page dirty and sets
        /// _isSubnetMaskChanged.
        /// </summary>
        public string SubnetMask
        {
            get { return _subnetMask; }
            set
            {
                if (string.Equals(_subnetMask, value, StringComparison.Ordinal)) return;
                _subnetMask = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(SubnetMaskCommand));
                RaisePropertyChanged(nameof(SubnetMask));
                IsDirtyChange = true;
                _isSubnetMaskChanged = true;
            }
        }

        string _org_SubnetMask;

        /// <summary>
        /// Baseline for SubnetMaskCommandClicked, taken at load.
        /// </summary>
        public string Org_SubnetMask
        {
            get { return _org_SubnetMask; }
            set
            {
                if (string.Equals(_org_SubnetMask, value, StringComparison.Ordinal)) return;
                _org_SubnetMask = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(SubnetMaskCommand));
                RaisePropertyChanged(nameof(Org_SubnetMask));
            }
        }

        public bool _isSubnetMaskChanged;

        private bool _isSubnetMaskValueChanged;
        public bool IsSubnetMaskValueChanged
        {
            get { return _isSubnetMaskValueChanged; }
            set
            {
                if (_isSubnetMaskValueChanged == value) return;
                _isSubnetMaskValueChanged = value;
                RaisePropertyChanged(nameof(IsSubnetMaskValueChanged));
            }
        }

        // Static Default Gateway
        private string _defaultGateway;

        /// <summary>
        /// Same pattern as IPAddress, for the gateway.
        /// </summary>
        public string DefaultGateway
        {
            get { return _defaultGateway; }
            set
            {
                if (string.Equals(_defaultGateway, value, StringComparison.Ordinal)) return;
                _defaultGateway = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(DefaultGatewayCommand));
                RaisePropertyChanged(nameof(DefaultGateway));
                IsDirtyChange = true;
                _isDefaultGatewayChanged = true;
            }
        }

        string _org_DefaultGateway;

        /// <summary>
        /// Baseline for DefaultGatewayCommandClicked, taken at load.
        /// </summary>
        public string Org_DefaultGateway
        {
            get { return _org_DefaultGateway; }
            set
            {
                if (string.Equals(_org_DefaultGateway, value, StringComparison.Ordinal)) return;
                _org_DefaultGateway = value;
                //Highlight Text Fields
                RaisePropertyChanged(nameof(DefaultGatewayCommand));
                RaisePropertyChanged(nameof(Org_DefaultGateway));
            }
        }

        public bool _isDefaultGatewayChanged;

        private bool _isDefaultGatewayValueChanged;
        public bool IsDefaultGatewayValueChanged
        {
            get { return _isDefaultGatewayValueChanged; }
            set
            {
                if (_isDefaultGatewayValueChanged == value) return;
                _isDefaultGatewayValueChanged = value;
                RaisePropertyChanged(nameof(IsDefaultGatewayValueChanged));
            }
        }

        private bool _iPAddressError;
        /// <summary>
        /// Set from the dotted-quad check; if this or either of the other two error flags is true,
        /// WriteToDeiveCommandClicked returns before sending anything.
        /// </summary>
        public bool IPAddressError
        {
            get
            {
                return _iPAddressError;
            }
            set
            {
                if (_iPAddressError == value) return;
                _iPAddressError = value;
                RaisePropertyChanged(nameof(IPAddressError));
            }
        }


        private bool _subnetMaskError;

        public bool SubnetMaskError
        {
            get
            {
                return _subnetMaskError;
            }
            set
            {
                if (_subnetMaskError == value) return;
                _subnetMaskError = value;
                RaisePropertyChanged(nameof(SubnetMaskError));
            }
        }


        private bool _defaultGatewayError;
        public bool DefaultGatewayError
        {
            get
            {
                return _defaultGatewayError;
            }
            set
            {
                if (_defaultGatewayError == value) return;
                _defaultGatewayError = value;
                RaisePropertyChanged(nameof(DefaultGatewayError));

            }
        }

        private bool _isIPAddressAvailable;

        /// <summary>
        /// Turned on together with the other availability flags only when the model has a non-empty
        /// MAC address.
        /// </summary>
        public bool IsIPAddressAvailable
        {
            get { return _isIPAddressAvailable; }
            set
            {
                if (_isIPAddressAvailable == value) return;
                _isIPAddressAvailable = value;
                RaisePropertyChanged(nameof(IsIPAddressAvailable));
            }
        }

        private bool _isSubnetMaskAvailable;

        public bool IsSubnetMaskAvailable
        {
            get { return _isSubnetMaskAvailable; }
            set
            {
                if (_isSubnetMaskAvailable == value) return;
                _isSubnetMaskAvailable = value;
                RaisePropertyChanged(nameof(IsSubnetMaskAvailable));
            }
        }

        private bool _isDefaultGatewayAvailable;

        public bool IsDefaultGatewayAvailable
        {
            get { return _isDefaultGatewayAvailable; }
            set
            {
                if (_isDefaultGatewayAvailable == value) return;
                _isDefaultGatewayAvailable = value;
                RaisePropertyChanged(nameof(IsDefaultGatewayAvailable));
            }
        }

        // Application Specific Tag
        private string _applicationSpecTag;

        /// <summary>
        /// Shown only; unlike the address properties, it does not mark the page dirty.
        /// </summary>
        public string ApplicationSpecTag
        {
            get { return _applicationSpecTag; }
            set
            {
                if (string.Equals(_applicationSpecTag, value, StringComparison.Ordinal)) return;
                _applicationSpecTag = value;
                RaisePropertyChanged(nameof(ApplicationSpecTag));
            }
        }


        // Mac Address
        private string _macAddress;

        public string MacAddress
        {
            get { return _macAddress; }
            set
            {
                if (string.Equals(_macAddress, value, StringComparison.Ordinal)) return;
                _macAddress = value;
                RaisePropertyChanged(nameof(MacAddress));
            }
        }

        // Host Name
        private string _hostName;

        public string HostName
        {
            get { return _hostName; }
            set
            {
                if (string.Equals(_hostName, value, StringComparison.Ordinal)) return;
                _hostName = value;
                RaisePropertyChanged(nameof(HostName));
            }
        }

        // DHCP Mode
        private int _dhcpMode;

        /// <summary>
        /// Loaded with Convert.ToInt32 from the model's DHCP value; the write sends dhcp 0 whatever
        /// this holds.
        /// </summary>
        private int DHCPMode
        {
            get { return _dhcpMode; }
            set
            {
                if (_dhcpMode == value) return;
                _dhcpMode = value;
                RaisePropertyChanged(nameof(DHCPMode));
            }
        }

        private bool _isDirtyChange;
        /// <summary>
        /// Set by the three address setters, and reset to false by the loader and on appearing.
        /// </summary>
        public bool IsDirtyChange
        {
            get { return _isDirtyChange; }
            set
            {
                if (_isDirtyChange == value) return;
                _isDirtyChange = value;
                RaisePropertyChanged(nameof(IsDirtyChange));
            }
        }

        //Blink
        private bool _isBlinkStarted;
        /// <summary>
        /// Set true when a blink starts and false on stop, on disappearing, or when the timer
        /// passes its 30th signal.
        /// </summary>
        public bool IsBlinkStarted
        {
            get { return _isBlinkStarted; }
            set
            {
                if (_isBlinkStarted == value) return;
                _isBlinkStarted = value;
                RaisePropertyChanged(nameof(IsBlinkStarted));
            }
        }

        /// <summary>
        /// Each getter returns a new Command on every read.
        /// </summary>
        public Command WriteToDeviceCommand => new Command(WriteToDeiveCommandClicked);
        public Command IPAddressCommand => new Command(IPAddressCommandClicked);
        public Command SubnetMaskCommand => new Command(SubnetMaskCommandClicked);
        public Command DefaultGatewayCommand => new Command(DefaultGatewayCommandClicked);
        public Command StartBlinkingCommand => new Command(StartBlinkingCommandClick);
        public Command StopBlinkingCommand => new Command(StopBlinkingCommandClick);

        /// <summary>
        /// Source of every displayed value; set in Init and read by UpdateMasterDetails.
        /// </summary>
        private MasterOverviewModel _bindingModel;
        private bool _isHostNameAvailable;
        public bool IsHostNameAvailable
        {
            get
            {
                return _isHostNameAvailable;
            }
            set
            {
                if (_isHostNameAvailable == value) return;
                _isHostNameAvailable = value;
                RaisePropertyChanged(nameof(IsHostNameAvailable));
            }
        }
        private bool _isMacAddressAvailable;

        public bool IsMacAddressAvailable
        {
            get
            {
                return _isMacAddressAvailable;
            }
            set
            {
                if (_isMacAddressAvailable == value) return;
                _isMacAddressAvailable = value;
                RaisePropertyChanged(nameof(IsMacAddressAvailable));
            }
        }

        private bool _isDisappearing;
        /// <summary>
        /// Number of signal commands queued since the current blink start: -1 until the first
        /// start, then reset to 0 on start, on auto-stop and on disappearing.
        /// </summary>
        private int _blinkCount = -1;

        /// <summary>
        /// Stays false until UpdateMasterDetails has finished its one-second delay; until then the
        /// three ValueChanged validators do nothing, so no error flags are raised while loading.
        /// </summary>
        private bool _isPageinitialized;

        /// <summary>
        /// Created anew on each blink start; its Elapsed event fires on a thread-pool thread, not
        /// the UI thread.
        /// </summary>
        private System.Timers.Timer _startStopBlinkTimer;

        /// <summary>
        /// Ids of queued commands that still await a response, with one entry per queued command,
        /// so the same id can appear many times. Ids are added from the UI and timer threads, read
        /// by the subscription filter and removed on the observer thread, so every access takes
        /// _commandIdsLock.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();

        private readonly object _commandIdsLock = new object();

        /// <summary>
        /// Holds at most one live response subscription; AddQueueSubscription replaces it and
        /// HandleObserverResponse disposes it once the id list is empty.
        /// </summary>
        private IDisposable _commandSubscription;
        #endregion Member variables

        #region Construction and Initialization
        public MasterParameterPageModel()
        {
        }
        /// <summary>
        /// A null initData leaves _bindingModel unchanged; any other value must be a
        /// MasterOverviewModel, or the cast throws.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                _bindingModel = (MasterOverviewModel)initData;
            }
        }
        #endregion Construction and Initialization

        #region Override methods
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Paired with the removal in ViewIsDisappearing, so repeated appearances do not stack
            // handlers and raise several popups.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            // UpdateMasterDetails is async void, so only the part before its one-second delay has
            // run when the following lines execute.
            UpdateMasterDetails();
            IsDirtyChange = false;
            IsHostNameAvailable = false;
        }


        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            // Signal Response
            if (_startStopBlinkTimer != null)
            {
                // Only when a blink timer exists: clears the flag and count and stops the timer,
                // so no more signal commands are queued once the page has left.
                IsBlinkStarted = false;
                _blinkCount = 0;
                _startStopBlinkTimer.Enabled = false;
                _startStopBlinkTimer.Stop();
            }
        }

        /// <summary>
        /// An async void event handler that shows the disconnection popup whenever the Bluetooth
        /// plugin reports a lost connection while this page is shown.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Copies the model into the bound properties. An empty MAC address means no data, and the
        /// method returns before changing anything. Each Org_ baseline is taken right after its
        /// value is copied. The change and error flags are cleared only after all the copies,
        /// because each address setter marks the page dirty.
        /// </summary>
        private async void UpdateMasterDetails()
        {
            if (_bindingModel == null) return;
            if (string.IsNullOrEmpty(_bindingModel.MacAddress)) return;

            IsIPAddressAvailable = true;
            IsSubnetMaskAvailable = true;
            IsDefaultGatewayAvailable = true;
            IsMacAddressAvailable = true;

            // IP Adress
            IPAddress = _bindingModel.IpAddress;
            Org_IPAddress = IPAddress;


            // Subnet Mask
            SubnetMask = _bindingModel.SubnetMask;
            Org_SubnetMask = SubnetMask;

            // Default Gateway
            DefaultGateway = _bindingModel.DefaultGateway;
            Org_DefaultGateway = DefaultGateway;

            // Application Specific Tag
            ApplicationSpecTag = _bindingModel.AppSpecTag;

            // Mac Adress
            MacAddress = _bindingModel.MacAddress;

            // Host Name
            if (!string.IsNullOrEmpty(_bindingModel.HostName))
            {
                HostName = _bindingModel.HostName;
                IsHostNameAvailable = true;
            }


            // DHCP Mode
            DHCPMode = Convert.ToInt32(_bindingModel.DHCP);


            _isIPAddressChanged = false;
            _isSubnetMaskChanged = false;
            _isDefaultGatewayChanged = false;

            IsDirtyChange = false;
            IPAddressError = false;
            SubnetMaskError = false;
            DefaultGatewayError = false;
            // Waits one second before hiding the wait popup and enabling validation, so validator
            // calls that arrive in this window are ignored.
            await Task.Delay(1000);
            await HideWaitPopup();
            _isPageinitialized = true;
        }
        #endregion Override methods

        #region Validations
        public void IPAddressValueChanged(string ipAddress)
        {
            if (_isPageinitialized)
            {
                bool isvalid = ValidateIPSubnetDefaultAddresses(ipAddress);
                if (isvalid)
                {
                    IPAddressError = false;
                }
                else
                {
                    IPAddressError = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as IPAddressValueChanged, for the subnet mask.
        /// </summary>
        public void SubnetMaskValueChanged(string subnetMask)
        {
            if (_isPageinitialized)
            {
                bool isvalid = ValidateIPSubnetDefaultAddresses(subnetMask);
                if (isvalid)
                {
                    SubnetMaskError = false;
                }
                else
                {
                    SubnetMaskError = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as IPAddressValueChanged, for the default gateway.
        /// </summary>
        public void DefaultGatewayValueChanged(string defaultgateway)
        {
            if (_isPageinitialized)
            {
                bool isvalid = ValidateIPSubnetDefaultAddresses(defaultgateway);
                if (isvalid)
                {
                    DefaultGatewayError = false;
                }
                else
                {
                    DefaultGatewayError = true;
                }
            }
        }

        private bool ValidateIPSubnetDefaultAddresses(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            Regex regex = new Regex(@"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (!regex.IsMatch(value))
            {
                return false;
            }
            return true;
        }
        #endregion Validations

        #region UI Commands
        private void IPAddressCommandClicked()
        {
            if (Org_IPAddress != IPAddress)
            {
                IsIPAddressValueChanged = true;
                IPAddressValueChanged(IPAddress);
            }
            else
            {
                IsIPAddressValueChanged = false;
                IPAddressError = false;
            }
        }

        /// <summary>
        /// Same logic as IPAddressCommandClicked, for the subnet mask.
        /// </summary>
        private void SubnetMaskCommandClicked()
        {
            if (Org_SubnetMask != SubnetMask)
            {
                IsSubnetMaskValueChanged = true;
                SubnetMaskValueChanged(SubnetMask);
            }
            else
            {
                IsSubnetMaskValueChanged = false;
                SubnetMaskError = false;
            }
        }

        /// <summary>
        /// Same logic as IPAddressCommandClicked, for the default gateway.
        /// </summary>
        private void DefaultGatewayCommandClicked()
        {
            if (Org_DefaultGateway != DefaultGateway)
            {
                IsDefaultGatewayValueChanged = true;
                DefaultGatewayValueChanged(DefaultGateway);
            }
            else
            {
                IsDefaultGatewayValueChanged = false;
                DefaultGatewayError = false;
            }
        }

        /// <summary>
        /// Sends all three static values at once, with dhcp 0, as command 101 to
        /// /iotsetup/network/setblock. The body is a JObject whose "datatoset" property holds the
        /// IoTNetwork object. The wait popup is hidden once the command is queued, not when the
        /// master answers; the outcome arrives later through HandleObserverResponse.
        /// </summary>
        private async void WriteToDeiveCommandClicked()
        {
            if (IPAddressError || SubnetMaskError || DefaultGatewayError) return;
            await ShowWaitCursor();
            // The filter reads the id list when each event arrives, so the 101 added below is
            // still matched even though the subscription is made first.
            AddQueueSubscription();
            
            var ipAddress = IPAddress;
            var subnetMask = SubnetMask;
            var ipDefaultGateway = DefaultGateway;

            // The IoTNetwork class is used with JSON serialization to create the JSON body which will be posted to the master.
            IoTNetwork sendObject = new IoTNetwork
            {
                ipaddress = ipAddress,
                subnetmask = subnetMask,
                ipdefaultgateway = ipDefaultGateway,
                dhcp = 0
            };
            var mergedJSON = JsonConvert.SerializeObject(sendObject);

            JObject finalDataObject = new JObject();
            finalDataObject.Add(new JProperty("datatoset", JToken.FromObject(sendObject)));
            // The id list is shared with the timer and observer threads.
            lock (_commandIdsLock)
            {
                _commandIdsToListen.Add(QueueCommand(101, "ChangeAllNetworkSettings", "/iotsetup/network/setblock", finalDataObject)); //ChangeAllNetworkSettings
            }

            // Reset flags, so button can't be pressed.
            IPAddressError = false;
            SubnetMaskError = false;
            DefaultGatewayError = false;
            IsIPAddressValueChanged = false;
            IsSubnetMaskValueChanged = false;
            IsDefaultGatewayValueChanged = false;
            
            await HideWaitPopup();
        }

        private async void StartBlinkingCommandClick()
        {
            // The flag is set before the timer exists, so the view shows the new state at once.
            IsBlinkStarted = true;
            StartOrStopBlinkOnMaster(true);
        }

        private async void StopBlinkingCommandClick()
        {
            IsBlinkStarted = false;
            StartOrStopBlinkOnMaster(false);
        }

        /// <summary>
        /// Start builds a new 2.1-second timer and resets the count; stop halts the current timer
        /// without disposing it. The wait cursor covers only this setup, because the signal
        /// commands are sent later from the timer.
        /// </summary>
        private async void StartOrStopBlinkOnMaster(bool isStartBlink)
        {
            await ShowWaitCursor();
            if (isStartBlink)
            {
                _startStopBlinkTimer = new System.Timers.Timer(2100);
                _startStopBlinkTimer.Elapsed += StartStopBlinkTimer_Elapsed;
                _startStopBlinkTimer.Enabled = true;
                _startStopBlinkTimer.Start();
                _blinkCount = 0;
            }
            else
            {
                _startStopBlinkTimer.Enabled = false;
                _startStopBlinkTimer.Stop();
            }
            await HideWaitPopup();
        }

        /// <summary>
        /// Runs on a timer thread. With the count reset to 0, the ticks seeing counts 0 through 29
        /// each queue one signal command (id 102), 30 in all over about 63 seconds; the next tick
        /// sees 30 and stops. Each queuing tick recreates the response subscription and replaces
        /// the previous one.
        /// </summary>
        private void StartStopBlinkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_blinkCount <= 29)
            {
                AddQueueSubscription();
                lock (_commandIdsLock)
                {
                    _commandIdsToListen.Add(QueueCommand(102,"BlinkLEDOnMaster", "/firmware/signal"));
                }
                _blinkCount++;
            }
            else
            {
                // The stop runs on the main thread because IsBlinkStarted is bound to the view.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    IsBlinkStarted = false;
                    _blinkCount = 0;
                    _startStopBlinkTimer.Enabled = false;
                    _startStopBlinkTimer.Stop();
                });
            }
        }

        /// <summary>
        /// Does nothing when the title is blank, and a blank text selects the one-argument dialog
        /// constructor. Failures while pushing the popup are logged, not rethrown, because callers
        /// run it inside fire-and-forget main-thread actions.
        /// </summary>
        private async Task ShowMessage(string title, string text = "")
        {
            try
            {
                if (_isDisappearing) return;

                if (!string.IsNullOrWhiteSpace(title))
                {
                    zennetraDialogObject MsgObj; 
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        MsgObj = new zennetraDialogObject(title);
                    }
                    else
                    {
                        MsgObj = new zennetraDialogObject(title, text);
                    }

                    await CurrentPage.Navigation.PushPopupAsync(new Pages.zennetraPopupPage(MsgObj));
                    
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ShowMessage));
            }
        }
        #endregion UI Commands

        #region Command Interface
        private void AddQueueSubscription()
        {
            // Errors and completion from the stream are ignored; only responses reach
            // HandleObserverResponse.
            IObserver<IoTCommandResponseEventArgs> responseObserver = Observer.Create<IoTCommandResponseEventArgs>(
                (result) =>
                {
                    HandleObserverResponse(result);
                },
                (onerror) =>
                {
                },
                () =>
                {
                });

            // Disposing first leaves at most one subscription, so a response is never handled
            // twice. Events from QueueProcessor.Instance pass only if their CommandId is in the id
            // list, and are then observed on a new thread.
            _commandSubscription?.Dispose();
            _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => { lock (_commandIdsLock) { return _commandIdsToListen.Contains(x.EventArgs.CommandId); } })
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(responseObserver);
        }

        /// <summary>
        /// Each matching response removes one entry for its id, so ten queued signals need ten
        /// responses to empty the list. Only id 101 leads to a dialog: codes 200 and 233 show the
        /// success text, 400 and 500 show their own texts, and any other code shows nothing.
        /// </summary>
        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            try
            {
                lock (_commandIdsLock)
                if (result != null && _commandIdsToListen != null && _commandIdsToListen.Count > 0)
                {
                    _commandIdsToListen.Remove(result.CommandId);
                    if(result.CommandId != 102)
                    {
                        int responseCode = result.ResponseCode;
                        // Dialogs must be pushed on the main thread, and this handler runs on a
                        // scheduler thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (result.CommandId == 101)
                            {
                                if (responseCode == 233 || responseCode == 200)
                                {
                                    /* Message Dismiss with Ok Button */
                                    await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.TxtIPSettingsOkMessage).ConfigureAwait(true);

                                }
                                else if (responseCode == 400)
                                {
                                    await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.TxtBadRequestMessage).ConfigureAwait(true);
                                }
                                else if (responseCode == 500)
                                {
                                    await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.TxtInternalServerErrorMessage).ConfigureAwait(true);
                                }
                            }
                        });
                    }
                    // Still inside the lock. Disposing ends delivery until the next command calls
                    // AddQueueSubscription again.
                    if (_commandIdsToListen.Count == 0)
                    {
                        _commandSubscription?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(HandleObserverResponse));
            }
        }

        /// <summary>
        /// Builds an IoTCoreRequest and assigns Data only when it is given, so the signal command
        /// keeps the default. After SendCommand(true) it returns the request's CommandId, which
        /// callers record to match responses.
        /// </summary>
        private int QueueCommand(int commandId, string commandName, string url = "", object data = null)
        {
            IoTCoreRequest request = new IoTCoreRequest();
            request.Url = url;
            request.CommandId = commandId;
            request.CommandName = commandName;
            if (data!=null)
            {
                request.Data = data;
            }
            request.SendCommand(true);
            return request.CommandId;
        }
        #endregion Command Interface
    }
}
