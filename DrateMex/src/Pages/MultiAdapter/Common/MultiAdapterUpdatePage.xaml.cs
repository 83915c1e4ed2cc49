/*
 * Hosts a slide-out hamburger menu and passes its taps to the page model. On appearing, the page
 * takes its binding context as the model, builds the menu from it, subscribes four menu events and
 * sends a "DataLoaded" message. On disappearing, it unsubscribes the same four handlers, so the
 * two lists must stay paired. A menu tap hides the menu and then calls a model method chosen by
 * the tapped item's string key. The default back button is hidden and CustomBackButtonPressed pops
 * the navigation stack instead.
 */
using System;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Services;
using DrateMex.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DrateMex.PageModels.MultiAdapter.Common;

namespace DrateMex.Pages.MultiAdapter.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiAdapterUpdatePage : MenuContainerPage
    {

        private MultiAdapterUpdatePageModel viewModel;
        /// <summary>
        /// The setter ignores equal values, so property-changed fires only when the model really
        /// changes.
        /// </summary>
        private MultiAdapterUpdatePageModel ViewModel
        {
            get => viewModel;
            set
            {
                if (object.Equals(viewModel, value))
                {
                    return;
                }
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public MultiAdapterUpdatePage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // With the built-in back button hidden, back navigation goes through
            // CustomBackButtonPressed.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            var lastPage = this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2];
            await this.Navigation.PopAsync();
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
        protected override void OnAppearing()
        {
            // The binding context must be a MultiAdapterUpdatePageModel; any other value leaves
            // ViewModel null, and the next line then throws.
            ViewModel = (BindingContext as MultiAdapterUpdatePageModel);
            // The menu is rebuilt each time the page appears, not once in the constructor.
            SlideMenu = ViewModel.GetMenu("other", 11);
            // Every handler added here is removed in OnDisappearing; without that, each
            // reappearance would attach another copy and one tap would run the handler several
            // times.
            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
            ViewModel.HamburgerSlideMenu.MenuTapped += OnMenuTappedEvent;
            ViewModel.HamburgerSlideMenu.IconHolderTapped += OnIconHolderTappedEvent;
            ViewModel.HamburgerSlideMenu.DisconnectTapped += HamburgerSlideMenu_DisconnectTapped;
            // A failure while sending the message is only written to the console, and the page
            // still appears.
            try
            {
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
            HideMenu();
            // The cast expects HamburgerEventArgs<string>; any other argument type gives null
            // here, and reading EventValue then throws.
            var eventValue = ((eventArgs as Controls.HamburgerSlideMenu.HamburgerEventArgs<string>)).EventValue;
            // An unmatched key only hides the menu and navigates nowhere.
            switch (eventValue)
            {
                case "adapter_info":
                    ViewModel.NavigateToAdaptorInfoPage();
                    break;
                case "manage_password":
                    ViewModel.NavigateToManagePasswordPage();
                    break;
                case "recording_data":
                    ViewModel.NavigateToRecordingData();
                    break;
                case "recording_settings":
                    this.ViewModel?.NavigateToRecordingSettings();
                    break;
                case "master_overview":
                    ViewModel.OnMasterOverviewClicked();
                    break;
            }
        }
        void CloseDrawer(object sender, EventArgs e)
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
            // The menu is hidden before the model is asked to disconnect.
            HideMenu();
            this.ViewModel?.OnDisconnectClicked();
        }
    }

}
