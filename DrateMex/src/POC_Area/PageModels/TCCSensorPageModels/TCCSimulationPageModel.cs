/*
 * Backs the TCC simulation screen: it holds bindable temperature readings, range limits with their
 * display texts and a page position, and routes drawer-menu and icon taps. Reading and writing go
 * through ProcessValuesReaderWriter.Instance, with this page model as the
 * IParameterValuesReaderAndWriter callback. That callback shows a progress dialog, updates it,
 * hides it when done and, after a write, starts a read straight away. Leaving through the menu
 * first resets the shared ParameterConfigurationSingleton values, and a disconnect confirmed in
 * the dialog calls NavigateToSpecificPage with index 1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Plugin.CrossLogger;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using DrateMex.Resources.Localization;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.Pages;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Pages.MultiAdapter.Common;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;


namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCSimulationPageModel : BasePageModel, IParameterValuesReaderAndWriter
    {
        /// <summary>
        /// Backing field for the drawer host. CloseDrawerMenu and the menu handlers call into it,
        /// so it must be set before any menu or icon tap.
        /// </summary>
        private POC_Area.Pages.IRightSideMasterDetailPage iRightSideMasterDetailPage;
        private double tempratureReading;
        private double referenceReading;
        /// <summary>
        /// The upper range starts at 10 and the lower at 0 until a binding or other code sets them.
        /// </summary>
        private float tempratureHighRange = 10.0f;
        private float tempratureLowRange;
        private string tempratureHighRangeText;
        private string tempratureLowRangeText;
        private int _currentPagePosition;

        #region DataBinding
        #region PageLevelCommands
        /// <summary>
        /// Built anew on each read; it calls CloseDrawerMenu, which reads
        /// IRightSideMasterDetailPage at the moment it executes.
        /// </summary>
        public ICommand CloseDrawerMenuCommand
        {
            get { return new Command(CloseDrawerMenu); }
        }
        #endregion

        #region OnScreenCommands

        private void OnWriteToDeviceClicked()
        {
            CloseDrawerMenu();
            // Passing this makes the page model the callback for the whole write:
            // StartedWritingParameterValues, then OnProgressUpdated, then
            // FinsihedWritingParameterValues or OnErrorOcurred.
            ProcessValuesReaderWriter.Instance.WriteParameterValues(this);
        }
        #endregion
        #endregion
        public delegate void StartProcessValueUpdateDelegate();
        public delegate void StopProcessValueUpdate();

        private async void CrossBluetooth_DeviceDisconnected(object sender, Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        #region NavigationCalls

        /// <summary>
        /// Reached from the cockpit menu entry after ResetValues; it closes the drawer before
        /// navigating with index 3.
        /// </summary>
        private void OnCockPitScreenSelected()
        {
            CloseDrawerMenu();
            NavigateToSpecificPage(CurrentPage, 3);
        }

        private async void OnInfoButtonClicked()
        {
            CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);

            await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
        }

        /// <summary>
        /// Unlike the other navigation helpers, it does not close the drawer itself.
        /// </summary>
        private void OnMasterOverviewClicked()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        private async void OnDisconnectClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // The dialog allows cancel and no text entry. The close handler is attached before the
            // popup is pushed, so the result is caught however fast the user answers.
            var confirm = new zennetraDialogObject()
            {
                Title = cmnLocalization.pvrResource.DlgDisconnectTitle,
                Caption = cmnLocalization.pvrResource.DlgDisconnectMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.DlgDisconnectButton,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };

            confirm.PopupPageClosed += DisconnectPopupPageClosed;
            await CurrentPage.Navigation.PushPopupAsync(new Pages.DialogPopupPage(confirm)).ConfigureAwait(true);
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;

            if ((sender as zennetraDialogObject).PosResult)
            {
                NavigateToSpecificPage(CurrentPage, 1);
            }
        }

        private void OnReadFromDeviceClicked()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Follows the same callback sequence as writing, using StartedReadingParameterValues
            // and FinishedReadingParameterValues.
            ProcessValuesReaderWriter.Instance.ReadParametersValues(this);
        }

        public async void OnParameterizationSelected()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            // Asks the navigation stack to drop any carousel or parameterization page already
            // present before pushing a new TCCParameterizationPageModel.
            App.Current.MainPage.Navigation.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationCarouselPageModel>();
            App.Current.MainPage.Navigation.CheckAndRemovePageExistsInNavigationStack<TCCParameterizationPageModel>();
            await CoreMethods.PushPageModel<TCCParameterizationPageModel>(true);
        }

        void OnSimulationSelected()
        {
            CloseDrawerMenu();
        }

        #endregion

        #region PageLevel
        public POC_Area.Pages.IRightSideMasterDetailPage IRightSideMasterDetailPage
        {
            get { return iRightSideMasterDetailPage; }

            set
            {
                if (Equals(iRightSideMasterDetailPage, value))
                {
                    return;
                }

                iRightSideMasterDetailPage = value;

                // Raising CloseDrawerMenuCommand too makes bindings fetch a fresh command once the
                // host changes.
                RaisePropertyChanged(nameof(CloseDrawerMenuCommand));
                RaisePropertyChanged(nameof(IRightSideMasterDetailPage));
            }
        }

        public double Temprature
        {
            get => tempratureReading;
            set
            {
                // The numeric setters use exact equality, so any change at all, however small,
                // raises PropertyChanged.
                if (tempratureReading == value)
                {
                    return;
                }
                tempratureReading = value;
                RaisePropertyChanged(nameof(Temprature));
            }
        }

        public double ReferenceTemprature
        {
            get => referenceReading;
            set
            {
                if (referenceReading == value)
                {
                    return;
                }
                referenceReading = value;
                RaisePropertyChanged(nameof(ReferenceTemprature));
            }
        }

        public float TempratureHighRange
        {
            get => tempratureHighRange;
            set
            {
                if (tempratureHighRange == value)
                {
                    return;
                }
                tempratureHighRange = value;
                RaisePropertyChanged(nameof(TempratureHighRange));
            }
        }

        public float TempratureLowRange
        {
            get => tempratureLowRange;
            set
            {
                if (tempratureLowRange == value)
                {
                    return;
                }
                tempratureLowRange = value;
                RaisePropertyChanged(nameof(TempratureLowRange));
            }
        }

        public string TempratureHighRangeText
        {
            get => tempratureHighRangeText;
            set
            {
                // Ordinal comparison, so texts that differ only in case count as a change.
                if (string.Equals(tempratureHighRangeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                tempratureHighRangeText = value;
                RaisePropertyChanged(nameof(TempratureHighRangeText));
            }
        }

        public string TempratureLowRangeText
        {
            get => tempratureLowRangeText;
            set
            {
                if (string.Equals(tempratureLowRangeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                tempratureLowRangeText = value;
                RaisePropertyChanged(nameof(TempratureLowRangeText));
            }
        }

        /// <summary>
        /// The position.
        /// </summary>
        public int Position
        {
            get { return _currentPagePosition; }
            set
            {
                if (_currentPagePosition == value)
                {
                    return;
                }
                _currentPagePosition = value;
                RaisePropertyChanged(nameof(Position));
            }
        }

        #endregion

        public TCCSimulationPageModel()
        {

        }

        public void NavigateToMasterOverviewScreen()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        #region OVERRIDE
        protected override void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            var tappedMenu = (eventArgs as HamburgerEventArgs<string>).EventValue;
            // Icon taps are matched by image file name; any other icon does nothing.
            switch (tappedMenu)
            {
                case "read_from_device.png":
                    OnReadFromDeviceClicked();
                    break;
                case "write_from_device.png":
                    OnWriteToDeviceClicked();
                    break;
            }
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            var tappedMenu = (eventArgs as HamburgerEventArgs<string>).EventValue;
            // Every entry except simulation calls ResetValues on the configuration singleton
            // before navigating; simulation only closes the drawer because it is the screen
            // already shown.
            switch (tappedMenu)
            {
                case "cockpit":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    OnCockPitScreenSelected();
                    break;
                case "parameterization":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    OnParameterizationSelected();
                    break;
                case "device_info":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    OnInfoButtonClicked();
                    break;
                case "simulation":
                    IRightSideMasterDetailPage.CloseDrawerMenu();
                    break;
                case "master_overview":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    OnMasterOverviewClicked();
                    break;
                case "recording_data":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    NavigateToRecordingData();
                    break;
                case "recording_settings":
                    ParameterConfigurationSingleton.GetInstance().ResetValues();
                    NavigateToRecordingSettings();
                    break;
            }
        }

        /// <summary>
        /// Closes the drawer, asks CoreMethods to remove any recording-data page model without
        /// animation, then pushes a new one with animation; the settings method below does the same
        /// for its page.
        /// </summary>
        public async void NavigateToRecordingData()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>(true);
        }

        public async void NavigateToRecordingSettings()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>(false);
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>(true);
        }

        protected override void OnDisconnectButtonTappedEvent(object sender, EventArgs eventArgs)
        {
            OnDisconnectClicked();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The disconnect handler is attached only while the view is visible; pairing += on
            // appearing with -= here keeps it from being added twice.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            base.ViewIsAppearing(sender, e);
        }
        #endregion
        #region INTERFACE REALIZATION
        public void StartedReadingParameterValues()
        {
            ShowReadParametersDialog(false);
        }
        public void StartedWritingParameterValues()
        {
            ShowWriteProgressDialog();
        }
        public void OnProgressUpdated(int progress)
        {
            // Passes the reader/writer's progress value unchanged to the progress dialog.
            SetProgressOfProgressDialog(progress);
        }

        public void FinishedReadingParameterValues(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            HideProgressDialog();
            // Hides the dialog and asks the simulation page, through its static delegate, to
            // refresh its display.
            TCCSimulationPage.UpdateUIDelegateCallback();
        }
        public void FinsihedWritingParameterValues()
        {
            // Marshalled to the main thread; after hiding the dialog it starts a read, so the
            // screen reflects what the device holds after the write.
            Device.BeginInvokeOnMainThread(() => {
                HideProgressDialog();
                OnReadFromDeviceClicked();
            });
        }

        public async void OnErrorOcurred(ErrorCodes error)
        {
            // Closes every open popup first, including the progress dialog, so the error message
            // is not shown behind it.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            // A null error only closes popups. NO_COMMANDS_TO_WRITE gets an error toast, and every
            // other code gets an alert that puts the write-error text in front of the error's
            // message.
            if (error != null)
            {
                if (error.ErrorCode == ErrorCodes.NO_COMMANDS_TO_WRITE)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var toast =
                            new zennetraPopupToastPage(cmnLocalization.pvrResource.dlgNothingToWriteError, ToastPopupIcon.Error);
                        await PopupNavigation.Instance.PushAsync(toast);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.Current.MainPage.DisplayAlert(cmnLocalization.pvrResource.DlgErrorHeading,
                        $@"{cmnLocalization.pvrResource.DlgWriteError} {error.ErroMessage}", cmnLocalization.pvrResource.CmnDlgOK, cmnLocalization.pvrResource.CmnDlgCancel);
                    });
                }
            }
        }
        /// <summary>
        /// Shared by the command and navigation helpers; it depends on IRightSideMasterDetailPage
        /// having been set.
        /// </summary>
        private void CloseDrawerMenu()
        {
            IRightSideMasterDetailPage.CloseDrawerMenu();
        }
        #endregion
    }
}
