/*
 * Code-behind that swaps the navigation bar's default back button for a tappable icon that pops
 * this page off the navigation stack.
 */
using DrateMex.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShowFileDetailsPage : ContentPage
	{
		public ShowFileDetailsPage()
		{
			InitializeComponent();
			// Without this, the built-in back button would appear next to the title-bar icon.
			NavigationPage.SetHasBackButton(this, false);
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
		}
		public async void CustomBackButtonPressed(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}
	}
}
