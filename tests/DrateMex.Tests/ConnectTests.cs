/*
 * The connect path from the app's start (StartTests.Start) in mock mode against the simulation service:
 * mock mode from Home, a master provisioned in the mock configuration, scan and connect on the scan page,
 * the master overview's tiles, a port's cockpit, a TCC cockpit's temperature out of range, its diagnosis and its parameterization overview, the breadcrumb to another port, a port device's BLOB read, port events, disconnect; the multi adapter's own pages against the
 * simulated adapter (adapter info, rename and factory reset, security mode and password, firmware update); the scan with
 * mock mode off; and
 * with mock mode off the inline plug stand-in in reach: its cockpit's process values and events, its device info,
 * a recording on the plug fetched to the stored recordings, its adapter info.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DrateMex.Classes;
using DrateMex.PageModels;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.PageModels.Common;
using DrateMex.PageModels.MultiAdapter.Common;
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
using Menu = DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class ConnectTests : IDisposable
  {
    readonly NavigationPage navigation;

    public ConnectTests()
    {
      StartTests.Start();
      // The cockpits read their devices' parameters through the IODD library: the tests begin behind its gate, the
      // library at the app's IODD catalogue as the app configures it.
      IoddParserTests.Open().GetIoddServiceFiles().SetIoddFolder(App.IODDCataloguePath);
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
      Environment.SetEnvironmentVariable("DRATEMEX_INLINE_PLUG", null);
      CrossBluetooth.UseMock = false;
      App.ShowMockApiSettings = false;
      PortChangeListener.IsPortChangePopUpShowed = false;
      PortChangeEventPopup.GetInstance().PortChanges.Clear();
    }

    // Runs the action on the main loop, as the platform runs a tap or a navigation: async handlers resume there.
    static void Run(Action action) => MainLoop.Run(() => Headless.Forms.MainLoop.Post(action));

    internal static void Feed(string frame) =>
      typeof(CrossBluetooth).GetMethod("RaiseBluetoothEvent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
      {
        Enum.Parse(typeof(CrossBluetooth).GetNestedType("BluetoothEvent", BindingFlags.NonPublic), "DataReceived"), Encoding.Latin1.GetBytes(frame), null, "", true
      });

    // No IoT-Core request waits or is in flight: the last one is answered.
    internal static bool QueueIdle() =>
      typeof(QueueProcessor).GetField("_inFlight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QueueProcessor.Instance) == null
      && ((System.Collections.ICollection)typeof(QueueProcessor).GetField("_queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(QueueProcessor.Instance)).Count == 0;

    internal static int ResponseHandlers() =>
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

    // Mock on, a master provisioned through the scan page's mock configuration (its first choice: 4 ports; port 1's device id,
    // and vendor if given, typed in), its adapter tapped.
    MasterOverviewPageModel ConnectMaster(BTConnectionPageModel scan = null, string vendorId = null, string deviceId = null)
    {
      if (scan == null)
      {
        TapHomeSixTimes();
        scan = OpenScanPage();
      }
      Run(() => scan.OnThreeDotIconClickedCommand.Execute(null));
      var configuration = (MockApiConfiguration)navigation.CurrentPage;
      var before = MockApiClient.Instance.MasterId;
      if (deviceId != null)
      {
        var entries = ((StackLayout)((ViewCell)configuration.FindByName<ListView>("deviceGrid").TemplatedItems[0]).View).Children.OfType<Entry>().ToList();
        Run(() => (entries[0].Text, entries[1].Text) = (vendorId ?? entries[0].Text, deviceId));
      }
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

    // The test IODD (a file under Data) imported on the IODD import page, from the phone, as a user does before connecting its device.
    void ImportIodd(string file)
    {
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, Path.Combine(AppContext.BaseDirectory, "Data", file));
      var import = Show<IODDImportPageModel>();
      Run(() => import.ImportIoddFromPhoneCommand.Execute(null));
      Until(() => TopDialog()?.Caption == Text("DlgIoddImportedSuccessfullyFromPhone"));
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, null);
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      Run(() => navigation.PopToRootAsync(false));
    }

    // The inline plug in reach, carrying the test IODD's TS-100 (4711/1001), whose IODD the user imported first, found by the
    // scan and tapped: its cockpit opens.
    CockpitCarouselPageModel ConnectInlinePlug()
    {
      ImportIodd(Path.Combine("Iodd", "TestVendor-TS100-20240101-IODD1.1.xml"));
      // IoT-Core requests an earlier test queued for its master would go out to the plug.
      QueueProcessor.Instance.ClearCommandQueue();
      Environment.SetEnvironmentVariable("DRATEMEX_INLINE_PLUG", "4711:1001");
      var scan = OpenScanPage();
      Until(() => scan.AvailableBluetoothConnections.Any());
      var list = AdapterList(navigation.CurrentPage);
      Assert.StartsWith(Constants.InlinePlugPrefix, ((BluetoothConnection)list.ItemsSource.Cast<object>().Single()).DeviceName);
      Run(() => list.NotifyRowTapped(0, null));
      Until(() => navigation.CurrentPage is CockpitCarouselPage);
      return (CockpitCarouselPageModel)navigation.CurrentPage.BindingContext;
    }

    // The multi adapter's own screens: port 1 provisioned as the adapter's own device (1317, its IODD in the app's catalogue),
    // tapped and left; the overview's menu → Plug recording, whose menu opens the page.
    internal T OpenAdapterPage<T>(string menuEntry)
    {
      var overview = ConnectMaster(deviceId: "1317");
      Catalogue("1317");
      Run(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[0]));
      Until(() => !(navigation.CurrentPage is MasterOverviewPage));
      Run(() => navigation.PopAsync());
      Run(() => AppUiTests.Tap(overview.HamburgerSlideMenu, Menu.RecordingSettings));
      Until(() => navigation.CurrentPage is Pages.MultiAdapter.Common.MultiAdapterRecordingSettingsPage);
      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, menuEntry));
      Until(() => navigation.CurrentPage.BindingContext is T);
      return (T)navigation.CurrentPage.BindingContext;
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

      // A 4-port master: 4 tiles.
      Assert.Equal(Enumerable.Range(1, 4), overview.BindingModel.PortList.Select(t => t.PortNo));
      Assert.Equal(new[] { 925, 595, 1129, 478 }, overview.BindingModel.PortList.Select(t => t.DeviceId));
      Assert.All(overview.BindingModel.PortList, t => Assert.True(t.IsDeviceAvailable));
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
      Until(QueueIdle);
    }

    // Port 1 holds a TCC (310/1129), its IODD imported first: the port's tile opens its cockpit.
    POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel OpenTccCockpit()
    {
      ImportIodd(Path.Combine("Poc", "TestVendor-TCC1129-20240101-IODD1.1.xml"));
      var overview = ConnectMaster(vendorId: "310", deviceId: "1129");
      Run(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[0]));
      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel);
      return (POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel)navigation.CurrentPage.BindingContext;
    }

    // The TCC cockpit takes the temperatures the device sends: the simulated ones (its sine, 1000 to 31000) lie beyond the
    // TCC's range (-50 to 150), so the cockpit shows its range error (and keeps them out of its graph);
    // the menu's Parameterization leaves the cockpit and opens the overview with the device template's tile.
    [Fact]
    public void TccCockpitShowsItsTemperatureOutOfRangeAndItsMenuOpensTheParameterizationOverview()
    {
      var cockpit = OpenTccCockpit().CarouselPages.OfType<POC_Area.Pages.TCCSensorPages.TCCCockpitProcessValuePage>().Single();
      Until(() => ((View)cockpit.FindByName<Label>("Errorpopup").Parent).IsVisible && double.TryParse(cockpit._ProcessParameterModels.Single(p => p.ParameterName == "TEMP").ParameterValue, out var temperature) && temperature >= 1000);

      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, Menu.Parameterization));
      Until(() => navigation.CurrentPage.BindingContext is PageModels.MultiAdapter.ParameterizationJSONUIPageModel);
      var parameterization = (PageModels.MultiAdapter.ParameterizationJSONUIPageModel)navigation.CurrentPage.BindingContext;
      Until(() => parameterization.OverviewStackLayout?.Children.Count > 0);
      Assert.Equal(new[] { "Identification" }, parameterization.OverviewStackLayout.Children.Select(tile => ((Classes.GenericParameterization.Models.ParameterMenuDto)tile.BindingContext).Name));
    }

    // The TCC cockpit's Read from Device, then its slide menu's diagnosis: the IODD's diagnosis menu shows the device status
    // the simulated device holds, 0, by its text in the IODD standard definitions.
    [Fact]
    public void TccCockpitDiagnosisShowsTheDeviceStatusReadFromTheDevice()
    {
      var cockpit = OpenTccCockpit();
      Run(() => AppUiTests.Tap(cockpit.HamburgerSlideMenu, "read_from_device.png"));
      Until(() => PopupNavigation.Instance.PopupStack.Count > 0);
      Until(() => PopupNavigation.Instance.PopupStack.Count == 0 && cockpit.CarouselPages.Count == 3, 30);
      Run(() => AppUiTests.Tap(cockpit.HamburgerSlideMenu, Menu.Cockpit + "/2"));

      Assert.Equal(2, cockpit.Position);
      var texts = ParameterizationTests.Tree(cockpit.CarouselPages[2]).OfType<Label>().Select(label => label.Text).ToList();
      Assert.Equal("Device is operating properly", texts[texts.IndexOf("Device status") + 1]);
    }

    // From a port's cockpit the slide menu's breadcrumb offers the master overview, the adapter and the ports that hold a device;
    // another port chosen and OK opens that port's cockpit.
    [Fact]
    public void BreadcrumbOfAPortsCockpitOpensTheCockpitOfTheChosenPort()
    {
      ImportIodd(Path.Combine("Poc", "TestVendor-TCC1129-20240101-IODD1.1.xml"));
      ImportIodd(Path.Combine("Poc", "TestVendor-TV595-20240101-IODD1.1.xml"));
      var overview = ConnectMaster();
      Run(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[2]));
      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel);

      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, "breadcrumb"));
      var popup = Assert.IsType<Controls.Popup.PopupPages.zennetraBreadcrumbPopup>(PopupNavigation.Instance.PopupStack.Last());
      var list = popup.FindByName<ListView>("ListOfPorts");
      var entries = list.ItemsSource.Cast<POC_Area.Classes.IoTCoreClasses.Models.MasterOverviewTile>().ToList();
      Assert.Equal(new[] { -1, 0, 1, 2, 3, 4 }, entries.Select(entry => entry.PortNo));
      Assert.Equal("E30484", entries[1].ApplicationTag);
      Run(() => list.SelectedItem = entries[3]);
      Run(() => ParameterizationTests.Tap((View)popup.FindByName<Label>("PosLabelControl").Parent));

      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.CockpitCarouselPageModel);
      Assert.Equal(2, App.SelectedPortNumber);
    }

    // Port 1 provisioned with the TS-300 (4711/1003, one BLOB object), its IODD imported first: its device info's BLOB page reads
    // the device's own BLOB (1-4 KB) and stores it as a .bin, listed under Storage → BLOB files.
    [Fact]
    public void BlobPageReadsThePortDevicesBlobIntoABinListedUnderBlobFiles()
    {
      ImportIodd(Path.Combine("MultiAdapter", "TestVendor-TS300-20240101-IODD1.1.xml"));
      var overview = ConnectMaster(vendorId: "4711", deviceId: "1003");
      Run(() => overview.NavigateToCockpitScreenCommand.Execute(overview.BindingModel.PortList[0]));
      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.GenericCockpitCarouselPageModel);
      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, Menu.DeviceInfo));
      Until(() => navigation.CurrentPage is DeviceInfoPage);
      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, Menu.Blob));
      Until(() => navigation.CurrentPage.BindingContext is PageModels.MultiAdapter.Common.BLOBTransferPageModel);
      var page = (PageModels.MultiAdapter.Common.BLOBTransferPageModel)navigation.CurrentPage.BindingContext;

      Assert.True(page.IsExportEnabled);
      Run(() => page.ExportButtonCommand.Execute(null));
      Until(() => TopDialog()?.Caption == Text("TxtShareBlobFileMessage"), 60);

      var file = Directory.GetFiles(App.DirectoryService.BLOBFilesPath(), "BLOB_-4096_*.bin").Single();
      var bytes = File.ReadAllBytes(file);
      Assert.InRange(bytes.Length, 1024, 4096);
      Assert.Equal((page.BlobSize, page.BlobData), (bytes.Length.ToString(), Convert.ToHexString(bytes)));
      var blobs = StoredFilesTests.Open(navigation.RootPage, () => navigation.CurrentPage, "TxtBlobFiles");
      Assert.Contains(Path.GetFileName(file), blobs.FilesLoadedFromPlug.Select(stored => stored.Name));
      App.Database.RemoveFileData(App.Database.GetAllStoredFiles().Single(stored => stored.Name == Path.GetFileName(file)));
      File.Delete(file);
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

    [Fact]
    public void InlinePlugCockpitShowsTheLiveProcessValuesOfItsDevice()
    {
      var values = (BT_Inline.PageModels.CockpitProcessValuePageModel)ConnectInlinePlug().CarouselPages[0].BindingContext;

      Until(() => values.ProcessValueList.Any(v => v.Desc == "Temperature" && v.Value != ""));
      var first = values.ProcessValueList.Single(v => v.Desc == "Temperature").Value;
      Until(() => values.ProcessValueList.Single(v => v.Desc == "Temperature").Value != first);
    }

    [Fact]
    public void InlinePlugEventsPageShowsTheActiveEventsOfItsDevice()
    {
      var events = (AvailableEventsPageModel)ConnectInlinePlug().CarouselPages[1].BindingContext;

      Until(() => events.AvailableEventList?.Any() == true);
      Assert.Equal(("0x8C10", true), (events.AvailableEventList[0].EventCode, events.AvailableEventList[0].IsActive));
    }

    [Fact]
    public void InlineDeviceInfoShowsTheIdentificationOfThePlugsDevice()
    {
      var cockpit = ConnectInlinePlug();
      Run(() => AppUiTests.Tap(cockpit.HamburgerSlideMenu, Menu.DeviceInfo));
      Until(() => navigation.CurrentPage is InlineDeviceInfoPage);
      var info = (InlineDeviceInfoPageModel)navigation.CurrentPage.BindingContext;

      Until(() => info.DeviceInfoList.Count == 11);
      Assert.Equal(new[] { "***", "***", "***", "Devices of vendor 4711", "Vendor 4711", "047110001001", "1.0", "1.0", "Device 1001", "IO-Link device 1001", "1001" },
        info.DeviceInfoList.Select(i => i.SubTitle));
      Assert.Equal("IO-Link Device Device 1001", info.IOLinkDeviceName);
    }

    [Fact]
    public void InlinePlugRecordsUntilStoppedAndItsRecordingIsStoredAndListedUnderRecordings()
    {
      if (Directory.Exists(App.DirectoryService.RecordedDataPath()))
        Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
      var cockpit = ConnectInlinePlug();
      Run(() => AppUiTests.Tap(cockpit.HamburgerSlideMenu, Menu.RecordingSettings));
      Until(() => navigation.CurrentPage is RecordingSettingsPage);
      var settings = (RecordingSettingsPageModel)navigation.CurrentPage.BindingContext;
      // The plug's recording parameters as they left the factory: every 1 s for 1 h.
      // (The page loads them off the main loop, the rate's unit last: edits before that would race the load.)
      Until(() => settings.IsStartRecordingEnabled && (settings.SampleRateValue, settings.ChoosenRateIndex, settings.SampleTimeValue, settings.ChoosenTimeIndex) == ("1", 1, "1", 1));

      // The smallest rate and time the page takes, 1 ms for 1 min; a time of 0 it refuses with its message.
      Run(() =>
      {
        settings.ChoosenRateIndex = 0;
        settings.SampleRateValue = "1";
        settings.ChoosenTimeIndex = 0;
        settings.SampleTimeValue = "0";
      });
      Assert.Equal((true, Text("DlgEnterValidTimeValue")), (settings.SampleTimeHasError, settings.SampleTimeErrorMessage));
      Run(() => settings.SampleTimeValue = "1");
      Assert.False(settings.SampleTimeHasError);
      var started = Stopwatch.StartNew();
      Run(() => settings.StartPlugRecordingCommand.Execute(null));
      // The page polls the plug: running. Over 5 s of recording (half the period of the device's value) hold its event; the
      // plug starts after the page's request, so the stop comes after 6 s.
      Until(() => !settings.IsStartRecordingEnabled && settings.IsStopRecordingEnabled && started.Elapsed > TimeSpan.FromSeconds(6));
      Run(() => settings.StopPlugRecordingCommand.Execute(null));
      Run(() => TopDialog().PosCommand.Execute(null));
      Until(() => settings.IsStartRecordingEnabled);

      Run(() => AppUiTests.Tap(settings.HamburgerSlideMenu, Menu.RecordingData));
      Until(() => navigation.CurrentPage is RecordingDataPage);
      RecordingAdapterTests.LoadAndStore(((RecordingDataPageModel)navigation.CurrentPage.BindingContext).LoadPlugFileCommand);

      // <plug name>_<time>_port_1.csv: the plug's recording every 1 ms for over 5 s, stopped before its minute was up, with its
      // device's process data (temperature, level, switch, out) and event; zipped as <plug name>_<time>.zip and stored as a recording.
      var csv = File.ReadAllLines(Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "E30446 000100001_*_port_1.csv").Single());
      Assert.Equal(new[] { "PlugName;E30446 000100001", "Rate;1;ms", "Run time;1;min" }, csv.Where(line => line.StartsWith("PlugName") || line.StartsWith("Rate") || line.StartsWith("Run time")));
      Assert.InRange(csv.Count(line => line.EndsWith(";0;0;0;1;1;;;1")), 5000, 59999);
      Assert.Contains(csv, line => line.EndsWith(";IO-Link Event;0x8C10 IODD Event Name ToDO Appears "));
      RecordingIsListedUnderRecordings();
    }

    // The one stored recording zip has its FileDetails row and is listed under Storage → Recordings; then both go. Its name.
    internal string RecordingIsListedUnderRecordings()
    {
      var name = Path.GetFileNameWithoutExtension(Directory.GetFiles(App.DirectoryService.RecordedDataPath(), "*.zip").Single());
      var row = App.Database.GetAllStoredFiles().Single(stored => stored.Name == name);
      var recordings = StoredFilesTests.Open(navigation.RootPage, () => navigation.CurrentPage, "TxtRecordings");
      Assert.Contains(name, recordings.FilesLoadedFromPlug.Select(file => file.Name));
      App.Database.RemoveFileData(row);
      Directory.Delete(App.DirectoryService.RecordedDataPath(), true);
      return name;
    }

    [Fact]
    public void InlineAdapterInfoRefusesAnEmptyNameRenamesThePlugAndAFactoryResetBringsItsFirstNameBack()
    {
      var cockpit = ConnectInlinePlug();
      AdapterInfoPageModel OpenAdapterInfo(string name)
      {
        Run(() => AppUiTests.Tap(cockpit.HamburgerSlideMenu, Menu.AdapterInfo));
        Until(() => navigation.CurrentPage is AdapterInfoPage);
        var info = (AdapterInfoPageModel)navigation.CurrentPage.BindingContext;
        Until(() => info.SerialNumber == "000100001" && info.NewPlugName == name);
        return info;
      }

      var info = OpenAdapterInfo("E30446 000100001");
      Assert.Equal(("1.0.0", "Plug Vendor", "www.vendor.example", "E30446", "IO-Link Bluetooth inline adapter", "AA"),
        (info.PlugFirmwareVersion, info.Vendor, info.VendorText, info.ProductName, info.ProductText, info.Revision));
      // An empty name shows the page's message and is not sent when the page is left.
      Run(() => info.NewPlugName = "");
      Assert.True(info.IsNewPlugNameErrorVisible);
      Run(() => navigation.PopAsync());

      info = OpenAdapterInfo("E30446 000100001");
      Run(() => info.NewPlugName = "Line 7");
      Assert.False(info.IsNewPlugNameErrorVisible);
      Run(() => navigation.PopAsync());

      info = OpenAdapterInfo("Line 7");
      Run(() => info.OnRestoreFactorySettingsCommand.Execute(null));
      Run(() => TopDialog().PosCommand.Execute(null));
      Until(() => info.NewPlugName == "E30446 000100001");
    }

    [Fact]
    public void MultiAdapterInfoShowsTheAdaptersValuesARenameReadsBackAndAFactoryResetBringsItsFirstNameBack()
    {
      var info = OpenAdapterPage<POC_Area.PageModels.MultiAdapterInfoPageModel>(Menu.AdapterInfo);
      Until(() => info.MultiAdapterName == "E30484 BTMulti" && info.Revision == "AA" && PopupNavigation.Instance.PopupStack.Count == 0);
      Assert.Equal((MockApiClient.Instance.ConnectedMaster.SerialNumber, "1.0.0", "Adapter Vendor", "www.vendor.example", "E30484", "IO-Link Bluetooth multi adapter"),
        (info.SerialNumber, info.FirmwareVersion, info.Vendor, info.VendorText, info.ProductName, info.ProductText));

      // A new name is sent when the page is left, and read back when it opens again.
      Run(() => info.MultiAdapterName = "VE-Adapter-One");
      Run(() => navigation.PopAsync());
      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, Menu.AdapterInfo));
      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.MultiAdapterInfoPageModel reopened && reopened != info);
      info = (POC_Area.PageModels.MultiAdapterInfoPageModel)navigation.CurrentPage.BindingContext;
      // Once the page's reads have ended (its wait popup closed, which would close the reset's question too).
      Until(() => info.MultiAdapterName == "VE-Adapter-One" && PopupNavigation.Instance.PopupStack.Count == 0);

      Run(() => info.OnRestoreFactorySettingsCommand.Execute(null));
      Until(() => TopDialog() != null);
      Run(() => TopDialog().PosCommand.Execute(null));
      Until(() => info.MultiAdapterName == "E30484 BTMulti");
      // The page's reads (the port device's tags among them) are answered before the adapter goes (Dispose).
      Until(QueueIdle);
    }

    [Fact]
    public void MultiAdapterKeepsTheSecurityModeAndPasswordSetOnThePasswordPage()
    {
      var password = OpenAdapterPage<MultiAdapterManagePasswordPageModel>(Menu.ManagePassword);
      // The adapter's identity read: security off.
      Until(QueueIdle);
      Run(() => { });
      Assert.False(password.IsToggledSwitch);
      // Security on with a password: both sent when the page is left; the adapter's identity shows the mode when it opens again.
      Run(() => { password.IsToggledSwitch = true; password.PasswordField = "s3cret"; });
      Run(() => navigation.PopAsync());
      Until(() => PlugCommandApi.Constants.AuthConstants.IsPasswordRequired);
      Run(() => AppUiTests.Tap(((BasePageModel)navigation.CurrentPage.BindingContext).HamburgerSlideMenu, Menu.ManagePassword));
      Until(() => navigation.CurrentPage.BindingContext is MultiAdapterManagePasswordPageModel reopened && reopened != password);
      password = (MultiAdapterManagePasswordPageModel)navigation.CurrentPage.BindingContext;
      Until(() => password.IsToggledSwitch && password.PasswordField == "s3cret");

      // Security off again: the requests of later tests carry no password.
      Run(() => password.IsToggledSwitch = false);
      Run(() => navigation.PopAsync());
      Until(() => !PlugCommandApi.Constants.AuthConstants.IsPasswordRequired && QueueIdle());
      Run(() => Application.Current.Properties.Remove("passwordBTAdapter"));
    }

    // A firmware file of these bytes picked on the update page and its update confirmed, until the page's message; then the file goes.
    internal void UpdateFirmware(MultiAdapterUpdatePageModel update, string name, byte[] bytes, string message)
    {
      var file = Path.Combine(Path.GetTempPath(), $"{name}-{Environment.ProcessId}.bin");
      File.WriteAllBytes(file, bytes);
      Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, file);
      try
      {
        Run(() => update.BrowseFirmwareFileCommand.Execute(null));
        Until(() => update.FileName == Path.GetFileName(file) && update.IsImportButtonEnabled);
        Run(() => update.ImportFirmwareCommand.Execute(null));
        Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is FirmwareUpdatePopup);
        Run(() => TopDialog().PosCommand.Execute(null));
        Until(() => TopDialog()?.Caption == Text(message));
      }
      finally
      {
        Environment.SetEnvironmentVariable(Plugin.FilePicker.FilePickerImplementation.PickFileVariable, null);
        File.Delete(file);
      }
    }

    [Fact]
    public void MultiAdapterFirmwareUpdateRefusesAFileBeyondItsContainerAndInstallsOneWithinIt()
    {
      var update = OpenAdapterPage<MultiAdapterUpdatePageModel>(Menu.UpdateAdapter);
      // A file a byte beyond the adapter's firmware container (256 KiB) gets the page's message; one within it goes in chunks
      // and is installed: the adapter then runs it (its version carries the file's CRC).
      var firmware = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7 % 251)).ToArray();
      foreach (var (name, bytes, message) in new[] { ("large", new byte[262145], "DlgFirmwareUploadUpdateLargeEntity"), ("adapter", firmware, "DlgFirmwareUploadSuccessMsg") })
      {
        UpdateFirmware(update, name, bytes, message);
        Run(() => PopupNavigation.Instance.PopAllAsync(false));
      }

      Run(() => AppUiTests.Tap(update.HamburgerSlideMenu, Menu.AdapterInfo));
      Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.MultiAdapterInfoPageModel);
      var info = (POC_Area.PageModels.MultiAdapterInfoPageModel)navigation.CurrentPage.BindingContext;
      Until(() => info.FirmwareVersion == $"1.0.0+{firmware.Aggregate((ushort)0, Util.CalcCRC):X4}");
      Until(QueueIdle);
    }
  }
}
