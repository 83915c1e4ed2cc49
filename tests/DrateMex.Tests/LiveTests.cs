/*
 * Inside an opened cockpit: live process values and IO-Link events of a port of a simulated master
 * (mock mode), the licence gate's refusal and the inline cockpit's errors (its values and events: ConnectTests).
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Pages;
using DrateMex.Platform;
using DrateMex.Resources.Themes.cmnThemes;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using FreshMvvm;
using MockApiClientLib;
using MockApiClientLib.ClientMasterConfig;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using IoLinkSimulator.Models.ClientMasterConfig;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static DrateMex.Tests.MainLoop;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;
using InlinePlug = DrateMex.Tests.PlugCommandTests.InlinePlug;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class LiveTests : IDisposable
  {
    readonly NavigationPage navigation;
    // The UI language App sets at its start (pvrResource.Culture), by whose name the IODD texts are chosen.
    static readonly PropertyInfo culture = typeof(App).Assembly.GetType("DrateMex.Resources.Localization.cmnLocalization.pvrResource").GetProperty("Culture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

    public LiveTests()
    {
      // The app's data (its IODD catalogue) in a folder of this run.
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", Path.Combine(Path.GetTempPath(), "DrateMexLiveTests-" + Environment.ProcessId));
      IoddParserTests.Open();
      culture.SetValue(null, new System.Globalization.CultureInfo("en"));
      navigation = MainLoop.Load();
    }

    public void Dispose()
    {
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      ProcessValueParser.Instance.CleanUpResources();
      ProcessValueParser.Instance.EventsAvailable = new();
      ProcessValueParser.Instance.PastEvents = new();
      if (CrossBluetooth.UseMock)
      {
        // The unsubscriptions the cockpit sent as it closed are answered before the mock goes.
        Until(ConnectTests.QueueIdle);
        MockApiClient.Instance.DisconnectApiClient();
        Until(() => !MockApiClient.Instance.IsClientInitialized);
      }
      CrossBluetooth.UseMock = false;
      App.CommonStates.SelectedConnection = null;
      App.SelectedPortNumber = 0;
      ProcessValueParser.VendorIDInDecimal = ProcessValueParser.DeviceIDInDecimal = 0;
      IoddParserTests.Open();
      culture.SetValue(null, null);
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
    }

    static bool Until(Func<bool> condition) => Headless.Forms.MainLoop.RunUntil(condition, TimeSpan.FromSeconds(15));

    // A two-port simulated master (310/595 on both ports), connected through the mock, the port
    // chosen as the master overview does.
    void ConnectAndChoosePort(int port, Action<DeviceProvisioningConfiguration> device)
    {
      CrossBluetooth.UseMock = true;
      Assert.True(CrossBluetooth.Current.ConnectDeviceAsync(new BluetoothConnection { AdapterType = PlugType.Multi }).Wait(TimeSpan.FromSeconds(10)));
      var configuration = MasterConfiguration.GetDefaultConfiguration(2).Item1;
      device(configuration.DeviceProvisioningConfigurations[port - 1]);
      var before = MockApiClient.Instance.MasterId;
      // The mock client's async void calls are made on the main loop, as the app makes them (else xunit waits after the test
      // for a resume queued on a loop no one runs).
      Headless.Forms.MainLoop.Post(() => MockApiClient.Instance.ProvisionMaster(configuration));
      Assert.True(Until(() => MockApiClient.Instance.MasterId != before && Guid.TryParse(MockApiClient.Instance.MasterId, out _)));

      App.CommonStates.SelectedConnection = new BluetoothConnection { AdapterType = PlugType.Multi };
      App.SelectedPortNumber = port;
      ProcessValueParser.VendorIDInDecimal = int.Parse(configuration.DeviceProvisioningConfigurations[port - 1].VendorId);
      ProcessValueParser.DeviceIDInDecimal = int.Parse(configuration.DeviceProvisioningConfigurations[port - 1].DeviceId);
    }

    // Port 2 (vendor 310, device 595), its IODD in the app's IODD catalogue, tapped on the master overview: the SSC cockpit.
    POC_Area.PageModels.CockpitCarouselPageModel OpenSscCockpitOfPort2(uint eventsTimerInterval)
    {
      Catalogue("595");
      ConnectAndChoosePort(2, d => d.EventsTimerInterval = eventsTimerInterval);
      TapPort(2);
      Assert.True(Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.CockpitCarouselPageModel));
      return (POC_Area.PageModels.CockpitCarouselPageModel)navigation.CurrentPage.BindingContext;
    }

    // The inline plug's cockpit, its plug answering every command with the given value.
    DrateMex.PageModels.CockpitCarouselPageModel OpenInlineCockpit(string value)
    {
      InlinePlug.Reply = Encoding.Latin1.GetBytes("{\"adr\":\"/iolink_device/live_process_data/getdata\",\"code\":200,\"cid\":1,\"data\":{\"value\":\"" + value + "\"}}");
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, InlinePlug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      App.CommonStates.SelectedConnection = new BluetoothConnection { AdapterType = PlugType.BtInline };
      var page = FreshPageModelResolver.ResolvePageModel<DrateMex.PageModels.CockpitCarouselPageModel>();
      Run(() => navigation.PushAsync(page));
      return (DrateMex.PageModels.CockpitCarouselPageModel)page.BindingContext;
    }

    // The master overview of the simulated master as the app opens it after connecting; port 1, holding the given
    // device with its IODD in the app's IODD catalogue, is tapped.
    void TapPort1(string deviceId)
    {
      Catalogue(deviceId);
      ConnectAndChoosePort(1, d => d.DeviceId = deviceId);
      TapPort(1);
    }

    [Theory]
    [InlineData("706", typeof(PageModels.MultiAdapter.TNSensorPageModels.TNCockpitCarouselHolderPageModel))]
    [InlineData("478", typeof(PageModels.MultiAdapter.LRSensorPageModels.LRCockpitCarouselHolderPageModel))]
    [InlineData("479", typeof(PageModels.MultiAdapter.LRSensorPageModels.LRCockpitCarouselHolderPageModel))]
    [InlineData("595", typeof(POC_Area.PageModels.CockpitCarouselPageModel))]
    [InlineData("967", typeof(PageModels.MultiAdapter.DTISensorPageModels.DTICockpitCarouselHolderPageModel))]
    [InlineData("1001", typeof(POC_Area.PageModels.GenericCockpitCarouselPageModel))]
    public void PortTapOpensTheHolderForItsSensorType(string deviceId, Type holder)
    {
      TapPort1(deviceId);

      Assert.True(Until(() => navigation.CurrentPage.BindingContext?.GetType() == holder));
    }

    // The VVB holders open with the cockpit parameters read from the device (IODDs in Data/Poc, also the simulation service's).
    [Theory]
    [InlineData("1028")]
    [InlineData("1367")]
    public void PortTapReadsTheDeviceBeforeOpeningTheVvbHolder(string deviceId)
    {
      TapPort1(deviceId);

      Assert.True(Until(() => navigation.CurrentPage.BindingContext is PageModels.MultiAdapter.VVBSensorPageModels.VVBCockpitCarouselHolderPageModel));
    }

    // A TCC provisioned with its IODD in the simulation service's folder: the tap reads its parameters, which hold the
    // IODD's defaults (unit °C, ASP -25, AEP 150), and the TCC holder opens with them.
    [Fact]
    public void PortTapOpensTheTccHolderWithTheValuesItsIoddGivesTheDevice()
    {
      TapPort1("1129");

      Assert.True(Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel));
      var holder = (POC_Area.PageModels.TCCSensorPageModels.TCCCockpitCarouselHolderPageModel)navigation.CurrentPage.BindingContext;
      var read = ((POC_Area.Pages.TCCSensorPages.TCCCockpitProcessValuePage)holder.CarouselPages[0])._ProcessParameterModels;
      Assert.Equal(("0", "-25", "150"), (Value("UNIT"), Value("ASP"), Value("AEP")));
      string Value(string name) => read.Single(p => p.ParameterName == name).ParameterValue;
    }

    // A device whose IODD the app's IODD catalogue lacks: the tap offers it for download from IODDfinder (the stand-in over
    // Data/Poc); accepted, the MVQ's is downloaded and its cockpit opens, the TN's, which IODDfinder lacks too, ends in "No IODD".
    [Theory]
    [InlineData("595", true)]
    [InlineData("706", false)]
    public void PortTapOffersAMissingIoddForDownload(string deviceId, bool served)
    {
      var folder = Classes.Util.GetIODDFolderPath("310", deviceId, false);
      if (Directory.Exists(folder))
        Directory.Delete(folder, true);
      var finder = IoddFinderTests.Build(Path.Combine(AppContext.BaseDirectory, "Data", "Poc"));
      finder.StartAsync().Wait();
      var finderUrl = Classes.Constants.IoddFinderUrl;
      Classes.Constants.IoddFinderUrl = finder.Urls.First();
      try
      {
        ConnectAndChoosePort(1, d => d.DeviceId = deviceId);
        TapPort(1);
        Assert.True(Until(() => TopDialog()?.Caption == Text("DlgLoadIODDConfirm")));
        Run(() => Headless.Forms.MainLoop.Post(() => TopDialog().PosCommand.Execute(null)));

        if (served)
          Assert.True(Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.CockpitCarouselPageModel && Directory.GetFiles(folder, "*.xml").Length == 1));
        else
          Assert.True(Until(() => TopDialog()?.Caption == Text("DlgNoIODD") && navigation.CurrentPage.BindingContext is PageModels.MasterOverviewPageModel));
      }
      finally
      {
        Classes.Constants.IoddFinderUrl = finderUrl;
        finder.DisposeAsync().AsTask().Wait();
      }
    }

    [Fact]
    public void SimulatedProcessValueReachesTheSscCockpit()
    {
      ParameterConfigurationSingleton.CurrentProcessValue = -1;
      OpenSscCockpitOfPort2(0);

      Assert.True(Until(() => ParameterConfigurationSingleton.CurrentProcessValue >= 0));
    }

    [Fact]
    public void SimulatedEventReachesTheEventsList()
    {
      var cockpit = OpenSscCockpitOfPort2(300);
      var events = cockpit.CarouselPages[1].BindingContext;
      var active = (IList)events.GetType().GetProperty("ActiveEvents").GetValue(events);

      Assert.True(Until(() => active.Count > 0));
      var shown = (Models.DeviceEventsModel)active[0];
      Assert.Equal("0x8C10", shown.EventCode);
      Assert.StartsWith("Process data uncertain", shown.EventDescription);
    }

    [Fact]
    public void GenericCockpitShowsTheSimulatedValuesAndLastEvent()
    {
      ConnectAndChoosePort(1, d => (d.VendorId, d.DeviceId, d.EventsTimerInterval) = ("4711", "1001", 300));
      // The generic cockpit is made with the generic parameters provider, which ServiceProvider registers at its first use.
      ServiceProvider.Resolve<ITemplateParametersProvider>();
      var page = FreshPageModelResolver.ResolvePageModel<POC_Area.PageModels.GenericCockpitCarouselPageModel>(1);
      Run(() => navigation.PushAsync(page));
      var values = (POC_Area.PageModels.GenericProcessValuePageModels.GenericCockpitProcessValuePageModel)((POC_Area.PageModels.GenericCockpitCarouselPageModel)page.BindingContext).CarouselPages[0].BindingContext;

      Assert.True(Until(() => values.ProcessValueList?.Any(v => v.Desc == "Temperature") == true));
      Assert.True(Until(() => values.LastEvent?.EventCode == "0x8C10"));
    }

    [Fact]
    public void GateRefusalInTheSscCockpitDropsTheValuesItCannotDecode()
    {
      OpenSscCockpitOfPort2(0);
      IoddServiceFactory.Init("YOUR_APP_ID", "YOUR_APP_SECRET");
      Run(() => ParameterConfigurationSingleton.CurrentProcessValue = -1);

      Assert.False(Headless.Forms.MainLoop.RunUntil(() => ParameterConfigurationSingleton.CurrentProcessValue >= 0, TimeSpan.FromSeconds(3)));
    }

    [Theory]
    [InlineData(true, "0C800000", "No IODD")]
    [InlineData(false, "", "IO-Link error")]
    public void InlineCockpitShowsItsErrorWhenTheGateRefusesOrNoDataComes(bool gateRefuses, string value, string caption)
    {
      ProcessValueParser.VendorIDInDecimal = 4711;
      ProcessValueParser.DeviceIDInDecimal = 1001;
      if (gateRefuses)
        IoddServiceFactory.Init("YOUR_APP_ID", "YOUR_APP_SECRET");
      OpenInlineCockpit(value);

      Assert.True(Until(() => PopupNavigation.Instance.PopupStack.OfType<zennetraPopupPage>().Any(p => (p.BindingContext as zennetraDialogObject)?.Caption == caption)));
    }
  }
}
