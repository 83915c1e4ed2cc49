/*
 * Code-behind for a XAML page that hides the navigation bar's back button, keeps content inside
 * the iOS safe area, and closes itself through its own back handler.
 */
using DrateMex.PageModels.cmnPageModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioOptionSelectorPage : ContentPage
    {
        public RadioOptionSelectorPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }



        /// <summary>
        /// Async void fits the EventHandler signature; PopAsync removes this page from the
        /// navigation stack.
        /// </summary>
        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
