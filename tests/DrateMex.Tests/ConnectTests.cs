/*
 * The connect path from the app's start (StartTests.Start) in mock mode against the simulation service:
 * mock mode from Home, a master provisioned in the mock configuration, scan and connect on the scan page,
 * the master overview's tiles, a port's cockpit, port events, disconnect; and the scan with mock mode off.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using DrateMex.Classes;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.Common;
using DrateMex.Pages;
using DrateMex.Pages.cmnPages;
using DrateMex.Pages.Common.DiagScreenPages.MockApi;
using MockApiClientLib;
using PlugCommandApi.Queuing;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Headless = Xamarin.Forms.Platform.Headless;
using static DrateMex.Tests.MainLoop;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class ConnectTests : IDisposable
  {
    readonly NavigationPage navigation;

    public ConnectTests()
    {
      StartTests.Start();
      // The cockpits read their devices' parameters through the IODD library: the tests begin behind its gate.
      IoddParserTests.Open();
      navigation = (NavigationPage)Application.Current.MainPage;
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
    }

    public void Dispose()
    {
      var disconnected = App.CommonStates.SelectedConnection == null;
      EventHandler<Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<BluetoothConnection>> onDisconnected = (s, e) => disconnected = true;
      CrossBluetooth.DeviceDisconnected += onDisconnected;
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      // Home lets the adapter go when it appears again.
      Run(() => navigation.PopToRootAsync(false));
      Until(() => disconnected);
      CrossBluetooth.DeviceDisconnected -= onDisconnected;
      App.CommonStates.SelectedConnection = null;
      CrossBluetooth.UseMock = false;
      App.ShowMockApiSettings = false;
      PortChangeListener.IsPortChangePopUpShowed = false;
      PortChangeEventPopup.GetInstance().PortChanges.Clear();
    }

    // Runs the action on the main loop, as the platform runs a tap or a navigation: async handlers resume there.
    static void Run(Action action) => MainLoop.Run(() => Headless.Forms.MainLoop.Post(action));

    static void Feed(string frame) =>
      typeof(CrossBluetooth).GetMethod("RaiseBluetoothEvent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
      {
        Enum.Parse(typeof(CrossBluetooth).GetNestedType("BluetoothEvent", BindingFlags.NonPublic), "DataReceived"), Encoding.Latin1.GetBytes(frame), null, "", true
      });

    static int ResponseHandlers() =>
      (typeof(QueueProcessor).GetField("CommandResponseReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QueueProcessor.Instance) as Delegate)?.GetInvocationList().Length ?? 0;

    // Six taps on Home's logo, as a user turns mock mode on.
    void TapHomeSixTimes()
    {
      var home = (ContentPage)navigation.CurrentPage;
      var tap = home.Content.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
      for (var i = 0; i < 6; i++)
        Run(() => tap.SendTapped(home.Content));
    }

    // Home's scan (after its permission checks) opens the scan page, which scans at once.
    BTConnectionPageModel OpenScanPage()
    {
      var home = (HomePageModel)navigation.CurrentPage.BindingContext;
      Run(() => home.CoreMethods.PushPageModel<BTConnectionPageModel>(new ComingFromHome { Flag = true }, false, true));
      return (BTConnectionPageModel)navigation.CurrentPage.BindingContext;
    }

    static ListView AdapterList(Page page) => ((Grid)((ContentPage)page).Content).Children.OfType<ListView>().Single();

    // Mock on, a master provisioned through the scan page's mock configuration (its first choice: 4 ports), its adapter tapped.
    MasterOverviewPageModel ConnectMaster(BTConnectionPageModel scan = null)
    {
      if (scan == null)
      {
        TapHomeSixTimes();
        scan = OpenScanPage();
      }
      Run(() => scan.OnThreeDotIconClickedCommand.Execute(null));
      var configuration = (MockApiConfiguration)navigation.CurrentPage;
      var before = MockApiClient.Instance.MasterId;
      Run(() => ((IButtonController)configuration.FindByName<Button>("provisionDevices")).SendClicked());
      Until(() => MockApiClient.Instance.MasterId != before && Guid.TryParse(MockApiClient.Instance.MasterId, out _));
      Run(() => navigation.PopAsync());

      Until(() => scan.AvailableBluetoothConnections.Any());
      var list = AdapterList(navigation.CurrentPage);
      Assert.True(list.IsVisible);
      Assert.Equal("CC:78:AB:61:EB:69", ((BluetoothConnection)list.ItemsSource.Cast<object>().Single()).DeviceID);
      Run(() => list.NotifyRowTapped(0, null));
      Until(() => navigation.CurrentPage is MasterOverviewPage);
      var overview = (MasterOverviewPageModel)navigation.CurrentPage.BindingContext;
      Until(() => overview.BindingModel.PortList?.Count > 0);
      return overview;
    }

    [Fact]
    public void SixTapsOnHomeTurnMockModeOnAndStartTheMockClient()
    {
      Run(() => MockApiClient.Instance.DisconnectApiClient());
      Until(() => !MockApiClient.Instance.IsClientInitialized);

      TapHomeSixTimes();

      Assert.True(CrossBluetooth.UseMock);
      Assert.True(App.ShowMockApiSettings);
      Until(() => MockApiClient.Instance.IsClientInitialized);
    }

    [Fact]
    public void ProvisionedMasterIsScannedConnectedAndShowsItsPorts()
    {
      var overview = ConnectMaster();

      Assert.Equal(Enumerable.Range(1, 8), overview.BindingModel.PortList.Select(t => t.PortNo));
      Assert.Equal(new[] { 925, 595, 1129, 478, 0, 0, 0, 0 }, overview.BindingModel.PortList.Select(t => t.DeviceId));
      Assert.Equal(new[] { true, true, true, true, false, false, false, false }, overview.BindingModel.PortList.Select(t => t.IsDeviceAvailable));
    }

    [Fact]
    public void TappedPortOpensTheCockpitOfItsSensorType()
    {
      var overview = ConnectMaster();
      Catalogue("925");

      // Port 1 holds device 925, a sensor of no known type (the known types' holders: CockpitTests, LiveTests), its IODD in
      // the app's IODD catalogue.
      Run(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[0]));
      Until(() => !(navigation.CurrentPage is MasterOverviewPage));

      Assert.IsType<POC_Area.PageModels.GenericCockpitCarouselPageModel>(navigation.CurrentPage.BindingContext);
      Assert.Equal(1, App.SelectedPortNumber);
      // The cockpit's subscriptions are answered before the adapter goes (Dispose).
      Until(() => typeof(QueueProcessor).GetField("_inFlight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QueueProcessor.Instance) == null);
    }

    [Fact]
    public void PortEventFromTheAdapterReachesThePortChangePopup()
    {
      ConnectMaster();

      // The adapter's event for port 2's subscription (command id 4): the device was removed.
      Feed("{\"code\":80,\"cid\":4,\"adr\":\"/p_2_e\",\"data\":{\"cnt\":1,\"payload\":{\"/iolinkmaster/port[2]/portevent\":{\"code\":200,\"data\":\"0001\"}}}}");
      Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is PortChangeEventPopup popup && popup.PortChanges.Any());

      var change = PortChangeEventPopup.GetInstance().PortChanges.Single();
      Assert.Equal(("2", "Device 595", PlugCommandApi.Constants.PortEventType.DeviceRemoved), (change.PortNo, change.ProductName, change.PortEventType));
    }

    [Fact]
    public void BlinkOnTheOverviewIsAcknowledgedByTheMaster()
    {
      var overview = ConnectMaster();
      var replies = new System.Collections.Concurrent.ConcurrentQueue<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs>();
      EventHandler<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs> onReply = (s, e) => { if (e.CommandId == 102) replies.Enqueue(e); };
      QueueProcessor.Instance.CommandResponseReceived += onReply;
      try
      {
        // The first signal goes out after 2.1 s; a timed-out one would bring no reply.
        Run(() => overview.StartBlinkingCommand.Execute(null));
        Until(() => replies.Any());
      }
      finally
      {
        Run(() => overview.StopBlinkingCommand.Execute(null));
        QueueProcessor.Instance.CommandResponseReceived -= onReply;
      }

      var reply = replies.First();
      Assert.Equal(("BlinkLEDOnMaster", 200, false), (reply.Command?.CommandName, reply.ResponseCode, reply.HasError));
    }

    [Fact]
    public void DisconnectReturnsToTheScanPageAndAReconnectDoesNotDoubleTheSubscriptions()
    {
      var handlers = new System.Collections.Generic.List<int>();
      for (var i = 0; i < 2; i++)
      {
        var overview = ConnectMaster(i == 0 ? null : (BTConnectionPageModel)navigation.CurrentPage.BindingContext);
        var disconnected = false;
        EventHandler<Plugin.CrossBluetooth.Shared.Classes.Models.ApiResponse<BluetoothConnection>> onDisconnected = (s, e) => disconnected = true;
        CrossBluetooth.DeviceDisconnected += onDisconnected;
        Run(() => overview.OnDisconnectClicked());
        Run(() => ((Pages.zennetraDialogObject)PopupNavigation.Instance.PopupStack.Last().BindingContext).PosCommand.Execute(null));
        Until(() => disconnected && navigation.CurrentPage is BTConnectionPage);
        CrossBluetooth.DeviceDisconnected -= onDisconnected;
        // Rx lets go of an event handler a moment after its subscription is disposed.
        Headless.Forms.MainLoop.RunUntil(() => false, TimeSpan.FromSeconds(1));
        handlers.Add(ResponseHandlers());
      }

      Assert.Equal(handlers[0], handlers[1]);
    }

    [Fact]
    public void ScanWithMockModeOffFindsNoAdapter()
    {
      var stopped = false;
      var receiver = new object();
      MessagingCenter.Subscribe<BTConnectionPageModel, bool>(receiver, "BluetoothScanning", (sender, scanning) => stopped |= !scanning);
      try
      {
        var scan = OpenScanPage();
        Until(() => stopped);

        Assert.False(CrossBluetooth.UseMock);
        Assert.Empty(scan.AvailableBluetoothConnections);
        Assert.False(scan.IsVisibleImage);
      }
      finally
      {
        MessagingCenter.Unsubscribe<BTConnectionPageModel, bool>(receiver, "BluetoothScanning");
      }
    }
  }
}
