/*
 * Builds the parameterization overview. CreateBindingModelForPages makes one ConfigureSSCPageModel
 * per configuration step, and InitTheView turns entries 1 to 7 into seven cards in
 * ParamMockDataModels (four donut cards, then three info cards) while entry 0 feeds the
 * identification frame. Tapping the frame or a card updates the hamburger menu selection and
 * pushes ParameterizationCarouselPageModel. FinishedReadingParameters, reached through the static
 * UICallBack set in ViewIsAppearing, rebuilds everything on the main thread. Bluetooth disconnects
 * are handled only while the page is visible; process-value events are subscribed on appearing but
 * unsubscribed only by the navigate-back methods.
 */
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.Pages;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Resources.Localization;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels
{
    public class ParameterizationPageModel : ParameterizationBasePageModel, IUICallBack
    {

        private const int OVERVIEW_PAGE_INDEX = 0;
        /// <summary>
        /// Card source for the overview list; InitTheView clears and refills this same collection
        /// instead of replacing it.
        /// </summary>
        private DrateMex.Classes.ObservableCollectionFast<ParamMockDataModel> paramMockDataModels;
        private bool showIndentificationFrame;
        public DrateMex.Classes.ObservableCollectionFast<ParamMockDataModel> ParamMockDataModels
        {
            get { return paramMockDataModels; }
            set
            {
                if (Equals(ParamMockDataModels, value))
                {
                    return;
                }

                paramMockDataModels = value;
                RaisePropertyChanged(nameof(ParamMockDataModels));
            }
        }

        /// <summary>
        /// Each read of this property returns a new Command instance.
        /// </summary>
        public ICommand NavigateToIdentificationCommand => new Command(OnIdentificationSelected);

        int PageOffset = 2;
        public ParameterizationPageModel()
        {
            // Created up front so InitTheView can clear and refill it; the identification frame
            // stays hidden until InitTheView has filled it.
            ParamMockDataModels = new DrateMex.Classes.ObservableCollectionFast<ParamMockDataModel>();
            ShowIndentificationFrame = false;
        }

        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<Plugin.CrossBluetooth.BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // Unlike the carousel page, no UpdateValueInMainModel call comes first, and
            // "parameterization" goes through the master-detail page instead of popping.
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
                    IRightSideMasterDetailPage.OnParameterizationScreenSelected();
                    break;
                case "recording_data":
                    IRightSideMasterDetailPage.NavigateToRecordedData();
                    break;
                case "recording_settings":
                    IRightSideMasterDetailPage.NavigateToRecordingSettings();
                    break;
            }
        }

        private async void OnIdentificationSelected()
        {
            // Passes menu index 1 for the identification step; card taps in ConfigureSCC pass 2
            // and above.
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(1, cmnLocalization.pvrResource.TxtParameterization);
            await CoreMethods.PushPageModel<ParameterizationCarouselPageModel>(true);
        }

        public async void NavigateToRecordingData()
        {
            // Removes an earlier instance of the recording page model before pushing a new one.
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

        public bool ShowIndentificationFrame
        {
            get
            {
                return showIndentificationFrame;
            }
            set
            {
                // Setting the same value again returns early without a notification.
                if (showIndentificationFrame == value)
                {
                    return;
                }

                showIndentificationFrame = value;
                RaisePropertyChanged(nameof(ShowIndentificationFrame));
            }
        }

        public ICommand NavigateToConfigureCommand => new Command<ParamMockDataModel>(ConfigureSCC);

        /// <summary>
        /// Backing field for IndentificationPageModel, which InitTheView sets to BindingModels[0].
        /// </summary>
        ConfigureSSCPageModel indentificationPageModel;
        private async void ConfigureSCC(ParamMockDataModel paramMockDataModel)
        {
            // The wait cursor is shown and hidden only on Android around the push.
            if (Device.RuntimePlatform == Device.Android)
            {
                await ShowWaitCursor();
            }
            // The menu index is the card's list position plus 2: the SSC1 Open card (position 0)
            // sends 2, the Offset card (position 3) sends 5, the time definition card (position 4)
            // sends 6. A model not in the list gives IndexOf -1 and therefore 1.
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(ParamMockDataModels.IndexOf(paramMockDataModel) + 2, cmnLocalization.pvrResource.TxtParameterization);
            await CoreMethods.PushPageModel<ParameterizationCarouselPageModel>(true);
            if (Device.RuntimePlatform == Device.Android)
            {
                await HideWaitPopup();
            }
        }

        public void NavigateBackToMasterOverview()
        {
            // ViewIsDisappearing here leaves process-value events subscribed, so they are
            // unsubscribed before navigating away.
            ProcessValueUnsubscribe();
            NavigateToSpecificPage(CurrentPage, 2);
        }

        public void NavigateBackToCockpit()
        {
            ProcessValueUnsubscribe();
            NavigateToSpecificPage(CurrentPage, 3);
        }

        public void NavigateToHelpScreen()
        {
            CoreMethods.PushPageModel<HelpPageModel>(true);
        }

        public void NavigateToBTAdapterScreen()
        {
            NavigateToSpecificPage(CurrentPage, 1);
        }

        public async void DisconnectBTAdaptorLocal()
        {
            // Any exception from clearing the stack, the delay or the pop is swallowed, leaving
            // navigation as it stands.
            try
            {
                // Falls back to the application's main page when no current page is set.
                if (CurrentPage == null)
                {
                    CurrentPage = Application.Current.MainPage;
                }
                //Below loop is used to clear unnecessary pages from the navigation stack
                for (int i = CurrentPage.Navigation.NavigationStack.Count - 1; i > 2; i--)
                {
                    // Walking down from the top keeps the lower indices valid during removal; only
                    // indices 0 to 2 survive, e.g. a stack of six loses 5, 4 and 3 before the pop
                    // below removes one more.
                    CurrentPage.Navigation.RemovePage(CurrentPage.Navigation.NavigationStack[i]);
                }
                //Following is a small delay to give time for previous operations to complete

                await Task.Delay(100);

                await CoreMethods.PopPageModel(false, true);
            }
            catch (Exception)
            {

            }
        }

        public async void OnDeviceInfoClicked()
        {
            // Unlike the carousel version, this runs on the calling thread and closes the drawer
            // first.
            CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);
            await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);
        }

        /// <summary>
        /// Builds the four donut cards from BindingModels[1] to [4]; each card's dirty flag mirrors
        /// its configuration step and each title is uppercased.
        /// </summary>
        private List<ParamMockDataModel> DonutData()
        {
            List<ParamMockDataModel> paramMockDataModelsTmp = new List<ParamMockDataModel>();
            try
            {
                var model1 = new ParamMockDataModel();
                model1.DonutViewParameters = CreateDonelModelData(BindingModels[1]);
                model1.InfoViewDataList = null;
                model1.IsInfoView = false;
                model1.IsDirtyChange = BindingModels[1].CurrentConfigurationStep.ContainsDirtyChange;
                model1.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterSSC1Open.ToUpper();
                paramMockDataModelsTmp.Add(model1);

                var model2 = new ParamMockDataModel();
                model2.DonutViewParameters = CreateDonelModelData(BindingModels[2]);
                model2.InfoViewDataList = null;
                model2.IsInfoView = false;
                model2.IsDirtyChange = BindingModels[2].CurrentConfigurationStep.ContainsDirtyChange;
                model2.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterSSC2Close.ToUpper();
                paramMockDataModelsTmp.Add(model2);

                var model3 = new ParamMockDataModel();
                model3.DonutViewParameters = CreateDonelModelData(BindingModels[3]);
                model3.InfoViewDataList = null;
                model3.IsInfoView = false;
                model3.IsDirtyChange = BindingModels[3].CurrentConfigurationStep.ContainsDirtyChange;
                model3.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterSSC3Seat.ToUpper();
                paramMockDataModelsTmp.Add(model3);

                var model4 = new ParamMockDataModel();
                model4.DonutViewParameters = CreateDonelModelData(BindingModels[4]);
                model4.InfoViewDataList = null;
                model4.IsInfoView = false;
                model4.IsDirtyChange = BindingModels[4].CurrentConfigurationStep.ContainsDirtyChange;
                model4.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterOffset.ToUpper();
                paramMockDataModelsTmp.Add(model4);

                return paramMockDataModelsTmp;
            }
            catch (Exception e)
            {
                // A failure part-way returns the cards built so far: with only three
                // BindingModels, reading [3] throws and two cards come back. A non-numeric angle
                // from CreateDonelModelData also ends up here.
                Console.WriteLine(e.ToString());
                return paramMockDataModelsTmp;
            }

        }

        /// <summary>
        /// Builds the time definition, setup and diagnosis cards from BindingModels[5], [6] and
        /// [7]; there is no catch here, so a shorter list throws to the caller.
        /// </summary>
        private List<ParamMockDataModel> InfoViewData()
        {
            List<ParamMockDataModel> paramMockDataModelsTmp = new List<ParamMockDataModel>();

            var model1 = new ParamMockDataModel();

            List<InfoViewModel> infoViewModels1 = new List<InfoViewModel>();
            // Each value is the property's text with "ms" appended, e.g. a timeout of 500 shows as
            // "500ms".
            infoViewModels1.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterTimeout, BindingModels[5].Timeout + "ms"));
            infoViewModels1.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterOpeningTime, BindingModels[5].MaximumOpeningTimeLimit + "ms"));
            infoViewModels1.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterClosingTime, BindingModels[5].MaximumClosingTimeLimit + "ms"));

            model1.DonutViewParameters = null;
            model1.InfoViewDataList = infoViewModels1;
            model1.IsInfoView = true;
            model1.IsDirtyChange = BindingModels[5].CurrentConfigurationStep.ContainsDirtyChange;
            model1.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterTimeDefinition;
            paramMockDataModelsTmp.Add(model1);

            var model2 = new ParamMockDataModel();
            List<InfoViewModel> infoViewModels2 = new List<InfoViewModel>();
            infoViewModels2.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterPin5GrMapping, DrateMex.Classes.Util.GetPin5MappingFromText(BindingModels[6].Pin5Value)));
            infoViewModels2.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterDeviceAccessLocks, ""));
            // Lock polarity differs by row: LocStatus "1" shows the open lock, while data storage
            // and local parameterization show it open on "0"; any other value shows the closed
            // lock.
            infoViewModels2.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterLoc, new Image() { Source = BindingModels[6].LocStatus == "1" ? "lock_open.png" : "lock_closed.png" }));
            infoViewModels2.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterDataStorage, new Image() { Source = BindingModels[6].DeviceAccessLocksDataStorage == "0" ? "lock_open.png" : "lock_closed.png" }));
            infoViewModels2.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtParameterLocalParameterization, new Image() { Source = BindingModels[6].DeviceAccessLocksLocalParameterization == "0" ? "lock_open.png" : "lock_closed.png" }));
            model2.DonutViewParameters = null;
            model2.InfoViewDataList = infoViewModels2;
            model2.IsInfoView = true;
            model2.IsDirtyChange = BindingModels[6].CurrentConfigurationStep.ContainsDirtyChange;
            model2.MainTitleForControl = cmnLocalization.pvrResource.TxtParameterSetup;
            paramMockDataModelsTmp.Add(model2);

            var model3 = new ParamMockDataModel();
            List<InfoViewModel> infoViewModels3 = new List<InfoViewModel>();
            infoViewModels3.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtDeviceStatus, Util.GetDeviceStatus(BindingModels[7].DeviceStatus)));
            infoViewModels3.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtPowerCycles, BindingModels[7].PowerCycles));
            infoViewModels3.Add(FillInfoDataString(cmnLocalization.pvrResource.TxtOperatingHours, BindingModels[7].OperatingHours + " h"));
            model3.DonutViewParameters = null;
            model3.InfoViewDataList = infoViewModels3;
            model3.IsInfoView = true;
            // The diagnosis card's dirty flag is always false, independent of any configuration
            // step.
            model3.IsDirtyChange = false;
            model3.MainTitleForControl = cmnLocalization.pvrResource.TxtDiagnosis;
            paramMockDataModelsTmp.Add(model3);

            return paramMockDataModelsTmp;
        }

        /// <summary>
        /// The value is typed object so a row can hold either text or an Image.
        /// </summary>
        InfoViewModel FillInfoDataString(string title, object value)
        {
            return new InfoViewModel()
            {
                TitleText = title,
                ValueForTitle = value
            };
        }

        /// <summary>
        /// Derives one donut card's drawing settings from an SSC step: arc colour from SSCColor,
        /// centre text from the first non-empty of SSCValue and ValveOffset, and start and sweep
        /// angles from Util.
        /// </summary>
        DonutViewParameterModel CreateDonelModelData(ConfigureSSCPageModel pvrConfigureSSCPageModel)
        {
            DonutViewParameterModel donutViewParameterModel = new DonutViewParameterModel();
            donutViewParameterModel.ArcColor = Color.FromHex(DrateMex.Classes.Util.GetColorFromCode(pvrConfigureSSCPageModel.SSCColor)).ToSKColor();
            if (!String.IsNullOrEmpty(pvrConfigureSSCPageModel.SSCValue))
            {
                // float.Parse uses the current culture and throws on non-numeric text, which
                // DonutData catches; when both strings are null or empty the text falls back to a
                // fixed zero angle.
                donutViewParameterModel.CenterText = PieDataPlottingLogic.GetDisplayAngle(float.Parse(pvrConfigureSSCPageModel.SSCValue));
            }
            else if (!String.IsNullOrEmpty(pvrConfigureSSCPageModel.ValveOffset))
            {
                donutViewParameterModel.CenterText = PieDataPlottingLogic.GetDisplayAngle(float.Parse(pvrConfigureSSCPageModel.ValveOffset));
            }
            else
            {
                donutViewParameterModel.CenterText = "0.0º";
            }

            donutViewParameterModel.CenterTextColor = SKColors.Black;
            donutViewParameterModel.CenterTextRequire = true;
            donutViewParameterModel.CenterTextSize = 20;
            donutViewParameterModel.DonutBackgroundColor = SKColors.LightGray;
            donutViewParameterModel.DonutForgroundColor = SKColors.White;
            donutViewParameterModel.RatioOfCircles = 4;
            donutViewParameterModel.StartAngle = Util.GetStartAngle(pvrConfigureSSCPageModel);
            donutViewParameterModel.SweepAngle = Util.GetSweepAngle(pvrConfigureSSCPageModel);

            return donutViewParameterModel;
        }

        public void NavigateToParameterizationOverviewScreen()
        {
            // Pushes the carousel without updating the menu selection, so its Init uses whatever
            // HamburgerSlideMenu.ParameterizationSelectedMenu already holds.
            CoreMethods.PushPageModel<ParameterizationCarouselPageModel>(true);
        }

        public void CreateBindingModelForPages()
        {
            // Existing models are discarded and rebuilt, one per step in
            // ParameterConfigurationSingleton, each given its step index.
            if (BindingModels != null && BindingModels.Count > 0)
            {
                BindingModels.Clear();
            }

            for (int index = 0; index < ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count; index++)
            {
                BindingModels.Add(new ConfigureSSCPageModel(index));
            }

            // Runs after the new models exist and before InitTheView reads them; InitTheView needs
            // at least eight models because it reads BindingModels[7].
            UpdateValueInMainModel();
            InitTheView();
        }

        public void InitTheView()
        {
            if (ParamMockDataModels != null && ParamMockDataModels.Count > 0)
            {
                ParamMockDataModels.Clear();
            }

            // Donut cards come first and info cards after; the index arithmetic in ConfigureSCC
            // depends on this order.
            ParamMockDataModels.AddRange(DonutData());
            ParamMockDataModels.AddRange(InfoViewData());

            // Raised explicitly because the setter skips the notification when the same instance
            // is assigned again.
            IndentificationPageModel = BindingModels[0];
            RaisePropertyChanged(nameof(IndentificationPageModel));
            // The collection reference is unchanged, so this notifies bindings that read the
            // property itself.
            RaisePropertyChanged(nameof(ParamMockDataModels));

            // The frame is shown only once the cards and the identification model exist.
            ShowIndentificationFrame = true;
        }

        public void FinishedReadingParameters(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            // Ignores both arguments and rebuilds all models and cards on the main thread, since
            // the rebuild changes bound collections.
            Device.BeginInvokeOnMainThread(() =>
            {
                //Update UI here
                CreateBindingModelForPages();
            });
        }

        public ConfigureSSCPageModel IndentificationPageModel
        {
            get { return indentificationPageModel; }
            set
            {
                if (Equals(IndentificationPageModel, value))
                {
                    return;
                }

                indentificationPageModel = value;
                RaisePropertyChanged(nameof(IndentificationPageModel));
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Resets the offset that the carousel sets to 1, selects page 0, and takes over the
            // static UICallBack so read completions rebuild this overview.
            OFFEST_FOR_OVERVIEW_SCREEN = 0;
            OnPageSelected(0);
            ParameterizationBasePageModel.UICallBack = this;
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Only the Bluetooth handler is removed; process-value events stay subscribed unless a
            // navigate-back method or the carousel's Init unsubscribes them.
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }

        private void ProcessValueUnsubscribe()
        {
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
        }
    }
}
