/*
 * Code-behind for a password-management page with a right-side hamburger menu and a show/hide
 * toggle on the password field. OnAppearing takes the page model from BindingContext, builds the
 * menu through it and subscribes to the menu's events, and OnDisappearing removes those same four
 * handlers, so the pair must stay in step. Chosen menu items and disconnect taps are passed on to
 * the page model, which does the navigation.
 */
namespace DrateMex.Pages.MultiAdapter.Common
{
    using System;
    using Xamarin.Forms;
    using DrateMex.Pages.MultiAdapter.Common;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using DrateMex.Controls.RightSideMasterDetailPage;
    using Page = Xamarin.Forms.Page;
    using DrateMex.PageModels.MultiAdapter.Common;

    public partial class MultiAdapterManagePasswordPage
    {
        private MultiAdapterManagePasswordPageModel viewModel;

        private MultiAdapterManagePasswordPageModel ViewModel
        {
            get => viewModel;
            set
            {
                // Raises OnPropertyChanged only when the reference actually changes, so
                // reassigning the same model in OnAppearing raises nothing.
                if (object.Equals(viewModel, value))
                {
                    return;
                }

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public MultiAdapterManagePasswordPage()
        {
            InitializeComponent();
            // The platform back button is hidden, so leaving the page goes through
            // CustomBackButtonPressed instead.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // Reading index Count - 2 requires at least two pages on the navigation stack;
            // otherwise this throws before the pop runs.
            Page previousPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
            await Navigation.PopAsync();
        }

        #region HamburgerMenu

        public void OnHamBurgerButtonClicked(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }

        #endregion

        protected override void OnAppearing()
        {
            // BindingContext must be a MultiAdapterManagePasswordPageModel; if it is not, the as
            // cast gives null and the next line throws.
            ViewModel = BindingContext as MultiAdapterManagePasswordPageModel;

            SlideMenu = ViewModel.GetMenu("other", 11);
            // Handlers are added on every appearance and removed in OnDisappearing, which keeps a
            // page shown repeatedly from handling each tap more than once.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;


            // The last two assignments win, so the entry always starts masked with the hide.png
            // icon, the same state the toggle's else branch produces.
            PasswordEntry.IsPassword = false;
            preview_hide.Source = "preview.png";
            PasswordEntry.IsPassword = true;
            preview_hide.Source = "hide.png";

            try
            {
                // Errors from the "DataLoaded" message or its subscribers are written to the
                // console rather than stopping the page from appearing.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        private void OnIconHolderTappedEvent(object sender, EventArgs e)
        {
        }

        private void OnMenuTappedEvent(object sender, EventArgs eventArgs)
        {
            // The menu is closed before navigating, whichever item was tapped.
            HideMenu();
            // Assumes the event arguments are HamburgerEventArgs<string>; any other type makes
            // menuItem null and the next line throws. Strings that match no case do nothing.
            var menuItem = eventArgs as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>;
            var item = menuItem.EventValue;
            switch (item)
            {
                case "adapter_info":
                    ViewModel.NavigateToAdaptorInfoPage();
                    break;

                case "update_adapter":
                    ViewModel.NavigateToAdapterUpdate();
                    break;

                case "recording_data":
                    ViewModel.NavigateToRecordingData();
                    break;

                case "recording_settings":
                    ViewModel?.NavigateToRecordingSettings();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
            }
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
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped -= OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.IconHolderTapped -= OnIconHolderTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= HamburgerSlideMenu_DisconnectTapped;
        }

        private void HamburgerSlideMenu_DisconnectTapped(object sender, EventArgs e)
        {
            HideMenu();
            this.ViewModel?.OnDisconnectClicked();
        }

        private void OnValueChangeListener(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Flips masking on each tap: visible text shows preview.png, and masked text shows
        /// hide.png.
        /// </summary>
        public void showpassword_tapped(object sender, EventArgs e)
        {
            if (PasswordEntry.IsPassword == true)
            {
                PasswordEntry.IsPassword = false;
                preview_hide.Source = "preview.png";
            }
            else
            {
                PasswordEntry.IsPassword = true;
                preview_hide.Source = "hide.png";
            }
        }

    }
}
