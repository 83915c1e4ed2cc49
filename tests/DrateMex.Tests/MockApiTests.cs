extern alias sim;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceMocks;
using IoLinkSimulator.Models;
using IoLinkSimulator.Models.ClientMasterConfig;
using Microsoft.AspNetCore.Builder;
using MockApiClientLib;
using MockApiClientLib.ClientMasterConfig;
using MockApiClientLib.ClientMasterConfig.Models;
using Xunit;

namespace DrateMex.Tests
{
  // Starts the IO-Link simulation service (stubs/IoLinkSimulator) in-process on a free loopback port, over the
  // test IODDs of Data (a device provisioned with one answers as it describes), and points MockApiClient at it.
  public sealed class SimulatorFixture : IAsyncLifetime
  {
    WebApplication app;

    public async Task InitializeAsync()
    {
      app = sim::IoLinkSimulator.Program.Build(new[] { System.IO.Path.Combine(AppContext.BaseDirectory, "Data"), "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
      await app.StartAsync();
      MockApiClient.ServiceUrl = app.Urls.First() + "/device/provision";
    }

    public async Task DisposeAsync() => await app.DisposeAsync();
  }

  [CollectionDefinition("simulator")]
  public class SimulatorCollection : ICollectionFixture<SimulatorFixture> { }

  // 006: the mock path's requests through MockApiClient, answered by the simulation service.
  [Collection("simulator")]
  public class MockApiClientTests
  {
    static MockApiClient Client => MockApiClient.Instance;

    static async Task Until(Func<bool> condition)
    {
      for (var i = 0; i < 500 && !condition(); i++)
        await Task.Delay(20);
      Assert.True(condition());
    }

    static async Task<T> Reply<T>(Action<Action<T>> request)
    {
      var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
      request(x => reply.TrySetResult(x));
      return await reply.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    static async Task Provision(MasterConfiguration configuration)
    {
      var before = Client.MasterId;
      Client.ProvisionMaster(configuration);
      await Until(() => Client.MasterId != before && Guid.TryParse(Client.MasterId, out _));
    }

    static Task Provision(int ports) => Provision(MasterConfiguration.GetDefaultConfiguration(ports).Item1);

    [Fact]
    public async Task ProvisionedTwoPortMasterDetailsListItsTwoPorts()
    {
      await Provision(2);
      var master = await Reply<IoLinkMaster>(cb => Client.GetMasterDetails(cb));

      Assert.Equal(Client.MasterId, master.IoLinkMasterId);
      Assert.Equal(Enumerable.Range(1, 2), master.DevicesDetails.Select(d => d.PortNo));
      Assert.Equal(("310", "595"), (master.DevicesDetails[1].VendorId, master.DevicesDetails[1].DeviceId));
      Assert.Same(master, Client.ConnectedMaster);
    }

    [Fact]
    public async Task SubscribedProcessValueUpdateArrivesForAProvisionedPort()
    {
      await Provision(2);
      var update = new TaskCompletionSource<List<MasterProcessValueResponse>>(TaskCreationOptions.RunContinuationsAsynchronously);
      var subscribed = await Reply<ProcessValueSubscriptionResponse>(cb => Client.SubscribeToProcessValueUpdate(cb, x => update.TrySetResult(x)));
      var values = await update.Task.WaitAsync(TimeSpan.FromSeconds(10));
      var unsubscribed = await Reply<ProcessValueUnsubscribeResponse>(cb => Client.UnsubscribeToProcessValueUpdate(cb));

      Assert.True(subscribed.Result, subscribed.Message);
      Assert.Matches("^[0-9A-F]{8}$", values.Single(v => v.PortNo == 1).ProcessValues.PDIN);
      Assert.True(unsubscribed.Result, unsubscribed.Message);
    }

    [Fact]
    public async Task IoLinkEventArrivesForASubscribedPort()
    {
      var configuration = MasterConfiguration.GetDefaultConfiguration(2).Item1;
      configuration.DeviceProvisioningConfigurations[1].EventsTimerInterval = 100;
      await Provision(configuration);
      var ioLinkEvent = new TaskCompletionSource<IoLinkEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
      var subscribed = await Reply<IoLinkEventSubscriptionResponse>(cb => Client.SubscribeToDeviceIoLinkEvent(2, x => ioLinkEvent.TrySetResult(x), cb));

      Assert.True(subscribed.Result, subscribed.Message);
      Assert.Equal(2, (await ioLinkEvent.Task.WaitAsync(TimeSpan.FromSeconds(10))).PortNo);
    }

    [Fact]
    public async Task WrittenParameterIsReadBack()
    {
      await Provision(2);
      var written = await Reply<bool>(cb => Client.WriteAcyclicDataToDevice(24, 0, "41424344", 1, cb));
      var read = await Reply<ReadAcyclicDataResponse>(cb => Client.ReadAcyclicDataFromDevice(24, 0, 1, cb));

      Assert.True(written);
      Assert.False(read.HasError);
      Assert.Equal("41424344", read.Value);
    }

    // A value past the service's message size: the service closes the connection under the write, which gets no reply,
    // as when not connected (the failed call escaped the request and ended the process); the client starts anew.
    [Fact]
    public async Task AWriteTheServiceDropsTheConnectionUnderGetsNoReply()
    {
      await Provision(2);
      Client.WriteAcyclicDataToDevice(24, 0, new string('4', 40000), 1, _ => { });
      await Until(() => Client.MasterId == "" && Client.IsClientInitialized);

      await Provision(2);
      Assert.True(await Reply<bool>(cb => Client.WriteAcyclicDataToDevice(24, 0, "41424344", 1, cb)));
    }

    [Fact]
    public async Task UnknownParameterReadReportsAnError()
    {
      await Provision(2);
      var read = await Reply<ReadAcyclicDataResponse>(cb => Client.ReadAcyclicDataFromDevice(99, 0, 1, cb));

      Assert.True(read.HasError);
    }

    [Fact]
    public async Task ConnectAfterDisconnectBuildsAWorkingConnection()
    {
      await Provision(1);
      Client.DisconnectApiClient();
      await Until(() => !Client.IsClientInitialized && Client.MasterId == "");
      Client.ConnectApiClient();
      await Until(() => Client.IsClientInitialized);

      await Provision(1);
    }

    [Fact]
    public void MockDataReaderLoadsTheRecordedDevice()
    {
      var data = MockDataReader.ReadMockData();

      Assert.Equal("MVQ101", data.ProductName);
      Assert.NotEmpty(data.ProcessValues);
    }
  }
}
