/*
 * Drives the parameterization screen: a Xamarin.Forms page with a hamburger slide menu that also
 * answers the right-side master-detail callbacks. The constructor creates the view model as the
 * BindingContext. The first OnAppearing takes it up, wires the menu events and resets the shared
 * binding models, and every appearance re-subscribes to process-value updates, which are charted.
 * Every exit first checks for unsaved CUSTOM-flow changes. If there are any, a confirmation popup
 * runs a self-detaching close handler, and only a positive answer leads to DeInit and navigation;
 * otherwise DeInit and navigation happen directly.
 */
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Helpers;
using DrateMex.Pages;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization.cmnLocalization;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterizationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        ParameterizationPageModel _viewModel;
        /// <summary>
        /// Stays null until the first OnAppearing copies the BindingContext into it. The setter
        /// ignores an equal value and raises a property change only on a real replacement.
        /// </summary>
        private ParameterizationPageModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (object.Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        /// <summary>
        /// Static, so each newly constructed page overwrites it, and callers always reach the most
        /// recently created instance's StartReadingProcessValues.
        /// </summary>
        public static CockpitCarouselPageModel.StartProcessValueUpdateDelegate ReadProcessValuesDelegate;
        public ParameterizationPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
            // Only the BindingContext is set here. ViewModel is read from it later in OnAppearing.
            this.BindingContext = new ParameterizationPageModel();
            ReadProcessValuesDelegate = StartReadingProcessValues;
        }

        /// <summary>
        /// Async void, so the caller cannot await it or observe its exceptions. It waits the given
        /// milliseconds (for example 500) and then asks the view model to read parameter values
        /// again.
        /// </summary>
        private async void StartReadingProcessValues(int timeDelay) {
            await Task.Delay(timeDelay);
            Console.WriteLine("POPPED THIS PAGE");
            ViewModel.StartReadingParameterValues();
        }


        protected override void OnAppearing()
        {
            // One-time setup. Without this guard, returning to the page would attach CloseDrawer
            // and OnSubMenuTappedEvent again and fire them twice per tap.
            if (ViewModel == null)
            {
                ViewModel = this.BindingContext as ParameterizationPageModel;
                ViewModel.IRightSideMasterDetailPage = this;
                SlideMenu = ViewModel.GetMenu("mvq_101", 2);
                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
                // The static list of binding models is cleared only on the first appearance of
                // this page instance, not on later reappearances.
                ParameterizationPageModel.BindingModels = new List<ConfigureSSCPageModel>();
            }
            // Runs on every appearance, so the menu shows submenu index 0 as selected and the
            // binding models are rebuilt each time.
            ViewModel.HamburgerSlideMenu.SetSelectedSubMenu(0, pvrResource.TxtParameterization);
            ViewModel.CreateBindingModelForPages();
            // Removing before adding keeps exactly one subscription, even when OnAppearing runs
            // many times without a DeInit in between.
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            try
            {
                // Tells MessagingCenter subscribers of "DataLoaded" that the page is ready. Any
                // exception from a subscriber is only logged, so appearing still completes.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (System.Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            NavigateBack();
            // Returning true consumes the hardware back press. NavigateBack then decides whether
            // to pop now or ask for confirmation first.
            return true;
        }

        void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // Expects the args to be HamburgerEventArgs carrying a KeyValuePair. The int Value is
            // used as the page index, and other arg types would cause a null dereference here.
            var eventArgs = (e as HamburgerEventArgs<KeyValuePair<string, int>>);
            OnPageSelected(eventArgs.EventValue.Value);
        }
        void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
                return;
            }
            HideMenu();
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            NavigateBack();
        }

        public void NavigateBack()
        {
            // Pending CUSTOM-flow edits turn the pop into a confirmation popup, so changes are not
            // dropped silently.
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                ShowClearDialog();
                return;
            }
            PopThisPage();
        }

        async private void ShowClearDialog()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoBackToCockpit);
            // The handler is attached before the popup is pushed. ReadPopupPageClosed detaches
            // itself, so each dialog triggers it at most once.
            dialogObject.PopupPageClosed += ReadPopupPageClosed;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        async private void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoBackToMaster);
            dialogObject.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        async private void ShowClearDialogOnBluetoothDisconnection()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoBackToConnection);
            dialogObject.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        public void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToBluetoothConnectionPage;
            // A negative or cancelled answer leaves the page, its subscription and the
            // configuration values untouched.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        public void GoBackMasterOverviewPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackMasterOverviewPage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateBackToMasterOverview();
        }

        /// <summary>
        /// Shared by all confirmation prompts. Only the title differs, while caption, buttons and
        /// flags stay the same.
        /// </summary>
        private zennetraDialogObject GetDialogObject(string title)
        {
            return new zennetraDialogObject()
            {
                Title = title,
                Caption = pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = pvrResource.CmnDlgOK,
                NegButtonText = pvrResource.CmnDlgCancel
            };
        }
        private void ReadPopupPageClosed(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ReadPopupPageClosed;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            PopThisPage();
        }

        /// <summary>
        /// DeInit runs before the pop, so the singleton subscription is removed and the
        /// configuration is reset before the page leaves the stack.
        /// </summary>
        async void PopThisPage()
        {
            DeInit();
            await Navigation.PopAsync();
        }

        void DeInit()
        {
            CloseDrawerMenu();
            // Without this, the singleton would keep a reference to this page and keep feeding the
            // chart after it is gone.
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            // Clears the shared parameter configuration, which discards any unsaved edits once the
            // user has agreed to leave.
            ParameterConfigurationSingleton.GetInstance().ResetValues();
        }
        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        public void OnMasterOverviewScreenSelected()
        {
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                ShowClearDialogWhileGoingToMasterOverViewScreen();
                return;
            }
            //this will happen if user has not made any changes on parameterization and user has selected master overview
            DeInit();
            ViewModel.NavigateBackToMasterOverview();
        }

        public void OnPageSelected(int selectedPageIndex) {
            // The drawer closes for every index, including 0, which only closes the menu.
            CloseDrawerMenu();
            // if selected page is not a menu header then navigate to appropriate page by the index only
            if (selectedPageIndex > 0)
            {
                // Marks the tapped entry as selected under the Parameterization heading before
                // navigating, for example index 3 stays highlighted.
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(selectedPageIndex, pvrResource.TxtParameterization);
                Console.WriteLine("User has selected the parameter configuration screens, so navigate to configuration page.");
                // perform navigation
                ViewModel.NavigateToParameterizationOverviewScreen();
            }
        }

        public void OnParameterizationScreenSelected()
        {
            //if user is still in parameterization screen then close drawer menu
            CloseDrawerMenu();
        }

        public void OnCockpitScreenSelected()
        {
            // Going to the cockpit uses the same unsaved-changes check as the back button.
            NavigateBack();
        }

        public void NavigateToHelpScreen()
        {
            CloseDrawerMenu();
            ViewModel.NavigateToHelpScreen();
        }

        public void NavigateAdapterList() {
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                // The Bluetooth adapter route uses its own dialog title, but otherwise follows the
                // same confirm, DeInit, navigate sequence.
                ShowClearDialogOnBluetoothDisconnection();
                return;
            }
            DeInit();
            ViewModel.NavigateToBTAdapterScreen();
        }

        public void OnReadFromDeviceClicked() {
            ViewModel.StartReadingParameterValues();
        }

        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
            // Runs on a thread-pool thread, and nothing awaits or observes the returned task.
            // After delayDuration milliseconds the view model is asked to read parameter values
            // back from the device.
            Task.Run(async () =>
            {
                await Task.Delay(delayDuration);
                ViewModel.StartReadingParameterValues();
            });
        }
        /// <summary>
        /// Selecting simulation from this page has no effect.
        /// </summary>
        public void OnSimulationScreenSelected()
        {
        }

        public void OnDeviceInfoClicked()
        {
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                ShowClearDialogOnDeviceInfoClick();
                return;
            }
            // On the no-changes path the view model is called directly, without DeInit, so the
            // process-value subscription and configuration values stay in place.
            ViewModel.OnDeviceInfoClicked();
        }

        async private void ShowClearDialogOnDeviceInfoClick()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoBackToDeviceInfo);
            dialogObject.PopupPageClosed += GoToDevicePage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        public void GoToDevicePage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToDevicePage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.OnDeviceInfoClicked();
        }

        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            // Takes only the first entry of PDList and converts its Value to float by parsing its
            // string form, for example "12.5" becomes 12.5f. An empty list or a non-numeric string
            // throws inside this event handler.
            float processValue = float.Parse(((((DrateMex.Classes.ProcessValueProvider.ProcessValueEventArgs)eventArgs).PDList)[0]).Value.ToString());
            // Appends one point to the static chart data of CockpitProcessValuePage. The value
            // goes through another string round trip before it is stored.
            POC_Area.PageModels.CockpitProcessValuePage.AddNewChartData(new UIComponent.Shared.Models.LineChartData(60, float.Parse(processValue.ToString()), 0));
        }


        public void NavigateToRecordingSettings()
        {
            // Same gate as the other exits: with pending edits the dialog decides, otherwise
            // DeInit runs and navigation starts at once.
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                ShowClearDialogOnRecordingSettings();
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingSettings();
        }
        public void NavigateToRecordedData()
        {
            // Leads to the recorded-data screen, guarded by the same unsaved-changes check as the
            // recording settings route.
            if (BasePageModel.HasUserMadeAnyChanges(ArchitectureFlowType.CUSTOM))
            {
                ShowClearDialogOnRecordedData();
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingData();
        }
        #region RecordingSettings

        async private void ShowClearDialogOnRecordingSettings()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoToRecordingSetting);
            dialogObject.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            // As in the other close handlers, the handler detaches itself first, so a cancelled
            // dialog leaves no stale subscription on its dialog object.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingSettings();
        }

        async private void ShowClearDialogOnRecordedData()
        {
            var dialogObject = GetDialogObject(pvrResource.DlgGoToRecordedData);
            dialogObject.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(dialogObject), true);
        }

        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            // Only a positive answer resets state and leaves. Cancelling keeps the user on the
            // parameterization page with their edits.
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingData();
        }

        #endregion
    }
}
