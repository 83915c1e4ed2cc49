/*
 * Drives the step-by-step parameterization carousel. Init builds one view per configuration step
 * from the base class's BindingModels and attaches them to the CarouselViewControl found in the
 * page's Grid. It then opens the carousel at a position derived from
 * HamburgerSlideMenu.ParameterizationSelectedMenu, and titles and the step counter follow the
 * carousel position. Menu taps and the read-from-device action first call UpdateValueInMainModel
 * and then navigate; reading pops this page, asking for confirmation first if any configuration
 * step has dirty changes. While visible, the page is the base class's UICallBack and listens for
 * process values and Bluetooth disconnects, and it drops both subscriptions when it disappears.
 */
using System;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels;
using CarouselView.FormsPlugin.Abstractions;
using System.Collections.Generic;
using FreshMvvm;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using DrateMex.POC_Area.Pages;
using DrateMex.Classes;
using Rg.Plugins.Popup.Services;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.POC_Area.PageModels;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Classes.ProcessValueProvider;
using System.Linq;
using DrateMex.Classes.ParameterizationConfiguration;
using System.Diagnostics;

namespace DrateMex.POC_Area.PageModels
{
    public class ParameterizationCarouselPageModel : ParameterizationBasePageModel, IUICallBack
    {
        /// <summary>
        /// Index within the root Grid's children where the CarouselViewControl sits; every cast
        /// chain in Init depends on it.
        /// </summary>
        private int GridPosition = 0;

        List<View> _parameterizationPages;
        public List<View> ParameterizationPages
        {
            get => _parameterizationPages; set
            {
                // Assigning the same list instance again raises no change notification.
                if (Equals(ParameterizationPages, value))
                {
                    return;
                }

                _parameterizationPages = value;
                RaisePropertyChanged(nameof(ParameterizationPages));
            }
        }

        int PageOffset = 2;
        public ParameterizationCarouselPageModel()
        {
            // The carousel sets the base overview offset to 1; ParameterizationPageModel sets it
            // back to 0 each time its own view appears.
            OFFEST_FOR_OVERVIEW_SCREEN = 1;
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Runs before the menu value is read, so every tap, even one matching no case, first
            // calls UpdateValueInMainModel.
            UpdateValueInMainModel();
            // Args of any other type make the cast null and this property access throws.
            string menuText = (eventArgs as HamburgerEventArgs<string>).EventValue;

            switch (menuText)
            {
                case"cockpit":
                    IRightSideMasterDetailPage.OnCockpitScreenSelected();
                    break;
                case "master_overview":
                    IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
                    break;
                case"device_info":
                    OnDeviceInfoClicked();
                    break;
                case "parameterization":
                    // Pops this carousel rather than pushing a new overview page.
                    NavigateToParameterizationOverViewScreen();
                    break;
                case "recording_data":
                    IRightSideMasterDetailPage.NavigateToRecordedData();
                    break;
                case "recording_settings":
                    IRightSideMasterDetailPage.NavigateToRecordingSettings();
                    break;
            }
        }

        public void NavigateBackToMasterOverview()
        {
            NavigateToSpecificPage(CurrentPage, 2);
        }

        public void NavigateBackToCockpit()
        {
            NavigateToSpecificPage(CurrentPage, 3);
        }

        public void NavigateToParameterizationOverViewScreen()
        {
            CoreMethods.PopPageModel(false,true);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        public void NavigateToBTAdapterScreen()
        {
            NavigateToSpecificPage(CurrentPage, 1);
        }

        public async void NavigateToRecordingData()
        {
            // Removes an earlier instance of the recording page model from the stack before
            // pushing a new one.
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

        /// <summary>
        /// Positions follow the ParameterizationPages order built in Init: 0 identification, 1 to 4
        /// the ConfigureSSCPage views, 5 time definition, 6 setup, 7 diagnosis; any other position
        /// gives an empty title.
        /// </summary>
        protected override string GetPageTitle(int currentPosition)
        {
            switch (currentPosition)
            {
                case 0:
                    return cmnLocalization.pvrResource.TxtParameterIdentification;
                case 1:
                    return cmnLocalization.pvrResource.TxtParameterSSC1Open;
                case 2:
                    return cmnLocalization.pvrResource.TxtParameterSSC2Close;
                case 3:
                    return cmnLocalization.pvrResource.TxtParameterSSC3Seat;
                case 4:
                    return cmnLocalization.pvrResource.TxtParameterOffset;
                case 5:
                    return cmnLocalization.pvrResource.TxtParameterTimeDefinition;
                case 6:
                    return cmnLocalization.pvrResource.TxtParameterSetup;
                case 7:
                    return cmnLocalization.pvrResource.TxtDiagnosis;

            }

            return "";
        }

        protected override string GetStepCounterText(int currentPosition)
        {
            // With the eight pages from Init, position 3 gives "Step 3/8", position 0 gives "Step
            // 0/8", and any position of 8 or more is clamped to "Step 8/8".
            if (currentPosition < ParameterizationPages.Count)
            {
                return string.Format("Step {0}/{1}", currentPosition, ParameterizationPages.Count);
            }
            else
            {
                return string.Format("Step {0}/{1}", ParameterizationPages.Count, ParameterizationPages.Count);
            }
        }

        #region Lifecycle

        /// <summary>
        /// Attached in ViewIsAppearing and detached in ViewIsDisappearing, so the popup appears
        /// only while this page is on screen.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        public void OnDeviceInfoClicked()
        {
            // The stack removal and the push both run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);
                await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
            });
        }

        protected override async void OnReadFromDeviceClicked()
        {
            // Runs before the dirty-change count below is taken.
            UpdateValueInMainModel();

            //Showing dialog only if the user has made some change in the parameterization
            int count = 0;
            // Counts dirty steps in the shared ParameterConfigurationSingleton; two edited steps
            // give a count of 2 and show the dialog, while none starts the read at once.
            foreach (var configurationStep in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                if (configurationStep.ContainsDirtyChange)
                {
                    count++;
                }
            }

            if (count > 0)
            {
                zennetraDialogObject dialog = new zennetraDialogObject()
                {
                    Title = cmnLocalization.pvrResource.DlgReadFromDeviceTitle,
                    Caption = cmnLocalization.pvrResource.DlgReadFromDeviceMessage,
                    IsCancelAvailable = true,
                    IsEntryAffordable = true,
                    PosButtonText = cmnLocalization.pvrResource.DlgReadFromDeviceReset,
                    NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
                };
                // The user's choice is handled in ReadPopupPageClosed, not after the await below.
                dialog.PopupPageClosed += ReadPopupPageClosed;

                await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialog), true).ConfigureAwait(true);
            }
            else
            {
                // The drawer closes and the carousel is popped before ReadDataFromDevice is
                // called, the same sequence as the dialog's positive path.
                IRightSideMasterDetailPage.CloseDrawerMenu();
                PopParameterizationCarouselPage();
                ReadDataFromDevice();
            }
        }

        /// <summary>
        /// Detaches itself first so it handles this dialog object only once; a cancelled dialog
        /// leaves the carousel open and reads nothing.
        /// </summary>
        protected void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;
            if ((sender as zennetraDialogObject).PosResult)
            {
                IRightSideMasterDetailPage.CloseDrawerMenu();
                PopParameterizationCarouselPage();
                ReadDataFromDevice();
            }
        }

        public void PopParameterizationCarouselPage()
        {
            CoreMethods.PopPageModel(false, true);
        }

        public override void Init(object initData)
        {
            // Only on iOS below version 13, a wait cursor is shown while the pages are built and
            // hidden at the end of Init.
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major < 13)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ShowWaitCursor();
                });
            }

            base.Init(initData);

            /* Process value updates are stopped while the parameterization screen is shown. */
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();

            // The order must match GetPageTitle and the index loop below; BindingModels[0], [5]
            // and [6] are read directly, so at least seven entries are needed.
            ParameterizationPages = new List<View>
            {
                new IdentificationPage (BindingModels[0]),
                new ConfigureSSCPage (BindingModels, 0),
                new ConfigureSSCPage (BindingModels, 1),
                new ConfigureSSCPage (BindingModels, 2),
                new ConfigureSSCPage (BindingModels, 3),
                new TimeDefinitionPage (BindingModels[5]),
                new ParameterizationSetupPage (BindingModels[6]),
                new CockpitDiagnosisPage (new CockpitDiagnosisPageModel(true))
        };

            // A non-zero menu value is one above the carousel position, e.g. 3 opens position 2
            // (SSC2 Close); zero is raised to 1 and the carousel starts at 0.
            if (HamburgerSlideMenu.ParameterizationSelectedMenu != 0)
            {
                ((((this.CurrentPage as ContentPage).Content as Grid).Children)[GridPosition] as CarouselViewControl).Position = HamburgerSlideMenu.ParameterizationSelectedMenu - 1;
            }
            else
            {
                HamburgerSlideMenu.ParameterizationSelectedMenu += 1;
                (((this.CurrentPage as ContentPage).Content as Grid).Children[GridPosition] as CarouselViewControl).Position = 0;
            }

            // Hands the carousel to the four ConfigureSSCPage views at indices 1 to 4; if the list
            // order changes, the as-cast yields null and the assignment throws.
            for (int i = 1; i < 5; i++)
            {
                (ParameterizationPages[i] as ConfigureSSCPage).CurrentCarouselView = ((((this.CurrentPage as ContentPage).Content as Grid).Children)[GridPosition] as CarouselViewControl);
            }

            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major < 13)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await HideWaitPopup();
                });
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Resubscribes to the process values that Init turned off and makes this page the
            // static UICallBack, so read completions land in the empty method below.
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            ParameterizationBasePageModel.UICallBack = this;
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Mirrors ViewIsAppearing so no handlers stay attached after the page leaves the
            // screen.
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;

            base.ViewIsDisappearing(sender, e);
        }
        #endregion

        #region IUICallBack Implementation

        /// <summary>
        /// Ignores both arguments, so a read that completes while this page is the UICallBack
        /// changes nothing here.
        /// </summary>
        public void FinishedReadingParameters(string isFor, List<ProcessParameterModel> processParameterModels)
        {

        }
        #endregion
    }
}
