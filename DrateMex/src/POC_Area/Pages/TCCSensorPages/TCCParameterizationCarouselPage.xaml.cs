/*
 * Hosts the carousel of TCC parameterization steps together with a right-side slide menu. The view
 * model comes from BindingContext in OnAppearing, and most handlers dereference it without a
 * check, so they assume the page has appeared first. Most menu navigations first ask the shared
 * ParameterConfigurationSingleton whether any configuration step is dirty. If one is, they show an
 * OK/Cancel popup whose close handler detaches itself and navigates only on OK. Leaving through
 * DeInit resets the singleton's values. A static delegate lets a reset-counter click elsewhere
 * make this page re-read parameters and pop itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Pages;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    

  
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCParameterizationCarouselPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        
        /// <summary>
        /// Backing field for ViewModel. It stays null until OnAppearing assigns it from
        /// BindingContext.
        /// </summary>
        TCCParameterizationCarouselPageModel viewModel;
        TCCParameterizationCarouselPageModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Reassigning the same model, as each OnAppearing does, returns here without
                // raising a ViewModel property change.
                if (Equals(viewModel, value))
                {
                    return;
                }

                viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }
        
        /// <summary>
        /// Static, so it holds the reset handler of whichever instance was constructed last; the
        /// constructor overwrites it each time.
        /// </summary>
        public static ParameterizationSetupPage.OnResetCounterButtonClicked OnResetCounterButtonClickedDelegate;
        public TCCParameterizationCarouselPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
            OnResetCounterButtonClickedDelegate = OnResetCounterButtonClicked;
        }

        private async void OnResetCounterButtonClicked()
        {
            // Waits 200 ms, then runs the UI work through Device.BeginInvokeOnMainThread, since
            // this async void may be resumed off the UI thread.
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(() =>
            {
                //RESET=> Read all param values again
                TCCParameterizationPage.ReadParameterValues();
                CloseDrawerMenu();
                Console.WriteLine("pvrTCCParameterizationCarouselPage:: POPPED THE PAGE");
                ViewModel.PopParameterizationCarouselPage();
                // Set only after the pop has been requested, so the cockpit page sees the flag
                // once this carousel is leaving.
                TCCCockpitProcessValuePage.IsResetDone = true;
            });
        }

        protected override void OnAppearing()
        {
            // If BindingContext is not a TCCParameterizationCarouselPageModel, ViewModel becomes
            // null and the following lines fail.
            ViewModel = BindingContext as TCCParameterizationCarouselPageModel;
            // Restores the menu selection held in HamburgerSlideMenu.ParameterizationSelectedMenu;
            // OnPageSelected(int) maps it to a carousel position or to the overview.
            OnPageSelected(HamburgerSlideMenu.ParameterizationSelectedMenu);
            ViewModel.IRightSideMasterDetailPage = this;
            // The menu is requested with key "tcc_231" and 2 and stored in SlideMenu, which the
            // show and hide handlers below test with IsShown.
            SlideMenu = ViewModel.GetMenu("tcc_231", 2);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            ViewModel.IRightSideMasterDetailPage = this;
            try
            {
                // Broadcasts "DataLoaded" with this page as sender; any exception raised during
                // the send is only written to the console.
                MessagingCenter.Send((ContentPage)this, "DataLoaded");
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so only this un-awaited
            // PopAsync takes effect.
            Navigation.PopAsync();
            return true;
        }
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // Expects HamburgerEventArgs carrying a KeyValuePair whose Value is the menu index,
            // which OnPageSelected(int) turns into a carousel position.
            HamburgerEventArgs<KeyValuePair<string, int>> hamburgerEventArgs = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(hamburgerEventArgs.EventValue.Value);
        }
        void CloseDrawer(object sender, EventArgs e)
        { 
            // Hides only an open menu, so a close tap on a closed menu does nothing.
            if(SlideMenu.IsShown)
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
        /// Runs when the carousel position changes. It closes the drawer, forwards the new index to
        /// the view model when one is set, and broadcasts the index as a string. For example,
        /// swiping to position 2 sends "2" under "PAGEINDEXCHANGE".
        /// </summary>
        public void OnPageSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            CloseDrawerMenu();
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
            }

            MessagingCenter.Send(e.NewValue.ToString(), "PAGEINDEXCHANGE");
        }
        public void OnMasterOverviewScreenSelected()
        {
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

        
        /// <summary>
        /// True if at least one configuration step has ContainsDirtyChange set; with no steps, or
        /// none dirty, it returns false.
        /// </summary>
        private bool HasUserMadeAnyChanges()
        {
            var changedconfig = ParameterConfigurationSingleton.GetInstance()
                .ConfigurationSteps.FirstOrDefault(x => x.ContainsDirtyChange == true);
            if (changedconfig != null)
                return true;
            return false;
        }

        /// <summary>
        /// Confirmation pattern used by every ShowClearDialog method: build a dialog with a context
        /// title, subscribe the matching close handler, then push the popup. Navigation happens
        /// only later, in that handler.
        /// </summary>
        private async void ShowClearDialogWhileGoingToMasterOverViewScreen()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToMaster);
            zennetraDialogObject.PopupPageClosed += GoBackMasterOverviewPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }
        private async void ShowClearDialogOnBluetoothDisconnection()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToConnection);
            zennetraDialogObject.PopupPageClosed += GoBackToBluetoothConnectionPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }
        private async void ShowClearDialogOnCockpitScreenClick()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToCockpit);
            zennetraDialogObject.PopupPageClosed += GoBackToCockpitScreen;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }

        /// <summary>
        /// Unsubscribes before checking the result, so Cancel also detaches the handler from this
        /// dialog object. Only a positive result resets the configuration and navigates to the
        /// cockpit.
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
        /// <summary>
        /// Same confirm-then-leave flow, ending at the Bluetooth adapter screen after DeInit.
        /// </summary>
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

        /// <summary>
        /// On OK, discards edits through DeInit and returns to the master overview; on Cancel, the
        /// user stays on the carousel.
        /// </summary>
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
        private async void ShowClearDialogOnSimulationClick()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackSimulation);
            zennetraDialogObject.PopupPageClosed += GoToSimulationPage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }
        /// <summary>
        /// On OK, resets and opens simulation through the view model; on Cancel, it only detaches
        /// itself.
        /// </summary>
        public void GoToSimulationPage(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToSimulationPage;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.OnSimulationSelected();
        }

        /// <summary>
        /// Called before each confirmed or clean exit that discards edits: it closes the drawer,
        /// then resets the singleton, which clears the state HasUserMadeAnyChanges inspects.
        /// </summary>
        private void DeInit()
        {
            CloseDrawerMenu();
            ParameterConfigurationSingleton.GetInstance().ResetValues();
        }

        /// <summary>
        /// All confirmation dialogs share the caption, OK and Cancel texts and the cancel and entry
        /// flags; only the title differs per destination.
        /// </summary>
        private zennetraDialogObject GetDialogObject(string title)
        {
            return new zennetraDialogObject()
            {
                Title = title,
                Caption = cmnLocalization.pvrResource.DlgGoBackMessage,
                IsCancelAvailable = true,
                IsEntryAffordable = true,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
        }
        /// <summary>
        /// Menu index 0 means the overview; any higher index n selects carousel position n-1. For
        /// example, index 3 tells the view model 2 and sets Position to 2. Index 0 resets the
        /// hamburger selection to 0 with the Parameterization text, then navigates to the overview
        /// screen.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            HideMenu();
            if (selectedPageIndex > 0)
            {
                ViewModel.OnPageSelected(selectedPageIndex - 1);
                CarouselViewControl.Position = selectedPageIndex - 1;
            }
            else
            {
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(0, cmnLocalization.pvrResource.TxtParameterization);
                ViewModel.NavigateToParameterizationOverViewScreen();
            }
        }
        /// <summary>
        /// Navigates without the dirty-change check or a reset, unlike the other menu destinations.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            ViewModel.NavigateToParameterizationOverViewScreen();
        }

        public void OnCockpitScreenSelected()
        {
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
        /// <summary>
        /// Help is opened without checking for changes or resetting them, so edits stay in the
        /// singleton.
        /// </summary>
        public void NavigateToHelpScreen()
        {
            CloseDrawerMenu();
            ViewModel.NavigateToHelpScreen();
        }

        public void NavigateAdapterList()
        {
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
        /// Same steps as the reset-counter handler, but immediate, on the calling thread, and
        /// without setting TCCCockpitProcessValuePage.IsResetDone.
        /// </summary>
        public void OnReadFromDeviceClicked()
        {
            //RESET=> Read all param values again
            TCCParameterizationPage.ReadParameterValues();
            CloseDrawerMenu();
            ViewModel.PopParameterizationCarouselPage();
        }
        /// <summary>
        /// Waits delayDuration milliseconds on a pool thread, then pops and re-reads on the UI
        /// thread. For example, 500 gives about half a second. Here the pop is requested before the
        /// re-read, the reverse of OnReadFromDeviceClicked.
        /// </summary>
        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
            Task.Run(async () => {
                await Task.Delay(delayDuration);
                Device.BeginInvokeOnMainThread(() => {
                    ViewModel.PopParameterizationCarouselPage();
                    //RESET=> Read all param values again
                    TCCParameterizationPage.ReadParameterValues();
                });
            });
        }
        /// <summary>
        /// Dirty edits route through a confirmation dialog; a clean state resets and opens
        /// simulation directly.
        /// </summary>
        public void OnSimulationScreenSelected()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnSimulationClick();
            }
            else
            {
                DeInit();
                ViewModel.OnSimulationSelected();
            }
        }
        /// <summary>
        /// In the clean case, the info screen opens without DeInit; only the confirmed dirty path
        /// resets values first.
        /// </summary>
        public void OnDeviceInfoClicked()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnDeviceInfoClick();
            }
            else
            {
                ViewModel.OnInfoButtonClicked();
            }
        }

        private async void ShowClearDialogOnDeviceInfoClick()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoBackToDeviceInfo);
            zennetraDialogObject.PopupPageClosed += GoToDevicePage;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }

        /// <summary>
        /// Uses a pattern match: if sender is not a dialog object, the result check is skipped and
        /// navigation still happens.
        /// </summary>
        public void GoToDevicePage(object sender, EventArgs e)
        {
            if (sender is zennetraDialogObject dialogObject)
            {
                dialogObject.PopupPageClosed -= GoToDevicePage;
                if (!dialogObject.PosResult)
                {
                    return;
                }
            }
            DeInit();
            ViewModel.OnInfoButtonClicked();
        }
        /// <summary>
        /// Like device info, the clean path navigates without DeInit, while the confirmed path in
        /// GoToRecordingSettings resets first.
        /// </summary>
        public void NavigateToRecordingSettings()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordingSettings();
            }
            else
            {
                ViewModel.NavigateToRecordingSettings();
            }
        }
        /// <summary>
        /// Dirty edits lead to a recorded-data confirmation; otherwise it navigates directly
        /// without resetting values.
        /// </summary>
        public void NavigateToRecordedData()
        {
            if (HasUserMadeAnyChanges())
            {
                ShowClearDialogOnRecordedData();
            }
            else
            {
                ViewModel.NavigateToRecordingData();
            }
        }
        private async void ShowClearDialogOnRecordingSettings()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordingSetting);
            zennetraDialogObject.PopupPageClosed += GoToRecordingSettings;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }
        public void GoToRecordingSettings(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordingSettings;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingSettings();
        }
        private async void ShowClearDialogOnRecordedData()
        {
            zennetraDialogObject zennetraDialogObject = GetDialogObject(cmnLocalization.pvrResource.DlgGoToRecordedData);
            zennetraDialogObject.PopupPageClosed += GoToRecordeddata;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(zennetraDialogObject));
        }
        /// <summary>
        /// On OK, resets the configuration and opens recorded data; on Cancel, it only detaches
        /// itself from the dialog.
        /// </summary>
        public void GoToRecordeddata(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= GoToRecordeddata;
            if (!(sender as zennetraDialogObject).PosResult)
            {
                return;
            }
            DeInit();
            ViewModel.NavigateToRecordingData();
        }
    }
}
