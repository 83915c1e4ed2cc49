/*
 * Shows a carousel of cockpit screens behind a slide-out hamburger menu, and turns menu taps,
 * messages and the custom back button into carousel moves or view-model navigation. Each time the
 * page appears it reads the binding context as the view model, builds the menu and attaches four
 * menu handlers. Disappearing detaches them again, so the two lists must stay paired. Page
 * switches made in code go through OnPageSelected(int), which tells the view model, moves the
 * carousel and closes the menu.
 */
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.BT_Inline.PageModels;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels;
using DrateMex.Resources.Localization;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitCarouselPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// The setter raises OnPropertyChanged only when the new value differs by object.Equals, so
        /// reassigning the same context on a later appearance raises nothing.
        /// </summary>
        CockpitCarouselPageModel ViewModel { get{

                return viewModel;

            } set
            {
                if (object.Equals(viewModel, value))
                {
                    return;
                }
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));

            }
        }
        CockpitCarouselPageModel viewModel;


        public CockpitCarouselPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Any CockpitProcessValuePageModel sending this message moves the carousel to index 1,
            // the same index the view model is told about.
            MessagingCenter.Subscribe<CockpitProcessValuePageModel>(this, "GoToEventScreenMessage", (sender) =>
            {
                OnPageSelected(1);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The cast throws if the binding context is another type, and the lines below use
            // ViewModel without null checks, so the context must be set before the page appears.
            ViewModel = (CockpitCarouselPageModel)this.BindingContext;
            // Every appearance starts again on the first carousel page.
            CarouselViewControl.Position = 0;
            // The menu is rebuilt on each appearance and stored in SlideMenu, whose IsShown state
            // the show and hide logic below relies on.
            SlideMenu = ViewModel.GetMenu("other", 7);
            // If these handlers were not removed in OnDisappearing, each new appearance would add
            // them again and one tap would run its handler several times.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;

            ViewModel.HamburgerSlideMenu.DisconnectTapped += DisconnectedTapped;

            ViewModel.HamburgerSlideMenu.MenuTapped += MenuTapped;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            // Gives the view model a way back to this page through the interface members at the
            // end of the class.
            ViewModel.IRightSideMasterDetailPage = this;
            // An exception while sending "DataLoaded" is caught and ignored, so the rest of
            // appearing is not affected.
            try
            {
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }catch(Exception)
            {

            }
        }

        protected override void OnDisappearing()
        {
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;

            ViewModel.HamburgerSlideMenu.DisconnectTapped -= DisconnectedTapped;

            ViewModel.HamburgerSlideMenu.MenuTapped -= MenuTapped;
            ViewModel.HamburgerSlideMenu.SubMenuTapped -= OnSubMenuTappedEvent;
            base.OnDisappearing();
        }

        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            var submenu = (e as HamburgerEventArgs<KeyValuePair<string, int>>);
            // The int Value of the tapped submenu pair is used directly as the carousel index.
            OnPageSelected(submenu.EventValue.Value);
        }

        void MenuTapped(object sender, EventArgs e)
        {
            // The menu closes before any navigation. The cockpit and default cases only close it
            // again.
            HideMenu();
            var args = (e as HamburgerEventArgs<string>);

            switch (args.EventValue)
            {
                case nameof(LocalHamburgerMenu.cockpit):

                    HideMenu();
                    break;
                case nameof(LocalHamburgerMenu.adapter_info):
                    ViewModel.NaviagteToAdapterInfo();
                    break;
                case nameof(LocalHamburgerMenu.device_info):

                    ViewModel.NavigateToDeviceInfo();
                    break;
                case nameof(LocalHamburgerMenu.recording_settings):

                    ViewModel.NavigateToRecordingSettings();
                    break;
                case nameof(LocalHamburgerMenu.recording_data):

                    ViewModel.NavigateToRecordedData();
                    break;
                default:
                    HideMenu();
                    break;
            }
        }

        void DisconnectedTapped(object sender, EventArgs e)
        {
            HideMenu();
            ViewModel.OnDisconnectClicked();
        }

        void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }



        #region Events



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

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // Back on the first page leaves the page. On any other page it returns to page 0
            // instead.
            if (CarouselViewControl.Position == 0)
            {
                // For a BT_Inline connection, the process-value page model's events are
                // unsubscribed before popping.
                if(App.CommonStates.SelectedConnection.AdapterType == Plugin.CrossBluetooth.PlugType.BT_Inline)
                {
                    CockpitProcessValuePageModel.UnsubscribeEvents();
                }
                await Navigation.PopAsync();
            }
            else
            {
                CarouselViewControl.Position = 0;
            }
        }

        #endregion

        



        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            // Selection events are ignored until OnAppearing has set ViewModel. After that, the
            // menu highlight follows the new position under the cockpit label.
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);

                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, cmnLocalization.pvrResource.TxtCockpit);


            }
        }

        public void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;
            HideMenu();
        }

        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        /// <summary>
        /// These interface members have empty bodies, so a view-model call to them has no effect on
        /// this page.
        /// </summary>
        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {
        }

        public void NavigateAdapterList()
        {
        }

        public void NavigateToHelpScreen()
        {
        }

        public void OnDeviceInfoSelected()
        {
        }

        public void OnEventsScreenSelected()
        {
        }

        public void OnProcessScreenSelected()
        {
        }

        public void OnReadFromDeviceClicked()
        {
        }
    }
}
