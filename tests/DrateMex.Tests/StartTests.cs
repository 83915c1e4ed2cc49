/*
 * The app's start as its host example runs it: the platform stand-in, the app's start code, App,
 * then Splash and Home on screen; and a second start that takes its language from the store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DrateMex;
using DrateMex.Pages.cmnPages;
using DrateMex.Platform;
using DrateMex.Resources.Themes.cmnThemes;
using FreshMvvm;
using Microsoft.Data.Sqlite;
using UIComponent.Shared;
using Xamarin.Forms;
using Xunit;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  public class StartTests
  {
    // App keeps its database and folders in statics, so one data root serves every start of this run.
    static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "DrateMexStartTests-" + Environment.ProcessId);

    // The pages shown, in order, from the start on (the list grows while the app runs); root: a class's own data root.
    internal static List<Page> Start(string root = null)
    {
      root = root ?? dataRoot;
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", root);
      var shown = new List<Page>();
      Headless.Forms.Init(Path.Combine(root, "platform"));
      Headless.Forms.PageShown += shown.Add;
      AppStartup.Init();
      Headless.Forms.LoadApplication(new App());
      MainLoop.Until(() => shown.Any(page => page is HomePage));
      return shown;
    }

    internal static void ClearStore()
    {
      SqliteConnection.ClearAllPools();
      if (Directory.Exists(dataRoot))
        Directory.Delete(dataRoot, true);
      // App keeps the store of the first class that used it (its statics): that store goes too.
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", dataRoot);
      Headless.Forms.Init(Path.Combine(dataRoot, "platform"));
      AppStartup.Init();
      var store = (string)typeof(DrateMex.Classes.Sqlite.Sqlite).GetProperty("DatabasePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.Database);
      SqliteConnection.ClearAllPools();
      foreach (var file in new[] { store, store + "-wal", store + "-shm" })
        File.Delete(file);
    }

    [Fact]
    public void StartShowsSplashThenHome()
    {
      ClearStore();
      var shown = Start();
      Assert.IsType<SplashPage>(shown.First());
      Assert.Equal("DrateMex", shown.OfType<HomePage>().Single().Title);
    }

    [Fact]
    public void SecondStartTakesTheLanguageTheFirstStored()
    {
      ClearStore();
      CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
      Start();
      // The first start stored the device's language and set the UI thread to en-US.
      MainLoop.Until(() => App.Database.GetAppSettings()?.LastUILanguage == "de-DE");
      CultureInfo.CurrentUICulture = new CultureInfo("en-US");
      Start();
      Assert.Equal("de-DE", zennetraResourcesManager.zennetraCultureInfo.Name);
      Assert.Equal("de-DE", App.Database.GetAppSettings().LastUILanguage);
    }
  }

  // The main loop as the tests drive it (it runs only while a test waits in Run or Until), and a bare application
  // with the app's themes and a NavigationPage for tests that show the pages they test without the app's start.
  internal static class MainLoop
  {
    internal static NavigationPage Load(Func<Page> root = null)
    {
      Headless.Forms.Init();
      AppStartup.Init();
      var app = new Application();
      app.Resources.MergedDictionaries.Add(new cmnBaseTheme());
      app.Resources.MergedDictionaries.Add(new cmnLightTheme());
      var navigation = new NavigationPage(root?.Invoke() ?? new ContentPage());
      app.MainPage = navigation;
      Headless.Forms.LoadApplication(app);
      return navigation;
    }

    // The action is called in the main loop's context, as the platform calls the app: an async void it starts resumes on the
    // loop, and xunit does not wait after the test for a resume that no one runs any more (the run hung there).
    internal static void Run(Action action)
    {
      var test = SynchronizationContext.Current;
      SynchronizationContext.SetSynchronizationContext(Headless.Forms.MainLoop.Context);
      try
      {
        action();
      }
      finally
      {
        SynchronizationContext.SetSynchronizationContext(test);
      }
      Headless.Forms.MainLoop.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
    }

    internal static void Until(Func<bool> done, int seconds = 20) => Assert.True(Headless.Forms.MainLoop.RunUntil(done, TimeSpan.FromSeconds(seconds)));

    // A text of the app's resources (pvrResource, internal) in the current UI language.
    internal static string Text(string key) =>
      new System.Resources.ResourceManager("DrateMex.Resources.Localization.cmnLocalization.pvrResource", typeof(App).Assembly).GetString(key);

    internal static DrateMex.Pages.zennetraDialogObject TopDialog() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault()?.BindingContext as DrateMex.Pages.zennetraDialogObject;

    // The IODD of vendor 310's device where the app's IODD import leaves it (IODDCatalogue/310/<device>/): the device's test
    // IODD of Data/Poc, else the identity-only one of Data/IoddUpdate under the device's id.
    internal static void Catalogue(string deviceId)
    {
      var data = Path.Combine(AppContext.BaseDirectory, "Data");
      var iodd = Directory.GetFiles(Path.Combine(data, "Poc"), $"*{deviceId}-*.xml").SingleOrDefault();
      var text = iodd != null ? File.ReadAllText(iodd) : File.ReadAllText(Path.Combine(data, "IoddUpdate", "Vendor310-TS310-20240101-IODD1.1.xml")).Replace("3101", deviceId);
      File.WriteAllText(Path.Combine(DrateMex.Classes.Util.GetIODDFolderPath("310", deviceId, true), Path.GetFileName(iodd ?? $"Vendor310-{deviceId}-IODD1.1.xml")), text);
    }

    // The master overview as the app opens it on the connected master; the given port's tile is tapped (on the main loop,
    // where the tap's awaits resume).
    internal static void TapPort(int port)
    {
      var overview = Show<DrateMex.PageModels.MasterOverviewPageModel>();
      Until(() => overview.BindingModel.PortList?.Count >= port);
      Run(() => Headless.Forms.MainLoop.Post(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[port - 1])));
    }

    // Resolves the page model with its page and pushes the page onto the application's NavigationPage.
    internal static T Show<T>(object data = null) where T : FreshBasePageModel
    {
      var page = FreshPageModelResolver.ResolvePageModel<T>(data);
      Run(() => ((NavigationPage)Application.Current.MainPage).PushAsync(page));
      return (T)page.BindingContext;
    }
  }
}
