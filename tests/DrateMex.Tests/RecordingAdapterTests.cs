/*
 * Recordings and the inline adapter's screens (005): each page model runs on its page on the stand-in platform.
 * The multi adapter answers as MultiAdapterTests.ScriptedAdapter; the inline plug answers each write with its reply
 * frame (Plug below), as PlugCommandApi reads it. Decoding a recording needs the devices' IODDs (Data/Iodd): the
 * licence gate is opened by IoddParserTests.Open, in test code only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.BTPlug.StorageParser;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.PageModels;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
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
    // An inline plug: every command written to it is kept, and Answer's reply frame comes back as the write's answer.
    public class Plug : DispatchProxy
    {
      public static Func<JObject, byte[]> Answer;
      public static readonly List<JObject> Requests = new List<JObject>();

      protected override object Invoke(MethodInfo method, object[] args)
      {
        var frame = Encoding.Latin1.GetString(((ApiRequest)args[0]).DataToWrite);
        var request = JObject.Parse(frame.Substring(frame.IndexOf('{')));
        lock (Requests)
          Requests.Add(request);
        return Task.FromResult(new ApiResponse<byte[]> { IsSuccess = true, Data = Answer(request) });
      }

      public static byte[] Value(string value) => Encoding.Latin1.GetBytes("{\"code\":200,\"data\":{\"value\":\"" + value + "\"}}");

      public static List<JObject> Sent(string address)
      {
        lock (Requests)
          return Requests.Where(r => ((string)r["adr"]).EndsWith(address)).ToList();
      }
    }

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
      lock (Plug.Requests)
        Plug.Requests.Clear();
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
    static void LoadAndStore(Command load)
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

    [Fact]
    public void InlinePlugRecordingIsReadSectorBySectorAndDecompressedToCsv()
    {
      // Stored-data info: data available, 17 bytes in 1 sector, then the recording info (1000 ms, 60 min; TS-100 on port 1).
      // The sector: number 0, 17 bytes, their CRC-16/XMODEM. The bytes: the start time stamp 2026-01-02 03:04:05 for all
      // ports, then one process data object of port 1 (PDin valid; PDout 07, PDin 00FA3201: temperature 25, level 50, on).
      var sector = Convert.FromHexString("0000001102003CEA07010203040500050700FA3201CF04");
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Plug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      Plug.Answer = r => ((string)r["adr"]) switch
      {
        var a when a.EndsWith("start_stop_recording/getdata") => Plug.Value("06"),
        var a when a.EndsWith("get_stored_data_info/getdata") => Plug.Value("05000000110001000003E80000003C00000003E9126701"),
        var a when a.EndsWith("get_stored_data") => sector,
        _ => Plug.Value(""),
      };
      var pageModel = Show<RecordingDataPageModel>();

      LoadAndStore(pageModel.LoadPlugFileCommand);

      Assert.Equal(0, (int)Plug.Sent("get_stored_data").Single()["data"]["newvalue"]);
      Assert.Contains("02/01/2026 03:04:05.000;25;50;1;7;1;0;;;1", Csv("1"));
    }

    [Fact]
    public void RecordingSettingsStartTheRecordingWithTheChosenRateTimeAndFullMemoryOption()
    {
      ProcessValueParser.VendorIDInDecimal = 4711;
      ProcessValueParser.DeviceIDInDecimal = 1001;
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Plug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      Plug.Answer = r => ((string)r["adr"]) switch
      {
        var a when a.EndsWith("start_stop_recording/getdata") => Plug.Value("06"),
        var a when a.EndsWith("recording_parameter/getdata") => Plug.Value("000003E80000003C01"),
        var a when a.EndsWith("status/getdata") => Plug.Value("2"),
        _ => Plug.Value(""),
      };
      var pageModel = Show<RecordingSettingsPageModel>();
      // The plug's settings are shown first: 1 s, 1 h, stop when full.
      Until(() => pageModel.IsStartRecordingEnabled && pageModel.SampleRateValue == "1" && pageModel.FullMemoryOptionsList.Last().IsSelected);

      Run(() =>
      {
        pageModel.ChoosenRateIndex = 1;
        pageModel.SampleRateValue = "2";
        pageModel.ChoosenTimeIndex = 0;
        pageModel.SampleTimeValue = "90";
        pageModel.SelectItem.Execute(pageModel.FullMemoryOptionsList.First());
        pageModel.StartPlugRecordingCommand.Execute(null);
      });

      Until(() => Plug.Sent("recording_parameter/setdata").Any());
      // Start, rate 2 s in ms, time 90 min, overwrite when full, then the plug's clock.
      Assert.StartsWith("01000007D00000005A00", (string)Plug.Sent("recording_parameter/setdata").Single()["data"]["newvalue"]);
    }

    [Fact]
    public void InlineAdapterInfoIsFilledFromTheRepliesAndARenameSendsTheNewName()
    {
      var values = new Dictionary<string, string>
      {
        ["plugname/getdata"] = "Plug 1", ["swrevision/getdata"] = "V1.0.7", ["vendor/getdata"] = "Vendor", ["vendortext/getdata"] = "www",
        ["productname/getdata"] = "E30446", ["producttext/getdata"] = "Inline", ["hwrevision/getdata"] = "AC", ["serialnumber/getdata"] = "000042",
      };
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Plug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      Plug.Answer = r => Plug.Value(values.FirstOrDefault(v => ((string)r["adr"]).EndsWith(v.Key)).Value ?? "");

      var pageModel = Show<AdapterInfoPageModel>();
      Until(() => pageModel.SerialNumber == "000042" && pageModel.NewPlugName == "Plug 1");
      Assert.Equal(("V1.0.7", "Vendor", "www", "E30446", "Inline", "AC"),
        (pageModel.PlugFirmwareVersion, pageModel.Vendor, pageModel.VendorText, pageModel.ProductName, pageModel.ProductText, pageModel.Revision));

      Run(() => pageModel.NewPlugName = "Plug 2");
      Run(() => navigation.PopAsync());
      Until(() => Plug.Sent("plugname/setdata").Any());
      Assert.Equal("Plug 2", (string)Plug.Sent("plugname/setdata").Single()["data"]["newvalue"]);
    }

    [Fact]
    public void InlineDeviceInfoReadsTheIdentificationIndexByIndex()
    {
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Plug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      Plug.Answer = r => ((string)r["adr"]).EndsWith("iolreadacyclic") ? Plug.Value("I" + r["data"]["index"]) : Plug.Value("2");
      var pageModel = Show<InlineDeviceInfoPageModel>();

      Until(() => pageModel.DeviceInfoList.Count == 11);
      var shown = pageModel.DeviceInfoList.ToDictionary(i => i.Title, i => i.SubTitle);
      Assert.Equal(("I16", "I21", "I26"), (shown[Text("DlgManufacturername")], shown[Text("DlgSerialNumber")], shown[Text("DlgLocationTag")]));
    }

  }
}
