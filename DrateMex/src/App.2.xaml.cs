/*
 * Loads the app's XAML-compiled components, then sets the main page to a navigation stack whose
 * root is the quick-look page.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex
{
    using global::System;

    using Xamarin.Essentials;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App
    {
        public App()
        {
            InitializeComponent();
            SetMainPage();
        }

        private void SetMainPage()
        {
            this.MainPage =
                new NavigationPage(new Pages.QuickLookPage());
        }
    }
}
