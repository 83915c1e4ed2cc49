/*
 * Drives the device-information screen for a connected Bluetooth plug and the IO-Link sensor
 * behind it. Shortly after the view appears, it asks the plug for the sensor status. If the status
 * is 2, it reads IO-Link indexes 16 through 26 one at a time; each response is turned into a
 * titled `MenuItem` and merged into `DeviceInfoList`, sorted by sequence number. After that first
 * check, a repeating timer polls the status again and reports a lost sensor once. Bluetooth
 * disconnection events, messaging-center messages and dialog popups share flag fields that keep
 * duplicate popups from stacking, and they lead back to earlier pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.CrossBluetooth;
using System.Windows.Input;
using DrateMex.Models;
using FreshMvvm;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using DrateMex.Classes;
using Rg.Plugins.Popup.Extensions;
using DrateMex.Resources.Localization;
using System.Timers;
using DrateMex.Classes.Messages;
using System.Reflection;
using PlugCommandApi.Classes.BTPlug;
using MenuItem = DrateMex.Models.MenuItem;

using IRightSideMasterDetailPage = DrateMex.Pages.IRightSideMasterDetailPage;

namespace DrateMex.PageModels
{
    public class InlineDeviceInfoPageModel : BasePageModel
    {
        /// <summary>
        /// True while the Bluetooth-disconnected popup is open; it blocks a second copy until
        /// `BluetoothDisconnectionPopupPopupPageClosed` clears it.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        /// <summary>
        /// True while the sensor-disconnected popup from `ShowMessage` is open; it is cleared when
        /// that popup closes.
        /// </summary>
        private bool _sensorDisconnectedPopupShown;
        /// <summary>
        /// Created fresh in each `ViewIsAppearing` and disposed in `ViewIsDisappearing`. It is
        /// started only after the first status read in `SendReceivePlugIoTCommandIOLinkReadAcyclic`
        /// completes.
        /// </summary>
        private Timer checkSensorStatusTimer;
        /// <summary>
        /// Once set, later non-2 statuses in `CheckDeviceSensorStatus` no longer call
        /// `ShowMessage`. The Bluetooth disconnect handler also sets it, so the sensor message is
        /// suppressed after a link loss.
        /// </summary>
        private bool _sensorconnected;
        IRightSideMasterDetailPage _IRightSideMasterDetailPage;
        /// <summary>
        /// Must be assigned before any drawer-closing command runs, because `CloseDrawerMenu` calls
        /// through it without a null check.
        /// </summary>
        public IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get
            {
                return this._IRightSideMasterDetailPage;
            }
            set
            {
                if (Equals(_IRightSideMasterDetailPage, value))
                {
                    return;
                }
                this._IRightSideMasterDetailPage = value;
                // `CloseDrawerMenuCommand` depends on this page, so bindings are told to re-read
                // it too.
                RaisePropertyChanged(nameof(CloseDrawerMenuCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        List<MenuItem> _deviceInfoList;
        public List<MenuItem> DeviceInfoList
        {
            get
            {
                return this._deviceInfoList;
            }
            set
            {
                // Reference equality only: assigning a new list, even with the same items, raises
                // `PropertyChanged`; `UpdateDeviceInformationList` relies on this to refresh the
                // view.
                if (Equals(DeviceInfoList, value))
                {
                    return;
                }
                this._deviceInfoList = value;
                RaisePropertyChanged(nameof(DeviceInfoList));
            }
        }

        string _ioLinkDeviceName;
        public string IOLinkDeviceName
        {
            get
            {
                return this._ioLinkDeviceName;
            }
            set
            {
                // Ordinal comparison, so a name differing only in case still counts as a change.
                if (string.Equals(this._ioLinkDeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._ioLinkDeviceName = value;
                RaisePropertyChanged(nameof(IOLinkDeviceName));
            }
        }

        /// <summary>
        /// Every getter call builds a new `Command` instance.
        /// </summary>
        public ICommand CloseDrawerMenuCommand => new Command(CloseDrawerMenu);

        public ICommand OnAdapterInfoSelectedCommand => new Command(NavigateToAdapterInfo);

        public ICommand OnRecordingSelectedCommand => new Command(NavigateToRecordingSettings);

        public ICommand OnRecordedDataSelectedCommand => new Command(NavigateToRecordedData);

        public ICommand OnDisconnectClickedCommand => new Command(OnDisconnectClicked);

        public ICommand OnCockPitScreenSelectedCommand => new Command(OnCockPitScreenSelected);
        public InlineDeviceInfoPageModel()
        {
            // Starting with an empty list, rather than null, lets `UpdateDeviceInformationList`
            // add items; it returns early when the list is null.
            DeviceInfoList = new List<MenuItem>();
            UpdateIOLinkDeviceName();
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // With Bluetooth off, only the error is shown; no plug communication is started from
            // here.
            if (!CrossBluetooth.Current.IsBluetoothEnabled())
            {
                Classes.Util.ShowBluetoothOffError(this, cmnLocalization.pvrResource.DlgBluetoothError);
                return;
            }

        }
        #region Internal Methods
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The callback returns false, so this fires exactly once, two seconds after each
            // appearance.
            Device.StartTimer(TimeSpan.FromSeconds(2), FetchDeviceInformation);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected", BluetoothDisconnectionMessageReceived);
            MessagingCenter.Subscribe<DeviceInformationPageBackPressedMessage>(this, "DeviceInformationPageBackPressedMessage", DeviceInformationPageBackPressedMessageReceived);
            // `Elapsed` is hooked up here but the timer is not yet enabled.
            checkSensorStatusTimer = new Timer(Constants.TimeInMSforIOLinkStatus);
            checkSensorStatusTimer.Elapsed += CheckDeviceSensorStatus;
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.TxtDeviceInfo);
        }

        /// <summary>
        /// Reverses every subscription made in `ViewIsAppearing`, so handlers do not pile up across
        /// repeated appearances.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected");
            MessagingCenter.Unsubscribe<DeviceInformationPageBackPressedMessage>(this, "DeviceInformationPageBackPressedMessage");
            checkSensorStatusTimer.Enabled = false;
            checkSensorStatusTimer.Elapsed -= CheckDeviceSensorStatus;
            checkSensorStatusTimer.Dispose();
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the `System.Timers.Timer` elapses. The command is
        /// sent inside `Task.Run` and is not awaited.
        /// </summary>
        private void CheckDeviceSensorStatus(object sender, ElapsedEventArgs e)
        {
            Task.Run(async () =>
            {
                var response = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(PlugCommandApi.Enums.BtPlugCommandEnum.IoilStatus, 0);
                if (response != null)
                {
                    // Any status other than 2 stops polling. For example, a content of 0 stops the
                    // timer and shows the message once; a later 2 does not restart polling.
                    if ((Convert.ToInt32(response.Content)) != 2)
                    {
                        checkSensorStatusTimer.Stop();
                        if (!_sensorconnected)
                        {
                            await ShowMessage(cmnLocalization.pvrResource.CmnDlgSensorDisconnected);
                        }
                        _sensorconnected = true;
                    }
                }
            });
        }

        /// <summary>
        /// Shows a single OK popup with the given caption. Blank titles are ignored, and a second
        /// call while one is open returns early. Exceptions are only logged.
        /// </summary>
        private async Task ShowMessage(string title)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(title))
                {
                    if (_sensorDisconnectedPopupShown)
                    {
                        return;
                    }

                    _sensorDisconnectedPopupShown = true;

                    // Clears any other popups first, so this message is the only one on screen.
                    await this.PopAllPopupAsync(true);
                    var obj = new zennetraDialogObject
                    {
                        Caption = title,
                        PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                    };

                    obj.PopupPageClosed += SensorDisconnectedPopupPageClosed;
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(obj));
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ShowMessage));
            }
        }

        /// <summary>
        /// Runs when the OK button closes the sensor popup. It clears the guard flag, detaches
        /// itself, drops the Bluetooth connection if one exists and navigates away.
        /// </summary>
        private async void SensorDisconnectedPopupPageClosed(object sender, EventArgs e)
        {
            _sensorDisconnectedPopupShown = false;
            if (sender is zennetraDialogObject dialogObject)
            {
                dialogObject.PopupPageClosed -= SensorDisconnectedPopupPageClosed;

                if (App.CommonStates.SelectedConnection != null)
                {
                    await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
                }

                this.NavigateToSpecificPage(CurrentPage, 1);
            }
        }

        /// <summary>
        /// Setting the flag first keeps a pending status poll from adding the sensor popup on top
        /// of the disconnection popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            _sensorconnected = true;
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// Asks the user to confirm a disconnect. The answer is handled in
        /// `DisconnectPopupPageClosed`, which detaches itself after one use.
        /// </summary>
        public async void OnDisconnectClicked()
        {
            var diagObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };

            diagObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(diagObject)).ConfigureAwait(true);
        }

        /// <summary>
        /// The drawer is closed whatever the answer. On confirm, the connection is dropped and the
        /// page navigates away only when there is no selected connection or it is a Basic adapter;
        /// other adapter types, and Cancel, leave everything in place.
        /// </summary>
        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                CloseDrawerMenu(null);

                var diagObject = sender as zennetraDialogObject;
                diagObject.PopupPageClosed -= DisconnectPopupPageClosed;

                if (diagObject.PosResult)
                {
                    if (App.CommonStates.SelectedConnection == null || App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.Basic)
                    {
                        if (App.CommonStates.SelectedConnection != null)
                        {
                            await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection).ConfigureAwait(true);
                        }

                        this.NavigateToSpecificPage(CurrentPage, 1);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The `obj` argument is ignored; callers pass null.
        /// </summary>
        public void CloseDrawerMenu(object obj)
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
        /// The settings page is pushed only when `CheckforIODDFileDownload` returns true.
        /// </summary>
        public async void NavigateToRecordingSettings()
        {
            try
            {
                CloseDrawerMenu(null);
                if (await CheckforIODDFileDownload())
                {
                    await CoreMethods.PushPageModel<RecordingSettingsPageModel>(true);
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        public async void NavigateToAdapterInfo()
        {
            CloseDrawerMenu(null);
            await CoreMethods.PushPageModel<AdapterInfoPageModel>(true);
        }

        /// <summary>
        /// Callback for `Device.StartTimer`. It starts the read chain without waiting for it, and
        /// returns false so the timer does not repeat.
        /// </summary>
        bool FetchDeviceInformation()
        {
            SendReceivePlugIoTCommandIOLinkReadAcyclic();
            return false;
        }

        void UpdateIOLinkDeviceName()
        {
            IOLinkDeviceName = App.CommonStates.SelectedConnectionIOLinkDeviceName;
        }

        /// <summary>
        /// Checks the sensor status. If the status is 2, it reads index 16, which starts the chain
        /// continued in `AssignTextAsPerIoLinkIndex`; otherwise it shows the sensor-disconnected
        /// message. The status timer starts only after this background work finishes, whatever the
        /// status was, unless an exception occurs.
        /// </summary>
        private async void SendReceivePlugIoTCommandIOLinkReadAcyclic()
        {
            try
            {
                await Task.Run(async () =>
                {
                    var response = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(PlugCommandApi.Enums.BtPlugCommandEnum.IoilStatus, 0);
                    if (response != null)
                    {
                        if ((Convert.ToInt32(response.Content)) == 2)
                        {
                            // Index 16 is the first link of the chain; each handled response
                            // requests the next index, up to 26.
                            var ioLinkModel = new { Index = 16, SubIndex = 0 };
                            response = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(PlugCommandApi.Enums.BtPlugCommandEnum.IOL_ReadAcyclic, ioLinkModel, 0, false);
                            if (response != null)
                            {
                                IOLinkReadAcyclicCommandResponseReceived(response);
                            }
                        }
                        else
                        {
                            await ShowMessage(cmnLocalization.pvrResource.CmnDlgSensorDisconnected);
                        }
                    }
                });

                // A null status response skips both branches, but polling still starts.
                checkSensorStatusTimer.Enabled = true;
                checkSensorStatusTimer.Start();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(SendReceivePlugIoTCommandIOLinkReadAcyclic));
            }
        }

        /// <summary>
        /// Called on a background thread with each read response. String responses are routed by
        /// index; any other content type ends the chain and clears open popups on the main thread.
        /// </summary>
        private void IOLinkReadAcyclicCommandResponseReceived(CommandResponseEventArgs e)
        {
            try
            {
                // This snapshot is what `UpdateDeviceInformation` checks for an existing title.
                // Items still queued for the main thread are not yet in it.
                var tempList = DeviceInfoList.ToList();

                if (e.ContentType == PlugCommandApi.Enums.EventContentType.StringCmd)
                {
                    AssignTextAsPerIoLinkIndex(e, tempList);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.PopAllPopupAsync(true);
                    });
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Adds on the main thread by copying the list, appending, sorting and reassigning. The new
        /// list reference is what triggers the view update.
        /// </summary>
        private void UpdateDeviceInformationList(MenuItem menuItem)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var tempConstant = DeviceInfoList?.ToList();
                    if (tempConstant == null)
                    {
                        return;
                    }
                    tempConstant.Add(menuItem);
                    // Sequence numbers, not arrival order, decide placement. Index 16
                    // (manufacturer, 5) arrives before 17 (vendor text, 4), yet the list reads
                    // vendor text then manufacturer.
                    DeviceInfoList = tempConstant.OrderBy(x => x.SequenceNumber).ToList();
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Maps each response index to a title and sequence number, then requests the next index.
        /// An index outside 16–26, or a null response, matches no case and the chain stops.
        /// </summary>
        private void AssignTextAsPerIoLinkIndex(CommandResponseEventArgs e, List<MenuItem> tempList)
        {
            switch (e?.CurrentIndex)
            {
                case 16:
                    UpdateDeviceInformation(e, tempList, 5, cmnLocalization.pvrResource.DlgManufacturername);
                    SendCommandToPlugForDeviceInformation(17);
                    break;
                case 17:
                    UpdateDeviceInformation(e, tempList, 4, cmnLocalization.pvrResource.DlgVendorText);
                    SendCommandToPlugForDeviceInformation(18);
                    break;
                case 18:
                    // Besides its list entry, index 18 also sets the shared full device name,
                    // which the header then copies.
                    App.CommonStates.FormFullIOLinkDeviceName(e.Content != null ? e.Content.ToString() : "");
                    UpdateIOLinkDeviceName();
                    UpdateDeviceInformation(e, tempList, 9, cmnLocalization.pvrResource.DlgItemNumber);
                    SendCommandToPlugForDeviceInformation(19);
                    break;
                case 19:
                    UpdateDeviceInformation(e, tempList, 11, cmnLocalization.pvrResource.DlgProductId);
                    SendCommandToPlugForDeviceInformation(20);
                    break;
                case 20:
                    UpdateDeviceInformation(e, tempList, 10, cmnLocalization.pvrResource.DlgProductText);
                    SendCommandToPlugForDeviceInformation(21);
                    break;
                case 21:
                    UpdateDeviceInformation(e, tempList, 6, cmnLocalization.pvrResource.DlgSerialNumber);
                    SendCommandToPlugForDeviceInformation(22);
                    break;
                case 22:
                    UpdateDeviceInformation(e, tempList, 7, cmnLocalization.pvrResource.DlgHardwareVersion);
                    SendCommandToPlugForDeviceInformation(23);
                    break;
                case 23:
                    UpdateDeviceInformation(e, tempList, 8, cmnLocalization.pvrResource.DlgSoftwareVersion);
                    SendCommandToPlugForDeviceInformation(24);
                    break;
                case 24:
                    UpdateDeviceInformation(e, tempList, 1, cmnLocalization.pvrResource.DlgAppSpecTag);
                    SendCommandToPlugForDeviceInformation(25);
                    break;
                case 25:
                    UpdateDeviceInformation(e, tempList, 3, cmnLocalization.pvrResource.DlgFunctionTag);
                    SendCommandToPlugForDeviceInformation(26);
                    break;
                // The last link: no further request is sent, and `UpdateDeviceInformation` clears
                // popups when it sees this title.
                case 26:
                    UpdateDeviceInformation(e, tempList, 2, cmnLocalization.pvrResource.DlgLocationTag);
                    break;
            }
        }

        /// <summary>
        /// Sends one acyclic read for the given index on a background thread and passes a non-null
        /// response back into the handler. Because this method is `async void`, the calling case
        /// returns before the read finishes.
        /// </summary>
        private async void SendCommandToPlugForDeviceInformation(int commandIndex)
        {
            try
            {
                await Task.Run(() =>
                {
                    var ioLinkModel = new { Index = (ushort)commandIndex, SubIndex = 0 };
                    var response = PlugCommandApi.PlugCommandApi.GetInstance().SendCommand(PlugCommandApi.Enums.BtPlugCommandEnum.IOL_ReadAcyclic, ioLinkModel, 0, false);
                    if (response != null)
                    {
                        IOLinkReadAcyclicCommandResponseReceived(response);
                    }
                });
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(SendCommandToPlugForDeviceInformation));
            }
        }

        /// <summary>
        /// Inserts a new entry when the title is missing from the snapshot, using a placeholder
        /// text for empty content. Otherwise it edits the live item's subtitle in place, keeping
        /// the old text when the new content is empty. Any failure also clears popups.
        /// </summary>
        private void UpdateDeviceInformation(CommandResponseEventArgs e, List<MenuItem> tempList, int sequence, string title)
        {
            try
            {
                if (tempList.All(x => x.Title != title))
                {
                    // Content is overwritten on the response object itself, so the placeholder
                    // becomes the subtitle below.
                    if (e.Content == null || string.IsNullOrEmpty(e.Content.ToString()))
                    {
                        e.Content = cmnLocalization.pvrResource.MsgNoDataAvailable;
                    }
                    UpdateDeviceInformationList(new MenuItem
                    {
                        Title = title,
                        SubTitle = e.Content.ToString(),
                        SequenceNumber = sequence
                    });
                }
                else
                {
                    // Looks in the live list, not the snapshot. An item found here is mutated
                    // directly, and no list-level change is raised.
                    MenuItem menuItem = DeviceInfoList.FirstOrDefault(x => x.Title == title);
                    if (menuItem != null)
                    {
                        if (e.Content != null && !string.IsNullOrEmpty(e.Content.ToString()))
                        {
                            menuItem.SubTitle = e.Content.ToString();
                        }
                    }
                }

                // Reaching the final title means the chain is complete, so any waiting popups are
                // dismissed.
                if (title == cmnLocalization.pvrResource.DlgLocationTag)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                                                     {
                                                         await this.PopAllPopupAsync(true);
                                                     });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopAllPopupAsync(true);
                });
                ex.WriteExceptionToConsole(false, nameof(UpdateDeviceInformation));
            }
        }

        /// <summary>
        /// Closes popups whenever the device-information page reports a back press. It returns to
        /// the root only if a Bluetooth disconnection was flagged, and clears that flag so it acts
        /// once.
        /// </summary>
        private async void DeviceInformationPageBackPressedMessageReceived(DeviceInformationPageBackPressedMessage obj)
        {
            await this.PopAllPopupAsync(true);
            if (StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated)
            {
                StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
                await CurrentPage.Navigation.PopToRootAsync();
            }
        }

        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            try
            {
                // Repeated disconnection messages while the popup is open are ignored.
                if (_bluetoothDisconnectionPopupShown)
                {
                    return;
                }

                _bluetoothDisconnectionPopupShown = true;
                await this.PopAllPopupAsync(true);
                var diagObject = new zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                    PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
                };

                diagObject.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
                await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(diagObject)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Clears the guard so a later disconnection can show the popup again, detaches itself, and
        /// returns to the root page.
        /// </summary>
        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                _bluetoothDisconnectionPopupShown = false;
                if (sender is zennetraDialogObject dialogObject)
                {
                    dialogObject.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;

                    await CurrentPage.Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(true, this.GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }

        #endregion

        #region Back Button Pressed

        /// <summary>
        /// Uses the same navigation helper as the disconnect paths, but with 2 instead of 1.
        /// </summary>
        public void OnBackButtonPressed()
        {
            this.NavigateToSpecificPage(CurrentPage, 2);
        }

        #endregion
    }
}
