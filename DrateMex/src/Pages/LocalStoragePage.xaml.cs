/*
 * Shows a page whose default back button is hidden, so going back relies on
 * CustomBackButtonPressed popping it from the navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class LocalStoragePage : ContentPage {
    public LocalStoragePage() {
      InitializeComponent();

      NavigationPage.SetHasBackButton(this, false);

      // Keeps the content clear of the iOS notch and home indicator.
      On<iOS>().SetUseSafeArea(true);
    }

    public async void CustomBackButtonPressed(object sender, EventArgs e) {
      await Navigation.PopAsync();
    }
  }
}
