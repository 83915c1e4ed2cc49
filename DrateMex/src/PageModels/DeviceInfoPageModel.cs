/*
 * Backs the device information page: when the view appears it clears the displayed identity
 * fields, listens for command-queue responses and queues read requests for device ID, tags,
 * product name, serial number and revision, plus the installation date for the TCC device ID.
 * Responses are filtered by pending command ID, come in on a background thread and are written to
 * the bound properties on the main thread; the listener is disposed once the last pending ID is
 * answered. Product family and description come from the IODD service rather than from the device.
 * The remaining methods handle drawer-menu actions: navigation to parameterization, simulation,
 * recording and transfer pages, and a disconnect dialog that asks for confirmation first. A
 * Bluetooth disconnect shows a popup only while the view is visible.
 */
using Zalrovia.Linerecorder.IoddParserLibrary;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Extensions;
using DrateMex.Resources.Localization;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    /// <summary>
    /// PageModel for the "Device Information" page.
    /// </summary>
    public class DeviceInfoPageModel : Classes.BasePageModel
    {
        #region ' Private Variables '
        /// <summary>
        /// Drawer host used by the menu handlers. It is not assigned in this class, so it must be
        /// set before CloseDrawerMenu, OnParameterizationSelected, OnReadFromDeviceClicked or
        /// OnDisconnectClicked runs, or those calls fail on a null reference.
        /// </summary>
        private Pages.IRightSideMasterDetailPage _rightSideMasterDetailPage;
        private string _deviceDescription;
        private string _productName;        
        private string _productFamily;
        private string _appSpecTag;
        private string _locationTag;
        private string _functionTag;
        private string _deviceID;
        private string _installationDate;
        private string _serialNumber;
        private string _revision;
        /// <summary>
        /// Set to true only when the read sequence finds the TCC device ID. Nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _isTCCSensor;
        /// <summary>
        /// Set from the init data in Init. It chooses the generic parameterization page and is
        /// passed on, as "True" or "False", to the recording and transfer pages.
        /// </summary>
        private bool _fromGenericDashboard;        

        #endregion
        #region ' Public Properties '

        public Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return this._rightSideMasterDetailPage; }
            set
            {
                // Object.Equals treats two nulls as equal, so assigning null twice raises no
                // change notification.
                if (Object.Equals(this._rightSideMasterDetailPage, value)) return;

                this._rightSideMasterDetailPage = value;
                RaisePropertyChanged(nameof(this.IRightSideMasterDetailPage));
            }
        }

        /// <summary>
        /// Every string property below follows one pattern: an ordinal, case-sensitive comparison
        /// skips the set when the text is unchanged, so bound views are notified only on a real
        /// change. Changing only the letter case still counts as a change.
        /// </summary>
        public string DeviceDescription
        {
            get { return _deviceDescription; }
            set
            {
                if (string.Equals(_deviceDescription, value, StringComparison.Ordinal))
                    return;
                _deviceDescription = value;
                RaisePropertyChanged(nameof(DeviceDescription));
            }
        }
        public string ProductName
        {
            get { return _productName; }
            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                    return;
                _productName = value;
                RaisePropertyChanged(nameof(ProductName));
            }
        }
        public string ProductFamily
        {
            get { return _productFamily; }
            set
            {
                if (string.Equals(_productFamily, value, StringComparison.Ordinal))
                    return;
                _productFamily = value;
                RaisePropertyChanged(nameof(ProductFamily));
            }
        }
        public string AppSpecTag
        {
            get { return _appSpecTag; }
            set
            {
                if (string.Equals(_appSpecTag, value, StringComparison.Ordinal))
                    return;
                _appSpecTag = value;
                RaisePropertyChanged(nameof(AppSpecTag));
            }
        }
        public string LocationTag
        {
            get { return _locationTag; }
            set
            {
                if (string.Equals(_locationTag, value, StringComparison.Ordinal))
                    return;
                _locationTag = value;
                RaisePropertyChanged(nameof(LocationTag));
            }
        }
        public string FunctionTag
        {
            get { return _functionTag; }
            set
            {
                if (string.Equals(_functionTag, value, StringComparison.Ordinal))
                    return;
                _functionTag = value;
                RaisePropertyChanged(nameof(FunctionTag));
            }
        }
        public string DeviceId
        {
            get { return _deviceID; }
            set
            {
                if (string.Equals(_deviceID, value, StringComparison.Ordinal))
                    return;
                _deviceID = value;
                RaisePropertyChanged(nameof(DeviceId));
            }
        }
        public string InstallationDate
        {
            get { return _installationDate; }
            set
            {
                if (string.Equals(_installationDate, value, StringComparison.Ordinal))
                    return;
                _installationDate = value;
                RaisePropertyChanged(nameof(InstallationDate));
            }
        }
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                    return;
                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }
        public string Revision
        {
            get { return _revision; }
            set
            {
                if (string.Equals(_revision, value, StringComparison.Ordinal))
                    return;
                _revision = value;
                RaisePropertyChanged(nameof(Revision));
            }
        }

        public bool IsTCCSensor
        {
            get { return _isTCCSensor; }
            set
            {
                // Compared by value, so repeated sets to the same flag do not notify the view.
                if (_isTCCSensor == value)
                    return;
                _isTCCSensor = value;
                RaisePropertyChanged(nameof(IsTCCSensor));
            }
        } 

        public bool IsFromGenericDashboard
        {
            get { return this._fromGenericDashboard; }
            set
            {
                if (this._fromGenericDashboard == value) return;

                this._fromGenericDashboard = value;
                RaisePropertyChanged(nameof(this.IsFromGenericDashboard));
            }
        }

        #endregion
        #region ' Constructor '

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceInfoPageModel()
        {

        }
  
        #endregion

        /// <summary>
        /// Event handler, so it must be async void. It awaits the popup, so any exception from
        /// ShowDisconnectionPopup surfaces on the synchronization context instead of returning to
        /// the caller.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Occurs when the application's view is appearing.
        /// </summary>
        /// <param name="sender">An object reference pointing to the sender.</param>
        /// <param name="e">The System.EventArgs instance containing the event data.</param>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Subscribed here and removed in ViewIsDisappearing, so the disconnect popup appears
            // only while this page is visible. Each appearance adds exactly one handler, and the
            // matching removal keeps that count from growing.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            // Starts the read sequence on every appearance. Returning to the page re-reads the
            // device and does not keep values from the previous visit.
            GetValuesFromIODDParser();

            // Menu selection -Device Info
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.TxtDeviceInfo);
        }

        /// <summary>
        /// Occurs when the application's view is Disappearing.
        /// </summary>
        /// <param name="sender">An object reference pointing to the sender.</param>
        /// <param name="e">The System.EventArgs instance containing the event data.</param>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Unsubscribes before the base call, so a disconnect raised during teardown no longer
            // reaches this page.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Allows the page model for initialization as soon as a navigation occurs.
        /// </summary>
        /// <param name="initData">The data object which was passed along with the navigation.</param>
        public override void Init(object initData)
        {
            base.Init(initData);
            // Only string init data is considered. Any other object, or null, leaves
            // IsFromGenericDashboard at its current value.
            if(initData is string)
            {
                var _isFromGenericDashboard = (initData as string);
                // The case-insensitive compare means "True", "true" and "TRUE" all give true.
                // Every other string, including "1" or "yes", gives false.
                this.IsFromGenericDashboard = (_isFromGenericDashboard.Equals("true", StringComparison.InvariantCultureIgnoreCase)? true: false);
            }
        }

        /// <summary>
        /// Close drawer menu.
        /// </summary>
        private void CloseDrawerMenu()
        {
            this.IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        /// <summary>
        /// Parameterization will be invoked from here
        /// </summary>
        public void OnParameterizationSelected()
        {
            try
            {
                // The drawer is closed before navigation starts, so the pushed page is not hidden
                // behind the open menu.
                this.IRightSideMasterDetailPage.CloseDrawerMenu();

                //Method to proceed for navigation
                NavigateToParameterization();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Function to Navigate to Parameterization Page
        /// </summary>
        private async void NavigateToParameterization()
        {
            // Devices on the template architecture always go to the JSON UI page, whatever
            // IsFromGenericDashboard says. The dashboard flag is checked only for the remaining
            // devices.
            if (Util.DoesSupportTemplateArchitecture(ProcessValueParser.DeviceIDInDecimal))
            {
                //Navigation/update page on template supportive architecture.
                //Remove all its occurrence in stack (if navigated from another template architecture supported device).
                ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<ParameterizationJSONUIPageModel>(Application.Current.MainPage.Navigation);
                //navigation of the user to the parameterization page (MAX recorder).
                await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
            }
            else
            {
                if (!IsFromGenericDashboard)
                {
                    // The device IDs are compared as decimal strings. If the ID matches neither
                    // the MVQ nor the TCC constant and the page was not opened from the generic
                    // dashboard, no page is pushed.
                    if(ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.MVQ_DEVICE_ID.ToString()))
                    {
                        //Navigation/update page.
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<POC_Area.PageModels.ParameterizationCarouselPageModel>(Application.Current.MainPage.Navigation);
                        // Both the carousel page and the parameterization page are taken off the
                        // stack before the push. This keeps the stack from holding two instances
                        // when the user comes back here from a page already opened.
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<POC_Area.PageModels.ParameterizationPageModel>(Application.Current.MainPage.Navigation);
                        //navigation of the user to the parameterization page (LTR).
                        await CoreMethods.PushPageModel<POC_Area.PageModels.ParameterizationPageModel>(true);
                    }
                    else if(ProcessValueParser.DeviceIDInDecimal.ToString().Equals(Constants.TCC_DEVICE_ID.ToString()))
                    {
                        //Navigation/update page.
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationCarouselPageModel>(Application.Current.MainPage.Navigation);
                        // The TCC branch clears its own carousel and parameterization pages in the
                        // same way before pushing a fresh one.
                        ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel>(Application.Current.MainPage.Navigation);
                        //navigation of the user to the parameterization page (TCC sensor).
                        await CoreMethods.PushPageModel<POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel>(true);
                    }
                }
                else
                {
                    //Navigation/update page.
                    ExtensionMethodHelper.CheckAndRemovePageExistsInNavigationStack<GenericParameterizationPageModel>(Application.Current.MainPage.Navigation);
                    //navigation of the user to the parameterization page (generic device).
                    await CoreMethods.PushPageModel<GenericParameterizationPageModel>(true);
                }
            }
        }

        /// <summary>
        /// Simulation request event will be triggered from here
        /// </summary>
        public async void OnSimulationSelected()
        {
            //Remove the existing one in stack if exist.
            this.CoreMethods.RemoveFromNavigation<SimulationJSONUIPageModel>();
            //Push the simulation page.
            await this.CoreMethods.PushPageModel<SimulationJSONUIPageModel>(this);
        }

        /// <summary>
        /// Closes the drawer menu and opens the parameterization page.
        /// </summary>
        private void OnReadFromDeviceClicked()
        {
            // Same steps as OnParameterizationSelected, but without the surrounding try/catch.
            this.IRightSideMasterDetailPage.CloseDrawerMenu();

            NavigateToParameterization();
        }

        /// <summary>
        /// IDs of queued reads whose responses are still awaited. The response filter checks it
        /// before a response is handled, HandleObserverResponse removes each ID once it is handled,
        /// and an empty list disposes the subscription.
        /// </summary>
        List<int> _commandIdsToListen = new List<int>();


        /// <summary>
        /// Get the values from the IODD parser
        /// </summary>
        public async void GetValuesFromIODDParser()
        {
            try
            {
                // Clears the fields first, so values from a previous device or visit are not shown
                // while the new responses arrive.
                ResetAllValues();

                // The subscription is created before any command is queued, so the response stream
                // is already being watched when the first send happens.
                AddQueueSubscription();
                // Each ID is added to the list only after QueueCommand returns. The first four
                // reads use IoT Core URL paths built from the selected port number.
                _commandIdsToListen.Add(QueueCommand(110, "DeviceId", $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/deviceid/getdata"));
                _commandIdsToListen.Add(QueueCommand(111, "AppSpecTag", $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/applicationspecifictag/getdata"));
                _commandIdsToListen.Add(QueueCommand(112, "ProductName", $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/productname/getdata"));
                _commandIdsToListen.Add(QueueCommand(113, "SerialNumber", $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/serial/getdata"));
                // Calls with an empty URL and an index are sent as IO-Link read commands for that
                // index. Sub-index 0 is used by default.
                _commandIdsToListen.Add(QueueCommand(114, "FunctionTag", "", 25));
                _commandIdsToListen.Add(QueueCommand(115, "LocationTag", "", 26));
                // The installation-date read (command 116) is queued only for the TCC device, so
                // for other devices field 116 stays empty after ResetAllValues.
                if (ProcessValueParser.DeviceIDInDecimal == Constants.TCC_DEVICE_ID)
                {
                    IsTCCSensor = true;
                    _commandIdsToListen.Add(QueueCommand(116, "InstallationDate", "", 834));
                }
                // Commands 117 and 118 both fill Revision. HandleObserverResponse sets the text
                // from 117 and appends 118 to it.
                _commandIdsToListen.Add(QueueCommand(117, "Revision", "", 22));
                _commandIdsToListen.Add(QueueCommand(118, "Revision", "", 23));

                // These lookups run at once, without waiting for any device response. They use the
                // vendor and device IDs as decimal strings and the culture name of the
                // localization resource.
                ProductFamily = IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceFamily(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), cmnLocalization.pvrResource.Culture.Name);
                // ProductName is read here as it stands at this moment, which is the empty string
                // set by ResetAllValues unless the response to command 112 has already been
                // applied.
                DeviceDescription = IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceDescription(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), ProductName, cmnLocalization.pvrResource.Culture.Name);
            }
            catch (Exception ex)
            {
                // Hides any wait popup if a step above throws. Commands queued before the
                // exception stay in the list, so their responses are still handled.
                await this.HideWaitPopup();

                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, "GetValuesFromIODDParser");
            }
        }

        void AddQueueSubscription()
        {
            // The error and completion callbacks do nothing, so a failing response stream ends
            // without notice.
            var observableResponse = Observer.Create<IoTCommandResponseEventArgs>(result =>
            {
                HandleObserverResponse(result);
            }, onerror => { }, () => { });

            // The queue processor's CommandResponseReceived event is turned into a stream and
            // filtered to the IDs this page is waiting for. ObserveOn moves handling onto a new
            // thread instead of the queue's thread.
            _commandSubscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId))
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observableResponse);
        }

        /// <summary>
        /// Holds the response stream subscription. It is disposed after the last pending response.
        /// Each call to AddQueueSubscription replaces the reference without disposing the previous
        /// subscription.
        /// </summary>
        IDisposable _commandSubscription;

        /// <summary>
        /// Runs on the background thread chosen by ObserveOn. The ID is removed there, and the
        /// property updates are posted to the main thread so the bound UI changes there.
        /// </summary>
        async void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            _commandIdsToListen.Remove(result.CommandId);
            // If the content is not a JObject, or has no "value" key, value is null. Case 110 then
            // shows only the appended vendor part, because concatenating null adds nothing.
            string value = (result.Content as JObject)?.Value<string>("value");
            Device.BeginInvokeOnMainThread(async () =>
             {
                 switch (result.CommandId)
                 {
                     case 110:
                         // For a response value of "1234" with VendorIDInDecimal 310, DeviceId
                         // becomes "1234 d (310 d)".
                         DeviceId = value + " d (" + ProcessValueParser.VendorIDInDecimal.ToString()  + " d)"; // d stands for decimal and the decimal id will be appended beside since we haven't provide via translation resource
                         break;
                     case 111:
                         AppSpecTag = value;
                         break;
                     case 112:
                         ProductName = value;
                         break;
                     case 113:
                         SerialNumber = value;
                         break;
                     case 114:
                         // Tag, installation-date and revision values arrive as hex strings and
                         // are converted to ASCII text before display.
                         FunctionTag = value.ConvertHexStringToAsciiString();
                         break;
                     case 115:
                         LocationTag = value.ConvertHexStringToAsciiString();
                         break;
                     case 116:
                         InstallationDate = value.ConvertHexStringToAsciiString();
                         break;
                     case 117:
                         Revision = value.ConvertHexStringToAsciiString();
                         break;
                     case 118:
                      // This relies on the 117 response being applied first. If 118 is applied
                      // earlier, the result starts with " / " and the later 117 response replaces
                      // the whole text.
                      Revision = Revision + " / " + value.ConvertHexStringToAsciiString(); // to append the second revision to the first one by patters: rev1 / rev2
                         break;
                     default:
                         break;
                 }
              // The count is checked after the switch, on the main thread. When every queued ID
              // has been answered, the subscription is disposed and later responses with these IDs
              // are ignored.
              if (_commandIdsToListen.Count == 0)
                     _commandSubscription?.Dispose();
             });
        }



        /// <summary>
        /// Builds one request. A non-empty url is used as is; otherwise an IO-Link read of index
        /// and subIndex on the selected port is created in place of the first instance.
        /// </summary>
        int QueueCommand(int commandId, string commandName, string url = "", int index = 0, int subIndex = 0)
        {
            var iotCoreRequest = new IoTCoreRequest();
            if (!string.IsNullOrEmpty(url))
                iotCoreRequest.Url = url;
            else
                iotCoreRequest = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);

            // The ID and name are set after the request is chosen, so both kinds of request carry
            // the caller's command ID.
            iotCoreRequest.CommandId = commandId;
            iotCoreRequest.CommandName = commandName;
            // Sends the request with a true flag. The returned ID is read back from the request
            // after sending and is what the response filter matches against.
            iotCoreRequest.SendCommand(true);
            return iotCoreRequest.CommandId;
        }

        /// <summary>
        /// Reset values display area
        /// </summary>
        private void ResetAllValues()
        {
            // Each set raises PropertyChanged when the old value was not empty, so the page clears
            // at once. IsTCCSensor is not touched here.
            AppSpecTag = string.Empty;
            FunctionTag = string.Empty;
            LocationTag = string.Empty;
            InstallationDate = string.Empty;
            ProductName = string.Empty;
            DeviceId = string.Empty;
            SerialNumber = string.Empty;
            Revision = string.Empty;
            ProductFamily = string.Empty;
            DeviceDescription = string.Empty;
        }

        /// <summary>
        /// Open dashboard page [Cockpit Page].
        /// </summary>
        public void OnCockPitScreenSelected()
        {
            this.CloseDrawerMenu();

            // The drawer is closed before the dashboard navigation starts, as in the other menu
            // handlers.
            this.NavigateToSpecificPage(this.CurrentPage, NavigateDelegate.Dashboard);
        }

        /// <summary>
        /// Return to initial trying to disconnect page.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            this.IRightSideMasterDetailPage.CloseDrawerMenu();

            // The cancel option is offered and no text entry is requested, so the user either
            // confirms the disconnect or dismisses the dialog.
            zennetraDialogObject dialogObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            // The handler is attached before the popup is pushed, so closing the dialog always
            // reaches DisconnectPopupPageClosed.
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await this.CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(dialogObject)).ConfigureAwait(true);
        }

        /// <summary>
        /// Popup page closed event handler for binding.
        /// </summary>
        /// <param name="sender">An object reference pointing to the sender.</param>
        /// <param name="e">The System.EventArgs instance containing the event data.</param>
        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;

            // Navigation to the scan page happens only when the positive button was chosen. Cancel
            // leaves the user on this page, and the handler has already been detached.
            if ((sender as zennetraDialogObject).PosResult)
                this.NavigateToSpecificPage(this.CurrentPage, NavigateDelegate.Scan);
        }

        /// <summary>
        /// Open Device manager.
        /// </summary>
        public void OnMasterOverviewClicked()
        {
            // Unlike the other menu handlers, this one does not close the drawer before
            // navigating.
            this.NavigateToSpecificPage(this.CurrentPage, NavigateDelegate.MasterOverview);
        }

        /// <summary>
        /// Navigate to Recording Settings Page.
        /// </summary>
        public async void NavigateToRecordingSettings()
        {
            //Remove the existing one in stack if exist.
            this.CoreMethods.RemoveFromNavigation<Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>();
            //Navigate to the Recording Settings Page.
            await this.CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>(this.IsFromGenericDashboard.ToString());
        }

        /// <summary>
        /// Navigate to BLOB Transfer page.
        /// </summary>
        public async void NavigateToBLOBTransferPage()
        {
            //Remove the existing one in stack if exist.
            this.CoreMethods.RemoveFromNavigation<MultiAdapter.Common.BLOBTransferPageModel>();
            //Navigate to the BLOB Transfer Page.
            await this.CoreMethods.PushPageModel<MultiAdapter.Common.BLOBTransferPageModel>(IsFromGenericDashboard.ToString());
        }

        /// <summary>
        /// Navigate to Recording Data.
        /// </summary>
        public async void NavigateToRecordingData()
        {
            //Remove the existing one in stack if exist.
            this.CoreMethods.RemoveFromNavigation<Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>();
            //Triggering navigation to the recording data page.
            await CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>(IsFromGenericDashboard.ToString());
        }

        /// <summary>
        /// Prepares an acyclic IO-Link read request for the selected port.
        /// </summary>
        /// <param name="iotCommand">The request to prepare.</param>
        /// <param name="commandId">The id assigned to the request.</param>
        private static void GetReadIOTCommand(IoTCoreRequest iotCommand, int commandId)
        {
            // Fills the given request in place for an acyclic read on the selected port. The URL
            // is built by concatenation, using the port number's ToString output.
            try
            {
                // Code 10 and the name "readdeviceparam" are fixed. Only the command ID varies
                // between calls.
                iotCommand.Code = 10;
                iotCommand.CommandId = commandId;
                iotCommand.CommandName = "readdeviceparam";
                iotCommand.Url = "/iolinkmaster/port[" + App.SelectedPortNumber.ToString() + "]/iolinkdevice/iolreadacyclic";
            }
            catch (Exception ex)
            {
                // Any exception is written to the console and swallowed, so the request may be
                // left only partly filled.
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, "GetReadIOTCommand");
            }
        }

    }
}
