/*
 * The multi adapter's recording (005): its page model runs on its page on the stand-in platform, the multi adapter
 * answers as MultiAdapterTests.ScriptedAdapter. Decoding a recording needs the devices' IODDs (Data/Iodd): the
 * licence gate is opened by IoddParserTests.Open, in test code only. (The inline plug's recording, stored data and
 * adapter info: ConnectTests, against the inline plug stand-in.)
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Pages.MultiAdapter.Common;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Api = PlugCommandApi.PlugCommandApi;
using static DrateMex.Tests.MainLoop;
using ScriptedAdapter = DrateMex.Tests.MultiAdapterTests.ScriptedAdapter;

namespace DrateMex.Tests
{
  public class RecordingAdapterTests : IDisposable
  {
    static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "DrateMexRecordingTests-" + Environment.ProcessId);
    readonly string previousDataRoot = Environment.GetEnvironmentVariable("DRATEMEX_DATA");
    readonly NavigationPage navigation;

    public RecordingAdapterTests()
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", dataRoot);
      navigation = MainLoop.Load();
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      if (Directory.Exists(App.DirectoryService.RecordedDataPath()))
        Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
      lock (ScriptedAdapter.Requests)
        ScriptedAdapter.Requests.Clear();
      IoddParserTests.Open();
    }

    public void Dispose()
    {
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
      ProcessValueParser.VendorIDInDecimal = 0;
      ProcessValueParser.DeviceIDInDecimal = 0;
      Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", previousDataRoot);
    }

    static string[] Csv(string port) =>
      File.ReadAllLines(Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "*_port_" + port + ".csv").Single()).Select(l => l.TrimEnd('\r')).ToArray();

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

    [Fact]
    public void MultiAdapterRecordingDecodesToOneCsvPerPort()
    {
      // recorded_data_info: rate 1000 ms, 60 min, no circular buffer; TS-100 on port 1, TS-200 (4711/1002: PDin 16 bit) on port 2.
      var info = Convert.ToBase64String(new byte[] { 0, 0, 3, 0xE8, 0, 0, 0, 60, 0, 0, 0, 3, 0xE9, 0x12, 0x67, 1, 0, 0, 3, 0xEA, 0x12, 0x67, 2 });
      // The bytes: the start time stamp for all ports, then one process data object with port 1 and port 2 (PDin 012C).
      var recorded = new byte[] { 0x02, 0x00, 0x3C, 0xEA, 0x07, 1, 2, 3, 4, 5, 0x00, 0x05, 0x07, 0x00, 0xFA, 0x32, 0x01, 0x09, 0x01, 0x2C };
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, ScriptedAdapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
      ScriptedAdapter.Answer = r => ((string)r["adr"]) switch
      {
        var a when a.EndsWith("record/status/getdata") => (200, "finished"),
        var a when a.EndsWith("recorded_data/size/getdata") => (200, recorded.Length),
        var a when a.EndsWith("recorded_data/chunksize/getdata") => (200, 16),
        var a when a.EndsWith("recorded_data_info/getdata") => (200, info),
        var a when a.EndsWith("getblobdata") => (200, new JObject
        {
          ["data"] = Convert.ToBase64String(recorded.Skip((int)r["data"]["data"]["pos"]).Take((int)r["data"]["data"]["length"]).ToArray()),
        }),
        var a when a.EndsWith("record/time/getdata") => (200, "2026.01.02 03.04.05"), // as record/time/setdata has it
        var a when a.EndsWith("applicationtag/getdata") => (200, "Line 3"),
        var a when a.EndsWith("serial/getdata") => (200, "S-" + a[a.IndexOf('[') + 1]),
        var a when a.EndsWith("iolreadacyclic") => (200, "4142"),
        _ => (200, ""),
      };
      var pageModel = Show<MultiAdapterRecordingDataPageModel>();
      Until(() => ScriptedAdapter.Requests.Count == 1);

      LoadAndStore(pageModel.LoadPlugFileCommand);

      var port1 = Csv("1");
      Assert.Contains("SerialNumber;S-1", port1);
      Assert.Contains("Start time;" + new DateTime(2026, 1, 2, 3, 4, 5), port1);
      Assert.Contains("02/01/2026 03:04:05.000;25;50;1;7;1;0;;;1", port1);
      Assert.Equal(new[] { "DeviceId;1002", "02/01/2026 03:04:05.000;300;1;;;1" }, Csv("2").Where(l => l.StartsWith("DeviceId") || l.EndsWith(";300;1;;;1")));
    }
  }
}
