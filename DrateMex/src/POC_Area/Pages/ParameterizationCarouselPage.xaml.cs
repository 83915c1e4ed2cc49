/*
 * Runs a Xamarin.Forms page that shows parameterization steps in a carousel, with a hamburger
 * slide menu for moving between steps and to other screens. The view model is taken from
 * BindingContext in OnAppearing, and almost every other method reaches it through ViewModel, so
 * they depend on the page having appeared first. Before the page is left for another screen, the
 * shared ParameterConfigurationSingleton is checked for steps with dirty changes. If there are
 * any, a confirmation popup opens, and its close handler calls DeInit and navigates only when the
 * user confirmed. A static delegate set in the constructor lets other pages trigger the
 * reset-counter flow.
 */
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Pages;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterizationCarouselPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Stays null until OnAppearing reads BindingContext.
        /// </summary>
        ParameterizationCarouselPageModel _viewModel;
        /// <summary>
        /// Static, so it always points at the most recently constructed page's handler.
        /// </summary>
        public static ParameterizationSetupPage.OnResetCounterButtonClicked OnResetCounterButtonClickedDelegate;
        private ParameterizationCarouselPageModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Skips setting an equal value, so OnPropertyChanged is not raised when nothing
                // changed.
                if (object.Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ParameterizationCarouselPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // Exposes the instance handler through the static delegate for callers that hold no
            // page reference.
            OnResetCounterButtonClickedDelegate = OnResetCounterButtonClicked;
        }

        /// <summary>
        /// Waits 200 ms, then on the UI thread asks ParameterizationPage to read process values
        /// (argument 1000), closes the drawer and pops this carousel page.
        /// </summary>
        private async void OnResetCounterButtonClicked()
        {
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(() =>
            {
                ParameterizationPage.ReadProcessValuesDelegate(1000);
                CloseDrawerMenu();
                System.Console.WriteLine("pvrParameterizationCarouselPage:: POPPED THE PAGE");
                this.ViewModel.PopParameterizationCarouselPage();
            });
        }

        protected override void OnAppearing()
        {
            // BindingContext must be a ParameterizationCarouselPageModel; otherwise ViewModel is
            // null and the following lines throw.
            ViewModel = BindingContext as ParameterizationCarouselPageModel;
            // Moves the carousel to the menu entry that is currently selected, using the index
            // rules of OnPageSelected(int).
            OnPageSelected(Controls.HamburgerSlideMenu.HamburgerSlideMenu.ParameterizationSelectedMenu);
            SlideMenu = ViewModel.GetMenu("mvq_101", 2);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            // Gives the view model a way to call back into this page through the interface.
            ViewModel.IRightSideMasterDetailPage = this;
            try
            {
                // Tells MessagingCenter subscribers that this page has appeared. Any exception
                // from a subscriber is only written to the console.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so only this PopAsync runs.
            Navigation.PopAsync();
            return true;
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            await this.Navigation.PopAsync();
        }

        void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The menu passes its target as a string/int pair, and only the int index is used for
            // page selection.
            HamburgerEventArgs<KeyValuePair<string, int>> navebj = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(navebj.EventValue.Value);
        }

        void CloseDrawer(object sender, EventArgs e)
        {
            // Hides the menu only when it is open, so a close tap on a closed menu does nothing.
            if (SlideMenu.IsShown)
                HideMenu();
        }

        protected override void OnDisappearing()
        {
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        /// <summary>
        /// Handles carousel swipes by closing the drawer, passing the new position to the view
        /// model when one exists, and broadcasting the position as a string. For example, position
        /// 2 is sent as "2" under "PAGEINDEXCHANGE".
        /// </summary>
        public void OnPageSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            CloseDrawerMenu();
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
            }

            MessagingCenter.Send<string>(e.NewValue.ToString(), "PAGEINDEXCHANGE");
        }

        public void OnMasterOverviewScreenSelected()
        {
            // Runs before the dirty check, which reads the shared configuration steps.
            ViewModel.UpdateValueInMainModel();
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogWhileGoingToMasterOverViewScreen();
            }
            else
            {
                DeInit();
                ViewModel.NavigateBackToMasterOverview();
            }
        }

        private bool HasUserMadeAnyChanges()
        {
            // True if at least one configuration step has ContainsDirtyChange set. An empty step
            // list gives false.
            if ((ParameterConfigurationSingleton.GetInstance().ConfigurationSteps).FirstOrDefault(x => x.ContainsDirtyChange) != null)
            {
                return true;
            }
            return false;
        }

        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToMaster);
            // The close handler is attached before the popup is pushed, so closing the popup
            // always reaches it.
            ifmobj.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToConnection);
            ifmobj.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        private async void ShowClearDialogOnCockpitScreenClick()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToCockpit);
            ifmobj.PopupPageClosed += GoBackToCockpitScreen;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        /// <summary>
        /// Each dialog handler unsubscribes itself first, so a reused dialog object cannot fire it
        /// twice. A false PosResult (cancel) leaves all state untouched.
        /// </summary>
        private void GoBackToCockpitScreen(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToCockpitScreen;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            DeInit();
            ViewModel.NavigateBackToCockpit();
        }

        public void GoBackToBluetoothConnectionPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoBackToBluetoothConnectionPage;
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
        /// Closes the drawer, clears the static chart data of ConfigureSSCPage and resets the
        /// shared configuration singleton. This throws away unsaved step values, which is why it
        /// runs only after confirmation or when nothing is dirty.
        /// </summary>
        private void DeInit()
        {
            CloseDrawerMenu();
            ConfigureSSCPage._ChartData.Clear();
            ParameterConfigurationSingleton.GetInstance().ResetValues();
        }

        /// <summary>
        /// All confirmation dialogs share the same message, the OK/Cancel buttons and the cancel
        /// option. Only the title changes.
        /// </summary>
        private zennetraDialogObject GetDialogObject(string title)
        {
            return new zennetraDialogObject
            {
                Title = title,
                Caption = cmnLocalization.pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
            };
        }

        /// <summary>
        /// Menu index 0 is the overview entry, and indices from 1 upward map to carousel positions
        /// one lower. For example, index 3 selects view-model page 2 and sets the carousel to
        /// position 2. Index 0 marks the Parameterization menu entry as selected and navigates to
        /// the overview. A negative index also goes to the overview.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            HideMenu();
            if (selectedPageIndex > 0)
            {
                ViewModel.OnPageSelected(selectedPageIndex - 1);
                CarouselViewControl.Position = (selectedPageIndex - 1);
            }

            else
            {
                Controls.HamburgerSlideMenu.HamburgerSlideMenu.UpdateSelectedMenuDelegate(0, cmnLocalization.pvrResource.TxtParameterization);
                ViewModel.NavigateToParameterizationOverViewScreen();
            }
        }

        public void OnParameterizationScreenSelected()
        {
            ViewModel.NavigateToParameterizationOverViewScreen();
        }

        public void OnCockpitScreenSelected()
        {
            ViewModel.UpdateValueInMainModel();
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnCockpitScreenClick();
            }
            else
            {
                DeInit();
                ViewModel.NavigateBackToCockpit();
            }
        }

        public void NavigateToHelpScreen()
        {
            CloseDrawerMenu();
            ViewModel.NavigateToHelpScreen();
        }

        public void NavigateAdapterList()
        {
            this.ViewModel.UpdateValueInMainModel();
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnBluetoothDisconnection();
            }
            else
            {
                DeInit();
                ViewModel.NavigateToBTAdapterScreen();
            }
        }

        /// <summary>
        /// Does the same as the reset-counter handler, but right away and on the calling thread.
        /// </summary>
        public void OnReadFromDeviceClicked()
        {
            ParameterizationPage.ReadProcessValuesDelegate(1000);
            CloseDrawerMenu();
            this.ViewModel.PopParameterizationCarouselPage();
        }
        /// <summary>
        /// Waits delayDuration milliseconds on a background task when it is positive, and skips the
        /// wait for zero or negative values. It then returns to the UI thread to pop this page and
        /// start the process-value read. Here the pop comes before the read, the reverse of
        /// OnReadFromDeviceClicked.
        /// </summary>
        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
            Task.Run(async () =>
            {
                if (delayDuration > 0)
                {
                    await Task.Delay(delayDuration);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ViewModel.PopParameterizationCarouselPage();
                    ParameterizationPage.ReadProcessValuesDelegate(1000);
                }
                );
            });
        }

        public void OnSimulationScreenSelected()
        {
        }

        /// <summary>
        /// Unlike the cockpit and master-overview paths, this calls neither UpdateValueInMainModel
        /// nor DeInit when nothing is dirty.
        /// </summary>
        public void OnDeviceInfoClicked()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnDeviceInfoClick();
                return;
            }
            this.ViewModel.OnDeviceInfoClicked();
        }

        private async void ShowClearDialogOnDeviceInfoClick()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToDeviceInfo);
            ifmobj.PopupPageClosed += GoToDevicePage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        public void GoToDevicePage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToDevicePage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            this.ViewModel.OnDeviceInfoClicked();
        }

        /// <summary>
        /// Follows the same pattern as the device-info path: a dialog if there are dirty steps,
        /// otherwise direct navigation without DeInit.
        /// </summary>
        public void NavigateToRecordingSettings()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordingSettings();
                return;
            }
            this.ViewModel.NavigateToRecordingSettings();
        }

        public void NavigateToRecordedData()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordedData();
                return;
            }
            this.ViewModel.NavigateToRecordingData();
        }

        /// <summary>
        /// Recording-settings variant of the confirmation dialog, closed by GoToRecordingSettings.
        /// </summary>
        private async void ShowClearDialogOnRecordingSettings()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordingSetting);
            ifmobj.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }

            // Reached only after OK. The configuration is reset before the view model navigates
            // away.
            DeInit();
            this.ViewModel.NavigateToRecordingSettings();
        }
        /// <summary>
        /// Recorded-data variant of the confirmation dialog, closed by GoToRecordeddata.
        /// </summary>
        private async void ShowClearDialogOnRecordedData()
        {
            var ifmobj = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordedData);
            ifmobj.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(ifmobj));
        }

        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            // On confirmation this discards the step changes before opening the recorded-data
            // screen.
            DeInit();
            this.ViewModel.NavigateToRecordingData();
        }
    }
}
