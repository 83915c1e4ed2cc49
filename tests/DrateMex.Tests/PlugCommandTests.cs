using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using MockApiClientLib;
using IoLinkSimulator.Models.ClientMasterConfig;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Enums;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.IoTCommandServices.Models;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using PlugCommandApi.Queuing;
using Xunit;
using Api = PlugCommandApi.PlugCommandApi;

namespace DrateMex.Tests
{
  // 007/008: an IoT-Core request through the mock backend, answered by the simulation service.
  [Collection("simulator")]
  public class PlugCommandMockTests
  {
    // As at the app's start: the services log their errors.
    public PlugCommandMockTests() => Plugin.CrossLogger.CrossLogger.Current.Init(null, "unittest");

    internal static async Task ProvisionTwoPortMaster(uint eventsTimerInterval = 0)
    {
      var client = MockApiClient.Instance;
      var before = client.MasterId;
      var configuration = MasterConfiguration.GetDefaultConfiguration(2).Item1;
      configuration.DeviceProvisioningConfigurations[1].EventsTimerInterval = eventsTimerInterval;
      // A connection a test before has begun to stop drops the request (and clears the id when closed): asked again each 2 s.
      for (var i = 0; i < 500 && (client.MasterId == before || !Guid.TryParse(client.MasterId, out _)); i++)
      {
        if (i % 100 == 0)
          client.ProvisionMaster(configuration);
        await Task.Delay(20);
      }
    }

    internal static async Task<IoTCommandResponseEventArgs> Send(IoTCoreRequest request)
    {
      request.CommandId = Util.GetCommandId();
      var replied = new TaskCompletionSource<IoTCommandResponseEventArgs>();
      EventHandler<IoTCommandResponseEventArgs> handler = (s, e) => { if (e.CommandId == request.CommandId) replied.TrySetResult(e); };
      QueueProcessor.Instance.CommandResponseReceived += handler;
      try
      {
        request.SendCommand();
        return await replied.Task.WaitAsync(TimeSpan.FromSeconds(10));
      }
      finally
      {
        QueueProcessor.Instance.CommandResponseReceived -= handler;
      }
    }

    [Fact]
    public async Task IoTCoreReadThroughTheMockComesBackWithItsCid()
    {
      await ProvisionTwoPortMaster();
      CrossBluetooth.UseMock = true;
      try
      {
        var request = new IoTCoreRequest().CreateIoLinkReadCommand(2, 24, 0);
        var reply = await Send(request);

        Assert.Same(request, reply.Command);
        Assert.Equal(200, reply.ResponseCode);
        Assert.Equal("2A2A2A", ((JObject)reply.Content).Value<string>("value"));
      }
      finally
      {
        CrossBluetooth.UseMock = false;
      }
    }

    [Fact]
    public async Task IoTCoreWriteThroughTheMockIsReadBack()
    {
      await ProvisionTwoPortMaster();
      CrossBluetooth.UseMock = true;
      try
      {
        var written = await Send(new IoTCoreRequest().CreateIoLinkWriteCommand(1, 24, 0, "41424344"));
        var read = await Send(new IoTCoreRequest().CreateIoLinkReadCommand(1, 24, 0));

        Assert.Equal(200, written.ResponseCode);
        Assert.Equal("41424344", ((JObject)read.Content).Value<string>("value"));
      }
      finally
      {
        CrossBluetooth.UseMock = false;
      }
    }

    [Fact]
    public async Task MasterDetailChainThroughTheMockFindsTheProvisionedDevices()
    {
      await ProvisionTwoPortMaster();
      CrossBluetooth.UseMock = true;
      try
      {
        var result = new TaskCompletionSource<MasterDetailResult>();
        Assert.True(IoTMasterService.Instance.GetIoLinkMasterDetail(r => result.TrySetResult(r)));
        var master = (await result.Task.WaitAsync(TimeSpan.FromSeconds(20))).MasterDetail;

        Assert.Equal(new[] { 1, 2 }, master.ConnectedDevices.Where(d => d.IsDeviceConnectedToPort).Select(d => d.PortNo));
        Assert.Equal(("310", "595"), (master.ConnectedDevices[1].VendorId, master.ConnectedDevices[1].DeviceId));
      }
      finally
      {
        CrossBluetooth.UseMock = false;
      }
    }

    [Fact]
    public async Task IoLinkEventOfASubscribedPortReachesTheDeviceService()
    {
      await ProvisionTwoPortMaster(100);
      CrossBluetooth.UseMock = true;
      try
      {
        var ioLinkEvent = new TaskCompletionSource<IoLinkDeviceEvent>();
        IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent(2, r => { if (r.IoLinkDeviceEvent != null) ioLinkEvent.TrySetResult(r.IoLinkDeviceEvent); });
        var received = await ioLinkEvent.Task.WaitAsync(TimeSpan.FromSeconds(10));
        IoTIoLinkDeviceService.Instance.UnsubscribeFromDeviceIoLinkEvents(2);

        // The timed event 0x8C10 (code low byte first; appearing or disappearing by the port's turn).
        Assert.Equal((2, "0000108C"), (received.PortNo, received.EventValueInHex.Substring(6)));
      }
      finally
      {
        CrossBluetooth.UseMock = false;
      }
    }
  }

  // 007/008: commands to the adapter and replies back.
  public class PlugCommandTests
  {
    // IoT-Core requests an earlier test left queued would go out to this class's test adapters.
    public PlugCommandTests() => QueueProcessor.Instance.ClearCommandQueue();

    [Fact]
    public void InlineReplyFrameIsParsedToItsValue()
    {
      var plug = DispatchProxy.Create<ICrossBluetooth, InlinePlug>();
      InlinePlug.Reply = Encoding.Latin1.GetBytes("{\"adr\":\"/deviceinfo/swrevision/getdata\",\"code\":200,\"cid\":42,\"data\":{\"value\":\"V1.0.7\"}}");
      Api.GetInstance().InitCommandApi(plug, RuntimePlatform.Android, DeviceType.InlinePlug);
      try
      {
        var response = Api.GetInstance().SendCommand(BtPlugCommandEnum.SoftwareRev, 0);

        Assert.Equal(EventContentType.Response, response.ContentType);
        Assert.Equal("V1.0.7", response.Content);
        var frame = InlinePlug.Written.DataToWrite;
        Assert.Equal(new byte[] { 0, 0, 0, (byte)frame.Length, 1 }, frame.Take(5));
        Assert.Contains("\"adr\":\"/deviceinfo/swrevision/getdata\"", Encoding.Latin1.GetString(frame, 5, frame.Length - 5));
      }
      finally
      {
        Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.InlinePlug);
      }
    }

    [Fact]
    public async Task AndroidScanWithNoAdapterInReachStopsWithoutDevice()
    {
      CrossBluetooth.UseMock = false;
      var found = new List<BluetoothConnection>();
      var stopped = new TaskCompletionSource<bool>();
      EventHandler<ApiResponse<BluetoothConnection>> onFound = (s, e) => found.Add(e.Data);
      EventHandler<ApiResponse<bool>> onStopped = (s, e) => stopped.TrySetResult(e.Data);
      CrossBluetooth.DeviceFound += onFound;
      CrossBluetooth.ScanningStopped += onStopped;
      try
      {
        Assert.True(CrossBluetooth.Current.IsBluetoothEnabled());
        Assert.True(await CrossBluetooth.Current.ScanBluetoothDevicesAsync(5));

        Assert.True(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Empty(found);
      }
      finally
      {
        CrossBluetooth.DeviceFound -= onFound;
        CrossBluetooth.ScanningStopped -= onStopped;
      }
    }

    [Fact]
    public void InlineCommandsSentAtOnceEachGetTheirOwnReply()
    {
      // The app's start code readies Bluetooth and the commands (no IoT-Core request of an earlier test left to go out
      // to the plug); the plug stand-in in reach is connected through the Android backend as the scan page connects it.
      DrateMex.Platform.AppStartup.Init();
      QueueProcessor.Instance.ClearCommandQueue();
      Environment.SetEnvironmentVariable("DRATEMEX_INLINE_PLUG", "4711:1001");
      var connected = new TaskCompletionSource<bool>();
      EventHandler<ApiResponse<BluetoothConnection>> onConnected = (s, e) => connected.TrySetResult(true);
      CrossBluetooth.SocketConnectionSuccess += onConnected;
      try
      {
        Assert.True(CrossBluetooth.Current.IsBluetoothEnabled());
        CrossBluetooth.Current.ConnectDeviceAsync(new BluetoothConnection { DeviceID = "00:02:01:00:00:01" }).Wait();
        Assert.True(connected.Task.Wait(10000));

        // A command that read another's reply would leave that one waiting on the stream.
        var replies = Task.Run(() => Enumerable.Range(16, 11).AsParallel().AsOrdered().WithDegreeOfParallelism(11)
          .Select(index => Api.GetInstance().SendCommand(BtPlugCommandEnum.IOL_ReadAcyclic, new { Index = index, SubIndex = 0 })?.Content).ToList());

        Assert.True(replies.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(new object[] { "Vendor 4711", "Devices of vendor 4711", "Device 1001", "1001", "IO-Link device 1001", "047110001001", "1.0", "1.0", "***", "***", "***" }, replies.Result);
      }
      finally
      {
        CrossBluetooth.SocketConnectionSuccess -= onConnected;
        CrossBluetooth.Current.DisconnectDeviceAsync(null).Wait();
        Environment.SetEnvironmentVariable("DRATEMEX_INLINE_PLUG", null);
      }
    }

    [Fact]
    public void QueueSendsOneRequestAtATimeHoldsWhilePausedAndDropsClearedOnes()
    {
      var adapter = DispatchProxy.Create<ICrossBluetooth, SilentAdapter>();
      Api.GetInstance().InitCommandApi(adapter, RuntimePlatform.Android, DeviceType.MultiPlug);
      var queue = QueueProcessor.Instance;
      Action<int> send = cid => new IoTCoreRequest { CommandId = cid, Url = "/deviceinfo/productcode/getdata" }.SendCommand();
      try
      {
        queue.ShouldProcessCommands = false;
        send(1001);
        queue.ClearCommandQueue();
        send(1002);
        send(1003);
        Assert.Empty(SilentAdapter.Written);

        queue.ShouldProcessCommands = true;
        send(1004);
        // A request an earlier test left in flight holds the queue until its reply time is over.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => SilentAdapter.Written.Count == 1, 12000));
        Assert.Equal(new[] { "1002" }, SilentAdapter.Written);

        SilentAdapter.FailLastWrite();
        Assert.True(System.Threading.SpinWait.SpinUntil(() => SilentAdapter.Written.Count == 2, 5000));
        SilentAdapter.FailLastWrite();
        Assert.True(System.Threading.SpinWait.SpinUntil(() => SilentAdapter.Written.Count == 3, 5000));
        SilentAdapter.FailLastWrite();
        Assert.Equal(new[] { "1002", "1003", "1004" }, SilentAdapter.Written);
      }
      finally
      {
        queue.ShouldProcessCommands = true;
        Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.InlinePlug);
      }
    }

    [Fact]
    public void ConversionRulesAskedTwiceListenForRepliesOnce()
    {
      IoTMasterService.Instance.GetConversionRules();
      var once = ConnectTests.ResponseHandlers();

      IoTMasterService.Instance.GetConversionRules();

      Assert.Equal(once, ConnectTests.ResponseHandlers());
    }

    [Fact]
    public void DeviceServiceStillHearsRepliesAfterCommandsWereAddedAndRemovedWhileRepliesCameIn()
    {
      var received = typeof(QueueProcessor).GetField("CommandResponseReceived", BindingFlags.NonPublic | BindingFlags.Instance);
      Action<int> reply = cid => ((EventHandler<IoTCommandResponseEventArgs>)received.GetValue(QueueProcessor.Instance))?.Invoke(QueueProcessor.Instance, new IoTCommandResponseEventArgs { CommandId = cid, HasError = true });
      Action<DeviceServiceResponseClass> ignore = r => { }, keep = r => { };
      var heard = new TaskCompletionSource<bool>();
      QueueProcessor.Instance.ShouldProcessCommands = false;
      try
      {
        for (int i = 0; i < 200; i++)
          IoTIoLinkDeviceService.Instance.GetDeviceInfo(1, keep);
        var adding = Task.Run(() =>
        {
          for (int i = 0; i < 2000; i++)
          {
            IoTIoLinkDeviceService.Instance.GetDeviceInfo(1, ignore);
            IoTIoLinkDeviceService.Instance.RemoveCallback(ignore);
          }
        });
        while (!adding.IsCompleted)
          reply(-1);
        IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent(3, r => heard.TrySetResult(true));

        reply(Constants.IoLinkEventCommandIds[3]);

        Assert.True(heard.Task.Wait(5000));
      }
      finally
      {
        IoTIoLinkDeviceService.Instance.RemoveCallback(keep);
        IoTIoLinkDeviceService.Instance.UnsubscribeFromDeviceIoLinkEvents(3);
        QueueProcessor.Instance.ClearCommandQueue();
        QueueProcessor.Instance.ShouldProcessCommands = true;
      }
    }

    [Fact]
    public void DeviceServiceDisposedStopsHearingRepliesUntilAskedForAgain()
    {
      // As at the app's start: the service logs its disposal.
      Plugin.CrossLogger.CrossLogger.Current.Init(null, "unittest");
      var service = IoTIoLinkDeviceService.Instance;
      var disposedHeard = false;
      var heard = new TaskCompletionSource<bool>();
      QueueProcessor.Instance.ShouldProcessCommands = false;
      try
      {
        service.SubscribeToIoLinkDeviceEvent(7, r => disposedHeard = true);
        service.Dispose();
        IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent(7, r => heard.TrySetResult(true));

        ConnectTests.Feed("{\"code\":80,\"cid\":17,\"adr\":\"soeevnt7\",\"data\":{\"payload\":{\"/iolinkmaster/port[7]/iolinkdevice/iolinkevent\":{\"code\":200,\"data\":\"0000108C\"}}}}");

        Assert.True(heard.Task.Wait(5000));
        Assert.False(System.Threading.SpinWait.SpinUntil(() => disposedHeard, 1000));
      }
      finally
      {
        IoTIoLinkDeviceService.Instance.UnsubscribeFromDeviceIoLinkEvents(7);
        QueueProcessor.Instance.ClearCommandQueue();
        QueueProcessor.Instance.ShouldProcessCommands = true;
      }
    }

    [Fact]
    public void ConversionRulesOfADeviceWithoutAGradientAreStillReported()
    {
      // A device whose "uni" parameter's menu has no entry with a gradient.
      IoddParserTests.OpenChanged("TestVendor-TS100-20240101-IODD1.1.xml", iodd => iodd.Replace("value=\"Setpoint\"", "value=\"uni\""));
      var master = IoTMasterService.Instance;
      master.ConnectedMaster.ConnectedDevices = new List<IoLinkDevice> { new IoLinkDevice { PortNo = 1, VendorId = "4711", DeviceId = "1001", IsDeviceConnectedToPort = true } };
      var updated = new TaskCompletionSource<IoLinkMaster>();
      master.ConversionUpdated = m => updated.TrySetResult(m);
      QueueProcessor.Instance.ShouldProcessCommands = false;
      try
      {
        master.GetConversionRules();
        ConnectTests.Feed("{\"code\":200,\"cid\":1001,\"adr\":\"/iolinkmaster/port[1]/iolinkdevice/iolreadacyclic\",\"data\":{\"value\":\"0064\"}}");

        Assert.True(updated.Task.Wait(5000));
      }
      finally
      {
        master.ConversionUpdated = null;
        QueueProcessor.Instance.ClearCommandQueue();
        QueueProcessor.Instance.ShouldProcessCommands = true;
      }
    }

    [Fact]
    public void IoLinkEventsOfAPortSubscribedTwiceGoToTheLastCallback()
    {
      Action<DeviceServiceResponseClass> first = r => { };
      var heard = new TaskCompletionSource<bool>();
      QueueProcessor.Instance.ShouldProcessCommands = false;
      try
      {
        IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent(4, first);
        IoTIoLinkDeviceService.Instance.SubscribeToIoLinkDeviceEvent(4, r => heard.TrySetResult(true));

        ConnectTests.Feed("{\"code\":80,\"cid\":14,\"adr\":\"soeevnt4\",\"data\":{\"payload\":{\"/iolinkmaster/port[4]/iolinkdevice/iolinkevent\":{\"code\":200,\"data\":\"0000108C\"}}}}");

        Assert.True(heard.Task.Wait(5000));
      }
      finally
      {
        IoTIoLinkDeviceService.Instance.UnsubscribeFromDeviceIoLinkEvents(4);
        QueueProcessor.Instance.ClearCommandQueue();
        QueueProcessor.Instance.ShouldProcessCommands = true;
      }
    }

    [Fact]
    public void IoLinkEventsOfAPortUnsubscribedWithADeviceInfoRequestPendingAreNoLongerHeard()
    {
      // A service of its own, so that its port map lists what it holds in the order it was added (its disposal logged, as after the app's start).
      Plugin.CrossLogger.CrossLogger.Current.Init(null, "unittest");
      IoTIoLinkDeviceService.Instance.Dispose();
      var service = IoTIoLinkDeviceService.Instance;
      Action<DeviceServiceResponseClass> info = r => { };
      var heard = new List<int>();
      var laterHeard = new TaskCompletionSource<bool>();
      QueueProcessor.Instance.ShouldProcessCommands = false;
      try
      {
        service.GetDeviceInfo(5, info);
        service.SubscribeToIoLinkDeviceEvent(5, r => heard.Add(5));
        service.SubscribeToIoLinkDeviceEvent(6, r => laterHeard.TrySetResult(true));
        service.UnsubscribeFromDeviceIoLinkEvents(5);

        // The replies are handled in the order they come: port 6's event is heard after port 5's would have been.
        ConnectTests.Feed("{\"code\":80,\"cid\":15,\"adr\":\"soeevnt5\",\"data\":{\"payload\":{\"/iolinkmaster/port[5]/iolinkdevice/iolinkevent\":{\"code\":200,\"data\":\"0000108C\"}}}}");
        ConnectTests.Feed("{\"code\":80,\"cid\":16,\"adr\":\"soeevnt6\",\"data\":{\"payload\":{\"/iolinkmaster/port[6]/iolinkdevice/iolinkevent\":{\"code\":200,\"data\":\"0000108C\"}}}}");

        Assert.True(laterHeard.Task.Wait(5000));
        Assert.Empty(heard);
      }
      finally
      {
        service.RemoveCallback(info);
        service.UnsubscribeFromDeviceIoLinkEvents(6);
        QueueProcessor.Instance.ClearCommandQueue();
        QueueProcessor.Instance.ShouldProcessCommands = true;
      }
    }

    [Fact]
    public void MasterDetailOfAMasterWithNoDeviceOnAnyPortComesBack()
    {
      // Every path a multi read asks for is answered empty, as by a master with no device on any port.
      MultiAdapterTests.ScriptedAdapter.Answer = r => (200, new JObject(r["data"]["data"].Select(path => new JProperty((string)path, new JObject { ["code"] = 200, ["data"] = "" }))));
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, MultiAdapterTests.ScriptedAdapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
      CrossBluetooth.UseMock = false;
      try
      {
        var result = new TaskCompletionSource<MasterDetailResult>();
        Assert.True(IoTMasterService.Instance.GetIoLinkMasterDetail(r => result.TrySetResult(r)));

        // A request an earlier test left in flight holds the queue until its reply time is over.
        Assert.True(result.Task.Wait(20000));
        Assert.Equal(8, result.Task.Result.MasterDetail.ConnectedDevices.Count(d => !d.IsDeviceConnectedToPort));
      }
      finally
      {
        Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.InlinePlug);
      }
    }

    // A multi adapter that never answers; the test ends each write by failing it.
    public class SilentAdapter : DispatchProxy
    {
      public static readonly List<string> Written = new List<string>();
      static TaskCompletionSource<bool> lastWrite;

      public static void FailLastWrite() => lastWrite.SetResult(false);

      protected override object Invoke(MethodInfo method, object[] args)
      {
        var write = lastWrite = new TaskCompletionSource<bool>();
        Written.Add(((ApiRequest)args[0]).Commandid);
        return write.Task;
      }
    }

    // An inline plug that answers every write with the reply frame's JSON, as the Android read hands it on.
    public class InlinePlug : DispatchProxy
    {
      public static byte[] Reply;
      public static ApiRequest Written;

      protected override object Invoke(MethodInfo method, object[] args)
      {
        Written = (ApiRequest)args[0];
        return Task.FromResult(new ApiResponse<byte[]> { IsSuccess = true, Data = Reply, CommandId = Written.Commandid });
      }
    }
  }
}
