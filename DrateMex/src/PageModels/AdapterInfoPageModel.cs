/*
 * A page model that shows an inline Bluetooth adapter's identity data and lets the user rename the
 * adapter, restore its factory defaults, disconnect, or move to other pages from the drawer menu.
 * Init stores the connection and starts GetInlineAdapterDetails, which shows fixed defaults and
 * then replaces them with the adapter's own replies, marshaled to the main thread. A name edited
 * in NewPlugName is only sent to the adapter when the view disappears, and only if it differs from
 * OldMultiAdapterName. The disconnect event is subscribed on appearing and removed on
 * disappearing. SetPlugName and the factory reset share one debounce lock.
 */
using System;
using DrateMex.Classes;
using System.Threading.Tasks;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using DrateMex.Pages;
using System.Windows.Input;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using System.Reflection;
using DrateMex.Resources.Localization;
using DrateMex.Models;
using PlugCommandApi.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using EventContentType = PlugCommandApi.Enums.EventContentType;
using CommonStates = DrateMex.Models.CommonStates;
using PlugType = Plugin.CrossBluetooth.PlugType;

namespace DrateMex.PageModels
{
    /// <summary>
    /// Works with BasePageModel helpers (CurrentPage, CoreMethods, NavigateToSpecificPage,
    /// ShowWaitCursor) and with the PlugCommandApi singleton, whose SendCommand calls are always
    /// run inside Task.Run here.
    /// </summary>
    public class AdapterInfoPageModel : BasePageModel
    {
        private bool _plugNameError = false;
        /// <summary>
        /// Debounce flag. DisableMultiClick sets it and a one-shot timer clears it in TimerElapsed,
        /// so while it is true any SetPlugName or factory-reset click is ignored.
        /// </summary>
        private bool _lockCommand;

        public bool PlugNameError
        {
            get { return _plugNameError; }
            set
            {
                if (_plugNameError != value)
                {
                    _plugNameError = value;
                    RaisePropertyChanged("PlugNameError");
                }
            }
        }

        private DrateMex.Models.BluetoothConnection _selectedConnection;
        public DrateMex.Models.BluetoothConnection SelectedConnection
        {
            get { return _selectedConnection; }
            set
            {
                if (!Equals(_selectedConnection, value))
                {
                    _selectedConnection = value;
                    RaisePropertyChanged("SelectedConnection");
                }
            }
        }
        /// <summary>
        /// The adapter name last read from or written to the adapter. SetPlugName compares against
        /// it to decide whether a rename command is needed.
        /// </summary>
        private string _oldMultiAdapterName;

        private string OldMultiAdapterName
        {
            get { return _oldMultiAdapterName; }
            set
            {
                if (!string.Equals(_oldMultiAdapterName, value, StringComparison.Ordinal))
                {
                    _oldMultiAdapterName = value;
                    RaisePropertyChanged("OldMultiAdapterName");
                }
            }
        }

        public AdapterInfoPageModel()
        {
            PlugNameError = false;
        }

        private IRightSideMasterDetailPage _iRightSideMasterDetailPage;
        /// <summary>
        /// CloseDrawerMenu calls through this without a null check, so it must be assigned before
        /// any drawer command runs. The setter also raises a change for CloseDrawerMenuCommand
        /// because that command depends on this page.
        /// </summary>
        public IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return _iRightSideMasterDetailPage; }
            set
            {
                if (!Equals(_iRightSideMasterDetailPage, value))
                {
                    _iRightSideMasterDetailPage = value;
                    RaisePropertyChanged("CloseDrawerMenuCommand");
                    RaisePropertyChanged("IRightSideMasterDetailPage");
                }
            }
        }

        private Command _onRestoreFactorySettingsCommand;
        public Command OnRestoreFactorySettingsCommand
        {
            get { return _onRestoreFactorySettingsCommand; }
            set
            {
                if (!Equals(_onRestoreFactorySettingsCommand, value))
                {
                    _onRestoreFactorySettingsCommand = value;
                    RaisePropertyChanged("OnRestoreFactorySettingsCommand");
                }
            }
        }

        /// <summary>
        /// Each getter returns a new Command instance, so bindings that read these properties again
        /// get fresh objects that call the same methods.
        /// </summary>
        public ICommand CloseDrawerMenuCommand => new Command(CloseDrawerMenu);
        public ICommand OnCockPitScreenSelectedCommand => new Command(OnCockPitScreenSelected);
        public ICommand OnDeviceInfoSelectedCommand => new Command(NavigateToDeviceInfo);
        public ICommand OnRecordingSelectedCommand => new Command(NavigateToRecordingSettings);
        public ICommand OnRecordedDataSelectedCommand => new Command(NavigateToRecordedData);
        public ICommand OnDisconnectClickedCommand => new Command(OnDisconnectClicked);

        #region Plugname


        private string _newPlugName;
        /// <summary>
        /// Setting this runs ValidateNewPlugName, which may set the property again with the cleaned
        /// string. The recursion ends once ValidateString returns a value equal (ordinal) to the
        /// current one, because the setter then does nothing.
        /// </summary>
        public string NewPlugName
        {
            get => _newPlugName;
            set
            {
                if (!string.Equals(_newPlugName, value, StringComparison.Ordinal))
                {
                    _newPlugName = value;
                    RaisePropertyChanged();
                    ValidateNewPlugName();
                }
            }
        }
        /// <summary>
        /// True when NewPlugName is null or empty. A name of only spaces counts as non-empty here,
        /// yet SetPlugName will not send it.
        /// </summary>
        private bool _isNewPlugNameErrorVisible;
        public bool IsNewPlugNameErrorVisible
        {
            get => _isNewPlugNameErrorVisible;
            set
            {
                if (_isNewPlugNameErrorVisible != value)
                {
                    _isNewPlugNameErrorVisible = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region Inline Fields

        private string _macaddress;

        public string MACAddress
        {
            get => _macaddress;
            set
            {
                if (!string.Equals(_macaddress, value))
                {
                    _macaddress = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _plugFirmwareVersion;
        public string PlugFirmwareVersion
        {
            get => _plugFirmwareVersion;
            set
            {
                if (!string.Equals(_plugFirmwareVersion, value))
                {
                    _plugFirmwareVersion = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _serialNumber;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (!string.Equals(_serialNumber, value))
                {
                    _serialNumber = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _vendor;

        public string Vendor
        {
            get => _vendor;
            set
            {
                if (!string.Equals(_vendor, value))
                {
                    _vendor = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _vendorText;

        public string VendorText
        {
            get => _vendorText;
            set
            {
                if (!string.Equals(_vendorText, value))
                {
                    _vendorText = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _productName;

        public string ProductName
        {
            get => _productName;
            set
            {
                if (!string.Equals(_productName, value))
                {
                    _productName = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _productText;

        public string ProductText
        {
            get => _productText;
            set
            {
                if (!string.Equals(_productText, value))
                {
                    _productText = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string _revision;

        public string Revision
        {
            get => _revision;
            set
            {
                if (!string.Equals(_revision, value))
                {
                    _revision = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// initData is taken as a BluetoothConnection. Any other type leaves SelectedConnection
        /// null without an exception. GetInlineAdapterDetails is async void, so Init returns before
        /// any adapter reply arrives.
        /// </summary>
        public override void Init(object initData) // Navigation
        {
            try
            {
                base.Init(initData);
                SelectedConnection = initData as DrateMex.Models.BluetoothConnection;
                GetInlineAdapterDetails();
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Paired with the removal in ViewIsDisappearing, so each visible period has one
            // handler attached.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            // The restore command is created again on each appearance and assigned through the
            // property, so the binding is notified.
            OnRestoreFactorySettingsCommand = new Command(OnRestoreFactorySettingsCommandClicked);
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.DlgAdapterInformation);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            // Leaving the page is what commits an edited adapter name. There is no separate save
            // action in this class.
            SetPlugName();
        }

        #region Commands
        /// <summary>
        /// Asks for confirmation before disconnecting. The handler is attached before the popup is
        /// pushed, so it is in place when the popup closes.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            zennetraDialogObject localObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            localObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new POC_Area.Pages.DialogPopupPage(localObject)).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs when the disconnect dialog closes. The handler unsubscribes itself first so the
        /// dialog object does not keep a reference to this page.
        /// </summary>
        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                CloseDrawerMenu(null);
                var responseObj = sender as zennetraDialogObject;
                responseObj.PopupPageClosed -= DisconnectPopupPageClosed;
                // Nothing happens on cancel. The braced block below is only a scope and runs after
                // this check.
                if (!responseObj.PosResult) return;
                {
                    // A disconnect is sent only for a BluetoothFD adapter. With no selected
                    // connection, the code navigates without disconnecting. For any other adapter
                    // type, it does neither.
                    if (App.CommonStates.SelectedConnection == null || App.CommonStates.SelectedConnection.AdapterType == PlugType.BluetoothFD)
                    {
                        if (App.CommonStates.SelectedConnection != null)
                            await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection).ConfigureAwait(true);
                        NavigateToSpecificPage(CurrentPage, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        private void CloseDrawerMenu(object obj)
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }

        public async void OnCockPitScreenSelected()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<CockpitCarouselPageModel>(true);
        }

        public async void NavigateToRecordedData()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<RecordingDataPageModel>(true);
        }

        /// <summary>
        /// Recording settings open only when CheckforIODDFileDownload reports true. Otherwise the
        /// drawer closes and the page stays.
        /// </summary>
        public async void NavigateToRecordingSettings()
        {
            try
            {
                CloseDrawerMenu(null);
                bool isDownLoaded = await CheckforIODDFileDownload();
                if (isDownLoaded)
                    await CoreMethods.PushPageModel<RecordingSettingsPageModel>(true);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        public async void NavigateToDeviceInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<InlineDeviceInfoPageModel>(true);
        }

        /// <summary>
        /// Non-empty input is passed through CommonStates.ValidateString and written back through
        /// the setter. Null or empty input only shows the error flag and is left as it is.
        /// </summary>
        private void ValidateNewPlugName()
        {
            if (NewPlugName != null && NewPlugName.Length > 0)
            {
                NewPlugName = CommonStates.ValidateString(NewPlugName);
                IsNewPlugNameErrorVisible = false;
            }
            else
                IsNewPlugNameErrorVisible = true;
        }
        /// <summary>
        /// async void, called from ViewIsDisappearing. It returns as soon as the await starts, so
        /// the page can already be gone when the reply is handled.
        /// </summary>
        private async void SetPlugName()
        {

            try
            {
                // Shares the debounce lock with the factory-reset button, so a reset click just
                // before leaving can block the rename, and the reverse.
                if (DisableMultiClick())
                    return;
                if (string.IsNullOrWhiteSpace(NewPlugName)) return;
                // Names are compared trimmed. For example, an old value of "Plug A " and a new
                // value of "Plug A" count as equal, so nothing is sent. When OldMultiAdapterName
                // is null, the left side is null, so any non-blank name is sent.
                if (OldMultiAdapterName?.Trim() != NewPlugName.Trim())
                {
                    // The blocking SendCommand runs on a worker thread. Shared state and the bound
                    // property are updated only on the main thread, and only after a Response-type
                    // reply.
                    await Task.Run(() =>
                               {
                                   var sResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(
                                   BtPlugCommandEnum.SetFullDeviceNameComplete, new SetDeviceName<string>(NewPlugName), 0, false);
                                   if (sResponse != null && sResponse.ContentType == EventContentType.Response)
                                   {
                                       Device.BeginInvokeOnMainThread(() =>
                                   {
                                       App.CommonStates.FormFullPlugName(NewPlugName);
                                       // Moving the baseline only after success means a failed
                                       // write is retried the next time the view disappears, as
                                       // long as the edited name is still there.
                                       OldMultiAdapterName = NewPlugName;
                                   });
                                   }
                               });
                }

            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Called from Init and again after a successful factory reset. Fields that are still empty
        /// get fixed default texts, so the page shows values before the adapter replies. On a later
        /// call the previous values stay until new replies replace them.
        /// </summary>
        private async void GetInlineAdapterDetails()
        {
            try
            {
                if (string.IsNullOrEmpty(SerialNumber))
                    SerialNumber = "000000000";
                if (string.IsNullOrEmpty(Revision))
                    Revision = "WE";
                if (string.IsNullOrEmpty(ProductText))
                    ProductText = "BLUETOOTH ADAPTER INLINE";
                if (string.IsNullOrEmpty(ProductName))
                    ProductName = "E30446";
                if (string.IsNullOrEmpty(VendorText))
                    VendorText = "www.vendor.example";
                if (string.IsNullOrEmpty(Vendor))
                    Vendor = "Example Electronics GmbH";
                // Null when CrossBluetooth has no connection or the connection has no DeviceID.
                this.MACAddress = CrossBluetooth.Current.GetBluetoothConnection()?.DeviceID?.Trim();
                // The commands are sent one after another on a worker thread. Each reply that is a
                // Response is posted to the main thread on its own. A missing or non-Response
                // reply leaves that field as it was, while a null Content clears it.
                await Task.Run(() =>
                {
                    var receivedResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.BluetoothName, 0);
                    if (receivedResponse != null && receivedResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           // Setting NewPlugName runs the validation, so the baseline below is
                           // taken from the already-cleaned name. That keeps SetPlugName from
                           // sending a rename just because ValidateString changed the text.
                           NewPlugName = receivedResponse.Content?.ToString();
                           OldMultiAdapterName = NewPlugName;
                       });
                    }
                    var swResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.SoftwareRev, 0);
                    if (swResponse != null && swResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.PlugFirmwareVersion = swResponse.Content?.ToString();
                       });
                    }
                    var localRespone = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.Vendor, 0);
                    if (localRespone != null && localRespone.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.Vendor = localRespone.Content?.ToString();
                       });
                    }
                    var nResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.VendorText, 0);
                    if (nResponse != null && nResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.VendorText = nResponse.Content?.ToString();
                       });
                    }

                    var productResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ProductName, 0);
                    if (productResponse != null && productResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.ProductName = productResponse.Content?.ToString();
                       });
                    }
                    // The ProductUrl reply is shown in ProductText, not in ProductName.
                    var pResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ProductUrl, 0);
                    if (pResponse != null && pResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.ProductText = pResponse.Content?.ToString();
                       });
                    }
                    var revisionResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.Revision, 0);
                    if (revisionResponse != null && revisionResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.Revision = revisionResponse.Content?.ToString();
                       });
                    }
                    var serialNoResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.SerialNumber, 0);
                    if (serialNoResponse != null && serialNoResponse.ContentType == EventContentType.Response)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           this.SerialNumber = serialNoResponse.Content?.ToString();
                       });
                    }
                });


            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Any disconnect reported while the page is visible opens the disconnection popup. The
        /// event argument is not examined.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }
        #endregion
        #region MultiClickMethod

        /// <summary>
        /// Returning false tells Device.StartTimer not to repeat, so the lock is cleared exactly
        /// once per DisableMultiClick.
        /// </summary>
        bool TimerElapsed()
        {
            this._lockCommand = false;
            return false;
        }

        /// <summary>
        /// Returns true when a click must be ignored. Otherwise it locks for
        /// App.BouncePreventionTime milliseconds. For example, with a value of 500, a second click
        /// 200 ms after the first returns true and a click at 600 ms is accepted.
        /// </summary>
        bool DisableMultiClick()
        {
            if (this._lockCommand)
                return true;
            this._lockCommand = true;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);
            return false;
        }


        public void OnBackButtonPressed()
        {
            // Goes through the shared NavigateToSpecificPage helper instead of popping this page
            // model.
            NavigateToSpecificPage(CurrentPage, 2);
        }
        /// <summary>
        /// Opens the confirmation dialog. The actual reset is sent from
        /// FactoryResetConfirmationPopupClosed.
        /// </summary>
        private async void OnRestoreFactorySettingsCommandClicked(object obj)
        {
            try
            {
                if (DisableMultiClick())
                    return;
                zennetraDialogObject localObject = new zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.ReqFactoryReset,
                    IsCancelAvailable = true,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
                };
                localObject.PopupPageClosed += FactoryResetConfirmationPopupClosed;
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(localObject)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The handler unsubscribes itself, then returns on cancel. On OK, the reset command runs
        /// on a worker thread with the wait popup shown around it.
        /// </summary>
        private async void FactoryResetConfirmationPopupClosed(object sender, EventArgs e)
        {
            var responseObj = sender as zennetraDialogObject;
            responseObj.PopupPageClosed -= FactoryResetConfirmationPopupClosed;
            if (!responseObj.PosResult) return;
            await Task.Run((async () =>
            {
                await ShowWaitCursor().ConfigureAwait(true);
                var receivedResponse = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.ActivateFactoryDefaults, 0);
                // The wait popup is hidden whatever the reply is. Only a Response-type reply leads
                // to reloading the adapter details, so the page shows the values after the reset.
                await HideWaitPopup().ConfigureAwait(true);
                if (receivedResponse != null && receivedResponse.ContentType == EventContentType.Response)
                {
                    this.GetInlineAdapterDetails();
                }
            })).ConfigureAwait(true);
        }
        #endregion
    }
}
