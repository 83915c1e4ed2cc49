using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Models;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Resources.Localization;
using DrateMex.Services.BLOBTransfer;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Zalrovia.Linerecorder.IoddParserLibrary;

namespace DrateMex.PageModels.MultiAdapter.Common
{
    /// <summary>
    /// Reads a BLOB of the device on the selected port: the BLOB objects its IODD names are offered in a picker, Export
    /// reads the chosen one through the BLOBTransferService, shows its size and data and stores it as a .bin file.
    /// </summary>
    public class BLOBTransferPageModel : BasePageModel, IBLOBTransferServiceCallback
    {
        private readonly BLOBTransferService _blobTransferService = new BLOBTransferService();
        private List<KeyValuePair<string, string>> _blobObjects = new List<KeyValuePair<string, string>>();
        private int _selectedBlobIndex = -1;
        private bool _isReading;
        private string _blobSize;
        private string _blobData;
        private View _blobIdParameter;

        public bool IsFromGenericDashboard { get; set; }

        public View BLOBIdParameter
        {
            get => _blobIdParameter;
            set
            {
                _blobIdParameter = value;
                RaisePropertyChanged();
            }
        }

        public int SelectedBlobIndex
        {
            get => _selectedBlobIndex;
            set
            {
                if (_selectedBlobIndex == value)
                {
                    return;
                }

                _selectedBlobIndex = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsExportEnabled));
            }
        }

        public bool IsExportEnabled => !_isReading && SelectedBlobIndex >= 0 && SelectedBlobIndex < _blobObjects.Count;

        public string BlobSize
        {
            get => _blobSize;
            set
            {
                _blobSize = value;
                RaisePropertyChanged();
            }
        }

        public string BlobData
        {
            get => _blobData;
            set
            {
                _blobData = value;
                RaisePropertyChanged();
            }
        }

        public Command ExportButtonCommand => new Command(ReadSelectedBlob);

        public override void Init(object initData)
        {
            base.Init(initData);
            IsFromGenericDashboard = initData is bool fromDashboard ? fromDashboard : string.Equals(initData as string, "true", StringComparison.InvariantCultureIgnoreCase);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            LoadBlobObjects();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            _blobTransferService.Dispose();
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        /// <summary>
        /// The BLOB objects of the connected device (key: BLOB id, value: its name) from its IODD.
        /// </summary>
        private void LoadBlobObjects()
        {
            try
            {
                _blobObjects = IoddServiceFactory.GetInstance().GetIoddServiceParameters()
                    .GetBlobObjectIDs(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), cmnLocalization.pvrResource.Culture?.Name)
                    .ToList();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(LoadBlobObjects));
                _blobObjects = new List<KeyValuePair<string, string>>();
            }

            var layout = new StackLayout { Margin = new Thickness(20, 0, 20, 0) };
            if (_blobObjects.Count == 0)
            {
                layout.Children.Add(new Label { Text = cmnLocalization.pvrResource.TxtBlobIdNotAvailable });
            }
            else
            {
                var picker = new Picker { Title = cmnLocalization.pvrResource.TxtFileTransferOrBlob, ItemsSource = _blobObjects.Select(x => x.Value).ToList() };
                picker.SetBinding(Picker.SelectedIndexProperty, nameof(SelectedBlobIndex));
                layout.Children.Add(picker);
            }

            var sizeLabel = new Label();
            sizeLabel.SetBinding(Label.TextProperty, nameof(BlobSize), stringFormat: cmnLocalization.pvrResource.DlgDataSizeTitle + ": {0}");
            var dataLabel = new Label { LineBreakMode = LineBreakMode.CharacterWrap };
            dataLabel.SetBinding(Label.TextProperty, nameof(BlobData));
            layout.Children.Add(sizeLabel);
            layout.Children.Add(dataLabel);
            SelectedBlobIndex = _blobObjects.Count == 1 ? 0 : -1;
            BLOBIdParameter = layout;
            RaisePropertyChanged(nameof(IsExportEnabled));
        }

        /// <summary>
        /// The BLOB id is an Integer16; the start command carries it as four hex digits (e.g. -4096 as F000).
        /// </summary>
        private void ReadSelectedBlob()
        {
            if (!IsExportEnabled)
            {
                return;
            }

            SetReading(true);
            BlobSize = string.Empty;
            BlobData = string.Empty;
            _blobTransferService.Errors?.Clear();
            ShowProgressDialog(cmnLocalization.pvrResource.TxtReadingBlobFile, cmnLocalization.pvrResource.TxtBlobTransferCancel);
            string blobId = ((ushort)Convert.ToInt16(_blobObjects[SelectedBlobIndex].Key)).ToString("X4");
            _blobTransferService.ReadBlob(blobId, this);
        }

        private void SetReading(bool isReading)
        {
            _isReading = isReading;
            RaisePropertyChanged(nameof(IsExportEnabled));
        }

        protected override void OnReadCancelClicked()
        {
            _blobTransferService.Abort();
        }

        public void StartedReadingBlob()
        {
            SetProgressOfProgressDialog(0);
        }

        public void OnProgressUpdated(int progress)
        {
            SetProgressOfProgressDialog(Math.Min(progress, 100));
        }

        public void FinishedReadingBlob(string blobData, int blobSize)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetReading(false);
                BlobSize = blobSize.ToString();
                BlobData = blobData;
            });
            HideProgressDialog();
            Device.BeginInvokeOnMainThread(async () =>
            {
                string fileName = $"BLOB_{_blobObjects[SelectedBlobIndex].Key}_{DateTime.Now:yyyyMMdd_HHmmss}.bin";
                string filePath = Path.Combine(App.DirectoryService.BLOBFilesPath(), fileName);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.WriteAllBytes(filePath, BLOBTransferService.StringToByteArray(blobData));
                    App.Database.AddFileData(new FileDetails
                    {
                        CreatedDate = DateTime.Now,
                        DataSizeInBytes = blobSize,
                        DisplayPlugName = _blobObjects[SelectedBlobIndex].Value,
                        IsSelected = false,
                        Name = fileName
                    });
                }
                catch (Exception ex)
                {
                    ex.WriteExceptionToConsole(false, nameof(FinishedReadingBlob));
                    ShowErrorDialog(cmnLocalization.pvrResource.TxtErrorWhileSavingBlobFile);
                    return;
                }

                var dialog = new zennetraDialogObject
                {
                    Caption = cmnLocalization.pvrResource.TxtShareBlobFileMessage,
                    PosButtonText = cmnLocalization.pvrResource.DlgShare,
                    NegButtonText = cmnLocalization.pvrResource.DlgSkip,
                    IsCancelAvailable = true
                };
                await PopupNavigation.Instance.PushAsync(new zennetraPopupPage(dialog));
                await dialog.WaitForUserInput();
                if (dialog.PosResult)
                {
                    await Share.RequestAsync(new ShareFileRequest { Title = fileName, File = new ShareFile(filePath) });
                }
            });
        }

        public void BlobReadingAborted(List<string> errors)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetReading(false);
                HideProgressDialog();
                if (errors.Count > 0)
                {
                    ShowErrorDialog(string.Join(Environment.NewLine, errors));
                }
            });
        }

        #region Side menu

        public void OnCockPitScreenSelected()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.Dashboard);
        }

        public async void OnParameterizationSelected()
        {
            CoreMethods.RemoveFromNavigation<ParameterizationJSONUIPageModel>(false);
            await CoreMethods.PushPageModel<ParameterizationJSONUIPageModel>(true);
        }

        public async void OnSimulationSelected()
        {
            CoreMethods.RemoveFromNavigation<SimulationJSONUIPageModel>(false);
            await CoreMethods.PushPageModel<SimulationJSONUIPageModel>(this, false, true);
        }

        public async void OnDeviceInfoClicked()
        {
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);
            await CoreMethods.PushPageModel<DeviceInfoPageModel>(IsFromGenericDashboard.ToString(), false, true);
        }

        public void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, NavigateDelegate.MasterOverview);
        }

        public async void NavigateToManagePasswordPage()
        {
            await CoreMethods.PushPageModel<MultiAdapterManagePasswordPageModel>(true);
        }

        public async void NavigateToAdaptorInfoPage()
        {
            await CoreMethods.PushPageModel<POC_Area.PageModels.MultiAdapterInfoPageModel>(true);
        }

        public async void NavigateToAdapterUpdate()
        {
            await CoreMethods.PushPageModel<MultiAdapterUpdatePageModel>(true);
        }

        public async void NavigateToRecordingData()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(IsFromGenericDashboard.ToString(), false, true);
        }

        public async void NavigateToRecordingSettings()
        {
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(IsFromGenericDashboard.ToString(), false, true);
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
