/*
 * Hosts a carousel of cockpit views for an LR sensor and keeps it in step with a slide-out
 * hamburger menu, a floating menu and the back button. Each time the page appears, it takes its
 * page model from the binding context, registers itself with that model, and gets the slide menu
 * whose close and sub-menu events call back into this page. A page can be chosen from the
 * carousel, the menu or a messaging-center message, and the index is passed to the page model as
 * well as to the carousel.
 */
using System;
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels.MultiAdapter.LRSensorPageModels;
using DrateMex.POC_Area.Pages;
using Xamarin.Forms;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Services;
using DrateMex.Controls.FloatingButton;
using DrateMex.Models;

namespace DrateMex.Pages.MultiAdapter.LRSensorPages
{
    public partial class LRCockpitCarouselHolderPage : MenuContainerPage, POC_Area.Pages.IRightSideMasterDetailPage
    {
        /// <summary>
        /// Set to true by the constructor and cleared by OnDisappearing, so OnAppearing can tell a
        /// first appearance from a return to the page.
        /// </summary>
        bool _isContructureCalled;
        LRCockpitCarouselHolderPageModel _viewModel;
        private LRCockpitCarouselHolderPageModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Skips the change notification when an equal model is assigned again, as happens
                // on each OnAppearing with an unchanged binding context.
                if (Object.Equals(_viewModel, value))
                {
                    return;
                }
                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        public LRCockpitCarouselHolderPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            // A "GoToEventScreenMessage" from a process value page model switches to carousel
            // index 1. The event model sent with the message is not used.
            MessagingCenter.Subscribe<LRCockpitProcessValuePageModel, DeviceEventsModel>(this, "GoToEventScreenMessage",
                             (sender, args) =>
                             {
                                 this.OnPageSelected(1);
                             }, null);

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            _isContructureCalled = true;
        }

        protected override void OnAppearing()
        {
            ViewModel = BindingContext as LRCockpitCarouselHolderPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            SlideMenu = ViewModel.GetMenu("tcc_231", 1);

            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;

            // Runs only when the page appears again after disappearing. The first appearance keeps
            // the parameter model as it is.
            if(!_isContructureCalled){

                ViewModel.SetParameterModel(null);

            }
            try
            {
				MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);

            }


            // Re-applies the carousel's current position so the menu highlight matches the view
            // being shown.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }

        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;
            HamburgerSlideMenu.UpdateSelectedMenuDelegate(position, cmnLocalization.pvrResource.TxtCockpit);
        }
        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The sub-menu event carries a key/value pair whose integer value is the carousel
            // index to show.
            var args = e as HamburgerEventArgs<KeyValuePair<string, int>>;
            OnPageSelected(args.EventValue.Value);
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
        /// Handles the carousel's own position change. Unlike OnPageSelected(int), it neither sets
        /// the position nor closes the menu, because the carousel has already moved.
        /// </summary>
        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, cmnLocalization.pvrResource.TxtCockpit);
            }
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // Back from the first view asks the page model to navigate with argument 2. From any
            // other view it returns to view 0 first, so at position 3 the first press goes to 0
            // and the second navigates away.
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
        /// Used by the menu and by the event message. For index 1 it updates the model, moves the
        /// carousel to 1 and closes the drawer.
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
            // With popups open, back closes them all with animation, hides the model's menu items
            // and returns true so the page stays. Otherwise it hides the model's popups and
            // returns false so default back handling runs.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
				PopupNavigation.Instance.PopAllAsync(true);
                ViewModel.ShowMenuItems = false;
                return true;
            }

           ViewModel.HideAllPopUps();
            return false;
        }

        private void MenuClicked(object sender, EventArgs e)
        {
            // Opens the cockpit floating menu, with MenuSelected as the callback for the chosen
            // item.
            ViewModel.SetFloatingMenu(MenuSelected,FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }
        private void MenuSelected(String iconTypeId)
        {
            // Only the "Read from Device" id triggers an action. Any other id is ignored.
            switch (iconTypeId)
            {
                case "Read from Device":
                    ViewModel.OnReadFromDeviceClicked();
                    break;
            }
        }
    }
}
