/*
 * Code-behind for the files list page (the files tab): it hides the built-in back button so that
 * tapping the arrow in the custom title bar pops this page off the navigation stack, or at the root
 * of the tab goes back to the home tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilesPage : ContentPage
    {
        public FilesPage()
        {
            InitializeComponent();
            // Hidden so the title view's own arrow is the only back control.
            NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }

       
        /// <summary>
        /// Handles the back arrow's Tapped event from the XAML.
        /// </summary>
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // At the root of its tab there is nothing to pop: the app goes back to the home tab.
            if (Navigation.NavigationStack.Count == 1)
                MessagingCenter.Send(new Classes.Messages.FilesTabBackPressedMessage(), "FilesTabBackPressedMessage");
            else
                await Navigation.PopAsync();
        }

        

    }
}
