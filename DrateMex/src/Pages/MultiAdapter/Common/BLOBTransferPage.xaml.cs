/*
 * Connects the page's title-bar taps and side menu to its page model. On appearing, it takes the
 * binding context as the page model, builds a menu chosen from the device ID held by
 * ProcessValueParser, and subscribes to that menu's events. On disappearing, it removes those
 * subscriptions, so the handlers only run while the page is shown. Menu taps hide the menu and
 * forward a string key to a page-model navigation method. The back tap checks the page beneath
 * this one and either routes through the page model or simply pops.
 */
using System;
using DrateMex.Helpers;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;

namespace DrateMex.Pages.MultiAdapter.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BLOBTransferPage : MenuContainerPage
    {
        #region Private data members
        /// <summary>
        /// Assigned only in OnAppearing from BindingContext, so it is null before the page first
        /// appears; the handlers that dereference it rely on that assignment having happened.
        /// </summary>
        private BLOBTransferPageModel vm;
        #endregion

        #region Properties
        BLOBTransferPageModel ViewModel
        {
            get => vm;
            set
            {
                // Reassigning the same instance on a later OnAppearing returns early and raises no
                // property change.
                if (Equals(vm, value))
                {
                    return;
                }

                vm = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public BLOBTransferPage()
        {
            InitializeComponent();
            // The native back button is hidden; back navigation goes through the title-bar image,
            // which calls CustomBackButtonPressed.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }
        #endregion

        #region Public methods

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            Xamarin.Forms.Page previousPage = null;
            // The last stack entry is this page, so Count - 2 is the page directly beneath it.
            previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            // A ClassId of "Parameterization" or "Simulation" sends navigation through the page
            // model's method for that screen instead of a plain pop; an empty or other ClassId
            // falls through to PopAsync.
            if (previousPage != null && !String.IsNullOrEmpty(previousPage.ClassId) && previousPage.ClassId.Equals("Parameterization"))
            {
                ViewModel.OnParameterizationSelected();
            }
            else if (previousPage != null && !String.IsNullOrEmpty(previousPage.ClassId) && previousPage.ClassId.Equals("Simulation"))
            {
                ViewModel.OnSimulationSelected();
            }
            else
            {
                await Navigation.PopAsync();

            }
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            // SlideMenu.IsShown makes the icon a toggle: the first tap opens the menu and the next
            // one closes it.
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }
        #endregion

        #region Overriden methods
        protected override void OnAppearing()
        {
            ViewModel = BindingContext as BLOBTransferPageModel;
            if (ViewModel != null)
            {
                // The checks run in order, so 595 wins before the simulation check. For example,
                // 1313 gets ("other", 9) only if Util.DoesDeviceContainSimulationMenu returns
                // false for it; any unmatched ID gets ("other", 5).
                if (ProcessValueParser.DeviceIDInDecimal == Constants.MVQ_DEVICE_ID)
                {
                    SlideMenu = ViewModel?.GetMenu("mvq_101", (int)HamMenutype.HamMenuForZennetraAdapter);
                }
                else if (Util.DoesDeviceContainSimulationMenu(ProcessValueParser.DeviceIDInDecimal))
                {
                    SlideMenu = ViewModel?.GetMenu("tcc_231", (int)HamMenutype.HamMenuForZennetraAdapter);
                }
                else if (ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_M33379 || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO330 || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO230)
                {
                    SlideMenu = ViewModel?.GetMenu("other", (int)HamMenutype.DataWithPwMenu);
                }
                else
                {
                    SlideMenu = ViewModel?.GetMenu("other", (int)HamMenutype.DataMenu);
                }
                // These are subscribed on every appearing and removed in OnDisappearing. Without
                // that pairing, returning to the page would add a second handler to the same menu
                // object, and each tap would navigate twice.
                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
                ViewModel.HamburgerSlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
                ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
            }

            try
            {
                // Announces "DataLoaded" with this page as the sender; an exception thrown from
                // the send is written to the console instead of escaping OnAppearing.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ee)
            {
                System.Console.WriteLine(ee.Message);
            }
        }

        protected override void OnDisappearing()
        {
            // Guarded like OnAppearing, so a page whose BindingContext was not a
            // BLOBTransferPageModel has nothing to remove.
            if (ViewModel != null)
            {
                ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
                ViewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
                ViewModel.HamburgerSlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
                ViewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
            }
        }

        private void HamburgerSlideMenu_DisconnectTapped(object sender, EventArgs e)
        {
            // The menu is closed before the page model handles the disconnect.
            HideMenu();
            ViewModel?.OnDisconnectClicked();
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            // Only hides when shown, so a close tap on an already hidden menu does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        private void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // The menu closes first, and then the entry's key from
            // HamburgerEventArgs<string>.EventValue picks the page-model call; for example,
            // "device_info" calls OnDeviceInfoClicked. A key not listed only closes the menu.
            HideMenu();
            var args = eventArgs as HamburgerEventArgs<string>;
            switch (args.EventValue)
            {
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                case "parameterization":
                    ViewModel.OnParameterizationSelected();
                    break;
                case "device_info":
                    ViewModel.OnDeviceInfoClicked();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
                case "simulation":
                    ViewModel.OnSimulationSelected();
                    break;
                case "manage_password":
                    ViewModel.NavigateToManagePasswordPage();
                    break;
                case "adapter_info":
                    ViewModel.NavigateToAdaptorInfoPage();
                    break;
                case "update_adapter":
                   ViewModel.NavigateToAdapterUpdate();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordingData();
                    break;
                case "recording_settings":
                    ViewModel.NavigateToRecordingSettings();
                    break;

            }
        }

        protected void OnIconHolderTappedEvent(object sender, EventArgs eventArgs)
        {
            // Tapping the icon holder only closes the menu and triggers no navigation.
            HideMenu();
        }

        #endregion
    }
}
