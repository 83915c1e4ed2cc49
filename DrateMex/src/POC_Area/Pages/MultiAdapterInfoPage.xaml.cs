/*
 * Code-behind for a page that gets its page model from BindingContext when it appears, builds the
 * right-side slide menu from it and routes menu taps to that model's navigation methods.
 * OnAppearing subscribes three menu handlers and OnDisappearing removes them, so the two must stay
 * paired. Every handler reads ViewModel, which is set only in OnAppearing.
 */
using DrateMex.POC_Area.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiAdapterInfoPage : DrateMex.Controls.RightSideMasterDetailPage.MenuContainerPage
    {
        #region Properties
        MultiAdapterInfoPageModel viewModel;
        /// <summary>
        /// Stores a new value and raises PropertyChanged only when it differs from the current one,
        /// so reassigning the same model on every appearance raises nothing.
        /// </summary>
        private MultiAdapterInfoPageModel ViewModel
        {
            get => viewModel;
            set
            {
                if (Equals(viewModel, value))
                    return;
                viewModel = value;
                OnPropertyChanged();
            }
        }
        #endregion
        public MultiAdapterInfoPage()
        {
            InitializeComponent();
            // Hides the default back button; CustomBackButtonPressed serves as the back action
            // instead.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }
        #region Events
        public void CustomBackButtonPressed(object sender, System.EventArgs e)
        {
            // Needs OnAppearing to have set ViewModel first; before that it is null and this call
            // throws.
            ViewModel.NavigateToSpecificPage(this, 2);
        }

        public void OnValueChangeListener(object sender, TextChangedEventArgs eventArgs) { }

        public void OnHamBurgerButtonClicked(object sender, System.EventArgs eventArgs)
        {   //if drawer is closed then open
            // Toggles the drawer from its current IsShown state.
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
        #region Methods
        protected override void OnAppearing()
        {
            // If BindingContext is not a MultiAdapterInfoPageModel, ViewModel becomes null and the
            // next line throws.
            ViewModel = BindingContext as MultiAdapterInfoPageModel;
            SlideMenu = ViewModel.GetMenu("other", 9);
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
            try
            {
                // Tells MessagingCenter subscribers that data has loaded; any exception they raise
                // is written to the console instead of crashing the page.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            // Removes the three handlers added in OnAppearing so that a later appearance does not
            // attach them a second time.
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
        }

        private void HamburgerSlideMenu_DisconnectTapped(object sender, System.EventArgs e)
        {
            HideMenu();
            ViewModel?.OnDisconnectClicked();
        }

        private void CloseDrawer(object sender, System.EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        private void OnMenuTappedEvent(object sender, System.EventArgs eventArgs)
        {
            HideMenu();
            // The "as" cast yields null for any other EventArgs type, and reading EventValue then
            // throws.
            var menuEvent = (eventArgs as DrateMex.Controls.HamburgerSlideMenu.HamburgerEventArgs<string>).EventValue;
            switch (menuEvent)
            {
                // The drawer is already closed above, so "adapter_info" just stays on this page;
                // values not listed here do nothing.
                case "adapter_info":
                    HideMenu();
                    break;
                case "manage_password":
                    HideMenu();
                    ViewModel?.NavigateToManagePasswordPage();
                    break;
                case "update_adapter":
                    HideMenu();
                    ViewModel?.NavigateToAdapterUpdatePage();
                    break;
                case "recording_data":
                    HideMenu();
                    ViewModel?.NavigateToRecordingData();
                    break;
                case "recording_settings":
                    HideMenu();
                    ViewModel?.NavigateToRecordingSettings();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
            }
        }

        #endregion
        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the default back navigation go ahead once the pop-ups are
            // hidden.
            ViewModel.HideAllPopUps();
            return false;
        }
    }
}
