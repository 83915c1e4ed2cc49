/*
 * Hides the built-in back button, keeps iOS content inside the safe area, and pops the page from
 * navigation when its own back icon is tapped.
 */
namespace DrateMex.Pages.cmnPages
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class StorageDataPage : global::Xamarin.Forms.ContentPage
	{
		public StorageDataPage ()
		{
			InitializeComponent ();
			global::Xamarin.Forms.NavigationPage.SetHasBackButton (this, false);
			global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<global::Xamarin.Forms.PlatformConfiguration.iOS>(), true);
       	}
		/// <summary>
		/// Matches the Tapped event handler signature, so it returns void rather than a Task.
		/// </summary>
		public async void CustomBackButtonPressed (object sender, global::System.EventArgs e)
		{
			await Navigation.PopAsync ();
		}
	}
}
