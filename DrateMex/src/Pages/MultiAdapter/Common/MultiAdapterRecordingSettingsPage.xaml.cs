/*
 * Code-behind for a recording settings page. On construction it fills three pickers with option
 * lists. On each appearance it takes its view model from the binding context, picks a hamburger
 * menu variant by the connected device ID, and subscribes to that menu's events. Menu taps hide
 * the menu and pass a string key on to a navigation call on the view model. The handlers are
 * removed on disappearing, so repeated appearances do not stack subscriptions. The custom back
 * button goes to parameterization or simulation through the view model when the previous page's
 * ClassId names one, and otherwise pops the stack.
 */
using DrateMex.Controls.RightSideMasterDetailPage;
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using DrateMex.Controls.HamburgerSlideMenu;
using System.Linq;
using UIComponent;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Helpers;
using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.Pages.MultiAdapter.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiAdapterRecordingSettingsPage : MenuContainerPage
    {
        MultiAdapterRecordingSettingsPageModel viewModel;
        MultiAdapterRecordingSettingsPageModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                // Assigning an equal value returns early, so OnPropertyChanged is raised only on a
                // real change.
                if (Equals(viewModel, value)) return;
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        public MultiAdapterRecordingSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // The pickers take a list of object, so each typed list from Util is cast and copied
            // with ToList.
            SampleRatePicker.zennetraItemSource = Util.GetRecordingSettingsSampleRatePickerItems().Cast<object>().ToList();
            SampleTimePicker.zennetraItemSource = Util.GetRecordingSettingsSampleTimePickerItems().Cast<object>().ToList();
            MemoryPicker.zennetraItemSource = Util.GetRecordingSettingsCircularBufferOptions().Cast<object>().ToList();
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // The page beneath this one sits at index Count - 2; with three pages on the stack,
            // for example, that is index 1.
            Page prevPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            // ClassId is compared with string.Equals, so the match is exact and case-sensitive.
            if (prevPage != null && !string.IsNullOrEmpty(prevPage.ClassId) && prevPage.ClassId.Equals("Parameterization"))
            {
                ViewModel.OnParameterizationSelected();
            }
            else if (prevPage != null && !string.IsNullOrEmpty(prevPage.ClassId) && prevPage.ClassId.Equals("Simulation"))
            {
                ViewModel.OnSimulationSelected();
            }
            else
            {
                // Any other previous page is reached by a plain pop.
                await Navigation.PopAsync();
            }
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
        protected override void OnAppearing()
        {
            // The view model is re-read from BindingContext on every appearance. If the context is
            // not this page model type, ViewModel becomes null and the menu setup below is
            // skipped.
            ViewModel = BindingContext as MultiAdapterRecordingSettingsPageModel;
            if (ViewModel != null)
            {
                // The order of the checks decides the menu. The MVQ ID is tested first, then
                // devices that have a simulation menu. The three listed multi-adapter IDs get the
                // data-with-password menu, and every other device gets the plain data menu.
                if (ProcessValueParser.DeviceIDInDecimal == Constants.MVQ_DEVICE_ID)
                    SlideMenu = ViewModel?.GetMenu("mvq_101", (int)HamMenutype.HamMenuForZennetraAdapter);
                else if (Util.DoesDeviceContainSimulationMenu(ProcessValueParser.DeviceIDInDecimal))
                    SlideMenu = ViewModel?.GetMenu("tcc_231", (int)HamMenutype.HamMenuForZennetraAdapter);
                else if (ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_M33379
                    || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO330
                    || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO230)
                    SlideMenu = ViewModel?.GetMenu("other", (int)HamMenutype.DataWithPwMenu);
                else
                    SlideMenu = ViewModel?.GetMenu("other", (int)HamMenutype.DataMenu);

                // These subscriptions follow the SlideMenu assignment and are undone one for one
                // in OnDisappearing.
                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
                ViewModel.HamburgerSlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
                ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
            }

            try
            {
                // The DataLoaded message is sent on every appearance, even when ViewModel is null.
                // An exception from the send is written to the console and swallowed.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ee)
            {
                System.Console.WriteLine(ee.Message);
            }
        }

        protected override void OnDisappearing()
        {
            if (ViewModel != null)
            {
                // These four removals must mirror the four additions in OnAppearing, or handlers
                // from earlier appearances would fire again.
                ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
                ViewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
                ViewModel.HamburgerSlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
                ViewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
            }
        }
        void HamburgerSlideMenu_DisconnectTapped(object sender, EventArgs e)
        {
            HideMenu();
            // The menu is hidden before the view model handles the disconnect.
            ViewModel?.OnDisconnectClicked();
        }
        private void CloseDrawer(object sender, EventArgs e)
        {
            // Hides the menu only when it is shown; a close tap on a hidden menu does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }
        private void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();
            // The args are cast with "as", so this expects HamburgerEventArgs<string>. A key not
            // listed below matches no case and leaves only the menu hidden.
            var value = (eventArgs as HamburgerEventArgs<string>).EventValue;
            switch (value)
            {
                case "adapter_info":
                    ViewModel.NavigateToAdaptorInfoPage();
                    break;
                case "manage_password":
                    ViewModel.NavigateToManagePasswordPage();
                    break;
                case "update_adapter":
                    ViewModel.NavigateToAdapterUpdate();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordingData();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                case "device_info":
                    ViewModel.OnDeviceInfoClicked();
                    break;
                case "parameterization":
                    ViewModel.OnParameterizationSelected();
                    break;
                case "simulation":
                    ViewModel.OnSimulationSelected();
                    break;
                case "blob":
                    HideMenu();
                    ViewModel.NavigateToBLOBTransferPage();
                    break;
            }
        }

        /// <summary>
        /// Tapping the icon holder only hides the menu.
        /// </summary>
        protected void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            HideMenu();
        }
    }
}
