/*
 * Backs a page where the user turns password protection of a Bluetooth-connected multi adapter on
 * or off and sets its password. When the page appears it queues an identity read, and the reply
 * sets the switch and, if one is stored locally, the password. Every navigation away, and the page
 * disappearing, sends the switch and password back to the adapter as queued commands. Command IDs
 * go into a shared, locked list that filters a reactive subscription on QueueProcessor's response
 * event. Replies are handled on the main thread, each one removes its ID, and the subscription is
 * disposed once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Helpers;
using DrateMex.Resources.Localization;
using DrateMex.POC_Area.PageModels;
using DrateMex.POC_Area.Pages;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.Queuing;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DrateMex.PageModels.MultiAdapter.Common
{
    /// <summary>
    /// Page model bound to the manage-password view; the view calls the public navigation and
    /// disconnect methods, and the bound properties drive the switch, entry and error display.
    /// </summary>
    public class MultiAdapterManagePasswordPageModel : BasePageModel
    {
        private string _passwordfield;
        private bool _passwordEntryError;
        private bool _isToggledSwitch;
        /// <summary>
        /// Bounce flag set by DisableMultiClick and cleared by TimerElapsed once
        /// App.BouncePreventionTime has passed.
        /// </summary>
        private bool _lockCommand;
        private IDisposable _commandSubscription;
        /// <summary>
        /// IDs of queued commands still awaiting a reply; touched from the UI thread and a
        /// background thread, so every access locks on the list itself. IDs are fixed per command
        /// kind (101 password, 102 security mode, 103 identity), so the same ID can be present
        /// twice if a command is queued again before its reply.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();
        public string PasswordField
        {
            get { return _passwordfield; }
            set
            {
                if (string.Equals(_passwordfield, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passwordfield = value; 
                RaisePropertyChanged(); 
                // Validation runs after the change notification; if ValidateString alters the
                // text, the setter runs again with the new value, and the ordinal equality check
                // ends this once the text stops changing.
                ValidatePassword();
            }
        }

        public bool PasswordEntryError
        {
            get
            {
                return _passwordEntryError;
            }

            set
            {
                if (_passwordEntryError == value)
                {
                    return;
                }

                _passwordEntryError = value;
                RaisePropertyChanged();
            }
        }

        public bool IsToggledSwitch
        {
            get
            {
                return _isToggledSwitch;
            }

            set 
            {
                if (_isToggledSwitch == value)
                {
                    return;
                }

                _isToggledSwitch = value; 
                RaisePropertyChanged(); 
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Attached here and detached in ViewIsDisappearing, so the disconnection popup is only
            // raised while this page is showing.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            GetAdapterSecuritySettings();
            HamburgerSlideMenu.SetSelectedMenu(cmnLocalization.pvrResource.LblManagePassword);
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            // Leaving the page by any route applies the current settings; when a navigation method
            // has just called this, the bounce guard makes the repeat call return early if it
            // lands within App.BouncePreventionTime.
            SetPasswordAndSecurityMode();
        }

        public async void NavigateToAdaptorInfoPage()
        {
            SetPasswordAndSecurityMode();
            await CoreMethods.PushPageModel<MultiAdapterInfoPageModel>().ConfigureAwait(true);
        }

        public async void NavigateToRecordingData()
        {
            SetPasswordAndSecurityMode();
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>().ConfigureAwait(true);
        }

        public async void NavigateToRecordingSettings()
        {
            SetPasswordAndSecurityMode();
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>().ConfigureAwait(true);
        }

        public void OnMasterOverviewClicked()
        {
            SetPasswordAndSecurityMode();
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        public async void OnDisconnectClicked()
        {
            zennetraDialogObject data = new zennetraDialogObject { Title = cmnLocalization.pvrResource.DlgDisconnectTitle, Caption = cmnLocalization.pvrResource.DlgDisconnectMessage, IsCancelAvailable = true, IsEntryAffordable = false, PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton, NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel };

            data.PopupPageClosed += DisconnectPopupPageClosed;

            await CurrentPage.Navigation.PushPopupAsync(new DialogPopupPage(data)).ConfigureAwait(true);
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            SetPasswordAndSecurityMode();
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.Scan);
        }

        public async void NavigateToAdapterUpdate()
        {
            SetPasswordAndSecurityMode();
            await CoreMethods.PushPageModel<MultiAdapterUpdatePageModel>().ConfigureAwait(true);
        }

        private void GetAdapterSecuritySettings()
        {
            //Add data listener
            AddQueueSubscription();

            //Get adapter security settings
            lock (_commandIdsToListen)
            {
                // Sent with the URL "GetIdentity" and no data; the reply is parsed in case 103 of
                // HandleObserverResponse.
                _commandIdsToListen.Add(QueueCommand(103, "GetAdapterIdentity", "GetIdentity"));
            }
        }

        private void ValidatePassword()
        {
            // Four characters is the minimum; null or shorter text raises the error flag.
            if (PasswordField != null && PasswordField.Length >= 4)
            {
                PasswordField = DrateMex.Models.CommonStates.ValidateString(PasswordField);
                PasswordEntryError = false;
            }
            else
            {
                PasswordEntryError = true;
            }
        }

        public async void SetPasswordAndSecurityMode()
        {
            try
            {
                if(DisableMultiClick())
                {
                    return;
                }

                //Add data listener
                AddQueueSubscription();

                //Set security mode
                if (IsToggledSwitch == true)
                {
                    PasswordEntryError = true;
                    // With the switch on, missing or too-short text returns before anything is
                    // queued, so neither mode nor password is sent.
                    if (string.IsNullOrEmpty(PasswordField) || PasswordField.Length < 4)
                    {
                        return;
                    }

                    lock (_commandIdsToListen)
                    {
                        // Mode "1" is queued ahead of the password command below.
                        _commandIdsToListen.Add(QueueCommand(102, "setsecuritymode", "/multi_adapter/adapter_settings/security/securitymode/setdata", "1"));
                    }
                }
                else if (IsToggledSwitch == false)
                {
                    // Clearing the text runs ValidatePassword, which flags an error for the empty
                    // string.
                    PasswordField = string.Empty;
                    lock (_commandIdsToListen)
                    {
                        _commandIdsToListen.Add(QueueCommand(102, "setsecuritymode", "/multi_adapter/adapter_settings/security/securitymode/setdata", "0"));
                    }
                    // Set straight away, without waiting for the reply to command 102.
                    AuthConstants.IsPasswordRequired = false;
                    return;
                }

                // Set password value
                if (!string.IsNullOrEmpty(PasswordField) && PasswordField.Length >= 4 && (IsToggledSwitch == true))
                {
                    // The password is sent as Base64 of its ASCII bytes, e.g. "abcd" gives bytes
                    // 61 62 63 64 and "YWJjZA==".
                    var tmPlainTextBytes = Convert.ToBase64String((new ASCIIEncoding()).GetBytes(PasswordField));
                    lock (_commandIdsToListen)
                    {
                        _commandIdsToListen.Add(QueueCommand(101, "setpassword", "/multi_adapter/adapter_settings/security/password/setdata", tmPlainTextBytes));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; as an async void method nothing awaits or sees them.
                ex.WriteExceptionToConsole(false, nameof(SetPasswordAndSecurityMode));
            }
        }

        private bool TimerElapsed()
        {
            _lockCommand = false;
            // Returning false makes Device.StartTimer run this once and stop.
            return false;
        }

        private bool DisableMultiClick()
        {
            if(_lockCommand)
            {
                return true;
            }

            _lockCommand = true;
            // Five-argument TimeSpan: App.BouncePreventionTime is taken as milliseconds.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, App.BouncePreventionTime), TimerElapsed);

            return false;
        }

        private void AddQueueSubscription()
        {
            try
            {
                // Disposing first keeps at most one live subscription; IDs already in the list
                // stay and are matched by the new one.
                _commandSubscription?.Dispose();
                // Errors and completion from the stream are ignored; only responses are handled.
                var receivedAdapterResponse = Observer.Create<IoTCommandResponseEventArgs>(result => { HandleObserverResponse(result); }, (onerror => { }), () => { });

                // The filter reads the list under its lock, and ObserveOn moves
                // HandleObserverResponse onto a new thread, off the UI thread.
                _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, nameof(QueueProcessor.Instance.CommandResponseReceived))
                    .Where(x => { lock (_commandIdsToListen) { return _commandIdsToListen.Contains(x.EventArgs.CommandId); } })
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(receivedAdapterResponse);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(AddQueueSubscription));
            }
        }

        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            int response = 0;
            lock (_commandIdsToListen)
            {
                // Remove drops a single occurrence, so one reply clears one pending command of
                // that ID.
                _commandIdsToListen.Remove(result.CommandId);
            }

            // The response code is kept only for the set commands; for 103 the reply body is read
            // instead and response stays 0.
            if (result.CommandId == 101 || result.CommandId == 102)
            {
                response = result.ResponseCode;
            }

            // Property changes and popups must run on the main thread, so all reply handling is
            // marshalled there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (result.CommandId)
                {
                    case 101:
                        if (response == 200)
                        {
                            AuthConstants.IsPasswordRequired = true;
                            // Fixed encoded user name used together with the password for later
                            // authenticated requests.
                            AuthConstants.Username = "YWRtaW5pc3RyYXRvcg==";
                            // Encoded from PasswordField as it is when the reply arrives, which
                            // can differ from the text sent if it was edited meanwhile.
                            AuthConstants.Password = Convert.ToBase64String((new ASCIIEncoding()).GetBytes(PasswordField));

                            // The entered text is stored as-is under "passwordBTAdapter"; case 103
                            // reads it back to refill the entry.
                            await ExtensionMethodHelper.AddValueToApplicationProperties("passwordBTAdapter", PasswordField).ConfigureAwait(true);
                        }

                        break;

                    case 102:
                        break;

                    case 103:
                        string securityMode = string.Empty;
                        string isPasswordSet = string.Empty;

                        // Expected shape is a top-level "security" object, e.g.
                        // {"security":{"securitymode":"enabled"}} turns the switch on.
                        var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.Content.ToString());

                        if (json != null)
                        {
                            foreach (var item in json)
                            {
                                if (item.Key == "security")
                                {
                                    var dicmode = JsonConvert.DeserializeObject<Dictionary<string, object>>(item.Value.ToString());

                                    foreach (var item1 in dicmode)
                                    {
                                        if (item1.Key == "securitymode")
                                        {
                                            securityMode = (string)item1.Value;
                                        }

                                        if (item1.Key == "ispasswdset")
                                        {
                                            isPasswordSet = (string)item1.Value;
                                        }
                                    }
                                }
                            }

                            // Any other value, including an absent key that leaves the empty
                            // string, turns the switch off.
                            if (securityMode == "enabled")
                            {
                                IsToggledSwitch = true;
                                // The stored password is only shown when it is non-empty.
                                if (!String.IsNullOrEmpty(ExtensionMethodHelper.GetValueFromApplicationProperties<string>("passwordBTAdapter")))
                                {
                                    PasswordField = ExtensionMethodHelper.GetValueFromApplicationProperties<string>("passwordBTAdapter");
                                }
                            }
                            else
                            {
                                IsToggledSwitch = false;
                            }
                        }

                        break;
                }

                // when no delegate command left dispose subscription. Otherwise lose commands
                bool noCommandsLeft;
                lock (_commandIdsToListen)
                {
                    noCommandsLeft = _commandIdsToListen.Count == 0;
                }

                // Disposed only after every queued ID has had its reply; disposing earlier would
                // drop replies for commands still pending.
                if (noCommandsLeft)
                {
                    _commandSubscription?.Dispose();
                }
            });
        }

        private void ShowMessage(string title, string text)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A blank title shows nothing; blank text falls back to the title-only dialog.
                if (!string.IsNullOrWhiteSpace(title))
                {
                    zennetraDialogObject data = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                    await CurrentPage.Navigation.PushPopupAsync(new zennetraPopupPage(data));
                }
            });
        }

        private int QueueCommand(int commandId, string commandName, string url = "", string MultiNewName = "", int index = 0, int subIndex = 0)
        {
            IoTCoreRequest ioTCoreRequest = new IoTCoreRequest();

            // With a URL the request targets it; without one it becomes an IO-Link read on
            // App.SelectedPortNumber, which must then hold a value, at the given index and
            // sub-index.
            if (!String.IsNullOrEmpty(url))
            {
                ioTCoreRequest.Url = url;
            }
            else
            {
                ioTCoreRequest = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);
            }

            ioTCoreRequest.CommandId = commandId;
            ioTCoreRequest.CommandName = commandName;
            if(!String.IsNullOrEmpty(MultiNewName))
            {
                // A non-empty value is wrapped as an object with a value member, e.g. mode "1" is
                // sent as { value = "1" }; empty values send no data.
                ioTCoreRequest.Data = new { value = MultiNewName };
            }

            ioTCoreRequest.SendCommand(false);
            // Returns the ID passed in, which callers add to the listen list so the reply gets
            // through the subscription's filter.
            return ioTCoreRequest.CommandId;
        }
    }
}
