/*
 * Tabs, settings, message settings, info and diagnostics as the started app reaches them from Home.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes.Messages;
using DrateMex.Controls.HoverMenu;
using DrateMex.Extensions;
using DrateMex.Models;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.cmnPageModels.cmnInfoPageModels;
using DrateMex.Pages;
using DrateMex.Pages.cmnPages;
using DrateMex.Pages.cmnPages.cmnInfoPages;
using DrateMex.Pages.Common.DiagScreenPages;
using DrateMex.Resources.Themes.cmnThemes;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace DrateMex.Tests
{
  public class SettingsDiagnosticsTests : IDisposable
  {
    NavigationPage navigation;

    void Start()
    {
      CultureInfo.CurrentUICulture = new CultureInfo("en-US");
      StartTests.Start();
      navigation = (NavigationPage)Application.Current.MainPage;
    }

    public SettingsDiagnosticsTests()
    {
      StartTests.ClearStore();
      Start();
    }

    public void Dispose()
    {
      App.EnableDianostics = App.ShowMockApiSettings = false;
      Until(() => { navigation.PopToRootAsync(); return navigation.Navigation.NavigationStack.Count == 1; });
      StartTests.ClearStore();
    }

    static void Until(Func<bool> done) => MainLoop.Until(done, 10);

    object Open(HoverMenuItem.MenuItems item)
    {
      ((HomePageModel)navigation.RootPage.BindingContext).OnMenuItemClickedCommand.Execute(new HoverMenuItem { MenuItemId = item });
      Until(() => navigation.CurrentPage != navigation.RootPage);
      return navigation.CurrentPage.BindingContext;
    }

    [Theory]
    [InlineData(HoverMenuItem.MenuItems.SETTINGS, typeof(SettingsPage))]
    [InlineData(HoverMenuItem.MenuItems.INFO, typeof(InfoPage))]
    [InlineData(HoverMenuItem.MenuItems.STORAGE_DATA, typeof(StorageDataPage))]
    [InlineData(HoverMenuItem.MenuItems.IODD, typeof(IODDUpdatePage))]
    public void HomeMenuEntryOpensItsPage(HoverMenuItem.MenuItems item, Type page)
    {
      Open(item);
      Assert.IsType(page, navigation.CurrentPage);
    }

    [Fact]
    public void FilesTabMessageSwitchesToTheFilesTabAndItsBackToHome()
    {
      var home = navigation.RootPage;
      MessagingCenter.Send(new SwitchToFilesTabMessage(), "SwitchToFilesTab");
      Until(() => navigation.RootPage is FilesPage && navigation.CurrentPage is FilesPage);

      ((FilesPage)navigation.CurrentPage).CustomBackButtonPressed(null, EventArgs.Empty);
      Until(() => navigation.RootPage == home && navigation.CurrentPage == home);
    }

    [Fact]
    public void ThemeChosenInSettingsIsTheThemeOfTheNextStart()
    {
      var settings = (SettingsPageModel)Open(HoverMenuItem.MenuItems.SETTINGS);
      var chosen = 1 - settings.SelectedThemeIndex;
      settings.SelectedThemeIndex = chosen;
      Until(() => App.Database.GetAppSettings().LastUITheme == chosen);

      Start();
      Assert.Equal(chosen, GlobalSettings.CurrentTheme);
      Assert.IsType(chosen == 0 ? typeof(cmnLightTheme) : typeof(cmnDarkTheme), Application.Current.Resources);
    }

    [Fact]
    public void LanguageChosenInSettingsSwitchesTheTexts()
    {
      var settings = (SettingsPageModel)Open(HoverMenuItem.MenuItems.SETTINGS);
      var settingsText = new TranslateExtension { CurrentCulture = "DlgSettings" };
      settings.SelectedLanguageIndex = 0; // de-DE
      Assert.Equal("Einstellungen", settingsText.ProvideValue(null));
      Until(() => App.Database.GetAppSettings().LastUILanguage == "de-DE");

      settings.SelectedLanguageIndex = 1; // en-US
      Assert.Equal("Settings", settingsText.ProvideValue(null));
      Until(() => App.Database.GetAppSettings().LastUILanguage == "en-US");
    }

    [Fact]
    public void MessageSwitchesAreStoredAndReadBackOnTheNextStart()
    {
      ((SettingsPageModel)Open(HoverMenuItem.MenuItems.SETTINGS)).MessageSettingsCommand.Execute(null);
      Until(() => navigation.CurrentPage is MessagePage);
      var page = (MessagePage)navigation.CurrentPage;
      Assert.True(page.FindByName<Switch>("IODDCatalogueSwitch").IsToggled);
      page.FindByName<Switch>("IODDCatalogueSwitch").IsToggled = false;
      page.FindByName<Switch>("NewFirmwareSwitch").IsToggled = false;

      Start();
      var stored = new MessagePageModel();
      Assert.False(stored.IODDCatalogueCurrentValue);
      Assert.False(stored.NewFirmwareCurrentValue);
    }

    [Fact]
    public void LicenceInfoShowsTheLicenceTextOfTheTheme()
    {
      var info = (InfoPageModel)Open(HoverMenuItem.MenuItems.INFO);
      info.SelectedMenuItem = info.MenuItemList[1];
      Until(() => navigation.CurrentPage is LicenseInfoPage);

      var text = (HtmlWebViewSource)navigation.CurrentPage.FindByName<WebView>("webView").Source;
      Until(() => text.Html.Contains("the Android application") && !PopupNavigation.Instance.PopupStack.OfType<zennetraPopupWaitPage>().Any());
    }

    [Fact]
    public void HiddenTapOnTheContactPageOpensTheDiagnostics()
    {
      var info = (InfoPageModel)Open(HoverMenuItem.MenuItems.INFO);
      info.SelectedMenuItem = info.MenuItemList[0];
      Until(() => navigation.CurrentPage is ContactPage);

      ((ContactPageModel)navigation.CurrentPage.BindingContext).EnableDianostics.Execute(null);

      Until(() => navigation.CurrentPage is DiagScreenTabbedPage);
      Assert.True(App.EnableDianostics && App.ShowMockApiSettings);
    }
  }

  // The Requests tab sends its request through PlugCommandApi to the mock; the Console tab shows the reply.
  [Collection("simulator")]
  public class DiagnosticsRequestTests : IDisposable
  {
    readonly DiagScreenTabbedPage diagnostics;

    public DiagnosticsRequestTests()
    {
      diagnostics = (DiagScreenTabbedPage)MainLoop.Load(() => new DiagScreenTabbedPage()).RootPage;
    }

    public void Dispose()
    {
      CrossBluetooth.UseMock = false;
      BaseContentPage.ClearBluetoothEvent();
    }

    [Fact]
    public void ReadRequestReachesTheMockAndItsReplyShowsInTheConsole()
    {
      // Off the main loop, which is not running while the test waits.
      Assert.True(Task.Run(() => PlugCommandMockTests.ProvisionTwoPortMaster()).Wait(TimeSpan.FromSeconds(15)));
      CrossBluetooth.UseMock = true;
      diagnostics.CurrentPage = diagnostics.Children[1];
      var read = ((StackLayout)((ScrollView)diagnostics.Children[1].FindByName("scrollviewer")).Content).Children
        .OfType<StackLayout>().Single(x => x.Children.OfType<Label>().Any(l => l.Text.StartsWith("Fetch data")));
      ((StackLayout)read.Children[1]).Children.OfType<Picker>().Single().SelectedIndex = 1;
      var entries = ((StackLayout)read.Children[2]).Children.OfType<Entry>().ToList();
      entries[0].Text = "24";
      entries[1].Text = "0";

      ((Button)read.Children[3]).SendClicked();

      var console = (StackLayout)((ScrollView)diagnostics.Children[2].FindByName("scrollviewer")).Content;
      MainLoop.Until(() => console.Children.OfType<Label>().Any(l => l.Text.Contains("2A2A2A")), 10);
    }
  }
}
