using System;

using Xamarin.Forms;

using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.PageModels;
using DrateMex.Controls.HamburgerSlideMenu;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace DrateMex.Pages
{

	/// <summary>
	/// This is the page for the adapter information screen.
	/// </summary>
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AdapterInfoPage : MenuContainerPage, IRightSideMasterDetailPage
	{
        #region Fields
        /// <summary>
        /// The view model of this class.
        /// </summary>
        AdapterInfoPageModel viewModel;

		AdapterInfoPageModel ViewModel
		{
			get { return viewModel; }
			set
			{
				if (Equals(viewModel, value))
					return;
				viewModel = value;
				OnPropertyChanged();
			}
        }
        #endregion

        #region Constructors

        public AdapterInfoPage()
		{
            InitializeComponent();

            /* To check safe area feature for the device with notch */
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetHasBackButton(this, false);
        }
        #endregion

        #region Overridden Methods
        ///<Summary>
        ///Called every time the page appears.
        ///</Summary>
        protected override void OnAppearing()
		{
            base.OnAppearing();
            try
            {
                //set the reference of this control to access model and other methods
                ViewModel = (AdapterInfoPageModel)BindingContext;

                // To set the appropriate menu on this screen
                SlideMenu = ViewModel.GetMenu("other", 6);

                ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;
                ViewModel.HamburgerSlideMenu.DisconnectTapped += DisconnectedTapped;
                ViewModel.HamburgerSlideMenu.MenuTapped += MenuTapped;

                //set the ref of this class to achieve the inteface methods function defenition
                ViewModel.IRightSideMasterDetailPage = this;

                // To set the data for fields.
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            ViewModel.HamburgerSlideMenu.CloseIconTapped -= CloseDrawer;
            ViewModel.HamburgerSlideMenu.DisconnectTapped -= DisconnectedTapped;
            ViewModel.HamburgerSlideMenu.MenuTapped -= MenuTapped;
            base.OnDisappearing();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// To show selected hamburger menu.
        /// </summary>
        /// <param name="sender">object of the sender.</param>
        /// <param name="e">The event parameters.</param>
        private void MenuTapped(object sender, EventArgs e)
		{
			//To hide current shown menu
			HideMenu();

			//To navigate to the selected option
			switch ((e as HamburgerEventArgs<string>).EventValue)
			{
                case "cockpit":
                    ViewModel.OnCockPitScreenSelected();
					break;

                case "adapter_info":
                    HideMenu();
                    break;
                case "device_info":
					ViewModel.NavigateToDeviceInfo();
					break;	

                case "recording_settings":
                    ViewModel.NavigateToRecordingSettings();
                    break;

                case "recording_data":
                    ViewModel.NavigateToRecordedData();
                    break;

				default:
					HideMenu();
					break;
			}
		}

		/// <summary>
		/// Executes when disconnect label is tapped
		/// </summary>
		/// <param name="sender">Object of the sender</param>
		/// <param name="e">The event parameters.</param>
		void DisconnectedTapped(object sender, System.EventArgs e)
		{
			HideMenu();
			//To clean connection
			ViewModel.OnDisconnectClicked();
		}

		/// <summary>
		/// To close drawer 
		/// </summary>
		/// <param name="sender">object of the sender.</param>
		/// <param name="e">EventArgs parameters.</param>
		void CloseDrawer(object sender, EventArgs e)
		{
			if (SlideMenu.IsShown)
			{
				HideMenu();
			}
		}
        #endregion

        #region Public Methods
        /// <summary>
        /// Call when hamburger icon tapped on screen.
        /// </summary>
        /// <param name="sender">object of the sender.</param>
        /// <param name="eventArgs">EventArgs parameters.</param>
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

		/// <summary>
		/// When a custom back button is pressed.
		/// </summary>
		/// <param name="sender">object of the sender.</param>
		/// <param name="e">EventArgs parameters.</param>
		public void CustomBackButtonPressed(object sender, EventArgs e)
		{
			ViewModel.OnBackButtonPressed();
		}

		/// <summary>
		/// To close drawer
		/// </summary>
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

        public void OnPageSelected(int selectedPageIndex)
        {
        }

        public void OnProcessScreenSelected()
        {
        }

        public void OnReadFromDeviceClicked()
        {
        }

        private void ZennetraEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e != null && !string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Contains("/") || e.NewTextValue.Contains("\\"))
                {

                    AppSecificTagEntry.Text = e.OldTextValue;
                }
            }
        }
        #endregion
    }
}
