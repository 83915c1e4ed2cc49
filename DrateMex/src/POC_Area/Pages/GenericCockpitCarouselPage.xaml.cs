/*
 * Code-behind for a carousel cockpit page that keeps the carousel, a hamburger slide menu and a
 * floating button menu in step, and routes back navigation. On appearing it takes its page model
 * from BindingContext, registers itself on it, builds the slide menu and hooks the menu's close
 * and submenu events. Page changes flow both ways: a swipe in the carousel notifies the model and
 * the menu highlight, while a menu tap or message tells the model, moves the carousel and hides
 * the menu. Back presses close popups first, otherwise return to the first carousel page, and only
 * from there navigate away.
 */
using System;
using DrateMex.Controls.FloatingButton;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.POC_Area.PageModels.GenericProcessValuePageModels;
using DrateMex.Resources.Localization;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;
using System.Collections.Generic;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericCockpitCarouselPage : MenuContainerPage,
        IRightSideGenericMasterDetailPage
    {
        /// <summary>
        /// The setter compares with Object.Equals, which tolerates null, so OnPropertyChanged fires
        /// only when the model really changes.
        /// </summary>
        PageModels.GenericCockpitCarouselPageModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (Object.Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        private PageModels.GenericCockpitCarouselPageModel _viewModel;

        public GenericCockpitCarouselPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // A GenericCockpitProcessValuePageModel sending "GoToEventScreenMessage" jumps to
            // carousel index 1 through OnPageSelected, which also hides the menu.
            MessagingCenter.Subscribe<GenericCockpitProcessValuePageModel>(this, "GoToEventScreenMessage", (sender) =>
            {
                OnPageSelected(1);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must already hold a GenericCockpitCarouselPageModel here, or the cast
            // throws; storing this page on the model lets the model call back into it.
            ViewModel = ((PageModels.GenericCockpitCarouselPageModel)this.BindingContext);
            ViewModel.IRightSideMasterDetailPage = this;          

            // The menu key depends on whether diagnosisView is set; both branches pass 1 as the
            // second argument.
            if (ViewModel.diagnosisView == null)
                SlideMenu = ViewModel.GetMenu("o5d_080", 1);
            else
                SlideMenu = ViewModel.GetMenu("mvq_101", 1);

            // The close icon only hides the drawer, while a submenu tap selects a carousel page.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            try
            {
                // "DataLoaded" is broadcast with this page as sender on each appearance, and any
                // exception raised while sending is caught so appearing still completes.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch(Exception ex)
            {

            }
        }
        void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
                HideMenu();
        }

        private void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The int Value of the pair is the carousel index, so a pair carrying 2 selects page
            // 2.
            var hamburgerArgs = (e as HamburgerEventArgs<KeyValuePair<string, int>>);
            OnPageSelected(hamburgerArgs.EventValue.Value);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();        
            // Hiding here keeps the drawer from still being open when the page is shown again.
            if (SlideMenu.IsShown)
                HideMenu();
        }

        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
           
            if (!SlideMenu.IsShown)
                ShowMenu();
            else
                HideMenu();
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // From the first page, a Bluetooth connection first unsubscribes the process-value
            // events before navigating with 2; from any other page, back just returns to page 0.
            if (CarouselViewControl.Position == 0)
            {
                if (App.CommonStates.SelectedConnection.AdapterType == PlugType.Bluetooth)
                    GenericCockpitProcessValuePageModel.UnsubscribeEvents();

                ViewModel.NavigateToSpecificPage(this, 2);
            }
            else
            {
                CarouselViewControl.Position = 0;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Open popups take the back press: all are popped and the menu items hidden. Both
            // paths return true, so the system never handles back itself.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                this.ViewModel.ShowMenuItems = false;
                return true;
            }
            this.CustomBackButtonPressed(this, new EventArgs());
            return true;
        }

        /// <summary>
        /// Handler for carousel position changes; it does nothing until OnAppearing has set
        /// ViewModel.
        /// </summary>
        public void OnPageSelected(object sender, PositionSelectedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnPageSelected(e.NewValue);
                HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, cmnLocalization.pvrResource.TxtCockpit);
            }            
        }

        /// <summary>
        /// Unlike the event overload, this one does not check ViewModel for null.
        /// </summary>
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

        private void MenuClicked(object sender, EventArgs e)
        {
            // Opens the cockpit floating menu, with MenuSelected receiving the chosen icon id.
            ViewModel.SetFloatingMenu(MenuSelected, FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        private void MenuSelected(string iconTypeId)
        {
            // Only the "Read from Device" id has an effect, and any other id is ignored.
            if (iconTypeId == "Read from Device")
            {
                ViewModel.OnReadFromDeviceClicked();
            }
        }
    }
}
