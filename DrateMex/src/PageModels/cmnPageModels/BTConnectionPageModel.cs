/*
 * Page model of the adapter scan page: scans for Bluetooth adapters (the page shows its progress bar
 * while the "BluetoothScanning" message says a scan runs), lists each adapter found once, and
 * connects the tapped one. Once connected, an inline adapter opens its cockpit and a multi adapter
 * the master overview. Coming back here after a disconnect (ComingFromHome.Flag false) first lets
 * the adapter go.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Pages.Common.DiagScreenPages.MockApi;
using DrateMex.Resources.Localization.cmnLocalization;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Xamarin.Forms;

namespace DrateMex.PageModels.cmnPageModels
{
    public class BTConnectionPageModel : BasePageModel
    {
        /// <summary>Seconds a scan runs; the page's progress bar runs as long.</summary>
        private const int ScanTimeout = 10;

        private ObservableCollection<BluetoothConnection> _availableBluetoothConnections = new ObservableCollection<BluetoothConnection>();
        private bool _isVisibleImage;
        private bool _isListViewVisible;
        private bool _isConnecting;

        public ObservableCollection<BluetoothConnection> AvailableBluetoothConnections
        {
            get => _availableBluetoothConnections;
            set
            {
                if (Equals(_availableBluetoothConnections, value)) return;
                _availableBluetoothConnections = value;
                RaisePropertyChanged(nameof(AvailableBluetoothConnections));
            }
        }

        /// <summary>True once adapters are listed; the page then hides its empty-list picture and intro.</summary>
        public bool IsVisibleImage
        {
            get => _isVisibleImage;
            set
            {
                if (_isVisibleImage == value) return;
                _isVisibleImage = value;
                RaisePropertyChanged(nameof(IsVisibleImage));
            }
        }

        /// <summary>The page hides its adapter list while this is true (it binds it inverted, as IsVisibleImage).</summary>
        public bool IsListViewVisible
        {
            get => _isListViewVisible;
            set
            {
                if (_isListViewVisible == value) return;
                _isListViewVisible = value;
                RaisePropertyChanged(nameof(IsListViewVisible));
            }
        }

        public Command ScanCommand => new Command(ScanForAdapters);

        public Command BluetoothDeviceSelectedCommand => new Command<object>(BluetoothDeviceSelected);

        public Command OnThreeDotIconClickedCommand => new Command(OnThreeDotIconClicked);

        public Command OpenZennetraURI => new Command<string>(uri => Device.OpenUri(new Uri(uri)));

        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData is ComingFromHome comingFromHome && !comingFromHome.Flag && App.CommonStates.SelectedConnection != null)
            {
                CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
                App.CommonStates.IsBluetoothDeviceConnected = false;
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            _isConnecting = false;
            CrossBluetooth.DeviceFound += CrossBluetooth_DeviceFound;
            CrossBluetooth.ScanningStopped += CrossBluetooth_ScanningStopped;
            CrossBluetooth.SocketConnectionSuccess += CrossBluetooth_SocketConnectionSuccess;
            CrossBluetooth.SocketConnectionFailed += CrossBluetooth_SocketConnectionFailed;
            ScanForAdapters();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceFound -= CrossBluetooth_DeviceFound;
            CrossBluetooth.ScanningStopped -= CrossBluetooth_ScanningStopped;
            CrossBluetooth.SocketConnectionSuccess -= CrossBluetooth_SocketConnectionSuccess;
            CrossBluetooth.SocketConnectionFailed -= CrossBluetooth_SocketConnectionFailed;
            MessagingCenter.Send(this, "BluetoothScanning", false);
            base.ViewIsDisappearing(sender, e);
        }

        private async void ScanForAdapters()
        {
            try
            {
                AvailableBluetoothConnections.Clear();
                IsVisibleImage = false;
                IsListViewVisible = false;
                // As the other page models do before Bluetooth work; the check also fetches the phone's adapter.
                if (!CrossBluetooth.Current.IsBluetoothEnabled())
                {
                    Util.ShowBluetoothOffError(this, pvrResource.DlgBluetoothError);
                    return;
                }
                MessagingCenter.Send(this, "BluetoothScanning", true);
                await CrossBluetooth.Current.ScanBluetoothDevicesAsync(ScanTimeout);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ScanForAdapters));
            }
        }

        private void CrossBluetooth_DeviceFound(object sender, ApiResponse<BluetoothConnection> e)
        {
            var device = e?.Data;
            if (device == null)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AvailableBluetoothConnections.Any(x => x.DeviceID == device.DeviceID))
                {
                    return;
                }
                device.FadeByValue = 1.0;
                AvailableBluetoothConnections.Add(device);
                IsVisibleImage = true;
            });
        }

        private void CrossBluetooth_ScanningStopped(object sender, ApiResponse<bool> e)
        {
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "BluetoothScanning", false));
        }

        private async void BluetoothDeviceSelected(object item)
        {
            var connection = (item as ItemTappedEventArgs)?.Item as BluetoothConnection ?? item as BluetoothConnection;
            if (connection == null || _isConnecting)
            {
                return;
            }
            try
            {
                _isConnecting = true;
                CrossBluetooth.Current.StopScanningBluetoothDevices();
                await ShowWaitCursor();
                App.CommonStates.SelectedConnection = connection;
                App.CommonStates.FormFullPlugName(connection.DeviceName);
                Controls.HamburgerSlideMenu.HamburgerSlideMenu.ALMasterHostName = connection.DeviceName;
                await CrossBluetooth.Current.ConnectDeviceAsync(connection);
            }
            catch (Exception ex)
            {
                _isConnecting = false;
                ex.WriteExceptionToConsole(false, nameof(BluetoothDeviceSelected));
            }
        }

        private void CrossBluetooth_SocketConnectionSuccess(object sender, ApiResponse<BluetoothConnection> e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
                App.CommonStates.IsBluetoothDeviceConnected = true;
                if (App.CommonStates.SelectedConnection.IsMultiAdapter())
                {
                    await CoreMethods.PushPageModel<MasterOverviewPageModel>(null, false, true);
                }
                else
                {
                    await CoreMethods.PushPageModel<CockpitCarouselPageModel>(null, false, true);
                }
            });
        }

        private void CrossBluetooth_SocketConnectionFailed(object sender, ApiResponse<bool> e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                _isConnecting = false;
                await HideWaitPopup();
                ShowAlertPopup(pvrResource.CmnConnectError);
            });
        }

        private async void OnThreeDotIconClicked()
        {
            if (App.ShowMockApiSettings)
            {
                await CurrentPage.Navigation.PushAsync(new MockApiConfiguration());
            }
            else
            {
                await CoreMethods.PushPageModel<MessagePageModel>();
            }
        }
    }
}
