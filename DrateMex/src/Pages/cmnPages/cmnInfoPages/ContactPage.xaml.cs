/*
 * Sets up the contact page and hides the stock back arrow, so the back image in the title bar,
 * whose tap runs CustomBackButtonPressed, is the page's back control.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;
using DrateMex.PageModels;

using DrateMex.PageModels.cmnPageModels.cmnInfoPageModels;

namespace DrateMex.Pages.cmnPages.cmnInfoPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        public ContactPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            // Keeps iOS content clear of the notch and home indicator.
            On<iOS>().SetUseSafeArea(true);
        }

        public async void CustomBackButtonPressed(Object sender,EventArgs e)
        {
            // Removes this page from the navigation stack, returning to the previous screen.
            await Navigation.PopAsync();
        }
    }
}
