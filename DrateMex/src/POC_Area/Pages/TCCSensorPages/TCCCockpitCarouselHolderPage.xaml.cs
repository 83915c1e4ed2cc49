/*
 * Hosts a carousel of cockpit screens and a right-side slide menu, keeping the carousel position
 * and the menu's highlighted entry in step. When the page appears, it takes its page model from
 * BindingContext, builds the menu and attaches the menu's close and sub-menu events. Carousel
 * swipes, menu taps and a MessagingCenter message all end up moving the carousel and telling the
 * page model which index is selected. The hardware back button first closes any open popups, and
 * the custom back button returns to the first carousel page before it navigates away.
 */
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using Xamarin.Forms;
using System;
namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TCCCockpitCarouselHolderPage : Controls.RightSideMasterDetailPage.MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Set in OnAppearing. Most handlers below use it without a null check, so they rely on
        /// OnAppearing having already run.
        /// </summary>
        TCCCockpitCarouselHolderPageModel _viewModel;

        TCCCockpitCarouselHolderPageModel ViewModel
        {
            get => _viewModel;

            set
            {
                // Returns early when the same instance is assigned again, so no change
                // notification is raised.
                if (Equals(_viewModel, value))
                {
                    return;
                }
                _viewModel = value;
                base.OnPropertyChanged(nameof(ViewModel));
            }
        }
        /// <summary>
        /// True after construction and set to false in OnDisappearing. The first appearance
        /// therefore skips UpdateChartModel, and every later appearance calls it.
        /// </summary>
        bool IsContructureCalled;

        public TCCCockpitCarouselHolderPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // When the process-value page model sends this message, the carousel jumps to index 1
            // through OnPageSelected(int). The DeviceEventsModel payload is not used.
            MessagingCenter.Subscribe<TCCCockpitProcessValuePageModel, Models.DeviceEventsModel>(this, "GoToEventScreenMessage", (sender, args) =>
            {
                OnPageSelected(1);
            }, null);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            IsContructureCalled = true;
        }

        protected override void OnAppearing()
        {
            // The `as` cast gives null if BindingContext is some other type.
            ViewModel = this.BindingContext as TCCCockpitCarouselHolderPageModel;
            ViewModel.IRightSideMasterDetailPage = this;
            this.SlideMenu = this.ViewModel.GetMenu("tcc_231", 1);

            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.SubMenuTapped += OnSubMenuTappedEvent;
            if (!IsContructureCalled)
            {
                ViewModel.UpdateChartModel();
            }
            try
            {
                // A subscriber that throws only has its message written to the console, so the
                // rest of OnAppearing still runs.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            // Applies the current position again so the menu highlight matches the carousel after
            // the page returns.
            SetCurrentCarouselViewCurrentIndex(CarouselViewControl.Position);
        }

        public void SetCurrentCarouselViewCurrentIndex(int position)
        {
            CarouselViewControl.Position = position;

            DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu.UpdateSelectedMenuDelegate(position,DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
        }

        void OnSubMenuTappedEvent(object sender, EventArgs e)
        {
            // The sub-menu payload's Value is used directly as the carousel index.
            var args = e as Controls.HamburgerSlideMenu.HamburgerEventArgs<System.Collections.Generic.KeyValuePair<string, int>>;
            OnPageSelected(args.EventValue.Value);
        }

        void CloseDrawer(object sender, EventArgs e)
        {
            if (this.SlideMenu.IsShown)
            {
                this.HideMenu();
            }
        }

        protected override void OnDisappearing()
        {
            IsContructureCalled = false;
        }

        /// <summary>
        /// Handles the carousel's position-selected event. Events that arrive before OnAppearing
        /// has set the page model are ignored.
        /// </summary>
        public void OnPageSelected(object sender, CarouselView.FormsPlugin.Abstractions.PositionSelectedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            ViewModel.OnPageSelected(e.NewValue);
            DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu.UpdateSelectedMenuDelegate(e.NewValue, DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtCockpit);
        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // On the first page, back navigates through the page model with argument 2. On any
            // other page it only resets the carousel, so position 3 becomes 0.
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
            if (!this.SlideMenu.IsShown)
            {
                this.ShowMenu();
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
        /// The page model hears about the index before the carousel moves, and the menu is closed
        /// last.
        /// </summary>
        public void OnPageSelected(int selectedPageIndex)
        {
            ViewModel.OnPageSelected(selectedPageIndex);
            CarouselViewControl.Position = selectedPageIndex;

            HideMenu();
        }

        /// <summary>
        /// Has no effect on this page.
        /// </summary>
        public void OnParameterizationScreenSelected()
        {

        }

        public void OnMasterOverviewScreenSelected()
        {
            this.HideMenu();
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
            throw new NotImplementedException();
        }

        public void OnDeviceInfoClicked()
        {
            throw new NotImplementedException();
        }

        public void NavigateToRecordingSettings()
        {
            throw new NotImplementedException();
        }

        public void NavigateToRecordedData()
        {
            throw new NotImplementedException();
        }

        protected override bool OnBackButtonPressed()
        {
            // When popups are open, all of them are popped without waiting, the page model's menu
            // items are hidden, and returning true consumes the back press.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                ViewModel.ShowMenuItems = false;
                return true;
            }
            else
            {
                // With no popups open, the page model hides its own popups, and returning false
                // lets the platform carry out the normal back navigation.
                ViewModel.HideAllPopUps();
                return false;
            }
            
        }

        void MenuClicked(object sender, EventArgs e)
        {
            // Passes MenuSelected as the callback the floating cockpit menu uses for a chosen
            // item.
            ViewModel.SetFloatingMenu(MenuSelected, DrateMex.Controls.FloatingButton.FloatingButtonMenu.MenuTypeEnum.COCKPIT);
        }

        void MenuSelected(string iconTypeId)
        {
            // Only this exact id triggers an action; every other id is ignored.
            if (iconTypeId == "Read from Device")
                ViewModel.OnReadFromDeviceClicked();
        }
    }
}
