/*
 * Code-behind for the files list page: it hides the built-in back button so that tapping the arrow
 * in the custom title bar pops this page off the navigation stack.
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
            await Navigation.PopAsync();
        }

        

    }
}
