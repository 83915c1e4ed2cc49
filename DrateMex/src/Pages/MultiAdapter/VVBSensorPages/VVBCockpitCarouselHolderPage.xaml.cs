/*
 * Hosts a carousel of cockpit pages together with a hamburger slide menu and a floating button
 * menu, taking its page model from BindingContext each time it appears. Menu taps, the
 * "GoToEventScreenMessage" message and the carousel's own position changes all lead to the page
 * model's OnPageSelected, and the menu's highlighted entry is kept in step with the carousel
 * position. Back navigation first returns the carousel to position 0 and only then leaves the
 * page. The graph and chart icons switch the process value view through a static delegate on
 * VVBCockpitProcessValuePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels.MultiAdapter.VVBSensorPageModels;
using DrateMex.POC_Area.Pages;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.FloatingButton;

namespace DrateMex.Pages.MultiAdapter.VVBSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VVBCockpitCarouselHolderPage : MenuContainerPage, POC_Area.Pages.IRightSideMasterDetailPage
	{
        public delegate void IsGraphViewSwitched(bool isgraphselected);
        
        PageModels.MultiAdapter.VVBSensorPageModels.VVBCockpitCarouselHolderPageModel _viewModel;
        /// <summary>
        /// Set true by the constructor and false by OnDisappearing, so OnAppearing can tell the
        /// first appearance after construction from later ones.
        /// </summary>
        private bool _isContructureCalled;
        PageModels.MultiAdapter.VVBSensorPageModels.VVBCockpitCarouselHolderPageModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (object.Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }
        public VVBCockpitCarouselHolderPage()
		{
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Only messages sent by a VVBCockpitCarouselHolderPageModel reach this handler; the
            // DeviceEventsModel argument is ignored, and the carousel is moved to page 1 with the
            // menu hidden.
            MessagingCenter.Subscribe<DrateMex.PageModels.MultiAdapter.VVBSensorPageModels.VVBCockpitCarouselHolderPageModel, DrateMex.Models.DeviceEventsModel>(this, "GoToEventScreenMessage",
            (DrateMex.PageModels.MultiAdapter.VVBSensorPageModels.VVBCockpitCarouselHolderPageModel sender, DrateMex.Models.DeviceEventsModel args) =>
            {
                OnPageSelected(1);
            });

            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            _isContructureCalled = true;
        }

        protected override void OnAppearing()
        {
            ViewModel = BindingContext as VVBCockpitCarouselHolderPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            // The menu is rebuilt on every appearance, and the close and sub-menu handlers are
            // attached to the page model's HamburgerSlideMenu.
            SlideMenu = ViewModel.GetMenu("mvq_101", 1);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            // Parameter models are reset only when the page reappears without being constructed
            // again, for example after returning from another page.
            if(!_isContructureCalled)
            {
                ViewModel.SetParameterModels(null);
            }

            try
            {
                // Exceptions thrown while sending "DataLoaded" are written to the console so that
                // the rest of OnAppearing still runs.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            // Reapplies the current position so the menu highlight matches the page the carousel
            // already shows.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }

        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(position, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
        }
        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The Value of the menu item's key/value pair is used as the carousel page index.
            HamburgerEventArgs<KeyValuePair<string, int>> menuArgs = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(menuArgs.EventValue.Value);
        }

        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
        {
                HideMenu();
            }
        }
        
        protected override void OnDisappearing()
        {
            _isContructureCalled = false;
        }
        
        /// <summary>
        /// Handler for the carousel's position change; nothing happens until OnAppearing has set
        /// ViewModel.
        /// </summary>
        public void OnPageSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            if(ViewModel!=null)
            {
                ViewModel.OnPageSelected(e.NewValue);
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        /// <summary>
        /// Two-step back: from any page other than 0 the carousel first returns to page 0, and only
        /// a press on page 0 navigates away.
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
        /// The page model is told first, then the carousel is moved and the drawer closed; moving
        /// the carousel may also trigger the position-selected handler above.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;
            HideMenu();
        }

        /// <summary>
        /// The empty members below belong to IRightSideMasterDetailPage and take no action on this
        /// page.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {
            
        }

        public void OnMasterOverviewScreenSelected()
        {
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

        /// <summary>
        /// When popups are open, they are all dismissed without awaiting and true is returned,
        /// which consumes the hardware back press. Otherwise the page model hides its own popups,
        /// and false leaves back handling to the platform.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                return true;
            }
            else
            {
                ViewModel.HideAllPopUps();
            }
            return false;
        }

        public void OnGraphIconClicked(object sender, EventArgs eventArgs)
        {
            // ShowGraphIcon is false while the graph view is shown, so the chart icon is offered
            // to switch back.
            ViewModel.ShowGraphIcon = false;
            VVBCockpitProcessValuePage.GraphViewSwitchedDelegate(true);
        }

        public void OnChartIconClicked(object sender, EventArgs eventArgs)
        {
            ViewModel.ShowGraphIcon = true;
            VVBCockpitProcessValuePage.GraphViewSwitchedDelegate(false);
        }

        private void MenuClicked(object sender, EventArgs e)
        {
            // MenuSelected is passed as the callback that receives the id of the tapped cockpit
            // floating menu icon.
            ViewModel.SetFloatingMenu(MenuSelected, FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Only the "Read from Device" id triggers an action; any other id is ignored.
            if(iconTypeId == "Read from Device")
            {
                ViewModel.OnReadFromDeviceClicked();
            }   
        }
    }
}
