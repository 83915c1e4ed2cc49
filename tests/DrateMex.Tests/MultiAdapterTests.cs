/*
 * The BLOB transfer page (005 Pages/MultiAdapter/Common)'s error path: its page model runs on its page on the stand-in
 * platform against an adapter whose replies (a wrong CRC, which no simulated device sends) come in as
 * CrossBluetooth.DataReceived. (The BLOB read and the adapter's own pages against the simulation service: ConnectTests.)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.PageModels.MultiAdapter.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Api = PlugCommandApi.PlugCommandApi;
using static DrateMex.Tests.MainLoop;

namespace DrateMex.Tests
{
  public class MultiAdapterTests : IDisposable
  {
    // A multi adapter: every IoT-Core request written to it is kept, and Answer's reply (code, value) for it comes back
    // through CrossBluetooth.DataReceived a moment later, as the Bluetooth read hands it on; with AtOnce, at once on the
    // read's own thread while the write is still going on (the write waits up to 500 ms for it to be handed on).
    public class ScriptedAdapter : DispatchProxy
    {
      public static Func<JObject, (int code, object value)> Answer;
      public static bool AtOnce;
      public static readonly List<JObject> Requests = new List<JObject>();

      protected override object Invoke(MethodInfo method, object[] args)
      {
        var frame = Encoding.Latin1.GetString(((ApiRequest)args[0]).DataToWrite);
        var request = JObject.Parse(frame.Substring(frame.IndexOf('{')));
        lock (Requests)
          Requests.Add(request);
        var (code, value) = Answer(request);
        var reply = new JObject { ["cid"] = request["cid"], ["adr"] = request["adr"], ["code"] = code };
        if (value != null)
          reply["data"] = value as JObject ?? new JObject { ["value"] = JToken.FromObject(value) };
        if (AtOnce)
        {
          var read = new System.Threading.Thread(() => ConnectTests.Feed(reply.ToString(Formatting.None)));
          read.Start();
          read.Join(500);
        }
        else
          System.Threading.Tasks.Task.Delay(20).ContinueWith(_ => ConnectTests.Feed(reply.ToString(Formatting.None)));
        return System.Threading.Tasks.Task.FromResult(true);
      }
    }

    static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "DrateMexMultiAdapterTests-" + Environment.ProcessId);
    readonly NavigationPage navigation;

    public MultiAdapterTests()
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", dataRoot);
      navigation = MainLoop.Load();
      lock (ScriptedAdapter.Requests)
        ScriptedAdapter.Requests.Clear();
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, ScriptedAdapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
    }

    public void Dispose()
    {
      ScriptedAdapter.AtOnce = false;
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, null);
    }

    static List<JObject> Sent(string address)
    {
      lock (ScriptedAdapter.Requests)
        return ScriptedAdapter.Requests.Where(r => ((string)r["adr"]).EndsWith(address)).ToList();
    }

    // The IODD library is opened as IoddParserTests do (test code only) on a folder with a device that has a BLOB.
    static void OpenIoddWithBlob()
    {
      IoddParserTests.Open(Path.Combine(AppContext.BaseDirectory, "Data", "MultiAdapter"));
      ProcessValueParser.VendorIDInDecimal = 4711;
      ProcessValueParser.DeviceIDInDecimal = 1003;
    }

    // The device's side of a BLOB read on index 49/50: idle, then size, segments and CRC in turn, each write answered.
    static void AnswerBlob(params string[] channelReads)
    {
      var reads = new Queue<string>(channelReads);
      ScriptedAdapter.Answer = r =>
      {
        if (((string)r["adr"]).EndsWith("iolwriteacyclic"))
          return (200, null);
        return (int)r["data"]["index"] == 49 ? (200, "0000") : reads.Count > 0 ? (200, reads.Dequeue()) : (500, null);
      };
    }

    static List<string> BlobWrites() => Sent("iolwriteacyclic").Select(r => (string)r["data"]["data"]).ToList();

    [Fact]
    public void BlobReadWithAWrongCrcIsAbortedAndShowsTheError()
    {
      OpenIoddWithBlob();
      AnswerBlob("1000000002", "30AABB", "4000000000");
      var pageModel = Show<BLOBTransferPageModel>(true);

      Run(() => pageModel.ExportButtonCommand.Execute(null));

      Until(() => TopDialog()?.Caption == Text("TxtBlobCRCError"));
      Assert.Equal(new[] { "F1F000", "F0" }, BlobWrites());
      Assert.True(string.IsNullOrEmpty(pageModel.BlobData));
      Assert.True(pageModel.IsExportEnabled);
    }

    // The recorded data page against an adapter whose every reply comes in while the page is still sending its request:
    // each is taken, the recording is held (status), and its one chunk of recorded data is fetched, after which the page
    // asks for the recording's time to decode it (the recording here: 1 s for 60 min, no circular buffer, no port).
    [Fact]
    public void RecordedDataRepliesThatComeInAtOnceAreTakenAndTheChunkIsFetched()
    {
      ScriptedAdapter.AtOnce = true;
      ScriptedAdapter.Answer = r => (string)r["adr"] switch
      {
        "/multi_adapter/record/status/getdata" => (200, "finished"),
        "/multi_adapter/record/recorded_data/size/getdata" => (200, "4"),
        "/multi_adapter/record/recorded_data/chunksize/getdata" => (200, "4"),
        "/multi_adapter/record/recorded_data_info/getdata" => (200, Convert.ToBase64String(new byte[] { 0, 0, 3, 0xE8, 0, 0, 0, 60, 0 })),
        "/multi_adapter/record/recorded_data/getblobdata" => (200, new JObject { ["data"] = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }) }),
        "/multi_adapter/record/time/getdata" => (200, "2024-01-01 10.00.00"),
        _ => (200, "1")
      };
      var pageModel = Show<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>();
      Until(() => (bool)pageModel.GetType().GetField("_newRecordAvailable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pageModel));

      Run(() => pageModel.LoadPlugFileCommand.Execute(null));

      Until(() => Sent("/multi_adapter/record/time/getdata").Any());
      Assert.Single(Sent("/multi_adapter/record/recorded_data/getblobdata"));
    }

    // Clearing the recording on an adapter that refuses the reset: the page does not say the file was cleared.
    [Fact]
    public void RecordedDataClearedOnAnAdapterThatRefusesTheResetShowsTheFailure()
    {
      ScriptedAdapter.Answer = r => (string)r["adr"] switch
      {
        "/multi_adapter/record/status/getdata" => (200, "finished"),
        "/multi_adapter/record/status/reset" => (500, "refused"),
        _ => (200, "1")
      };
      var pageModel = Show<DrateMex.Pages.MultiAdapter.Common.MultiAdapterRecordingDataPageModel>();
      Until(() => (bool)pageModel.GetType().GetField("_newRecordAvailable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pageModel));

      Run(() => pageModel.ClearPlugFileCommand.Execute(null));

      Until(() => TopDialog() != null);
      Assert.Equal(Text("DlgWriteToDeviceFailure"), TopDialog().Caption);
    }
  }
}
