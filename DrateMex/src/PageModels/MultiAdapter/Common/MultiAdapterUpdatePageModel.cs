using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DrateMex.Classes;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Resources.Localization;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.Queuing;
using Plugin.CrossBluetooth;
using Plugin.FilePicker;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DrateMex.PageModels.MultiAdapter.Common
{
    /// <summary>
    /// Firmware update of the multi adapter: a .bin file is picked, confirmed in the FirmwareUpdatePopup and sent to the
    /// adapter's firmware container (recording must be stopped, the file must fit the container), then installed.
    /// </summary>
    public class MultiAdapterUpdatePageModel : BasePageModel
    {
        private const int FW_RECORD_STATUS = 201;
        private const int FW_MAX_SIZE = 202;
        private const int FW_CHUNK_SIZE = 203;
        private const int FW_PREINSTALL = 204;
        private const int FW_START_STREAM = 205;
        private const int FW_STREAM = 206;
        private const int FW_INSTALL = 207;
        private const int Success = 200;
        private const int FailedDependency = 424;
        public const string FirmwareUpdateCheckBoxKey = "FirmwareUpdateCheckBoxkey";

        private readonly List<int> _commandIdsToListen = new List<int>();
        private IDisposable _commandSubscription;
        private byte[] _firmware;
        private int _chunkSize;
        private int _sentBytes;
        private string _fileName;
        private bool _isBrowseButtonEnabled = true;
        private bool _isImportButtonEnabled;

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBrowseButtonEnabled
        {
            get => _isBrowseButtonEnabled;
            set
            {
                _isBrowseButtonEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsImportButtonEnabled
        {
            get => _isImportButtonEnabled;
            set
            {
                _isImportButtonEnabled = value;
                RaisePropertyChanged();
            }
        }

        public Command BrowseFirmwareFileCommand => new Command(BrowseFirmwareFile);

        public Command ImportFirmwareCommand => new Command(ImportFirmware);

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            HamburgerSlideMenu?.SetSelectedMenu(cmnLocalization.pvrResource.LblUpdateAdapter);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        private async void BrowseFirmwareFile()
        {
            var fileData = await CrossFilePicker.Current.PickFile(new[] { ".bin" });
            if (fileData == null)
            {
                return;
            }

            if (!string.Equals(Path.GetExtension(fileData.FileName), ".bin", StringComparison.OrdinalIgnoreCase))
            {
                ShowErrorDialog(cmnLocalization.pvrResource.DlgFirmwareUploadIncorrectFileName);
                return;
            }

            _firmware = fileData.DataArray;
            FileName = fileData.FileName;
            IsImportButtonEnabled = true;
        }

        /// <summary>
        /// Asks in the FirmwareUpdatePopup before the update, unless its "don't show again" box was ticked.
        /// </summary>
        private async void ImportFirmware()
        {
            if (_firmware == null)
            {
                ShowErrorDialog(cmnLocalization.pvrResource.DlgFirmwareUpdateNoSourceAvailable);
                return;
            }

            if (string.Equals(ExtensionMethodHelper.GetValueFromApplicationProperties<string>(FirmwareUpdateCheckBoxKey), "true", StringComparison.OrdinalIgnoreCase))
            {
                StartUpdate();
                return;
            }

            var dialog = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgNewFirmwareVersionHeader,
                Caption = cmnLocalization.pvrResource.DlgNewFirmwareVersionDescription + Environment.NewLine + FileName,
                PosButtonText = cmnLocalization.pvrResource.DlgUpdate,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
                IsCancelAvailable = true,
                IsPosButtonIsDefault = true
            };
            await PopupNavigation.Instance.PushAsync(new FirmwareUpdatePopup(dialog));
            await dialog.WaitForUserInput();
            if (dialog.PosResult)
            {
                StartUpdate();
            }
        }

        /// <summary>
        /// Step 1: the adapter must not be recording.
        /// </summary>
        private void StartUpdate()
        {
            IsBrowseButtonEnabled = false;
            IsImportButtonEnabled = false;
            _sentBytes = 0;
            ShowProgressDialog(cmnLocalization.pvrResource.DlgFirmwarUploadStatus, string.Empty, true);
            AddQueueSubscription();
            QueueCommand(FW_RECORD_STATUS, "RecordStatusGet", IoTConstants.MultiPlugIoTUrls.RecordStatusGet);
        }

        private void AddQueueSubscription()
        {
            if (_commandSubscription != null)
            {
                return;
            }

            var observer = Observer.Create<IoTCommandResponseEventArgs>(HandleObserverResponse, onerror => { }, () => { });
            _commandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, nameof(QueueProcessor.Instance.CommandResponseReceived))
                .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId))
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observer);
        }

        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            _commandIdsToListen.Remove(result.CommandId);
            var value = (result.Content as JObject)?["value"];
            switch (result.CommandId)
            {
                case FW_RECORD_STATUS:
                    if (string.Equals((string)value, "running") || string.Equals((string)value, "init"))
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUpdateStopRecordingMsg);
                    }
                    else
                    {
                        QueueCommand(FW_MAX_SIZE, "FWmaxsize", IoTConstants.MultiPlugIoTUrls.FWmaxsize);
                    }
                    break;

                case FW_MAX_SIZE:
                    if (result.ResponseCode != Success)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadErrorInStartingUpload);
                    }
                    else if (_firmware.Length > ((long?)value ?? 0))
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadUpdateLargeEntity);
                    }
                    else
                    {
                        QueueCommand(FW_CHUNK_SIZE, "FWchunksize", IoTConstants.MultiPlugIoTUrls.FWchunksize);
                    }
                    break;

                case FW_CHUNK_SIZE:
                    if (result.ResponseCode != Success || ((int?)value ?? 0) <= 0)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadErrorInStartingUpload);
                    }
                    else
                    {
                        _chunkSize = (int)value;
                        QueueCommand(FW_PREINSTALL, "FwUpdatePreinstall", IoTConstants.MultiPlugIoTUrls.FwUpdatePreinstall);
                    }
                    break;

                case FW_PREINSTALL:
                    if (result.ResponseCode != Success)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadErrorInStartingUpload);
                    }
                    else
                    {
                        QueueCommand(FW_START_STREAM, "FWstart_stream_set", IoTConstants.MultiPlugIoTUrls.FWstart_stream_set, new { size = _firmware.Length });
                    }
                    break;

                case FW_START_STREAM:
                    if (result.ResponseCode == FailedDependency)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadStartStreamFailedDependency);
                    }
                    else if (result.ResponseCode != Success)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadErrorInStartingUpload);
                    }
                    else
                    {
                        SendNextChunk();
                    }
                    break;

                case FW_STREAM:
                    if (result.ResponseCode != Success)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadUnsuccessfulMsg);
                    }
                    else if (_sentBytes < _firmware.Length)
                    {
                        SendNextChunk();
                    }
                    else
                    {
                        QueueCommand(FW_INSTALL, "FwInstall", IoTConstants.MultiPlugIoTUrls.FwInstall);
                    }
                    break;

                case FW_INSTALL:
                    if (result.ResponseCode == FailedDependency)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadInstallFailedDependency);
                    }
                    else if (result.ResponseCode != Success)
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadUnsuccessfulMsg);
                    }
                    else
                    {
                        Finish(cmnLocalization.pvrResource.DlgFirmwareUploadSuccessMsg);
                    }
                    break;
            }
        }

        /// <summary>
        /// The container takes the file in chunks of the adapter's chunk size, base64 coded.
        /// </summary>
        private void SendNextChunk()
        {
            int length = Math.Min(_chunkSize, _firmware.Length - _sentBytes);
            string chunk = Convert.ToBase64String(_firmware, _sentBytes, length);
            _sentBytes += length;
            SetProgressOfProgressDialog(_sentBytes * 100 / _firmware.Length);
            QueueCommand(FW_STREAM, "FWstreamSet", IoTConstants.MultiPlugIoTUrls.FWstreamSet, new { value = chunk });
        }

        private void Finish(string message)
        {
            _commandSubscription?.Dispose();
            _commandSubscription = null;
            _commandIdsToListen.Clear();
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBrowseButtonEnabled = true;
                IsImportButtonEnabled = _firmware != null;
                ShowErrorDialog(message);
            });
        }

        private void QueueCommand(int commandId, string commandName, string url, object data = null)
        {
            var ioTCoreRequest = new IoTCoreRequest { Url = url, CommandId = commandId, CommandName = commandName, Data = data };
            _commandIdsToListen.Add(commandId);
            ioTCoreRequest.SendCommand(false);
        }

        #region Side menu

        public async void NavigateToAdaptorInfoPage()
        {
            await CoreMethods.PushPageModel<POC_Area.PageModels.MultiAdapterInfoPageModel>(true);
        }

        public async void NavigateToManagePasswordPage()
        {
            await CoreMethods.PushPageModel<MultiAdapterManagePasswordPageModel>(true);
        }

        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(true);
        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(true);
        }

        public void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        public async void OnDisconnectClicked()
        {
            var dialogObject = new zennetraDialogObject
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new POC_Area.Pages.DialogPopupPage(dialogObject));
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
            if ((sender as zennetraDialogObject).PosResult)
            {
                NavigateToSpecificPage(CurrentPage, NavigateDelegate.Scan);
            }
        }

        #endregion
    }
}
