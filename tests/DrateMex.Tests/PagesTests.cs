using System.Linq;
using DrateMex.Models;
using DrateMex.PageModels.cmnPageModels;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  // 005 Pages and PageModels: the page models as their pages run them on the stand-in platform.
  public class PagesTests
  {
    public PagesTests()
    {
      Headless.Forms.Init();
      new Application();
    }

    [Fact]
    public void ThemePickedOnTheSettingsPageIsSentToTheAppAsItsThemeNumber()
    {
      // The App fills the schemes at start (0 light, 1 dark) and applies what "ChangeTheme" carries.
      GlobalSettings.UIThemeCollection.Clear();
      GlobalSettings.UIThemeCollection.Add(0, "Light");
      GlobalSettings.UIThemeCollection.Add(1, "Dark");
      GlobalSettings.CurrentTheme = 1;
      int? theme = null;
      var receiver = new object();
      MessagingCenter.Subscribe<SettingsPageModel, int>(receiver, "ChangeTheme", (sender, arg) => theme = arg);
      try
      {
        var page = (ContentPage)FreshPageModelResolver.ResolvePageModel<SettingsPageModel>();
        var themePicker = ((StackLayout)page.Content).Children.OfType<Picker>().First();
        Assert.Equal(new[] { "Light", "Dark" }, themePicker.ItemsSource.Cast<string>());
        Assert.Equal(1, themePicker.SelectedIndex);

        themePicker.SelectedIndex = 0;

        Assert.Equal(0, theme);
      }
      finally
      {
        MessagingCenter.Unsubscribe<SettingsPageModel, int>(receiver, "ChangeTheme");
      }
    }
  }
}
