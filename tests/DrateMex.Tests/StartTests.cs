/*
 * The app's start as its host example runs it: the platform stand-in, the app's start code, App,
 * then Splash and Home on screen; and a second start that takes its language from the store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DrateMex;
using DrateMex.Pages.cmnPages;
using DrateMex.Platform;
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

    static List<Page> Start()
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", dataRoot);
      var shown = new List<Page>();
      Headless.Forms.Init(Path.Combine(dataRoot, "platform"));
      Headless.Forms.PageShown += shown.Add;
      AppStartup.Init();
      Headless.Forms.LoadApplication(new App());
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => shown.Any(page => page is HomePage), TimeSpan.FromSeconds(20)));
      return shown;
    }

    static void ClearStore()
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
      CultureInfo.CurrentUICulture = new CultureInfo("en-US");
      Start();
      Assert.Equal("de-DE", zennetraResourcesManager.zennetraCultureInfo.Name);
      Assert.Equal("de-DE", App.Database.GetAppSettings().LastUILanguage);
    }
  }
}
