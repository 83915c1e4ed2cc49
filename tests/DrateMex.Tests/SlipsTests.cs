/*
 * Plain slips mended in place: each test fails with the slip back in.
 */
using System;
using System.Linq;
using System.Reflection;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Platform;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Xunit;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;
using Adapter = DrateMex.Tests.MultiAdapterTests.ScriptedAdapter;

namespace DrateMex.Tests
{
  public class SlipsTests : IDisposable
  {
    readonly int? port;

    public SlipsTests()
    {
      // App's statics (read by the process-value subscription) take their folders from here on first use.
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DrateMexSlipsTests-" + Environment.ProcessId));
      Headless.Forms.Init();
      AppStartup.Init();
      port = App.SelectedPortNumber;
      Adapter.Answer = r => (200, null);
      lock (Adapter.Requests)
        Adapter.Requests.Clear();
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Adapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
    }

    public void Dispose()
    {
      ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
      ProcessValueParser.DeviceIDInDecimal = 0;
      App.SelectedPortNumber = port;
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
    }

    // The cockpits of MVQ (595) and TCC (1129) read input data only; DTI (967) reads its output data too.
    [Theory]
    [InlineData(595, false)]
    [InlineData(1129, false)]
    [InlineData(967, true)]
    public void ProcessDataSubscriptionWatchesOutputDataOnlyForCockpitsThatReadIt(int deviceId, bool pdout)
    {
      ProcessValueParser.DeviceIDInDecimal = deviceId;
      App.SelectedPortNumber = 2;

      ProcessValueSingleton.Instance.SubscribeToIoTEvents();

      Assert.True(Headless.Forms.MainLoop.RunUntil(() => { lock (Adapter.Requests) return Adapter.Requests.Any(r => ((string)r["adr"]).EndsWith("iolinklbevent/datachanged/subscribe")); }, TimeSpan.FromSeconds(10)));
      lock (Adapter.Requests)
      {
        var paths = Adapter.Requests.First(r => ((string)r["adr"]).EndsWith("iolinklbevent/datachanged/subscribe"))["data"]["paths"].Select(p => (string)p).ToList();
        Assert.Contains("/iolinkmaster/port[2]/iolinkdevice/pdin", paths);
        Assert.Equal(pdout, paths.Contains("/iolinkmaster/port[2]/iolinkdevice/pdout"));
      }
    }

    // TS100 (4711/1001) has one 8-bit output value: the adapter's process data event with its output data is raised as
    // every device's.
    [Fact]
    public void OutputDataOfADeviceWithOneOutputValueIsRaised()
    {
      IoddParserTests.Open();
      ProcessValueParser.VendorIDInDecimal = 4711;
      ProcessValueParser.DeviceIDInDecimal = 1001;
      App.SelectedPortNumber = 2;
      // The UI language the app's start sets (App.SetUILanguage), by which the values are decoded; the resource class is internal.
      CockpitTests.Strings.SetValue(null, new System.Globalization.CultureInfo("en"));
      ProcessValueEventArgs raised = null;
      EventHandler onChange = (s, e) => raised = ((ProcessValueEventArgs)e).PDOutList != null ? (ProcessValueEventArgs)e : raised;
      // Pages of earlier tests may still take the values; the first that throws on output data alone would stop the rest.
      var handlers = typeof(ProcessValueSingleton).GetField("OnProcessValueChange", BindingFlags.NonPublic | BindingFlags.Instance);
      var earlier = handlers.GetValue(ProcessValueSingleton.Instance);
      handlers.SetValue(ProcessValueSingleton.Instance, null);
      ProcessValueSingleton.Instance.OnProcessValueChange += onChange;
      try
      {
        ProcessValueSingleton.Instance.SubscribeToIoTEvents();
        ConnectTests.Feed("{\"code\":80,\"cid\":1,\"adr\":\"/pdval1\",\"data\":{\"payload\":{\"/iolinkmaster/port[2]/iolinkdevice/pdout\":{\"code\":200,\"data\":\"05\"}}}}");

        Assert.True(Headless.Forms.MainLoop.RunUntil(() => raised != null, TimeSpan.FromSeconds(10)));
        Assert.Single(raised.PDOutList);
      }
      finally
      {
        handlers.SetValue(ProcessValueSingleton.Instance, earlier);
        CockpitTests.Strings.SetValue(null, null);
        ProcessValueParser.VendorIDInDecimal = 0;
      }
    }
  }

  [Collection("simulator")]
  public class SlipsMockTests
  {
    public SlipsMockTests() => Plugin.CrossLogger.CrossLogger.Current.Init(null, "unittest");

    // A device's refusal of an ISDU read reaches the app as an IO-Link error, not as a 200 with no value.
    [Fact]
    public async System.Threading.Tasks.Task RefusedReadThroughTheMockComesBackAsAnError()
    {
      await PlugCommandMockTests.ProvisionTwoPortMaster();
      CrossBluetooth.UseMock = true;
      try
      {
        var reply = await PlugCommandMockTests.Send(new IoTCoreRequest().CreateIoLinkReadCommand(1, 99, 0));

        Assert.NotEqual(200, reply.ResponseCode);
      }
      finally
      {
        CrossBluetooth.UseMock = false;
      }
    }
  }
}
