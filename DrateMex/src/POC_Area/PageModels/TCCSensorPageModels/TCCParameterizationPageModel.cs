/*
 * Drives the TCC parameterization overview screen. It exposes four section page models
 * (identification, output configuration, setup and diagnosis), each with an orange-dot flag that
 * copies whether that section's configuration step holds a dirty change. When the view appears, it
 * registers itself as the base class's UI callback and subscribes to IoT and Bluetooth disconnect
 * events. After a parameter read finishes, it rebuilds one ConfigureTCCPageModel per configuration
 * step, binds the first four to the sections and refreshes the dots. Every section command and
 * list tap ends by pushing the same TCCParameterizationCarouselPageModel, after first telling the
 * hamburger menu or the base class which page to select.
 */
using System;
using System.Windows.Input;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.POC_Area.Pages;
using DrateMex.Resources.Localization;
using Plugin.CrossLogger;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Essentials;
using DrateMex.Pages.MultiAdapter.Common;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using DrateMex.Classes.ProcessValueProvider;
using Plugin.CrossBluetooth.Shared.Classes.Models;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCParameterizationPageModel : ParameterizationBasePageModel, IUICallBack
    {


        /// <summary>
        /// Copy of the list handed in through Init; InitTheView passes it on to
        /// ProcessValueForParameterModel.
        /// </summary>
        List<ProcessParameterModel> ProcessParameterModels;

        /// <summary>
        /// Added to a tapped item's list position in ConfigureSCC to get the page index passed to
        /// OnParameterizationScreenSelected; for example, the third item (index 2) selects page 4.
        /// </summary>
        private int PageOffset = 2;
        /// <summary>
        /// Written into the base class's OFFEST_FOR_OVERVIEW_SCREEN each time the view appears.
        /// </summary>
        private const int OVERVIEW_PAGE_INDEX = 0;

        private ObservableCollectionFast<ParamMockDataModel> paramMockDataModels;
        /// <summary>
        /// The section models and dot flags below are set only in InitTheView, so they stay null or
        /// false until a read has finished.
        /// </summary>
        private bool showIndentificationFrame;
        private ConfigureTCCPageModel indentificationPageModel;
        private ConfigureTCCPageModel outputConfigPageModel;
        private ConfigureTCCPageModel setupPageModel;
        private ConfigureTCCPageModel diagnosisPageModel;
        private bool indentificationOrangeDot;
        private bool configOutputOrangeDot;
        private bool setupOrangeDot;
        private bool diagnosisOrangeDot;
        public delegate void UpdateUIAfterWriteDelegate();

        /// <summary>
        /// Starts with an empty item list and the identification frame hidden.
        /// </summary>
        public TCCParameterizationPageModel()
        {
            ParamMockDataModels = new ObservableCollectionFast<ParamMockDataModel>();
            ShowIndentificationFrame = false;
        }

     /// <summary>
     /// Each command getter builds a new Command on every read, so bindings never share one
     /// instance.
     /// </summary>
     public ICommand NavigateToIdentificationCommand
        {
            get
            {
                return new Command(OnIdentificationSelected);
            }
        }

        public ICommand NavigateToConfigureCommand
        {
            get
            {
                return new Command<ParamMockDataModel>(ConfigureSCC);
            }
        }

        public ICommand NavigateToIndentificationCommand
        {
            get { return new Command(NavigateToIndentification); }
        }

        public ICommand NavigateToOutputConfigCommand
        {
            get { return new Command(NavigateToOutputConfig); }
        }

        public ICommand NavigateToSetupCommand
        {
            get { return new Command(NavigateToSetUp); }
        }

        public ICommand NavigateToDiagnosisCommand
        {
            get { return new Command(NavigateToDiagnosis); }
        }

        /// <summary>
        /// This setter and the ones below skip equal values, so PropertyChanged fires only on a
        /// real change; reference values compare with Equals, so reassigning the same instance does
        /// nothing.
        /// </summary>
        public ObservableCollectionFast<ParamMockDataModel> ParamMockDataModels
        {
            set
            {
                if (Equals(ParamMockDataModels, value))
                {
                    return;
                }

                paramMockDataModels = value;
                RaisePropertyChanged("ParamMockDataModels");
            }
            get { return paramMockDataModels; }
        }
        public bool ShowIndentificationFrame
        {
            set
            {
                if (showIndentificationFrame == value)
                {
                    return;
                }

                showIndentificationFrame = value;
                RaisePropertyChanged("ShowIndentificationFrame");
            }
            get { return showIndentificationFrame; }
        }

        public ConfigureTCCPageModel IndentificationPageModel
        {
            set
            {
                if (Equals(indentificationPageModel, value))
                {
                    return;
                }

                indentificationPageModel = value;
                RaisePropertyChanged("IndentificationPageModel");
            }
            get { return indentificationPageModel; }
        }

        public ConfigureTCCPageModel OutputConfigPageModel
        {
            set
            {
                if (Equals(outputConfigPageModel, value))
                {
                    return;
                }

                outputConfigPageModel = value;
                RaisePropertyChanged("OutputConfigPageModel");
            }
            get { return outputConfigPageModel; }
        }

        public ConfigureTCCPageModel SetupPageModel
        {
            set
            {
                if (Equals(setupPageModel, value))
                {
                    return;
                }

                setupPageModel = value;
                RaisePropertyChanged("SetupPageModel");
            }
            get { return setupPageModel; }
        }

        public ConfigureTCCPageModel DiagnosisPageModel
        {
            set
            {
                if (Equals(diagnosisPageModel, value))
                {
                    return;
                }

                diagnosisPageModel = value;
                RaisePropertyChanged("DiagnosisPageModel");
            }
            get { return diagnosisPageModel; }
        }

        public bool IdentificationOrangeDot
        {
            set
            {
                if (indentificationOrangeDot == value)
                {
                    return;
                }

                indentificationOrangeDot = value;
                RaisePropertyChanged("IdentificationOrangeDot");
            }
            get { return indentificationOrangeDot; }
        }

        public bool ConfigOutputOrangeDot
        {
            set
            {
                if (configOutputOrangeDot == value)
                {
                    return;
                }

                configOutputOrangeDot = value;
                RaisePropertyChanged("ConfigOutputOrangeDot");
            }
            get { return configOutputOrangeDot; }
        }

        public bool SetupOrangeDot
        {
            set
            {
                if (setupOrangeDot == value)
                {
                    return;
                }

                setupOrangeDot = value;
                RaisePropertyChanged("SetupOrangeDot");
            }
            get { return setupOrangeDot; }
        }

        public bool DiagnosisOrangeDot
        {
            set
            {
                if (diagnosisOrangeDot == value)
                {
                    return;
                }

                diagnosisOrangeDot = value;
                RaisePropertyChanged("DiagnosisOrangeDot");
            }
            get { return diagnosisOrangeDot; }
        }

        /// <summary>
        /// Same effect as NavigateToIndentification: selects menu entry 1 under the
        /// parameterization title, then pushes the carousel with animation.
        /// </summary>
        private async void OnIdentificationSelected()
        {
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(1, cmnLocalization.pvrResource.TxtParameterization);

            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        private async void ConfigureSCC(ParamMockDataModel paramMockDataModel)
        {

            // IndexOf returns -1 for an item not in the list, which gives page 1 rather than an
            // error; the item at index 0 gives page 2.
            OnParameterizationScreenSelected(ParamMockDataModels.IndexOf(paramMockDataModel) + PageOffset);
            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);

        }
        /// <summary>
        /// Menu indexes 1 to 4 follow the order identification, output configuration, setup,
        /// diagnosis across these four handlers; only the index differs before the same carousel
        /// push.
        /// </summary>
        private async void NavigateToIndentification()
        {
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(1, cmnLocalization.pvrResource.TxtParameterization);
            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        private async void NavigateToOutputConfig()
        {
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(2, cmnLocalization.pvrResource.TxtParameterization);

            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        private async void NavigateToSetUp()
        {

            HamburgerSlideMenu.UpdateSelectedMenuDelegate(3, cmnLocalization.pvrResource.TxtParameterization);

            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        private async void NavigateToDiagnosis()
        {
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(4, cmnLocalization.pvrResource.TxtParameterization);

            await CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Registers this instance as the base class's IUICallBack, so the interface methods
            // below, such as FinishedReadingParameters, can be invoked on it.
            UICallBack = this;
            OFFEST_FOR_OVERVIEW_SCREEN = OVERVIEW_PAGE_INDEX;
            // This IoT subscription is not undone in ViewIsDisappearing; it is released only by
            // the two NavigateBack methods through ProcessValueUnsubscribe.
            ProcessValueSingleton.Instance.SubscribeToIoTEvents();
            // Paired with the removal in ViewIsDisappearing, so repeated appearances do not stack
            // disconnect handlers.
            CrossBluetooth.DeviceDisconnected += CrossBluetooth_DeviceDisconnected;
            base.ViewIsAppearing(sender, e);
        }
        public override void Init(object initData) //Initalization of View
        {
            base.Init(initData);
            if (initData != null)
            {
                // Copies the list so later changes to the caller's list do not reach this page. If
                // initData is another type, the as-cast gives null and the List constructor throws
                // ArgumentNullException.
                ProcessParameterModels = new List<ProcessParameterModel>(initData as List<ProcessParameterModel>);
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            CrossBluetooth.DeviceDisconnected -= CrossBluetooth_DeviceDisconnected;
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Any Bluetooth disconnection while the view is shown raises the shared disconnection
        /// popup.
        /// </summary>
        private async void CrossBluetooth_DeviceDisconnected(object sender, ApiResponse<BluetoothConnection> e)
        {
            await ShowDisconnectionPopup();
        }



        #region INTERFACE REALIZATION

        private void ProcessValueUnsubscribe()
        {
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
        }

        /// <summary>
        /// Both back navigations release the IoT subscription taken in ViewIsAppearing before
        /// leaving; NavigateToBTAdapterScreen and NavigateToHelpScreen do not.
        /// </summary>
        public void NavigateBackToMasterOverview()
        {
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

        public void OnSimulationScreenSelected()
        {
        }

        public async void OnInfoButtonClicked()
        {
            // Closes the drawer, asks CoreMethods to remove any DeviceInfoPageModel without
            // animation, then pushes a fresh one with animation.
            IRightSideMasterDetailPage.CloseDrawerMenu();
            CoreMethods.RemoveFromNavigation<DeviceInfoPageModel>(false);

            await CoreMethods.PushPageModel<DeviceInfoPageModel>(true);

        }

        public void NavigateToParameterizationOverviewScreen()
        {
            CoreMethods.PushPageModel<TCCParameterizationCarouselPageModel>(true);
        }

        /// <summary>
        /// TCCBindingModels must already exist, because it is cleared only when non-empty but added
        /// to unconditionally. One model is made per configuration step, each given its step index,
        /// so four steps give models 0 to 3.
        /// </summary>
        public void CreateBindingModelForPages()
        {
            if (TCCBindingModels != null && TCCBindingModels.Count > 0)
            {
                TCCBindingModels.Clear();
            }

            for (int i = 0; i < DrateMex.Classes.ParameterizationConfiguration.ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count; i++)
            {
                TCCBindingModels.Add(new ConfigureTCCPageModel(i));
            }

            InitTheView();
        }
        /// <summary>
        /// Expects at least four binding models. With fewer, the indexer throws, the exception is
        /// caught and its message written to the console, and every assignment after the failing
        /// line is skipped, leaving the dots as they were.
        /// </summary>
        public void InitTheView()
        {
            try
            {
                IndentificationPageModel = TCCBindingModels[0];
                OutputConfigPageModel = TCCBindingModels[1];
                SetupPageModel = TCCBindingModels[2];
                DiagnosisPageModel = TCCBindingModels[3];
                ProcessValueForParameterModel = ProcessParameterModels;

                IdentificationOrangeDot = IndentificationPageModel.CurrentConfigurationStep.ContainsDirtyChange;
                ConfigOutputOrangeDot = OutputConfigPageModel.CurrentConfigurationStep.ContainsDirtyChange;
                SetupOrangeDot = SetupPageModel.CurrentConfigurationStep.ContainsDirtyChange;
                DiagnosisOrangeDot = DiagnosisPageModel.CurrentConfigurationStep.ContainsDirtyChange;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public void FinishedReadingParameters(string isFor, List<ProcessParameterModel> processParameterModels)
        {
            // Runs on the main thread because it sets bound properties and calls into the page.
            // The binding models and dots are rebuilt first, then the page's static UI update
            // delegate runs, and the cockpit graph reset comes last.
            Device.BeginInvokeOnMainThread(async () => {
                CreateBindingModelForPages();
                TCCParameterizationPage.UpdateUIAfterWriteDelegate();
                CheckAndResetPV();
            });
        }


        /// <summary>
        /// Clears the cockpit graph only when a reset was flagged, then lowers the flag so the next
        /// finished read leaves the graph alone.
        /// </summary>
        void CheckAndResetPV()
        {
            //Reset PV
            if (TCCCockpitProcessValuePage.IsResetDone)
            {
                TCCCockpitProcessValuePage.GraphPoints.Clear();
                TCCCockpitProcessValuePage.IsResetDone = false;
            }
        }

        #endregion
        #region OVERRIDE

        protected override void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // eventArgs must be a HamburgerEventArgs<string>; otherwise the as-cast yields null
            // and reading EventValue throws.
            var tappedMenu = (eventArgs as HamburgerEventArgs<string>).EventValue;

            // Only device_info is handled locally, while the other entries are forwarded to the
            // right-side master-detail page; an unknown value matches no case and does nothing.
            switch (tappedMenu)
            {
                case "simulation":
                    IRightSideMasterDetailPage.OnSimulationScreenSelected();
                    break;
                case "parameterization":
                    IRightSideMasterDetailPage.OnParameterizationScreenSelected();
                    break;
                case "device_info":
                    OnInfoButtonClicked();
                    break;
                case "cockpit":
                    IRightSideMasterDetailPage.OnCockpitScreenSelected();
                    break;
                case "master_overview":
                    IRightSideMasterDetailPage.OnMasterOverviewScreenSelected();
                    break;
                case "recording_data":
                    IRightSideMasterDetailPage.NavigateToRecordedData();
                    break;
                case "recording_settings":
                    IRightSideMasterDetailPage.NavigateToRecordingSettings();
                    break;
            }
        }

        /// <summary>
        /// Uses the same close, remove, then push sequence as OnInfoButtonClicked;
        /// NavigateToRecordingSettings below follows it for the settings page.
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

        #endregion
    }
}
