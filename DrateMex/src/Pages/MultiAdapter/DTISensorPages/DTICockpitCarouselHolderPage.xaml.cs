/*
 * Hosts a carousel of cockpit pages inside a right-side slide menu container and keeps the
 * carousel position, the view model and the hamburger menu's highlighted entry in step. Each time
 * the page appears it takes its page model from the binding context, builds the slide menu and
 * attaches the menu's close and sub-menu handlers, which OnDisappearing detaches again. Menu taps,
 * carousel swipes and the "GoToEventScreenMessage" message all move the page through the view
 * model's OnPageSelected. The back button first clears open popups, then returns the carousel to
 * page 0, and only from page 0 navigates away.
 */
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.Controls;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Helpers;
using DrateMex.PageModels.MultiAdapter.DTISensorPageModels;
using DrateMex.POC_Area.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DrateMex.Controls.RightSideMasterDetailPage.MenuContainerPage;

namespace DrateMex.Pages.MultiAdapter.DTISensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DTICockpitCarouselHolderPage : MenuContainerPage, POC_Area.Pages.IRightSideMasterDetailPage
    {
        public delegate void IsGraphViewSwitched(bool isgraphselected);

        DTICockpitCarouselHolderPageModel _viewModel;
        /// <summary>
        /// Set true once the constructor finishes and reset to false when the page disappears.
        /// </summary>
        bool _isContructureCalled = false;
        public DTICockpitCarouselHolderPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // Any such message from the page model jumps to carousel page 1. OnPageSelected(int)
            // also informs the view model and closes the menu, and the message payload is ignored.
            MessagingCenter.Subscribe<DTICockpitCarouselHolderPageModel, Models.DeviceEventsModel>(this, "GoToEventScreenMessage", (sender, args) =>
            {
                OnPageSelected(1);
            });
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            _isContructureCalled = true;
        }

        DTICockpitCarouselHolderPageModel ViewModel
        {
            get => _viewModel;

            set
            {
                // OnAppearing assigns the same instance on every return to the page, and this
                // guard keeps that from raising PropertyChanged again.
                if (Equals(_viewModel, value))
                    return;

                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        protected override void OnAppearing()
        {
            // BindingContext must be a DTICockpitCarouselHolderPageModel: with any other value the
            // cast yields null and the next line throws.
            ViewModel = BindingContext as DTICockpitCarouselHolderPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            SlideMenu = ViewModel.GetMenu("mvq_101", 1);
            // Handlers are added on each appearance and removed in OnDisappearing, so the pair
            // keeps them from being attached twice.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            try
            {
                // Any exception from a subscriber is only written to the console, so page setup
                // still finishes.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Reapplying the current position refreshes the hamburger highlight to the page
            // already showing after returning to this screen.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }
        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(position,DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
        }

        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // EventValue.Value is the carousel index carried by the tapped menu entry.
            var hamBurgerMasterList = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(hamBurgerMasterList.EventValue.Value);
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
                HideMenu();
        }

        protected override void OnDisappearing()
        {
            _isContructureCalled = false;
            // ViewModel is null if the binding context was not this page model.
            if (ViewModel?.HamburgerSlideMenu != null)
            {
                ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
                ViewModel.HamburgerSlideMenu.SubMenuTapped -= OnSubMenuTappedEvent;
            }
        }

        /// <summary>
        /// Responds to a carousel swipe. It does nothing while ViewModel is unset, for example
        /// before the first OnAppearing.
        /// </summary>
        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);               
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        /// <summary>
        /// Back from page 3 first returns to page 0, and a second press from page 0 asks the view
        /// model to navigate with target 2.
        /// </summary>
        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            if (CarouselViewControl.Position == 0)
            {
                ViewModel.NavigateToSpecificPage(this, 2);
            }
            else
            {
                CarouselViewControl.Position = 0;
            }
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
                ShowMenu();
            else
                HideMenu();
        }

        public void CloseDrawerMenu()
        {
            HideMenu();
        }

        /// <summary>
        /// The view model is told before the carousel moves, and the menu is closed last.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;
            HideMenu();
        }

        public void OnParameterizationScreenSelected()
        {
        }

        public void OnMasterOverviewScreenSelected()
        {
            // The menu is closed before leaving for the master overview.
            HideMenu();
            ViewModel.NavigateToMasterOverviewScreen();
        }

        public void OnCockpitScreenSelected()
        {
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

        protected override bool OnBackButtonPressed()
        {
            // While popups are open, returning true consumes the hardware back: all popups close
            // with animation and the menu items are hidden. Otherwise the view model hides its own
            // popups and returning false lets normal back navigation continue.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                return true;
            }
            else
            {
                ViewModel.HideAllPopUps();
                return false;
            }
        }
        private void MenuClicked(Object sender, EventArgs e)
        {
            // MenuSelected is handed over as the callback for the cockpit-type floating menu.
            ViewModel.SetFloatingMenu(MenuSelected, Controls.FloatingButton.FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Only this id is acted on, and every other selection is ignored.
            if (iconTypeId == "Read from Device")
            {
                ViewModel.OnReadFromDeviceClicked();
            }
        }
    }
}
