/*
 * Reads an adapter's identity data and three tags over a command queue, shows them for editing,
 * and writes changed values back when the page goes away. Every queued command's id is added to
 * _commandIdsToListen. AddQueueSubscription passes through only responses whose id is still in
 * that list, and HandleObserverResponse removes each answered id. When the list empties, the
 * handler fills blank fields with defaults, disposes the subscription and hides the wait popup.
 * Each editable value has an Old copy, taken from the device response, and both the per-field
 * change flags and ChangeBTAdaperName compare against it. A factory reset runs through a
 * confirmation popup, command 105 and a fresh read of all details.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.Queuing;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Pages;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.Models;
using DrateMex.POC_Area.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;


namespace DrateMex.POC_Area.PageModels
{
    /// <summary>
    /// Page model behind the adapter information page; it inherits popup, navigation and
    /// wait-cursor helpers from BasePageModel.
    /// </summary>
    public class MultiAdapterInfoPageModel : BasePageModel
    {
        #region Private Variable
        /// <summary>
        /// Editable adapter name; it is compared against _oldAdaperName to decide whether a rename
        /// is written.
        /// </summary>
        private string _multiAdapterName;
        /// <summary>
        /// Set by AdapterNameCommandClicked when the edited name differs from the last name read or
        /// written.
        /// </summary>
        private bool _isAdapterNameValueChanged;
        /// <summary>
        /// True when the edited name is longer than 22 characters, the same limit
        /// ChangeBTAdaperName applies before writing.
        /// </summary>
        private bool _adapterNameError;
        private string _appSpecificTag;
        private bool _appSpecificTagValueChanged;
        private string _locationTag;
        private bool _locationTagValueChanged;
        private string _functionTag;
        private bool _functionTagValueChanged;
        private bool _isNewPlugNameErrorVisible;
        private string _firmwareVersion;
        private string _serialNumber;
        private string _macaddress;
        private string _vendor;
        private string _vendorText;
        private string _productName;
        private string _productText;
        private string _productCode;
        private string _revision;
        /// <summary>
        /// Last adapter name known to be on the device, set from the read response or after a
        /// rename is queued.
        /// </summary>
        private string _oldAdaperName;
        private string _oldAppSpecificTag;
        private string _oldFunctionTag;
        private string _oldLoationTag;
        /// <summary>
        /// Created in ViewIsAppearing, so it is null until the page has appeared once.
        /// </summary>
        private Command _onRestoreFactorySettingsCommand;
        /// <summary>
        /// Filtered subscription to queue responses; it is replaced on each AddQueueSubscription
        /// call and disposed once no listened ids remain.
        /// </summary>
        private IDisposable _commandSubscription;
        /// <summary>
        /// Debounce flag for ChangeBTAdaperName, set by DisableMultiClick and cleared by
        /// TimerElapsed.
        /// </summary>
        private bool _lockCommand;
        #endregion


        #region public Variable

        /// <summary>
        /// Ids of queued commands still awaiting a response; the Rx filter reads it and
        /// HandleObserverResponse removes from it, so adding an id before its response arrives is
        /// what lets the response through.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();
        #endregion
        #region PUBLIC METHODS
        #region Get Set Methods
        /// <summary>
        /// Gets or sets the new multi adapter name.
        /// </summary>
        /// <value>The new multi adapter name.</value>
        public string MultiAdapterName
        {
            get
            {
                return _multiAdapterName;
            }
            set
            {
                // The ordinal equality check also ends the re-entry caused by ValidateNewPlugName
                // assigning this property again.
                if (string.Equals(_multiAdapterName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _multiAdapterName = value;
                // AdapterNameCommand builds a new Command on every read, so raising its change
                // gives bindings a fresh instance.
                RaisePropertyChanged(nameof(AdapterNameCommand));
                RaisePropertyChanged(nameof(MultiAdapterName));
                // Runs after the change is raised and may assign MultiAdapterName again with a
                // sanitised value, which re-enters this setter once more.
                ValidateNewPlugName();
            }
        }
        /// <summary>
        /// Bound flag that shows whether the name field holds an unsaved edit.
        /// </summary>
        public bool IsAdapterNameValueChanged
        {
            get
            {
                return _isAdapterNameValueChanged;
            }
            set
            {
                if (_isAdapterNameValueChanged == value)
                {
                    return;
                }
                _isAdapterNameValueChanged = value;
                RaisePropertyChanged(nameof(IsAdapterNameValueChanged));
               
            }
        }
        public bool AdapterNameError
        {
            get
            {
                return _adapterNameError;
            }
            set
            {
                if (_adapterNameError == value)
                {
                    return;
                }
                _adapterNameError = value;
                RaisePropertyChanged(nameof(AdapterNameError));
            }
        }
        

        /// <summary>
        /// Gets or sets the application specific tag.
        /// </summary>
        /// <value>The application specific tag.</value>
        public string AppSpecificTag
        {
            get
            {
                return _appSpecificTag;
            }
            // Values come either from user edits or from the hex-decoded read response for command
            // 111.
            set
            {
                if (string.Equals(_appSpecificTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _appSpecificTag = value;
                RaisePropertyChanged(nameof(AppSpecificTagCommand));
                RaisePropertyChanged(nameof(AppSpecificTag));
            }
        }
        /// <summary>
        /// Shows whether the application-specific tag differs from the value last read from the
        /// device.
        /// </summary>
        public bool AppSpecificTagValueChanged
        {
            get
            {
                return _appSpecificTagValueChanged;
            }
            set
            {
                if (_appSpecificTagValueChanged == value)
                {
                    return;
                }
                _appSpecificTagValueChanged = value;
                RaisePropertyChanged(nameof(AppSpecificTagValueChanged));
            }
        }
        
        
        /// <summary>
        /// Gets or sets the location tag.
        /// </summary>
        /// <value>The location tag.</value>
        public string LocationTag
        {
            get
            {
                return _locationTag;
            }
            set
            {
                if (string.Equals(_locationTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _locationTag = value;
                RaisePropertyChanged(nameof(LocationTagCommand));
                RaisePropertyChanged(nameof(LocationTag));
            }
        }
        public bool LocationTagValueChanged
        {
            get
            {
                return _locationTagValueChanged;
            }
            set
            {
                if (_locationTagValueChanged == value)
                {
                    return;
                }
                _locationTagValueChanged = value;
                RaisePropertyChanged(nameof(LocationTagValueChanged));
            }
        }
        
        
        /// <summary>
        /// Gets or sets the function tag.
        /// </summary>
        /// <value>The function tag.</value>
        public string FunctionTag
        {
            get
            {
                return _functionTag;
            }
            set
            {
                if (string.Equals(_functionTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _functionTag = value;
                RaisePropertyChanged(nameof(FunctionTagCommand));
                RaisePropertyChanged(nameof(FunctionTag));
            }
        }
        public bool FunctionTagValueChanged
        {
            get
            {
                return _functionTagValueChanged;
            }
            set
            {
                if (_functionTagValueChanged == value)
                {
                    return;
                }
                _functionTagValueChanged = value;
                RaisePropertyChanged(nameof(FunctionTagValueChanged));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is new plug name error visible.
        /// </summary>
        /// <value><c>true</c> if this instance is new plug name error visible; otherwise, <c>false</c>.</value>
        public bool IsNewPlugNameErrorVisible
        {
            // Hidden by ValidateNewPlugName whenever a non-empty name is set; no code in this
            // class sets it to true.
            get { return _isNewPlugNameErrorVisible; }
            set
            {
                if (_isNewPlugNameErrorVisible == value)
                {
                    return;
                }
                _isNewPlugNameErrorVisible = value;
                RaisePropertyChanged(nameof(IsNewPlugNameErrorVisible));
            }
        }

		/// <summary>
		/// Adapter's firmware version.
		/// </summary>
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                if (string.Equals(_firmwareVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _firmwareVersion = value;
                RaisePropertyChanged(nameof(FirmwareVersion));
            }
        }

		/// <summary>
		/// Adapter's serial number.
		/// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

		/// <summary>
		/// Adapter's mac address.
		/// </summary>
        public string MACAddress
        {
            get
            {
                return _macaddress;
            }
            set
            {
                if (string.Equals(_macaddress, value, StringComparison.Ordinal))
                {
                    return;
                }
                _macaddress = value;
                RaisePropertyChanged(nameof(MACAddress));
            }
        }

		/// <summary>
		/// Adapter's vendor.
		/// </summary>
        public string Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                if (string.Equals(_vendor, value, StringComparison.Ordinal))
                {
                    return;
                }
                _vendor = value;
                RaisePropertyChanged(nameof(Vendor));
            }
        }

		/// <summary>
		/// Adapter's vendor text.
		/// </summary>
        public string VendorText
        {
            get
            {
                return _vendorText;
            }
            set
            {
                if (string.Equals(_vendorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _vendorText = value;
                RaisePropertyChanged(nameof(VendorText));
            }
        }

		/// <summary>
		/// Adapter's product name.
		/// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }

		/// <summary>
		/// Adapter's product text.
		/// </summary>
        public string ProductText
        {
            get
            {
                return _productText;
            }
            set
            {
                if (string.Equals(_productText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productText = value;
                RaisePropertyChanged(nameof(ProductText));
            }
        }
        
        /// <summary>
        /// Adapter's product code.
        /// </summary>
        public string ProductCode
        {
            get
            {
                return _productCode;
            }
            set
            {
                if (string.Equals(_productCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productCode = value;
                RaisePropertyChanged(nameof(ProductCode));
            }
        }

		/// <summary>
		/// Adapter's revision.
		/// </summary>
        public string Revision
        {
            get
            {
                return _revision;
            }
            set
            {
                if (string.Equals(_revision, value, StringComparison.Ordinal))
                {
                    return;
                }
                _revision = value;
                RaisePropertyChanged(nameof(Revision));
            }
        }
        
        
        /// <summary>
        /// Gets or sets the old multi adapter name.
        /// </summary>
        /// <value>The old multi adapter name.</value>
        private string OldMultiAdapterName
        {
            // Private, so it is changed only by this class: after the name read (101), after a
            // rename is queued, and on a successful 104 response.
            get
            {
                return _oldAdaperName;
            }
            // Raising AdapterNameCommand here makes the bound command refresh when the reference
            // value changes.
            set
            {
                if (string.Equals(_oldAdaperName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldAdaperName = value;
                RaisePropertyChanged(nameof(AdapterNameCommand));
                RaisePropertyChanged(nameof(OldMultiAdapterName));
            }
        }

        /// <summary>
        /// Holds the application-specific tag as last read by command 111; ChangeBTAdaperName
        /// writes the tag only when the edit differs from it.
        /// </summary>
        private string OldAppSpecificTag
        {
            get
            {
                return _oldAppSpecificTag;
            }
            set
            {
                if (string.Equals(_oldAppSpecificTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldAppSpecificTag = value;
                RaisePropertyChanged(nameof(AppSpecificTagCommand));
                RaisePropertyChanged(nameof(OldAppSpecificTag));
            }
        }
        
        private string OldFunctionTag
        {
            get
            {
                return _oldFunctionTag;
            }
            set
            {
                if (string.Equals(_oldFunctionTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldFunctionTag = value;
                RaisePropertyChanged(nameof(FunctionTagCommand));
                RaisePropertyChanged(nameof(OldFunctionTag));
            }
        }
        
        private string OldLoationTag
        {
            get
            {
                return _oldLoationTag;
            }
            set
            {
                if (string.Equals(_oldLoationTag, value, StringComparison.Ordinal))
                {
                    return;
                }
                _oldLoationTag = value;
                RaisePropertyChanged(nameof(LocationTagCommand));
                RaisePropertyChanged(nameof(OldLoationTag));
            }
        }
        
        /// <summary>
        /// Settable so ViewIsAppearing can assign it; the setter raises a change only when the
        /// reference differs.
        /// </summary>
        public Command OnRestoreFactorySettingsCommand
        {
            get
            {
                return _onRestoreFactorySettingsCommand;
            }
            set
            {
                if (Equals(_onRestoreFactorySettingsCommand, value))
                {
                    return;
                }
                _onRestoreFactorySettingsCommand = value;
                RaisePropertyChanged(nameof(OnRestoreFactorySettingsCommand));
            }
        }
        #endregion
        #region Command
        /// <summary>
        /// Gets the multi adapter name command.
        /// </summary>
        /// <value>The multi adapter name command.</value>
        public Command AdapterNameCommand
        {
            get
            {
                // Each read returns a new Command that wraps the same handler.
                return new Command(AdapterNameCommandClicked);
            }
        }
        
        /// <summary>
        /// Same pattern as AdapterNameCommand; the handler only updates AppSpecificTagValueChanged.
        /// </summary>
        public Command AppSpecificTagCommand
        {
            get
            {
                return new Command(AppSpecificTagCommandClicked);
            }
        }

        /// <summary>
        /// Gets the function tag command.
        /// </summary>
        /// <value>The function tag command.</value>
        public Command FunctionTagCommand
        {
            get
            {
                return new Command(FunctionTagCommandClicked);
            }
        }

        /// <summary>
        /// Gets the location tag command.
        /// </summary>
        /// <value>The location tag command.</value>
        public Command LocationTagCommand
        {
            get
            {
                return new Command(LocationTagCommandClicked);
            }
        }
        #endregion
        #region Overrided Methods
        /// <summary>
        /// View is appearing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The base call runs first, then the disconnect handler is attached;
            // ViewIsDisappearing detaches it so the popup is not raised once the page is gone.
            base.ViewIsAppearing(sender, e);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            // Created before the details are requested so the reset button is bound while the
            // reads are still pending.
            OnRestoreFactorySettingsCommand = new Command(OnRestoreFactorySettingsCommandClicked);
            // An async void call, so the page carries on appearing while the read commands are
            // queued.
            GetMultiAdapterDetails();
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.DlgAdapterInformation);
        }

        /// <summary>
        /// Raised by the Bluetooth plugin on disconnect while this page is visible; it only shows
        /// the base class's disconnection popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Detached before the write-back so a disconnect during the writes does not open a
            // popup on a page that is leaving.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
           

            // Pending edits are written when the user leaves the page, not when a field is edited.
            ChangeBTAdaperName();
        }

        /// <summary>
        /// Only reacts when a popup has closed; it then requests the master detail on the UI thread
        /// and shows the wait cursor until MasterDetailsUpdated hides it.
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

        private void MasterDetailsUpdated(MasterDetailResult obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null result or a null MasterDetail leaves the wait cursor showing.
                if (obj?.MasterDetail == null)
                {
                    return;
                }
                await HideWaitPopup();
            });
        }



        /// <summary>
        /// Writes each edited value whose text differs from its Old copy: the name through a URL
        /// command, and the three tags as IO-Link writes on the selected port.
        /// </summary>
        private async void ChangeBTAdaperName()
        {
            try
            {
                // Returns early when called again within App.BouncePreventionTime milliseconds of
                // the previous call.
                if (DisableMultiClick())
                {
                    return;
                }
                // The rename needs a non-empty name of at most 22 characters, counted before
                // trimming, whose trimmed text differs from the old name. For example, " Pump1"
                // against "Pump1" is not sent because both trim to the same text.
                if (!string.IsNullOrEmpty(MultiAdapterName) && OldMultiAdapterName?.Trim() != MultiAdapterName.Trim() && MultiAdapterName.Length <= 22)
                {
                    await ShowWaitCursor();
                    // Because a URL is given, QueueCommand sends this as a URL request and
                    // attaches the name as Data { value = name }.
                    _commandIdsToListen.Add(QueueCommand(104, "changeplugname", "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/setdata",
                        MultiAdapterName));
                    // On iOS a JSON list of renamed connections is kept in application properties,
                    // and the matching entry is updated with the new name.
                    if (Device.RuntimePlatform == "iOS" && !string.IsNullOrEmpty(ExtensionMethodHelper.GetValueFromApplicationProperties<string>("NameChangedBTList")))
                    {
                        var value = ExtensionMethodHelper.GetValueFromApplicationProperties<string>("NameChangedBTList");
                        // The key is removed before the list is parsed and is stored again only
                        // when a matching entry is found below.
                        ExtensionMethodHelper.RemoveKeyFromApplicationProperties("NameChangedBTList");
                        var list = ExtensionMethodHelper.DeserializeRequestedJson<List<DrateMex.Models.BluetoothConnection>>(value);
                        int count=0;
                        // Finds the index of the entry whose trimmed DeviceName equals the old
                        // name; the loop also stops once count exceeds 100.
                        foreach (DrateMex.Models.BluetoothConnection item in list)
                        {
                            if (item.DeviceName.Trim() == OldMultiAdapterName.Trim())
                            {
                                break;
                            }
                            count++;
                            if (count > 100) break;
                        }
                        // No match leaves count equal to list.Count for lists of up to 101
                        // entries. For example, with 3 entries and no match, count is 3 and
                        // nothing is written, while a match at index 1 stops with count 1 and that
                        // entry is renamed.
                        if (count < list.Count)
                        {
                            list[count].DeviceName = MultiAdapterName;
                            await ExtensionMethodHelper.AddValueToApplicationProperties("NameChangedBTList", JsonConvert.SerializeObject(list));
                        }
                    }
                    
                    // The new name becomes the reference value right away, without waiting for the
                    // 104 response, and 104 is removed from the listened ids.
                    OldMultiAdapterName = MultiAdapterName;
                    _commandIdsToListen.Remove(104);
                    await HideWaitPopup();
                    OldMultiAdapterName = MultiAdapterName;
                    // Records the new name in the application properties under
                    // LastNameChangedBTDevice.
                    Application.Current.Properties["LastNameChangedBTDevice"] = MultiAdapterName;
                    // Keeps the active connection's DeviceName in step with the new name, then
                    // notifies subscribers of PlugNameReceivedMessage.
                    CrossBluetooth.Current.GetBluetoothConnection().DeviceName = MultiAdapterName;
                    MessagingCenter.Send(new PlugNameReceivedMessage(), "PlugNameReceivedMessage");
                }
                // An empty tag is never written, so a tag cleared to empty stays unchanged on the
                // device.
                if (!string.IsNullOrEmpty(AppSpecificTag) && OldAppSpecificTag != AppSpecificTag)
                {
                    // With no URL and IsWrite true, QueueCommand hex-encodes the text and writes
                    // it to index 0x18, the index read by command 111.
                    _commandIdsToListen.Add(QueueCommand(115, "ApplicationSpecificTag","" ,
                        AppSpecificTag, true,true,0x18));
                }
                
                // Writes index 0x19, the index read by command 112; it shares command id 115 with
                // the application-specific tag.
                if (!string.IsNullOrEmpty(FunctionTag) && OldFunctionTag != FunctionTag)
                {
                    _commandIdsToListen.Add(QueueCommand(115, "SetFunctionTag","" ,
                        FunctionTag, true,true,0x19));
                }
                
                // Writes index 0x1a, the index read by command 113.
                if (!string.IsNullOrEmpty(LocationTag) && OldLoationTag != LocationTag)
                {
                    _commandIdsToListen.Add(QueueCommand(116, "SetLocationTag","" ,
                        LocationTag, true,true,0x1a));
                }
            }
            catch (Exception ex)
            {
                
                // Failures are only logged; the wait popup shown for a rename is not hidden on
                // this path.
                ex.WriteExceptionToConsole(false, "ChangeBTAdaperName");

            }
        }
        /// <summary>
        /// Gets the multi adaper details.
        /// </summary>
        private async void GetMultiAdapterDetails()
        {
            // Shows the wait cursor, subscribes to responses, then queues eleven reads. The wait
            // cursor is hidden once HandleObserverResponse has seen all of them answered.
            try
            {
                await ShowWaitCursor();
                // The MAC address comes from the local connection's DeviceID, not from a queued
                // command, so it is available before any response arrives.
                MACAddress = CrossBluetooth.Current.GetBluetoothConnection()?.DeviceID?.Trim();
                
                // The subscription is set up before the commands are queued so that early
                // responses are caught.
                AddQueueSubscription();
                 // Ids 101–103 and 106–110 read device information by URL; 104 and 105 are kept
                 // for the rename and factory-reset writes.
                 _commandIdsToListen.Add(QueueCommand(101, "getadaptername", "/multi_adapter/adapter_settings/bluetooth_name/applicationtag/getdata"));
                 _commandIdsToListen.Add(QueueCommand(102, "getadapterfirmwareversion", "/multi_adapter/deviceinfo/swrevision/getdata"));
                _commandIdsToListen.Add(QueueCommand(103, "getadapterserialnumber", "/multi_adapter/deviceinfo/serialnumber/getdata"));
                 _commandIdsToListen.Add(QueueCommand(106, "getadaptervendor", "/multi_adapter/deviceinfo/vendor/getdata"));
                _commandIdsToListen.Add(QueueCommand(107, "getadaptervendortext", "/multi_adapter/deviceinfo/vendortext/getdata"));
                _commandIdsToListen.Add(QueueCommand(108, "getadapterproductname", "/multi_adapter/deviceinfo/productname/getdata"));
                _commandIdsToListen.Add(QueueCommand(109, "getadapterproducttext", "/multi_adapter/deviceinfo/producttext/getdata"));

                _commandIdsToListen.Add(QueueCommand(110, "getadapterhwrevision", "/multi_adapter/deviceinfo/hwrevision/getdata"));
                // With no URL and IsWrite false, these become IO-Link reads on the selected port
                // at indexes 0x18, 0x19 and 0x1a, sub-index 0, returning hex text.
                _commandIdsToListen.Add(QueueCommand(111, "ApplicationSpecificTag","",
                    "",false,true,0x18));
                _commandIdsToListen.Add(QueueCommand(112, "FunctionTag","",
                    "",false,true,0x19));
                _commandIdsToListen.Add(QueueCommand(113, "LocationTag","",
                    "",false,true,0x1a));
            }
            catch (Exception ex)
            {
                // On failure the wait popup is hidden here, because no response will arrive to
                // clear it.
                await HideWaitPopup();
                ex.WriteExceptionToConsole(false, "GetMultiAdapterDetails");
            }
        }

        /// <summary>
        /// Asks for confirmation before a factory reset; the reset itself is queued in
        /// FactoryResetConfirmationPopupClosed.
        /// </summary>
        private async void OnRestoreFactorySettingsCommandClicked(object obj)
        {
            try
            {
                zennetraDialogObject inputObject = new zennetraDialogObject()
                {
                    Caption = cmnLocalization.pvrResource.ReqFactoryReset,
                    IsCancelAvailable = true,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
                };
                // The handler is attached to the dialog object and detaches itself when the popup
                // closes.
                inputObject.PopupPageClosed += FactoryResetConfirmationPopupClosed;
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(inputObject), true).ConfigureAwait(true);
            }

            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "OnRestoreFactorySettingsCommandClicked");
            }
        }

        private async void FactoryResetConfirmationPopupClosed(object sender, EventArgs e)
        {
            var inputObject = sender as zennetraDialogObject;
            // Detaching first keeps the handler from running again if the same dialog object
            // raises the event a second time.
            inputObject.PopupPageClosed -= FactoryResetConfirmationPopupClosed;
            // Cancel or close without confirming does nothing.
            if (!inputObject.PosResult)
                return;
            // A new subscription is needed because the previous one is disposed once all read
            // responses have arrived.
            AddQueueSubscription();

            await ShowWaitCursor().ConfigureAwait(true);
             // The wait cursor stays up until the 105 response; on a 200 code the handler hides it
             // and reads all details again.
             _commandIdsToListen.Add(QueueCommand(105, "Plugfactoryreset", "/multi_adapter/adapter_settings/factoryreset"));
        }
        #endregion
        /// <summary>
        /// Adaptername command clicked.
        /// </summary>
        private void AdapterNameCommandClicked()
        {

            // Plain string comparison, so a difference only in whitespace or case still counts as
            // a change.
            if (OldMultiAdapterName != MultiAdapterName)
            {
                IsAdapterNameValueChanged = true;
                // The length check runs only when there is a change; an unchanged name keeps its
                // previous error state.
                VaildateAdaterName(MultiAdapterName);
            }
            else
            {
                IsAdapterNameValueChanged = false;
            }
        }
        /// <summary>
        /// Vaildates the name of the adater.
        /// </summary>
        /// <param name="AdapterName">Adapter name.</param>
        private void VaildateAdaterName(string AdapterName)
        {
            // A null or empty name leaves AdapterNameError as it was. For example, 23 characters
            // set it to true and 22 set it to false.
            if (!string.IsNullOrEmpty(AdapterName))
            {
                if (AdapterName.Length > 22)
                {
                    AdapterNameError =  true;
                }
                else
                {
                    AdapterNameError = false;
                   
                }
            }
        }

        /// <summary>
        /// Sets the flag only by comparing with the value last read from the device; nothing is
        /// sent here.
        /// </summary>
        private void AppSpecificTagCommandClicked()
        {

            if (OldAppSpecificTag != AppSpecificTag)
            {
                AppSpecificTagValueChanged = true;
            }
            else
            {
                AppSpecificTagValueChanged = false;
            }
        }
        
        private void FunctionTagCommandClicked()
        {

            if (OldFunctionTag != FunctionTag)
            {
                FunctionTagValueChanged = true;
            }
            else
            {
                FunctionTagValueChanged = false;
            }
        }
       
        private void LocationTagCommandClicked()
        {

            if (OldLoationTag != LocationTag)
            {
                LocationTagValueChanged = true;
            }
            else
            {
                LocationTagValueChanged = false;
            }
        }

        /// <summary>
        /// Command response observer.
        /// </summary>
        private void AddQueueSubscription()
        {
            try
            {
                // Responses go to HandleObserverResponse; the error and completion callbacks are
                // empty, so stream errors are ignored.
                var observerQueue = Observer.Create<IoTCommandResponseEventArgs>(result => { HandleObserverResponse(result); }, onerror =>
                {
                }, () =>
                {
                });
                // Hooks the queue's CommandResponseReceived event by name. Each response is
                // filtered against the ids listed at the moment it arrives, then handled on a new
                // thread rather than the raising thread.
                _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                    .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId)).Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default).Subscribe(observerQueue);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "AddQueueSubscription");
            }
        }
        /// <summary>
        /// Handles the observer response.
        /// </summary>
        /// <param name="result">Result.</param>
        private async void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            // Removes the answered id, extracts either a response code or a string value, updates
            // the matching property, and wraps up once no ids remain.
            try
            {
                int responseCode = 0;
                string data = string.Empty;
                // Removing the id is what lets the final check below detect that every queued
                // command has answered.
                if (_commandIdsToListen.Contains(result.CommandId))
                {
                    _commandIdsToListen.Remove(result.CommandId);
                }
                // These ids are writes or actions whose outcome is the response code; all other
                // ids carry their payload as a JSON object with a "value" string.
                if (result.CommandId == 104 || result.CommandId == 105 ||
                    result.CommandId == 114||
                    result.CommandId == 115||
                    result.CommandId == 116)
                {
                    responseCode = result.ResponseCode;
                }
                else
                {
                    // A missing object or missing "value" leaves data null.
                    data = (result.Content as JObject)?.Value<string>("value");
                }
                switch (result.CommandId)
                {
                    case 101:
                        // Only the name read checks for null; for 102, 103 and 106–110 a null
                        // value throws in ToString and lands in the catch, which hides the wait
                        // popup.
                        if(data!=null)
                        {
                            MultiAdapterName = data.ToString();
                            // The name read sets the reference copy too, so the freshly loaded
                            // name does not count as an edit.
                            OldMultiAdapterName = MultiAdapterName;
                            
                        }
                        break;
                    case 102:
                        FirmwareVersion = data.ToString();
                        break;

                    case 103:
                        SerialNumber = data.ToString();
                        break;

					// On a 200 response, the reference name and the connection's DeviceName both
					// take the current edited name.
					case 104:
						if (responseCode == 200)
						{
							
							OldMultiAdapterName = MultiAdapterName;
						    CrossBluetooth.Current.GetBluetoothConnection().DeviceName = MultiAdapterName;
						}
						break;

					case 105:
						if (responseCode == 200)
						{
							// After a successful reset the popup is hidden and all details are
							// queued again with a new subscription.
							await HideWaitPopup();
							GetMultiAdapterDetails();
						}
						break;

					case 106:
						Vendor = data.ToString();
						break;

					case 107:
						VendorText = data.ToString();
						break;

					case 108:
						ProductName = data.ToString();
						break;

					case 109:
						ProductText = data.ToString();
						break;

					case 110:
						Revision = data.ToString();
						break;


					// IO-Link reads return hex text, which is converted to ASCII; setting the Old
					// copy right after keeps the loaded tag from counting as an edit.
					case 111:
						AppSpecificTag = ExtensionMethodHelper.ConvertHexStringToAsciiString(data);
                        OldAppSpecificTag = AppSpecificTag;

						break;
                    case 112:
                        FunctionTag = ExtensionMethodHelper.ConvertHexStringToAsciiString(data);
                        OldFunctionTag = FunctionTag;
						
                        break;
                    case 113:
                        LocationTag = ExtensionMethodHelper.ConvertHexStringToAsciiString(data);
                        OldLoationTag = LocationTag;
						break;
				}
                // Reached once the last listened id is answered; after GetMultiAdapterDetails this
                // happens on the eleventh read response.
                if (_commandIdsToListen.Count == 0)
                {
                    // Blank name, firmware and serial fields are filled with fixed default strings
                    // so the page does not show them empty.
                    if (string.IsNullOrEmpty(MultiAdapterName))
                        MultiAdapterName = "BTMulti";
                    if (string.IsNullOrEmpty(FirmwareVersion))
                        FirmwareVersion = "V0.06";
                    if (string.IsNullOrEmpty(SerialNumber))
                        SerialNumber = "Adapter E30484";
                    // Disposing stops further responses from reaching this handler until
                    // AddQueueSubscription is called again.
                    _commandSubscription?.Dispose();
                    await HideWaitPopup();
                }
            }
            catch (Exception ex)
            {
                await HideWaitPopup();
                ex.WriteExceptionToConsole(false, "HandleObserverResponse");
            }
        }
        /// <summary>
        /// Queues the command.
        /// </summary>
        /// <returns>The command.</returns>
        /// <param name="commandId">Command identifier.</param>
        /// <param name="commandName">Command name.</param>
        /// <param name="url">URL </param>
        /// <param name="DataToSend">Data to send.</param>
        /// <param name="IsWrite">If set to <c>true</c> is write.</param>
        /// <param name="index">Index Value of Subindex</param>
        /// <param name="subIndex">SubIndex Value of Index</param>
        /// <param name="iolinkMasterRequest">iolink master request</param>
        private int QueueCommand(int commandId, string commandName, string url = "", string DataToSend = "", bool IsWrite = false,
            bool iolinkMasterRequest = false, int index = 0, int subIndex = 0)
        {
            // Builds one of three request kinds: a URL request when url is set, otherwise an
            // IO-Link read or write on App.SelectedPortNumber at index and subIndex.
            IoTCoreRequest command = new IoTCoreRequest();
            // A URL takes precedence, so IsWrite, index and subIndex are ignored for URL commands.
            if (!string.IsNullOrEmpty(url))
            {
                command.Url = url;
            }
            else if (!IsWrite)
            {
                // For example, QueueCommand(113, "LocationTag", "", "", false, true, 0x1a) gives a
                // read of index 0x1a, sub-index 0 on the selected port.
                command = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);
            }
            else if (IsWrite)
            {
                // The text is hex-encoded for the IO-Link write.
                var hexString = DataToSend.ConvertStringToHexString();
                command = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, index, subIndex, hexString);
                // Cleared so the write payload is not attached a second time as Data below.
                DataToSend = string.Empty;

            }
            command.CommandId = commandId;
            command.CommandName = commandName;
            // Only URL commands with non-empty data get a { value = ... } body.
            if (!string.IsNullOrEmpty(DataToSend))
            {
                command.Data = new { value = DataToSend };
            }
            // The flag passed here is true for the IO-Link tag commands and false for the URL
            // commands.
            command.SendCommand(iolinkMasterRequest);
            // Returns the id set above, which callers add to _commandIdsToListen.
            return command.CommandId;
        }
        /// <summary>
        /// Sanitises a non-empty name through CommonStates.ValidateString and hides the name error;
        /// a null or empty name is left as it is.
        /// </summary>
        private void ValidateNewPlugName()
        {
            if (MultiAdapterName != null && MultiAdapterName.Length > 0)
            {
                // Assigning through the property re-enters the setter and this method again; the
                // loop stops when ValidateString returns the same text, which the setter's
                // equality check then ignores.
                MultiAdapterName = DrateMex.Models.CommonStates.ValidateString(MultiAdapterName);
                IsNewPlugNameErrorVisible = false;
            }
        }

        /// <summary>
        /// Timer callback that releases the debounce lock.
        /// </summary>
        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false tells Device.StartTimer not to repeat.
            return false;
        }

        /// <summary>
        /// Returns true while a previous call is still inside the bounce window; otherwise it
        /// locks, starts the unlock timer and returns false.
        /// </summary>
        private bool DisableMultiClick()
        {
            if (_lockCommand) return true;
            _lockCommand = true;
            // App.BouncePreventionTime is read as milliseconds.
            Device.StartTimer(TimeSpan.FromMilliseconds(App.BouncePreventionTime), TimerElapsed);
            return false;
        }

        /// <summary>
        /// Triggered when Disconnect BT Connection is tapped.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            // Confirmation dialog for dropping the Bluetooth connection; the result is handled in
            // DisconnectPopupPageClosed.
            zennetraDialogObject inputObject = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // Attached per dialog and removed by the handler itself when the popup closes.
            inputObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(inputObject), true).ConfigureAwait(true);
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            var inputObject = sender as zennetraDialogObject;
            // Detaches before checking the result so the handler runs at most once per dialog.
            inputObject.PopupPageClosed -= DisconnectPopupPageClosed;
            if (!inputObject.PosResult)
                return;
            // Removes the master overview page model from the navigation stack before navigating
            // on.
            CoreMethods.RemoveFromNavigation<MasterOverviewPageModel>();
            // Waits one second before reading CurrentPage for the branch below.
            await Task.Delay(1000);
            // With no current page, navigation falls back to the main page's root; otherwise the
            // Bluetooth connection page is pushed with Flag set to false.
            if (CurrentPage == null)
            {
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                await CoreMethods.PushPageModel<BTConnectionPageModel>(
                    new ComingFromHome()
                    {
                        Flag = false
                    });
            }
        }

      

        /// <summary>
        /// Each navigation method below pushes its page model with the string "Adapter" as init
        /// data.
        /// </summary>
        public async void NavigateToRecordingData()
        {
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>("Adapter");
        }

        public async void NavigateToRecordingSettings()
        {
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>("Adapter");
        }
        public async void NavigateToAdapterUpdatePage()
        {
            await CoreMethods.PushPageModel<MultiAdapterUpdatePageModel>("Adapter");
        }

        public async void NavigateToManagePasswordPage()
        {
            await CoreMethods.PushPageModel<MultiAdapterManagePasswordPageModel>("Adapter");
        }

        /// <summary>
        /// Uses the base class's NavigateToSpecificPage with the current page and the value 2.
        /// </summary>
        public void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        /// <summary>
        /// Closes every popup currently open, through the base class helper.
        /// </summary>
        public async void HideAllPopUps()
        {
            await HideAllCurrentPopups();
        }
       
        #endregion
    }
}
