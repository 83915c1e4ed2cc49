/*
 * Hosts a carousel of cockpit views beside a right-side slide menu, and keeps three things in
 * step: the carousel position, the view model's selected page and the highlighted menu entry. The
 * view model is taken from the BindingContext on each appearing, and the menu and its tap handlers
 * are set up at that point. Menu taps, messages from the process value page model and back presses
 * all lead to a carousel position change or a navigation call on the view model. A flag set in the
 * constructor and cleared on disappearing tells a fresh page apart from one being shown again.
 */
using System;
using System.Collections.Generic;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels.MultiAdapter.TNSensorPageModels;
using DrateMex.POC_Area.Pages;
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.Resources.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Controls.FloatingButton;
using DrateMex.Models;

namespace DrateMex.Pages.MultiAdapter.TNSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class TNCockpitCarouselHolderPage : Controls.RightSideMasterDetailPage.MenuContainerPage, POC_Area.Pages.IRightSideMasterDetailPage
    {
        /// <summary>
        /// Null until OnAppearing assigns it from the BindingContext, so the handlers below that
        /// use it without a check rely on the page having appeared first.
        /// </summary>
        private TNCockpitCarouselHolderPageModel _viewModel;
        private TNCockpitCarouselHolderPageModel ViewModel
        {
            get { return _viewModel; }
            set
            {

                // OnAppearing assigns the same instance each time the page appears, so this skips
                // a needless property-changed notification.
                if (Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));

            }
        }
        /// <summary>
        /// True only between construction and the first disappearing, so OnAppearing resets the
        /// parameter model on every return to the page but not on the first display.
        /// </summary>
        private bool IsContructureCalled = false;

        public TNCockpitCarouselHolderPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // The event payload is ignored; any such message moves the carousel to index 1 and
            // closes the menu through OnPageSelected(int).
            MessagingCenter.Subscribe<TNCockpitProcessValuePageModel, DeviceEventsModel>(this, "GoToEventScreenMessage", (sender, args) =>
            {
                OnPageSelected(1);
                return;
            });
            // Keeps content inside the iOS safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            IsContructureCalled = true;
        }

        /// <summary>
        /// Tasks to perform when page is displayed
        /// </summary>
        protected override void OnAppearing()
        {
            ViewModel = BindingContext as TNCockpitCarouselHolderPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            SlideMenu = ViewModel.GetMenu("mvq_101", 1);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            // For example, after construction the flag is true and the reset is skipped; after
            // navigating away and back, OnDisappearing has cleared it, so SetParameterModel(null)
            // runs.
            if (!IsContructureCalled)
            {
                ViewModel.SetParameterModel(null);
            }
            // A failure while sending is only logged, so the carousel index sync below still runs.
            try
            {
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Reapplies the existing position so the menu highlight matches the visible carousel
            // page after appearing.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }

        /// <summary>
        /// Setting the current position of carouselview (carouselcontrol)
        /// </summary>
        /// <param name="position">Position</param>
        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;
            // The menu highlight is keyed by the same index as the carousel position, under the
            // cockpit section.
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(position, cmnLocalization.pvrResource.TxtCockpit);
        }

        /// <summary>
        /// Event occur when any of the sub menu is tapped
        /// </summary>
        /// <param name="sender">Selected sub menu</param>
        /// <param name="e">HamburgerEventArgs instance contains SubmenuName and Index</param>
        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The Value of the key/value pair carried by the event is used directly as the
            // carousel index.
            var eventArgs = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(eventArgs.EventValue.Value);
        }
        /// <summary>
        /// Methods to close the slide menu drawer
        /// </summary>
        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        /// <summary>
        /// Tasks to perform when page is not visible
        /// </summary>
        protected override void OnDisappearing()
        {
            IsContructureCalled = false;
        }

        /// <summary>
        /// Updates the view model and the slide menu when a carousel page is selected
        /// </summary>
        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            // The carousel can report position changes before OnAppearing has set the view model,
            // so nothing is updated until it exists.
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, cmnLocalization.pvrResource.TxtCockpit);
            }

        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // The back action has two steps: from any other carousel page it first returns to page
            // 0, and only from page 0 does it ask the view model to navigate with target 2.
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
            // Toggles the drawer based on its current visibility.
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        #region IRightSideMasterDetailPage
        /// <summary>
        /// Close drawer menu if its opened
        /// </summary>
        public void CloseDrawerMenu()
        {
            HideMenu();
        }
        /// <summary>
        /// Load respective page on clicking of slide menu
        /// </summary>
        /// <param name="selectedPageIndex"> selected page index</param>
        public void OnPageSelected(int selectedPageIndex)
        {
            // The view model is told first, then the carousel is moved, then the drawer is closed.
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;
            HideMenu();
        }
        public void OnParameterizationScreenSelected()
        {
        }
        /// <summary>
        /// Open master overview page
        /// </summary>
        public void OnMasterOverviewScreenSelected()
        {
            // The drawer is closed before leaving for the master overview.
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
        #endregion

        protected override bool OnBackButtonPressed()
        {
            // If any popups are open, they are all closed, the view model's menu items are hidden
            // and the back press is consumed by returning true. Otherwise the view model hides its
            // own popups and the platform handles the back press.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                ViewModel.ShowMenuItems = false;
                return true;

            }
            else
            {
                ViewModel.HideAllPopUps();
                return false;
            }
        }

        void MenuClicked(object sender, EventArgs e)
        {
            // Opens the floating menu in cockpit mode, with MenuSelected as the callback for the
            // chosen icon.
            ViewModel.SetFloatingMenu(MenuSelected,FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Only the "Read from Device" id triggers an action; any other id is ignored.
            if (iconTypeId=="Read from Device")
            {
                ViewModel.OnReadFromDeviceClicked();
            }
        }
    }

}
