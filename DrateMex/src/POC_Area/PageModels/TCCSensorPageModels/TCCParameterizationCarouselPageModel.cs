/*
 * Drives a carousel of four parameterization views for a TCC sensor: Init builds them from
 * TCCBindingModels and moves the carousel to the position remembered by the hamburger menu, while
 * GetPageTitle and GetStepCounterText describe each position. Menu choices are routed to
 * navigation methods or the master detail page. A Bluetooth disconnect handler is attached while
 * the view is shown and detached when it disappears. Reading from the device asks for confirmation
 * first when any configuration step holds unsaved changes, and the class doubles as the
 * IUICallBack target that opens simulation when reading finishes for it.
 */
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;
using DrateMex.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages.MultiAdapter.Common;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using DrateMex.PageModels;
using System.Threading.Tasks;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCParameterizationCarouselPageModel : ParameterizationBasePageModel, IUICallBack
    {
        private int PageOffset = 2;
        /// <summary>
        /// Index into the root grid's children of the carousel control whose Position Init sets.
        /// </summary>
        private int GridPosition;
        private List<View> _parameterizationPages;

        public TCCParameterizationCarouselPageModel()
        {
            // Set to 1 while this carousel is in use; ViewIsAppearing sets it again and
            // ViewIsDisappearing resets it to 0.
            OFFEST_FOR_OVERVIEW_SCREEN = 1;
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Registers this instance as the base class's IUICallBack target, which is how
            // FinishedReadingParameters is reached.
            UICallBack = this;
            OFFEST_FOR_OVERVIEW_SCREEN = 1;
            TCCCockpitDiagnosisPage.IsFrom = "Cockpit";
            // The event is static, so the handler is attached on each appearance and detached in
            // ViewIsDisappearing to keep one attachment per visible period.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
        }

        public List<View> ParameterizationPages
        {
            get => _parameterizationPages;
            set
            {
                if (Equals(ParameterizationPages, value))
                {
                    return;
                }

                _parameterizationPages = value;
                RaisePropertyChanged(nameof(ParameterizationPages));
            }
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Arguments of any other type make the cast null and the property access throw;
            // unknown menu strings fall through the switch and do nothing.
            var eventType = (eventArgs as HamburgerEventArgs<string>).EventValue;

            switch (eventType)
            {
                case "cockpit":

                    IRightSideMasterDetailPage.OnCockpitScreenSelected();
                    break;

                case "master_overview":

                    IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
                    break;

                case "device_info":

                    OnInfoButtonClicked();
                    break;

                case "parameterization":

                    // Choosing parameterization pops this carousel to return to the overview
                    // screen.
                    NavigateToParameterizationOverViewScreen();
                    break;

                case "simulation":

                    IRightSideMasterDetailPage.OnSimulationScreenSelected();
                    break;

                case "recording_data":

                    IRightSideMasterDetailPage.NavigateToRecordedData();
                    break;

                case "recording_settings":

                    IRightSideMasterDetailPage.NavigateToRecordingSettings();
                    break;
            }
        }

        public async void NavigateToRecordingData()
        {
            CloseDrawerMenu();
            // Removing any existing instance before pushing keeps only one recording data page on
            // the stack; the recording settings, device info and simulation pushes below follow
            // the same pattern.
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingDataPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingDataPageModel>();
        }

        public async void NavigateToRecordingSettings()
        {
            CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<MultiAdapterRecordingSettingsPageModel>();
            await CoreMethods.PushPageModel<MultiAdapterRecordingSettingsPageModel>();
        }

        public void NavigateBackToMasterOverview()
        {
            this.NavigateToSpecificPage(this.CurrentPage, 2);
        }

        public void NavigateBackToCockpit()
        {
            this.NavigateToSpecificPage(this.CurrentPage, 3);
        }

        public void NavigateToParameterizationOverViewScreen()
        {
            // Non-modal, animated pop back to the previous page, the parameterization overview.
            CoreMethods.PopPageModel(false, true);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>();
        }

        public void NavigateToBTAdapterScreen()
        {
            this.NavigateToSpecificPage(this.CurrentPage, 1);
        }

        public void PopParameterizationCarouselPage()
        {
            CoreMethods.PopPageModel(false, true);
        }

        public void OnInfoButtonClicked()
        {
            // Runs on the main thread so the drawer close and the push happen on the UI thread
            // whatever thread the caller is on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                CloseDrawerMenu();
                CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>();
                await CoreMethods.PushPageModel<DeviceInfoPageModel>();

            });

        }

        public async void NavigateToSimulationScreen()
        {
            CoreMethods.RemoveFromNavigation<TCCSimulationPageModel>();
            await CoreMethods.PushPageModel<TCCSimulationPageModel>();
        }

        public delegate void StartReadingParameterValuesDelegate();

        public override void Init(object initData)
        {
            base.Init(initData);

            // Order here fixes the carousel positions used by GetPageTitle: 0 identification, 1
            // output configuration, 2 setup, 3 diagnosis; TCCBindingModels must hold at least
            // three entries.
            ParameterizationPages = new List<View>()
            {
                new IdentificationPage(TCCBindingModels[0]),
                new TCCOutputConfigurationPage(TCCBindingModels[1]),
                new TCCParameterizationSetupPage(TCCBindingModels[2]),
                new TCCCockpitDiagnosisPage("Parameterization", new TCCCockpitDiagnosisPageModel())
            };

            // CurrentPage must be a ContentPage whose content is a Grid holding the carousel at
            // GridPosition, or the casts yield null and the assignment throws.
            if (HamburgerSlideMenu.ParameterizationSelectedMenu != 0)
            {
                ((((this.CurrentPage as ContentPage).Content as Grid).Children[GridPosition] as CarouselView.FormsPlugin.Abstractions.CarouselViewControl)).Position = HamburgerSlideMenu.ParameterizationSelectedMenu - 1;
            }
            else
            {
                // The stored menu value is one-based while carousel positions are zero-based: a
                // stored 3 selects position 2, the setup page; a stored 0 is first bumped to 1 and
                // position 0 is shown.
                HamburgerSlideMenu.ParameterizationSelectedMenu++;
                ((((this.CurrentPage as ContentPage).Content as Grid).Children[GridPosition] as CarouselView.FormsPlugin.Abstractions.CarouselViewControl)).Position = 0;
            }
        }

        protected override void OnReadFromDeviceClicked()
        {
            ShowPendingChanges();
        }

        private void ReadAndNavigate()
        {
            // Reads parameter values first, then closes the drawer, then pops this carousel.
            TCCParameterizationPage.ReadParameterValues();
            CloseDrawerMenu();
            PopParameterizationCarouselPage();
        }

        private async void ShowPendingChanges()
        {
            var dirtyConfigCount = 0;

            // Counts configuration steps with unsaved edits, for example two of five steps edited
            // gives 2 and triggers the confirmation dialog.
            foreach (var item in ParameterConfigurationSingleton.GetInstance().ConfigurationSteps)
            {
                if (item.ContainsDirtyChange)
                {
                    dirtyConfigCount += 1;
                }
            }

            if (dirtyConfigCount > 0)
            {
                var dialogObject = new zennetraDialogObject
                {
                    Title = Resources.Localization.cmnLocalization.pvrResource.DlgReadFromDeviceTitle,
                    Caption = Resources.Localization.cmnLocalization.pvrResource.DlgReadFromDeviceMessage,
                    IsCancelAvailable = true,
                    IsEntryAffordable = true,
                    PosButtonText = Resources.Localization.cmnLocalization.pvrResource.DlgReadFromDeviceReset,
                    NegButtonText = Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel
                };


                // Reading only happens from ReadPopupPageClosed once the dialog closes with the
                // positive button.
                dialogObject.PopupPageClosed += ReadPopupPageClosed;

                await PopupNavigation.Instance
                               .PushAsync(new DialogPopupPage(dialogObject), true).ConfigureAwait(true);
            }
            else
            {
                // No unsaved edits, so values are read at once without asking.
                ReadAndNavigate();
            }
        }

        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;

            // Cancel or any non-positive result leaves the page and the pending edits as they are.
            if (!((sender as zennetraDialogObject).PosResult))
            {
                return;
            }
            ReadAndNavigate();
        }

        protected override string GetPageTitle(int currentPosition)
        {
            switch (currentPosition)
            {
                case 0:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtParameterIdentification;

                case 1:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtOutputConfiguration;

                case 2:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtParameterSetup;

                case 3:
                    return Resources.Localization.cmnLocalization.pvrResource.TxtDiagnosis;
            }

            // Any position outside 0 to 3 gets an empty title.
            return "";
        }

        protected override string GetStepCounterText(int currentPosition)
        {
            // Positions past the last page are clamped to the page count: with four pages,
            // position 2 gives "Step 2/4" and position 6 gives "Step 4/4".
            if (currentPosition < ParameterizationPages.Count)
            {
                return string.Format("Step {0}/{1}", currentPosition, ParameterizationPages.Count);
            }
            else
            {
                return string.Format("Step {0}/{1}", ParameterizationPages.Count, ParameterizationPages.Count);
            }

        }

        public void FinishedReadingParameters(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            // Only a "Simulation" request leads anywhere; any other value is ignored, and a null
            // isFor makes the Equals call throw.
            if (isFor.Equals("Simulation"))
            {
                NavigateToSimulationScreen();
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Resets the offset and detaches the disconnect handler before the base class handles
            // disappearing.
            OFFEST_FOR_OVERVIEW_SCREEN = 0;
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }
    }
}
