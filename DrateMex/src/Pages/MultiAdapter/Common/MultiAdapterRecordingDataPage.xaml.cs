/*
 * Code-behind for the recorded-data page, which wires its title bar and slide menu to the view
 * model taken from BindingContext. OnAppearing gets the view model, asks it for a slide menu
 * chosen by the connected device's decimal ID, subscribes to the menu's close, menu and disconnect
 * events, and sends a "DataLoaded" message. OnDisappearing removes those same handlers, so each
 * appearance holds exactly one subscription. The back and hamburger images in the XAML title bar
 * call CustomBackButtonPressed and OnHamBurgerButtonClicked, and menu taps become view model
 * navigation calls.
 */
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DrateMex.Pages.MultiAdapter.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiAdapterRecordingDataPage
    {
        #region - Private Variables -

		/// <summary>
		/// Set only in OnAppearing from BindingContext, so it is null before the page first
		/// appears.
		/// </summary>
		MultiAdapterRecordingDataPageModel viewModel;

        #endregion


        #region - Private Properties -

        MultiAdapterRecordingDataPageModel ViewModel
        {
			get => viewModel;
            set
            {
                // Returning early on the same instance means re-appearing with an unchanged
                // binding context raises no property change.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged ();
            }
        }

        #endregion

        public MultiAdapterRecordingDataPage()
        {
            InitializeComponent();
            // The standard back button is hidden because the title bar's back image replaces it
            // and routes through CustomBackButtonPressed.
            NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }

       

        /// <summary>
        /// Picks the back target from the page just below this one, so this page must sit above at
        /// least one other page. A page whose ClassId is "Parameterization" or "Simulation" is
        /// re-entered through the view model; any other page is simply popped.
        /// </summary>
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            var previouspage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            // The null and empty checks mean a page without a ClassId falls through to the plain
            // PopAsync.
            if (previouspage != null && !string.IsNullOrEmpty(previouspage.ClassId) && previouspage.ClassId.Equals("Parameterization"))
            {
                ViewModel.OnParameterizationSelected();
            }
            else if (previouspage != null && !string.IsNullOrEmpty(previouspage.ClassId) && previouspage.ClassId.Equals("Simulation"))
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
            ViewModel = BindingContext as MultiAdapterRecordingDataPageModel;
            // The first matching branch wins, so the simulation check runs before the explicit ID
            // list. For example, ID 1313 gets DataWithPwMenu only when
            // DoesDeviceContainSimulationMenu returns false, and any unlisted ID gets DataMenu.
            if (ProcessValueParser.DeviceIDInDecimal == Constants.MVQ_DEVICE_ID)
            {
                SlideMenu = ViewModel.GetMenu("mvq_101", (int)HamMenutype.HamMenuForZennetraAdapter);
            }
            else if (Util.DoesDeviceContainSimulationMenu(ProcessValueParser.DeviceIDInDecimal))
            {
                SlideMenu = ViewModel.GetMenu("tcc_231", (int)HamMenutype.HamMenuForZennetraAdapter);
            }
            else if (ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_M33379 || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO330 || ProcessValueParser.DeviceIDInDecimal == Constants.MULTI_ADAPTER_DEVICE_ID_EIO230)
            {
                SlideMenu = ViewModel.GetMenu("other", (int)HamMenutype.DataWithPwMenu);
            }
            else
            {
                SlideMenu = ViewModel.GetMenu("other", (int)HamMenutype.DataMenu);
            }

            // Handlers are attached on every appearance and detached in OnDisappearing, which
            // keeps one subscription per visible period.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
   
            try
            {
                // The page itself is the sender, and any exception during the send is only written
                // to the console.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


        }

        protected override void OnDisappearing()
        {
            
            // Detaching works only while HamburgerSlideMenu is the same instance the handlers were
            // attached to in OnAppearing.
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
        }

        private void HamburgerSlideMenu_DisconnectTapped(object sender, EventArgs e)
        {
            // The menu closes before the disconnect so it is not left open over the next screen.
            HideMenu();
            ViewModel?.OnDisconnectClicked();
        }
        void CloseDrawer(object sender, EventArgs e)
        {
            // Tapping close on a hidden menu does nothing.
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
			HideMenu();
			// Menu items pass their key as a string, and a key not listed below leaves the menu
			// hidden with no navigation.
			var eventValue = (eventArgs as HamburgerEventArgs<string>).EventValue;

			switch (eventValue)
			{
                case "adapter_info":
					ViewModel.NavigateToAdaptorInfoPage();
					break;
                case "manage_password":
                    ViewModel.NavigateToManagePasswordPage();
                    break;
                // This key names the current page, so only the menu closes.
                case "recording_data":
                    HideMenu();
                    break;
                case "recording_settings":
					ViewModel.NavigateToRecordingSettings();
					break;
                case "update_adapter":
                    ViewModel.NavigateToAdapterUpdate();
                    break;
                case "master_overview":
					ViewModel.OnMasterOverviewClicked();
					break;
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
                    break;
                case "device_info":
                    ViewModel?.OnDeviceInfoClicked();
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

    }
}
