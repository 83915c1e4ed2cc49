/*
 * Page model of the master overview of a multi adapter: reads the IO-Link master's details, turns
 * them into one tile per port and has the page build its tiles, then subscribes to the ports' change
 * events (PortChangeListener shows them); blinks the master's LED; a tapped
 * port with a device opens the cockpit for that device's sensor type, with the cockpit parameters
 * of the device (for VVB and TCC read from the device first); the master tile opens the master's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.IODD.CacheManager;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.PageModels.Common;
using DrateMex.PageModels.MultiAdapter.DTISensorPageModels;
using DrateMex.PageModels.MultiAdapter.LRSensorPageModels;
using DrateMex.PageModels.MultiAdapter.TNSensorPageModels;
using DrateMex.PageModels.MultiAdapter.VVBSensorPageModels;
using DrateMex.Pages;
using DrateMex.POC_Area.Classes.IoTCoreClasses.Models;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using IoLinkSimulator.Models.ClientMasterConfig;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.IoTCommandServices.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Zalrovia.Linerecorder.IoddParserLibrary;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;

namespace DrateMex.PageModels
{
    public class MasterOverviewPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        private const int BlinkCommandId = 102;

        private MasterOverviewModel _bindingModel = new MasterOverviewModel();
        private bool _isBlinkStarted;
        private bool _isRecordingInProgress;
        private int _blinkCount;
        private Timer _startStopBlinkTimer;
        private int? _eventsPortNo;
        private int? _breadcrumbPortNo;

        public MasterOverviewModel BindingModel
        {
            get => _bindingModel;
            set
            {
                if (Equals(_bindingModel, value)) return;
                _bindingModel = value;
                RaisePropertyChanged(nameof(BindingModel));
            }
        }

        public bool IsBlinkStarted
        {
            get => _isBlinkStarted;
            set
            {
                if (_isBlinkStarted == value) return;
                _isBlinkStarted = value;
                RaisePropertyChanged(nameof(IsBlinkStarted));
            }
        }

        public bool IsRecordingInProgress
        {
            get => _isRecordingInProgress;
            set
            {
                if (_isRecordingInProgress == value) return;
                _isRecordingInProgress = value;
                RaisePropertyChanged(nameof(IsRecordingInProgress));
            }
        }

        public Command StartBlinkingCommand => new Command(() => StartOrStopBlinkOnMaster(true));

        public Command StopBlinkingCommand => new Command(() => StartOrStopBlinkOnMaster(false));

        public Command NavigateToCockpitScreenCommand => new Command<MasterOverviewTile>(NavigateToCockpitScreen);

        public Command NavigateToMasterParamterPageCommand => new Command(async () => await CoreMethods.PushPageModel<MasterParameterPageModel>(BindingModel));

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            if (_eventsPortNo != null)
            {
                // Back from the cockpit: the port's IO-Link events are no longer listened to.
                Classes.IoLinkEventLedger.IoLinkEventLedger.Instance.StopisteningToIoLinkEvents(_eventsPortNo.Value);
                _eventsPortNo = null;
            }
            LoadMasterDetails();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            if (_startStopBlinkTimer != null)
            {
                StartOrStopBlinkOnMaster(false);
            }
            base.ViewIsDisappearing(sender, e);
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            MasterOverviewPage.clearUi?.Invoke();
            await ShowDisconnectionPopup();
        }

        private async void LoadMasterDetails()
        {
            await ShowWaitCursor();
            if (!IoTMasterService.Instance.GetIoLinkMasterDetail(MasterDetailsUpdated))
            {
                await HideWaitPopup();
            }
        }

        /// <summary>
        /// Turns the master's details into the overview model, one tile per port in port order (the
        /// page binds tile i to PortList[port - 1]), and has the page build its header and tiles.
        /// </summary>
        private void MasterDetailsUpdated(MasterDetailResult result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var master = result?.MasterDetail;
                if (master != null)
                {
                    var tiles = (master.ConnectedDevices ?? new List<IoLinkDevice>()).OrderBy(device => device.PortNo).Select(device => new MasterOverviewTile
                    {
                        PortNo = device.PortNo,
                        PortNumber = $"Port {device.PortNo}",
                        DeviceIdString = device.DeviceId,
                        DeviceId = int.TryParse(device.DeviceId, out var deviceId) ? deviceId : 0,
                        VendorIdString = device.VendorId,
                        VendorId = int.TryParse(device.VendorId, out var vendorId) ? vendorId : 0,
                        ApplicationTag = device.ApplicationTag,
                        ArticleNumber = device.ArticleNumber,
                        ProcessValueIn = string.IsNullOrEmpty(device.ProcessValue) ? string.Empty : $"{device.ProcessValue} {device.ConvertedUnit}".Trim(),
                        IsDeviceAvailable = device.IsDeviceConnectedToPort
                    }).ToList();

                    BindingModel = new MasterOverviewModel
                    {
                        IpAddress = master.IpAddress,
                        SerialNumber = master.SerialNumber,
                        MasterArticleNumber = master.ProductCode,
                        AppSpecTag = master.AppSpecTag,
                        MacAddress = master.MacAddress,
                        HostName = master.HostName,
                        SubnetMask = master.SubnetMask,
                        DefaultGateway = master.DefaultGateway,
                        DHCP = master.Dhcp,
                        TotalPortsAvailable = tiles.Count,
                        PortList = tiles
                    };
                    // The slide menu's breadcrumb offers this overview, the adapter and the ports that hold a device.
                    Controls.Popup.PopupPages.zennetraBreadcrumbPopup.GetInstance(BindingModel).OKButtonTapped += BreadcrumbEntryChosen;
                    MasterOverviewPage.generateTiles?.Invoke();
                    MasterOverviewPage.dataLoaded?.Invoke();
                    IoTPortEventService.Instance.SubscribeToPortChangeEvents(tiles.Count, new List<int>(), PortChangeListener.PortChangeEventCallback);
                }
                await HideWaitPopup();
                if (_breadcrumbPortNo is int portNo)
                {
                    _breadcrumbPortNo = null;
                    NavigateToCockpitScreen(BindingModel.PortList?.Find(tile => tile.PortNo == portNo));
                }
            });
        }

        /// <summary>
        /// The breadcrumb popup's OK on another entry: the page shown goes to the adapter screen (0) as its
        /// NavigateToBTAdapterScreen does, else back to this overview, which opens the chosen port's cockpit, as its
        /// tile's tap does, once it has read its ports again.
        /// </summary>
        private void BreadcrumbEntryChosen(object sender, EventArgs e)
        {
            var portNo = int.Parse(((Classes.Utility.ParameterValueChangedEventArgs)e).ParameterId);
            _breadcrumbPortNo = portNo > 0 ? portNo : null;
            var shown = CurrentPage.Navigation.NavigationStack.Last();
            ((BasePageModel)shown.BindingContext).NavigateToSpecificPage(shown, portNo == 0 ? (int)MultiAdapter.Tabs.ADTab : (int)MultiAdapter.Nodes.MasterOverViewNodeId);
        }

        /// <summary>
        /// Opens the cockpit of the device on the tapped port: the holder of its sensor type gets the
        /// cockpit parameters of the device (VVB and TCC holders get them once read from the device,
        /// in FinishedReadingParameterValues); a device of no known type gets the generic cockpit. The
        /// device's IODD is handed to the IODD library first (from the IODD catalogue folder, else
        /// downloaded when the user agrees). The port's IO-Link events are listened to until the overview
        /// shows again; a cockpit that cannot be opened (no IODD, the IODD library refusing) shows the
        /// app's "No IODD" message.
        /// </summary>
        private async void NavigateToCockpitScreen(MasterOverviewTile tile)
        {
            if (tile == null || !tile.IsDeviceAvailable || DisableMultiClick())
            {
                return;
            }
            try
            {
                App.SelectedPortNumber = tile.PortNo;
                ProcessValueParser.DeviceIDInDecimal = tile.DeviceId;
                ProcessValueParser.VendorIDInDecimal = tile.VendorId;
                // The device's IODD, where the catalogue update and the import keep it, goes to the IODD library; one it lacks is offered for download.
                new IODDCacheManager().AddIODDToCache(new List<MasterConfiguration.Device> { new MasterConfiguration.Device { VendorId = tile.VendorId, DeviceId = tile.DeviceId } });
                IoddServiceFactory.GetInstance().GetIoddServiceFiles().SetIoddFolder(IODDCacheManager.IoDDCacheLocation);
                if (!await CheckforIODDFileDownload())
                {
                    ShowErrorDialog(cmnLocalization.pvrResource.DlgNoIODD);
                    return;
                }
                Classes.IoLinkEventLedger.IoLinkEventLedger.Instance.StartListeningToIoLinkEvents(tile.PortNo);
                _eventsPortNo = tile.PortNo;
                Controls.HamburgerSlideMenu.HamburgerSlideMenu.SensorAppTag = tile.ApplicationTag;

                // Resolving through ServiceProvider registers the services every cockpit's page model is built with.
                var templateParametersProvider = ServiceProvider.Resolve<ITemplateParametersProvider>();
                List<ProcessParameterModel> cockpitParameters = null;
                if (IsKnownSensor(tile.DeviceId))
                {
                    cockpitParameters = templateParametersProvider
                        .InitDeviceDetails(tile.VendorIdString, tile.DeviceIdString, tile.ArticleNumber, cmnLocalization.pvrResource.Culture?.Name)
                        .GetCockpitParameters();
                }

                switch (tile.DeviceId)
                {
                    case Constants.TN_DEVICE_ID:
                        await CoreMethods.PushPageModel<TNCockpitCarouselHolderPageModel>(cockpitParameters);
                        break;
                    case Constants.LR_2050_DEVICE_ID:
                    case Constants.LR_2750_DEVICE_ID:
                        await CoreMethods.PushPageModel<LRCockpitCarouselHolderPageModel>(cockpitParameters);
                        break;
                    case Constants.VVB_DEVICE_ID:
                    case Constants.VVB_STATUSA_DEVICE_ID:
                    case Constants.TCC_DEVICE_ID:
                        templateParametersProvider.InitDeviceDetails(tile.VendorIdString, tile.DeviceIdString, tile.ArticleNumber, cmnLocalization.pvrResource.Culture?.Name);
                        templateParametersProvider.ReadParameterValues(this);
                        break;
                    case Constants.MVQ_DEVICE_ID:
                        await CoreMethods.PushPageModel<POC_Area.PageModels.CockpitCarouselPageModel>(cockpitParameters);
                        break;
                    case Constants.DTI_DEVICE_ID:
                        templateParametersProvider.InitDeviceDetails(tile.VendorIdString, tile.DeviceIdString, tile.ArticleNumber, cmnLocalization.pvrResource.Culture?.Name);
                        await CoreMethods.PushPageModel<DTICockpitCarouselHolderPageModel>(new List<ProcessParameterModel>());
                        break;
                    default:
                        await CoreMethods.PushPageModel<POC_Area.PageModels.GenericCockpitCarouselPageModel>(tile.PortNo);
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(NavigateToCockpitScreen));
                ShowErrorDialog(cmnLocalization.pvrResource.DlgNoIODD);
            }
        }

        private static bool IsKnownSensor(int deviceId)
        {
            return deviceId == Constants.TN_DEVICE_ID || deviceId == Constants.LR_2050_DEVICE_ID || deviceId == Constants.LR_2750_DEVICE_ID
                || deviceId == Constants.MVQ_DEVICE_ID;
        }

        public void StartedReadingParameterValues() => ShowReadParametersDialog(true);

        public void StartedWritingParameterValues()
        {
        }

        /// <summary>
        /// The parameters of the tapped VVB or TCC device are read: its holder opens with them.
        /// </summary>
        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            HideProgressDialog();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (ProcessValueParser.DeviceIDInDecimal == Constants.TCC_DEVICE_ID)
                        await CoreMethods.PushPageModel<TCCCockpitCarouselHolderPageModel>(processParameterModels);
                    else
                        await CoreMethods.PushPageModel<VVBCockpitCarouselHolderPageModel>(processParameterModels);
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, nameof(FinishedReadingParameterValues));
                    ShowErrorDialog(cmnLocalization.pvrResource.DlgNoIODD);
                }
            });
        }

        public void FinsihedWritingParameterValues()
        {
        }

        public void OnProgressUpdated(int progress) => SetProgressOfProgressDialog(progress);

        public void OnErrorOcurred(ErrorCodes error) => ShowErrorDialog(cmnLocalization.pvrResource.DlgNoIODD);

        /// <summary>
        /// Blinking sends the master's signal command every 2.1 s, 30 times at most, as the master
        /// parameter page does.
        /// </summary>
        private void StartOrStopBlinkOnMaster(bool isStartBlink)
        {
            IsBlinkStarted = isStartBlink;
            if (isStartBlink)
            {
                _blinkCount = 0;
                _startStopBlinkTimer = new Timer(2100);
                _startStopBlinkTimer.Elapsed += StartStopBlinkTimer_Elapsed;
                _startStopBlinkTimer.Start();
            }
            else if (_startStopBlinkTimer != null)
            {
                _startStopBlinkTimer.Stop();
                _startStopBlinkTimer.Elapsed -= StartStopBlinkTimer_Elapsed;
                _startStopBlinkTimer = null;
            }
        }

        private void StartStopBlinkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_blinkCount <= 29)
            {
                new IoTCoreRequest { Url = "/firmware/signal", CommandId = BlinkCommandId, CommandName = "BlinkLEDOnMaster" }.SendCommand(true);
                _blinkCount++;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => StartOrStopBlinkOnMaster(false));
            }
        }

        public async void OnDisconnectClicked()
        {
            var dialogObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new POC_Area.Pages.DialogPopupPage(dialogObject));
        }

        private async void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            var dialogObject = sender as zennetraDialogObject;
            dialogObject.PopupPageClosed -= DisconnectPopupPageClosed;
            if (dialogObject.PosResult)
            {
                MasterOverviewPage.clearUi?.Invoke();
                await CrossBluetooth.Current.DisconnectDeviceAsync(App.CommonStates.SelectedConnection);
                NavigateToSpecificPage(CurrentPage, NavigateDelegate.Scan);
            }
        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>();
            await CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPageModel>(false.ToString());
        }

        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>();
            await CoreMethods.PushPageModel<Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>(false.ToString());
        }
    }
}
