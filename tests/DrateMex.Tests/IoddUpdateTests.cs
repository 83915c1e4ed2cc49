/*
 * 005's IODD update page and IODD import page against the IODDfinder stand-in (stubs/IoddFinder), started in-process
 * over Data/IoddUpdate (two IODDs of vendor 310, the vendor the catalogue update asks for) or Data/Iodd (vendor 4711
 * only), or a test's copy of one it changes. The IODD library is opened by reflection (IoddParserTests.Open) and pointed at an
 * empty folder first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DrateMex.Classes;
using DrateMex.Classes.IODDDownload;
using DrateMex.Classes.Messages;
using DrateMex.Classes.Sqlite;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Headless = Xamarin.Forms.Platform.Headless;
using static DrateMex.Tests.MainLoop;

namespace DrateMex.Tests
{
  public sealed class IoddUpdateTests : IDisposable
  {
    static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "DrateMexIoddUpdateTests-" + Environment.ProcessId);
    readonly string finderUrl = Constants.IoddFinderUrl;
    readonly NavigationPage navigation;
    readonly IServiceIoddFiles library;
    readonly bool settingsAdded, promptPushed;
    WebApplication finder;
    int archiveRequests;
    readonly ManualResetEventSlim archiveReleased = new ManualResetEventSlim(true);

    public IoddUpdateTests()
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", dataRoot);
      navigation = MainLoop.Load();
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      ClearCatalogue();
      promptPushed = App.isCatalogueDownloadDialoguePushed;
      // The app's start stores its settings; where no start has, one record stands in for them until Dispose.
      settingsAdded = App.Database.GetAppSettings() == null;
      if (settingsAdded)
        App.Database.SetAppSettings(new AppSettings()).Wait();
      IODDCatalogueUpdater.Instance.GetLastUpdatedInfo(true);
      library = IoddParserTests.Open().GetIoddServiceFiles();
      library.SetIoddFolder(Path.Combine(dataRoot, "empty"));
    }

    public void Dispose()
    {
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      archiveReleased.Set();
      finder?.DisposeAsync().AsTask().Wait();
      Constants.IoddFinderUrl = finderUrl;
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, null);
      ClearCatalogue();
      library.SetIoddFolder(Path.Combine(AppContext.BaseDirectory, "Data", "Iodd"));
      IODDCatalogueUpdater.Instance._isDownloadingCancellationRequested = IODDCatalogueUpdater.Instance._isDownloadingInProgress = false;
      App.isCatalogueDownloadDialoguePushed = promptPushed;
      if (settingsAdded)
      {
        using var db = new DatabaseContext((string)typeof(Sqlite).GetProperty("DatabasePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.Database));
        db.AppSettings.RemoveRange(db.AppSettings);
        db.SaveChanges();
      }
    }

    static void ClearCatalogue()
    {
      if (Directory.Exists(App.IODDCataloguePath))
        Directory.Delete(App.IODDCataloguePath, true);
      Run(() => Application.Current.Properties.Remove("IoddSuccessfulDownloadInfo"));
    }

    void StartFinder(string dataFolder)
    {
      finder = IoddFinderTests.Build(Path.Combine(AppContext.BaseDirectory, "Data", dataFolder));
      finder.Use(async (context, next) =>
      {
        if (context.Request.Path == "/api/ioddarchive")
        {
          Interlocked.Increment(ref archiveRequests);
          archiveReleased.Wait(TimeSpan.FromSeconds(10));
        }
        await next();
      });
      finder.StartAsync().Wait();
      Constants.IoddFinderUrl = finder.Urls.First();
    }

    static string[] Catalogue() => Directory.Exists(App.IODDCataloguePath)
      ? Directory.GetFiles(App.IODDCataloguePath, "*.xml", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(App.IODDCataloguePath, f)).OrderBy(f => f).ToArray()
      : new string[0];

    static string Recorded() => Application.Current.Properties.TryGetValue("IoddSuccessfulDownloadInfo", out object json) ? (string)json : "";

    bool UpdateCatalogue(IODDUpdatePageModel pageModel)
    {
      bool done = false;
      MessagingCenter.Subscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage, m => done = true);
      Run(() => pageModel.UpdateIoddCommand.Execute(null));
      bool finished = Headless.Forms.MainLoop.RunUntil(() => done, TimeSpan.FromSeconds(20));
      MessagingCenter.Unsubscribe<IODDDownloadCloseProgressUpdateStatusMessage>(this, Constants.MessagingKeyIODDDownloadCloseProgressUpdateStatusMessage);
      Thread.Sleep(App.BouncePreventionTime);
      Run(() => { });
      return finished;
    }

    [Fact]
    public void CatalogueUpdateUnzipsEachDevicesIoddAndRecordsItAndASecondRunSkipsThem()
    {
      StartFinder("IoddUpdate");
      var pageModel = Show<IODDUpdatePageModel>();

      Assert.True(UpdateCatalogue(pageModel));

      var expected = new[] { Path.Combine("310", "3101", "Vendor310-TS310-20240101-IODD1.1.xml"), Path.Combine("310", "3102", "Vendor310-TS320-20240101-IODD1.0.1.xml") };
      Assert.Equal(expected, Catalogue());
      Assert.Contains("\"DeviceId\":3101", Recorded());
      Assert.Contains("\"DeviceId\":3102", Recorded());
      Assert.Equal(DateTime.Now.ToString("dd-MM-yyyy"), App.Database.GetAppSettings().LastIODDUpdateDate);
      Assert.Equal(2, archiveRequests);

      Assert.True(UpdateCatalogue(pageModel));
      Assert.Equal(2, archiveRequests);
      Assert.Equal(expected, Catalogue());
    }

    // IODDfinder's IODD of a device gets newer than the one the update recorded: the next run fetches it, the one after skips it.
    [Fact]
    public void ANewerIoddOfADeviceIsFetchedOnTheNextRunOnly()
    {
      var folder = Path.Combine(dataRoot, "finder");
      var iodd = Path.Combine(AppContext.BaseDirectory, "Data", "IoddUpdate", "Vendor310-TS310-20240101-IODD1.1.xml");
      Directory.CreateDirectory(folder);
      File.Copy(iodd, Path.Combine(folder, Path.GetFileName(iodd)), true);
      StartFinder(folder);
      var pageModel = Show<IODDUpdatePageModel>();
      Assert.True(UpdateCatalogue(pageModel));

      File.Delete(Path.Combine(folder, Path.GetFileName(iodd)));
      File.WriteAllText(Path.Combine(folder, "Vendor310-TS310-20240601-IODD1.1.xml"), File.ReadAllText(iodd).Replace("2024-01-01", "2024-06-01"));
      Assert.True(UpdateCatalogue(pageModel));
      Assert.True(UpdateCatalogue(pageModel));

      Assert.Equal(2, archiveRequests);
      Assert.Contains(Path.Combine("310", "3101", "Vendor310-TS310-20240601-IODD1.1.xml"), Catalogue());
    }

    [Fact]
    public void CancelStopsTheCatalogueUpdate()
    {
      StartFinder("IoddUpdate");
      archiveReleased.Reset();
      var pageModel = Show<IODDUpdatePageModel>();
      Run(() => pageModel.UpdateIoddCommand.Execute(null));
      Until(() => archiveRequests == 1);

      var action = ((StackLayout)IODDCatalogueUpdater.Instance._progressDialog.FindByName("ActionTextParentContainerStack")).Children[0];
      Run(() => action.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(action));
      Until(() => !IODDCatalogueUpdater.Instance._isDownloadingInProgress && PopupNavigation.Instance.PopupStack.Count == 0);
      archiveReleased.Set();
      Run(() => { });

      Assert.Equal(1, archiveRequests);
      Assert.Empty(Catalogue());
      Assert.Empty(Recorded());
    }

    // The finder goes away after the first IODD: the app asks for a connection, and the end of the download leaves that up.
    [Fact]
    public void AFailedDownloadLeavesItsMessageUp()
    {
      StartFinder("IoddUpdate");
      archiveReleased.Reset();
      var pageModel = Show<IODDUpdatePageModel>();
      Run(() => pageModel.UpdateIoddCommand.Execute(null));
      Until(() => archiveRequests == 1);
      Constants.IoddFinderUrl = "http://127.0.0.1:1";
      archiveReleased.Set();

      Until(() => !IODDCatalogueUpdater.Instance._isDownloadingInProgress && TopDialog()?.Caption == Text("DlgConnectInternet"));
      Run(() => { });
      Assert.Equal(Text("DlgConnectInternet"), TopDialog()?.Caption);
    }

    // From the update page's button, and from the catalogue prompt Home shows while no catalogue was loaded.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AVendorWithNoDevicesEndsInTheDeviceListFailure(bool fromHome)
    {
      StartFinder("Iodd");
      if (fromHome)
      {
        App.isCatalogueDownloadDialoguePushed = false;
        Show<HomePageModel>();
        Until(() => TopDialog()?.Caption == Text("DlgLoadIODDCatalogue"));
        Run(() => TopDialog().PosCommand.Execute(null));
      }
      else
        Run(() => Show<IODDUpdatePageModel>().UpdateIoddCommand.Execute(null));

      Until(() => TopDialog()?.Caption == Text("DlgDeviceListFailed"));
      Assert.Empty(Catalogue());
    }

    [Fact]
    public void OnlineImportByVendorAndDeviceIdStoresThatIoddForTheLibrary()
    {
      StartFinder("Iodd");
      var pageModel = Show<IODDImportPageModel>();
      Run(() => { pageModel.vendorIDValue = "4711"; pageModel.deviceIDValue = "1001"; });
      Run(() => pageModel.ImportIoddOnlineCommand.Execute(null));

      Until(() => TopDialog()?.Caption == Text("DlgIODDDownloaded"));
      Assert.Equal(new[] { Path.Combine("4711", "1001", "TestVendor-TS100-20240101-IODD1.1.xml") }, Catalogue());
      Assert.True(library.IsIoddInstalled("4711", "1001"));
    }

    // The model corrects a typed id and its binding writes that back into the entry, which sends it again: that must settle
    // (it sent on and on in the setter, the app froze; past a few sends the test fails there).
    [Fact]
    public void AnIdTheImportPageCorrectsSettlesInItsEntry()
    {
      var pageModel = Show<IODDImportPageModel>();
      var entry = pageModel.CurrentPage.FindByName<Entry>("ZennetraEntryVendorId");
      int sent = 0;
      MessagingCenter.Subscribe<CustomKeyboardEntryNewTextMessage, Dictionary<string, object>>(this, Constants.MessagingKeyCustomKeyboardText, (m, text) => Assert.True(++sent < 10));
      Run(() => entry.Text = "31.0");
      MessagingCenter.Unsubscribe<CustomKeyboardEntryNewTextMessage, Dictionary<string, object>>(this, Constants.MessagingKeyCustomKeyboardText);

      Assert.Equal("310", entry.Text);
      Assert.Equal("310", pageModel.vendorIDValue);
    }

    [Fact]
    public void FileImportStoresThePickedIoddForTheLibrary()
    {
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, Path.Combine(AppContext.BaseDirectory, "Data", "Iodd", "TestVendor-TS200-20240101-IODD1.0.1.xml"));
      var pageModel = Show<IODDImportPageModel>();
      Run(() => pageModel.ImportIoddFromPhoneCommand.Execute(null));

      Until(() => TopDialog()?.Caption == Text("DlgIoddImportedSuccessfullyFromPhone"));
      Assert.Equal(new[] { Path.Combine("4711", "1002", "TestVendor-TS200-20240101-IODD1.0.1.xml") }, Catalogue());
      Assert.True(library.IsIoddInstalled("4711", "1002"));
    }
  }
}
