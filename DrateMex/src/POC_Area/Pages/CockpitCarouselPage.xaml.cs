/*
 * Code-behind for a page that shows cockpit views in a carousel beside a hamburger slide menu. On
 * appearing, it takes its page model from the binding context, registers itself with it, builds
 * the slide menu, wires the menu's close and sub-menu events, and syncs the menu highlight to the
 * carousel position. Page changes from swipes, menu taps or a messaging-center message all go
 * through the page model's OnPageSelected and move the carousel. A flag separates the first
 * appearance after construction from later returns, when chart data is rebuilt.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Models;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using DrateMex.Controls;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitCarouselPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        CockpitCarouselPageModel viewModel;
        /// <summary>
        /// Set true by the constructor and false by OnDisappearing, so OnAppearing can tell a fresh
        /// page from one being shown again.
        /// </summary>
        bool IsContructureCalled;
        CockpitCarouselPageModel ViewModel
        {

            get => viewModel;
            set
            {
                // Skips the change notification when the same model is assigned again, which
                // happens on every appearance.
                if (Equals(viewModel, value))
                    return;
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public CockpitCarouselPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // The message's arguments are ignored; it jumps to carousel page 1 and closes the
            // slide menu.
            MessagingCenter.Subscribe<CockpitProcessValuePageModel, DeviceEventsModel>(this, "GoToEventScreenMessage", (sender, args) =>
            {
                OnPageSelected(1);
            });
            On<iOS>().SetUseSafeArea(true);
            IsContructureCalled = true;
        }

        protected override void OnAppearing()
        {
            // The binding context must be a CockpitCarouselPageModel, or ViewModel is null and the
            // next line throws.
            ViewModel = BindingContext as CockpitCarouselPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            this.SlideMenu = ViewModel.GetMenu("mvq_101", 1);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            //Clear list of chart data before redirection.
            ConfigureSSCPage._ChartData?.Clear();
            // On the first appearance the chart model is left as is; after the page has
            // disappeared and comes back, it is rebuilt.
            if (!IsContructureCalled)
            {
                ViewModel.UpdateChartModel();
            }
            try
            {
                // An exception from a subscriber is only written to the console, so the rest of
                // OnAppearing still runs.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
            // Re-assigns the current position so the menu highlight is refreshed to match it.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }

        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;
            HamburgerSlideMenu.UpdateSelectedMenuDelegate.Invoke(position, cmnLocalization.pvrResource.TxtCockpit);
        }

        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The Value of the tapped pair is used as the carousel page index.
            var hamburgerEventArgs = e as HamburgerEventArgs<System.Collections.Generic.KeyValuePair<string, int>>;
            OnPageSelected(hamburgerEventArgs.EventValue.Value);
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            if (this.SlideMenu.IsShown)
                this.HideMenu();
        }

        /// <summary>
        /// Handles the carousel's own page change; it is ignored until OnAppearing has set
        /// ViewModel.
        /// </summary>
        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
                HamburgerSlideMenu.UpdateSelectedMenuDelegate.Invoke(e.NewValue, cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        protected override void OnDisappearing()
        {
            IsContructureCalled = false;
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // From the first page, back leaves to the device overview; from any other page it
            // returns to page 0. For example, from page 2 one press goes to page 0 and a second
            // press leaves.
            if (CarouselViewControl.Position == 0)
            {
                ViewModel.NavigateToSpecificPage(this, (int)MasterDetailPageType.DeviceOverview);
            }
            else
            {
                CarouselViewControl.Position = 0;
            }
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!this.SlideMenu.IsShown)
            {
                this.ShowMenu();
            }
            else
            {
                this.HideMenu();
            }
        }

        public void CloseDrawerMenu()
        {
            this.HideMenu();
        }

        /// <summary>
        /// Used by menu taps and the message subscription; unlike the swipe handler, it also hides
        /// the slide menu.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;
            this.HideMenu();
        }


        #region Page Load Methods
        public void OnParameterizationScreenSelected()
        {
            //No acition required for this class. 
        }

        public void OnMasterOverviewScreenSelected()
        {
            this.HideMenu();
            ViewModel.NavigateToMasterOverviewScreen();
        }

        public void OnCockpitScreenSelected()
        {
            //Not Required as we stay on this page.
        }

        public void NavigateToHelpScreen()
        {
        }

        public void NavigateAdapterList()
        {
        }

        public void OnReadFromDeviceClicked()
        {

        }
        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {

        }
        #endregion
        public void OnSimulationScreenSelected()
        {
        }

        public void OnDeviceInfoClicked()
        {
        }

        public void NavigateToRecordingSettings()
        {
        }

        public void NavigateToRecordedData()
        {
        }

        #region Overriden Device/Page Events
        protected override bool OnBackButtonPressed()
        {
            // Open popups are all closed, without awaiting, and the press is consumed by returning
            // true; otherwise the model hides its popups and default back handling goes ahead.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                return true;
            }
            ViewModel.HideAllPopUps();
            return false;

        }
        #endregion

        private void MenuClicked(object sender, EventArgs e)
        {
            // MenuSelected is passed as the callback for the cockpit-type floating menu.
            ViewModel.SetFloatingMenu(MenuSelected, DrateMex.Controls.FloatingButton.FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Only the "Read from Device" entry triggers an action; other ids are ignored.
            if (iconTypeId == "Read from Device")
            {
                ViewModel.OnReadFromDeviceClicked();
            }
        }
    }
}
