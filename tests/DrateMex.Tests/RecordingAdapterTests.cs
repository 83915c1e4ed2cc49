/*
 * The multi adapter's recording (005) from the app's start in mock mode (ConnectTests' route), recorded by the simulation
 * service's adapter: the recording settings page starts and stops it, the recorded data page fetches it into one CSV per
 * port, zipped and listed under Storage → Recordings. Decoding needs the devices' IODDs: the app fetches those it lacks
 * from the IODDfinder stand-in (over Data/Poc); a firmware update waits while the adapter records. (The inline plug's
 * recording: ConnectTests, against the inline plug stand-in.)
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DrateMex.Pages.MultiAdapter.Common;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Headless = Xamarin.Forms.Platform.Headless;
using static DrateMex.Tests.MainLoop;
using Menu = DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class RecordingAdapterTests : IDisposable
  {
    readonly ConnectTests connect = new ConnectTests();
    readonly NavigationPage navigation = (NavigationPage)Application.Current.MainPage;

    public void Dispose() => connect.Dispose();

    // Runs the action on the main loop, as the platform runs a tap: async handlers resume there.
    static void Run(Action action) => MainLoop.Run(() => Headless.Forms.MainLoop.Post(action));

    // Loads the recording as a tap does (on the main loop) and waits until it is stored: the CSVs zipped under RecordedData.
    // Then the app offers to share the zip, alone on the popup stack once the progress popup is closed; the test declines.
    internal static void LoadAndStore(Command load)
    {
      Run(() => Device.BeginInvokeOnMainThread(() => load.Execute(null)));
      Until(() => Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "*.zip").Any());
      Pages.zennetraDialogObject ShareOffer() => (PopupNavigation.Instance.PopupStack is var s && s.Count == 1 ? s[0] : null)?.BindingContext as Pages.zennetraDialogObject;
      Until(() => ShareOffer()?.Caption == Text("DlgRecordedDataShareCaption"));
      Run(() => ShareOffer().NegCommand.Execute(null));
    }

    // The process data rows of a port's CSV: the first value of each (the device's upper word).
    static int[] Values(string port) =>
      File.ReadAllLines(Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "*_port_" + port + ".csv").Single())
        .Select(line => Regex.Match(line, @"^\d\d/\d\d/\d{4} [\d:.]+;(-?\d+);")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

    // The adapter's recording (ConnectTests' route: port 1 the adapter's own device), whose first settings (every 1 s for
    // 1 h) are changed to 1 min on ports 2 and 3 (310/595, 310/1129).
    [Fact]
    public void MultiAdapterRecordsTwoPortsAndItsRecordingIsStoredAndListedUnderRecordings()
    {
      if (Directory.Exists(App.DirectoryService.RecordedDataPath()))
        Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
      var settings = connect.OpenAdapterPage<MultiAdapterRecordingSettingsPageModel>(Menu.RecordingSettings);
      Until(() => settings.IsStartRecordingEnabled && (settings.SampleRateValue, settings.SelectedSampleRate, settings.SampleTimeValue, settings.SelectedTimeRate) == ("1", "Second", "1", "Hour"));
      Assert.False(settings.Ports[0].IsPortConnected);

      Run(() => (settings.Ports[1].IsSelected, settings.Ports[2].IsSelected, settings.SelectedTimeRate) = (true, true, "Minute"));
      Run(() => settings.StartPlugRecordingCommand.Execute(null));
      Until(() => !settings.IsStartRecordingEnabled);
      // Running: the page polls the adapter's remaining time. Over 6 s of it: more than half a period of the simulation's sine.
      var running = System.Diagnostics.Stopwatch.StartNew();
      Until(() => TimeSpan.TryParse(settings.RemainingTime, out var left) && left > TimeSpan.Zero && left <= TimeSpan.FromMinutes(1) && running.Elapsed > TimeSpan.FromSeconds(6));
      Run(() => settings.StopPlugRecordingCommand.Execute(null));
      Run(() => TopDialog().PosCommand.Execute(null));
      Until(() => settings.IsStartRecordingEnabled);

      Run(() => AppUiTests.Tap(settings.HamburgerSlideMenu, Menu.RecordingData));
      Until(() => navigation.CurrentPage is MultiAdapterRecordingDataPage);
      var data = (MultiAdapterRecordingDataPageModel)navigation.CurrentPage.BindingContext;
      // The page has read the adapter's status: a recording is held.
      Until(() => (bool)typeof(MultiAdapterRecordingDataPageModel).GetField("_newRecordAvailable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data));
      var finder = IoddFinderTests.Build(Path.Combine(AppContext.BaseDirectory, "Data", "Poc"));
      finder.StartAsync().Wait();
      var finderUrl = Classes.Constants.IoddFinderUrl;
      Classes.Constants.IoddFinderUrl = finder.Urls.First();
      try
      {
        LoadAndStore(data.LoadPlugFileCommand);
        // Loaded a second time, the recording is stored again as it is, not after the first load's data.
        var first = Values("2");
        Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
        LoadAndStore(data.LoadPlugFileCommand);
        Assert.Equal(first, Values("2"));
      }
      finally
      {
        Classes.Constants.IoddFinderUrl = finderUrl;
        finder.DisposeAsync().AsTask().Wait();
      }

      // Recorded with the adapter's circular buffer off, as it left the factory: it stops when full.
      Assert.Contains("Stop when full;yes", File.ReadAllLines(Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "*_port_2.csv").Single()));
      // Each port's values at 1 s: the master's sine (16000 ± 15000, 10 s), the same on both ports; half a period apart they sum to 32000.
      var port2 = Values("2");
      Assert.InRange(port2.Length, 6, 60);
      Assert.Equal(port2, Values("3"));
      Assert.All(port2.Zip(port2.Skip(5)), pair => Assert.InRange(pair.First + pair.Second, 31999, 32001));
      Assert.StartsWith("E30484_BTMulti_", connect.RecordingIsListedUnderRecordings());
    }

    // While the adapter records, the update page asks to stop the recording first.
    [Fact]
    public void FirmwareUpdateWaitsWhileTheAdapterRecords()
    {
      var settings = connect.OpenAdapterPage<MultiAdapterRecordingSettingsPageModel>(Menu.RecordingSettings);
      Until(() => settings.IsStartRecordingEnabled);
      Run(() => settings.Ports[1].IsSelected = true);
      Run(() => settings.StartPlugRecordingCommand.Execute(null));
      Until(() => !settings.IsStartRecordingEnabled);
      Run(() => AppUiTests.Tap(settings.HamburgerSlideMenu, Menu.UpdateAdapter));
      Until(() => navigation.CurrentPage.BindingContext is PageModels.MultiAdapter.Common.MultiAdapterUpdatePageModel);
      var update = (PageModels.MultiAdapter.Common.MultiAdapterUpdatePageModel)navigation.CurrentPage.BindingContext;
      connect.UpdateFirmware(update, "recording", new byte[4096], "DlgFirmwareUpdateStopRecordingMsg");
    }
  }
}
