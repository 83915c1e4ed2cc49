/*
 * Device info and parameterization of a connected port: the test IODD's device (TS-100) on port 1 of a master the
 * simulation service provisions, reached through the mock adapter; an MVQ's template parameterization on that port;
 * the IODD library is opened behind its gate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Classes.ParameterizationConfiguration;
using CustomDeviceParameterEditEntryDto = DrateMex.Models.CustomDeviceParameterEditEntryDto;
using DrateMex.PageModels;
using DrateMex.PageModels.MultiAdapter;
using DrateMex.Pages;
using DrateMex.Platform;
using DrateMex.POC_Area.Classes.IoTCoreClasses.Models;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Themes.cmnThemes;
using DrateMex.Services.TemplateParameters;
using FreshMvvm;
using IoLinkSimulator.Models.ClientMasterConfig;
using MockApiClientLib;
using MockApiClientLib.ClientMasterConfig;
using PlugCommandApi.IoTCommandServices;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using UIComponent;
using Xamarin.Forms;
using Xunit;
using static DrateMex.Tests.MainLoop;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class ParameterizationTests : IDisposable
  {
    readonly NavigationPage navigation;
    readonly BluetoothConnection connection = new BluetoothConnection { DeviceID = "00:11:22:33:44:55", DeviceName = "Mock master", AdapterType = PlugType.Multi };

    public ParameterizationTests()
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", Path.Combine(Path.GetTempPath(), "DrateMexParameterizationTests-" + Environment.ProcessId));
      IoddParserTests.Open();
      // The UI language, as the app's start sets it.
      SetCulture(new CultureInfo("en"));
      navigation = MainLoop.Load();

      // The TS-100 of the test IODDs on port 1, connected as the scan page connects the tapped adapter.
      Provision("4711", "1001");
      CrossBluetooth.UseMock = true;
      App.CommonStates.SelectedConnection = connection;
      Run(() => CrossBluetooth.Current.ConnectDeviceAsync(connection).Wait());
      // The master's details as the master overview reads them, then its port as the tile tap chooses it.
      var details = false;
      Assert.True(IoTMasterService.Instance.GetIoLinkMasterDetail(r => details = true));
      Assert.True(Until(() => details));
      App.SelectedPortNumber = 1;
      ProcessValueParser.VendorIDInDecimal = 4711;
      ProcessValueParser.DeviceIDInDecimal = 1001;
      // The parameter services, as the master overview's tile tap first resolves them.
      Services.ServiceProvider.Resolve<Services.GenericParameters.IGenericParametersProvider>();
    }

    public void Dispose()
    {
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      // The unsubscriptions the cockpit sent as it closed are answered before the mock goes (a next test may stop its client).
      Until(ConnectTests.QueueIdle);
      ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Clear();
      // The template read's parameters, from which the next SSC cockpit would take its own.
      Template.Clean();
      CrossBluetooth.UseMock = false;
      App.CommonStates.SelectedConnection = null;
      App.SelectedPortNumber = 0;
      ProcessValueParser.VendorIDInDecimal = ProcessValueParser.DeviceIDInDecimal = 0;
      SetCulture(null);
    }

    static void SetCulture(CultureInfo culture) =>
      typeof(App).Assembly.GetType("DrateMex.Resources.Localization.cmnLocalization.pvrResource").GetProperty("Culture", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, culture);

    static bool Until(Func<bool> condition) => Headless.Forms.MainLoop.RunUntil(condition, TimeSpan.FromSeconds(15));

    // A master with the device on port 1 (or portNo), provisioned by the simulation service.
    static void Provision(string vendorId, string deviceId, int portNo = 1)
    {
      var client = MockApiClient.Instance;
      var before = client.MasterId;
      Headless.Forms.MainLoop.Post(() => client.ProvisionMaster(new MasterConfiguration { DeviceProvisioningConfigurations = new List<DeviceProvisioningConfiguration> { new DeviceProvisioningConfiguration { VendorId = vendorId, DeviceId = deviceId, PortNo = portNo } } }));
      Assert.True(Until(() => client.MasterId != before && Guid.TryParse(client.MasterId, out _)));
    }

    // Runs the action on the main loop, so that what it starts resumes there, then lets the loop run a moment.
    static void Run(Action action) => MainLoop.Run(() => Headless.Forms.MainLoop.Post(action));

    // The generic cockpit of the port reads the device's parameters; the parameterization page shows them.
    GenericParameterizationPageModel OpenGenericParameterization()
    {
      var cockpit = FreshPageModelResolver.ResolvePageModel<GenericCockpitCarouselPageModel>(1);
      Run(() => navigation.PushAsync(cockpit));
      var cockpitModel = (GenericCockpitCarouselPageModel)cockpit.BindingContext;
      Run(() => cockpitModel.OnReadFromDeviceClicked());
      Assert.True(Until(() => ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0));
      var page = FreshPageModelResolver.ResolvePageModel<GenericParameterizationPageModel>(true);
      Run(() => navigation.PushAsync(page));
      return (GenericParameterizationPageModel)page.BindingContext;
    }

    static CustomDeviceParameterEditEntryDto Parameter(string dataId) =>
      ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.SelectMany(s => s.Parameters).FirstOrDefault(p => p.DeviceParameterDto.DeviceParameter.DataId == dataId);

    // A request to the simulation service itself, made and answered on the main loop.
    static T Reply<T>(Action<Action<T>> request)
    {
      var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
      Headless.Forms.MainLoop.Post(() => request(x => reply.TrySetResult(x)));
      Assert.True(Until(() => reply.Task.IsCompleted));
      return reply.Task.Result;
    }

    static ITemplateParametersProvider Template => Services.ServiceProvider.Resolve<ITemplateParametersProvider>();

    // SSC 1's SP1 as the MVQ template's switch points menu holds it.
    static ReferencedDataModel Sp1 => Template.GetDeviceDto().ParametersMenuDtos.Single(m => m.Id == "switchpoints").ParameterDtos[0].ReferencedDataModel;

    // An MVQ (310/595: the tests' IODD of Data/Poc, in the app's IODD catalogue) on port 1, its SSC 1 switch points SP1 20
    // and SP2 40. Its SSC cockpit, opened by the port tap, reads the device's parameters by the device's template; the menu's
    // "parameterization" opens the template's parameterization page.
    ParameterizationJSONUIPageModel OpenTemplateParameterization()
    {
      Catalogue("595");
      Provision("310", "595");
      Assert.True(Reply<bool>(cb => MockApiClient.Instance.WriteAcyclicDataToDevice(64, 0, "00140028", 1, cb)));
      TapPort(1);
      Assert.True(Until(() => navigation.CurrentPage.BindingContext is POC_Area.PageModels.CockpitCarouselPageModel));
      var cockpit = (POC_Area.PageModels.CockpitCarouselPageModel)navigation.CurrentPage.BindingContext;
      Run(() => cockpit.OnReadFromDeviceClicked());
      Assert.True(Until(() => Template.GetParameterMenus().Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0));
      Run(() => typeof(POC_Area.PageModels.CockpitCarouselPageModel).GetMethod("OnMenuTappedEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cockpit, new object[] { null, new HamburgerEventArgs<string>("parameterization") }));
      Assert.True(Until(() => navigation.CurrentPage.BindingContext is ParameterizationJSONUIPageModel));
      return (ParameterizationJSONUIPageModel)navigation.CurrentPage.BindingContext;
    }

    internal static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

    internal static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

    [Fact]
    public void TemplateParameterizationShowsTheDeviceValueAndWritesAnEditThatReadsBack()
    {
      var model = OpenTemplateParameterization();
      var edited = Sp1;
      Assert.Equal(("20", "20"), (edited.CurrentValue, edited.NewValue));
      Assert.Contains(model.CarouselPages, p => Tree(p).Any(e => e.BindingContext is ParameterDto d && d.ReferencedDataModel == edited));

      Run(() => edited.NewValue = "25");
      Run(() => model.OnWriteToDeviceClicked());

      // After the write the page reads the device again: SP1 comes back in a new model; SP2, which the template does not show, kept its value.
      Assert.True(Until(() => Sp1 != edited && Sp1.CurrentValue == "25" && PopupNavigation.Instance.PopupStack.Count == 0));
      Assert.Equal("00190028", Reply<ReadAcyclicDataResponse>(cb => MockApiClient.Instance.ReadAcyclicDataFromDevice(64, 0, 1, cb)).Value);
    }

    [Fact]
    public void EditBeyondTheIoddRangeIsRefusedAndOneBeyondTheTemplateRuleFlagged()
    {
      var model = OpenTemplateParameterization();
      var control = model.CarouselPages.SelectMany(Tree).OfType<zennetraGenericParameterControl>().Single(c => ((ParameterDto)c.BindingContext).ReferencedDataModel == Sp1);

      // SP1's entry popup, opened by a tap on its control.
      Run(() => Tap((View)control.Content));
      var popup = Assert.IsType<zennetraEntryPopUp>(PopupNavigation.Instance.PopupStack.Last());
      var entry = popup.FindByName<zennetraEntryParameterControl>("InputValue");
      // Beyond the IODD's range (-180..180) the popup refuses the value with its range text and stays open.
      Run(() => entry.FindByName<Entry>("InputValue").Text = "500");
      Run(() => Tap((View)popup.FindByName<Label>("PosLabelControl").Parent));
      Assert.Equal("Upper range value error", entry.FindByName<Label>("ValidationLabel").Text);
      Assert.Same(popup, PopupNavigation.Instance.PopupStack.Last());
      Assert.Equal("20", Sp1.NewValue);

      // Within it, 120 is taken, but breaks the template's rule "[ref#Current] <= 90". A letter typed into its middle is
      // taken back, and its digits stay.
      Run(() => entry.FindByName<Entry>("InputValue").Text = "120");
      Run(() => entry.FindByName<Entry>("InputValue").Text = "1x20");
      Assert.Equal("120", entry.FindByName<Entry>("InputValue").Text);
      Run(() => Tap((View)popup.FindByName<Label>("PosLabelControl").Parent));

      Assert.True(Until(() => control.zennetraIsErrValue && model.IsWarningVisible));
      Assert.Equal("120", Sp1.NewValue);
      Assert.Equal("SP1 must not exceed 90", control.zennetraErrorMessage);
    }

    [Fact]
    public void EachOverviewTileOpensItsOwnPageWithItsTitle()
    {
      var model = OpenGenericParameterization();
      var carousel = ((Page)navigation.CurrentPage).FindByName<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>("CarouselViewControl");
      var tiles = Tree(model.OverviewStackLayout).OfType<zennetraParameterOverviewTile>().ToList();
      Assert.Equal(new[] { "Parameter", "Diagnosis" }, tiles.Select(t => t.zennetraTitle));

      for (var position = 0; position < tiles.Count; position++)
      {
        Run(() => Tap(Tree(tiles[position]).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())));
        Assert.Equal((position, tiles[position].zennetraTitle), (carousel.Position, model.PageTitle));
      }
    }

    [Fact]
    public void ParameterReadFromTheDeviceShowsInTheGenericPage()
    {
      var model = OpenGenericParameterization();

      // The simulated device's setpoint (index 64) as its IODD gives it.
      Assert.Equal("100", Parameter("V_Setpoint").NewValue);
      Assert.NotEmpty(model.CarouselPages);
    }

    [Fact]
    public void WrittenParameterReachesTheDeviceAndReadsBack()
    {
      var model = OpenGenericParameterization();
      var edited = Parameter("V_Setpoint");
      edited.NewValue = "250";

      Run(() => model.OnWriteToDeviceClicked());

      // After the write the page reads the device again: the setpoint comes back in a new entry.
      Assert.True(Until(() => Parameter("V_Setpoint") is { } read && read != edited && read.NewValue == "250" && PopupNavigation.Instance.PopupStack.Count == 0));
      Assert.Equal("00FA", (Reply<ReadAcyclicDataResponse>(cb => MockApiClient.Instance.ReadAcyclicDataFromDevice(64, 0, 1, cb))).Value);
    }

    [Fact]
    public void RefusedWriteAsksAndItsOkReadsTheDeviceAgain()
    {
      // A TS-200 (no block parameterization): a refused write asks whether to read the device again.
      Provision("4711", "1002");
      ProcessValueParser.DeviceIDInDecimal = 1002;
      var model = OpenGenericParameterization();
      var edited = Parameter("V_Range");
      edited.NewValue = "5";
      // The simulation now has the device on port 2: port 1 refuses the write.
      Provision("4711", "1002", 2);
      var console = new StringWriter();
      var output = Console.Out;
      Console.SetOut(console);
      try
      {
        Run(() => model.OnWriteToDeviceClicked());

        // The platform shows the alert and answers OK: the page reads port 1 again (now empty) into parameters made anew.
        Assert.True(Until(() => Parameter("V_Range") != edited && PopupNavigation.Instance.PopupStack.Count == 0));
        Assert.Contains("Alert: \"", console.ToString());
        Assert.Contains("Range\" [OK] [Cancel]", console.ToString());
      }
      finally
      {
        Console.SetOut(output);
      }
    }

    [Fact]
    public void LrpExportWritesItsFileAndFileDetailsRowAndOffersItForSharing()
    {
      var model = OpenGenericParameterization();
      Parameter("V_Setpoint").NewValue = "250";
      var console = new StringWriter();
      var stdout = Console.Out;
      Console.SetOut(console);
      try
      {
        Run(() => model.ExportLRPFilesClicked());
        Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is zennetraPopupPage));
        Run(() => ((zennetraDialogObject)PopupNavigation.Instance.PopupStack.Last().BindingContext).PosCommand.Execute(null));
        Assert.True(Until(() => console.ToString().Contains("Share: ")));
      }
      finally
      {
        Console.SetOut(stdout);
      }

      var row = App.Database.GetAllStoredFiles().First();
      var path = Path.Combine(App.DirectoryService.LRPFilesPath(), row.Name);
      try
      {
        Assert.EndsWith(".lrp", row.Name);
        Assert.Contains(path, console.ToString());
        Assert.Contains("250", File.ReadAllText(path));
      }
      finally
      {
        File.Delete(path);
        App.Database.RemoveFileData(row);
      }
    }

    [Fact]
    public void DeviceInfoShowsTheIdentificationReadFromTheDeviceNamedFromItsIodd()
    {
      var page = FreshPageModelResolver.ResolvePageModel<DeviceInfoPageModel>("true");
      Run(() => navigation.PushAsync(page));
      var model = (DeviceInfoPageModel)page.BindingContext;

      // Read from the device: its identification and the revisions and tags by acyclic reads; named from the IODD: family and description.
      Assert.True(Until(() => model.Revision == "1.0 / 1.0" && model.LocationTag == "***" && !string.IsNullOrEmpty(model.AppSpecTag)));
      Assert.Equal(("Device 1001", "1001 d (4711 d)", "***", "***"), (model.ProductName, model.DeviceId, model.FunctionTag, model.AppSpecTag));
      Assert.Equal("Temperature test sensor", model.DeviceDescription);
      Assert.Equal("Test sensors", model.ProductFamily);
    }
  }

  // The master's network parameters, reached from the master overview's header, on a master the simulation service provisions.
  [Collection("simulator")]
  public class MasterParameterTests : IDisposable
  {
    readonly NavigationPage navigation;
    readonly BluetoothConnection connection = new BluetoothConnection { DeviceID = "00:11:22:33:44:55", DeviceName = "Mock master", AdapterType = PlugType.Multi };

    public MasterParameterTests()
    {
      navigation = MainLoop.Load();
      var client = MockApiClient.Instance;
      var before = client.MasterId;
      client.ProvisionMaster(new MasterConfiguration { DeviceProvisioningConfigurations = new List<DeviceProvisioningConfiguration> { new DeviceProvisioningConfiguration { VendorId = "4711", DeviceId = "1001", PortNo = 1 } } });
      Assert.True(Until(() => client.MasterId != before && Guid.TryParse(client.MasterId, out _)));
      CrossBluetooth.UseMock = true;
      App.CommonStates.SelectedConnection = connection;
      Run(() => CrossBluetooth.Current.ConnectDeviceAsync(connection).Wait());
    }

    public void Dispose()
    {
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      CrossBluetooth.UseMock = false;
      App.CommonStates.SelectedConnection = null;
    }

    static bool Until(Func<bool> condition) => Headless.Forms.MainLoop.RunUntil(condition, TimeSpan.FromSeconds(15));

    static void Run(Action action) => MainLoop.Run(() => Headless.Forms.MainLoop.Post(action));

    [Fact]
    public void MasterParametersShowTheSimulatedMasterAndAWrittenAddressReadsBack()
    {
      var overview = FreshPageModelResolver.ResolvePageModel<MasterOverviewPageModel>();
      Run(() => navigation.PushAsync(overview));
      var overviewModel = (MasterOverviewPageModel)overview.BindingContext;
      Assert.True(Until(() => overviewModel.BindingModel.PortList?.Count > 0));
      var read = overviewModel.BindingModel;

      Run(() => overviewModel.NavigateToMasterParamterPageCommand.Execute(null));
      Assert.True(Until(() => navigation.CurrentPage.BindingContext is MasterParameterPageModel));
      var model = (MasterParameterPageModel)navigation.CurrentPage.BindingContext;
      // The master on the loopback network the service was reached through, with a MAC address of its own.
      Assert.True(Until(() => model.IPAddress == "127.0.0.1"));
      Assert.Equal(("255.0.0.0", "0.0.0.0"), (model.SubnetMask, model.DefaultGateway));
      Assert.Matches("^02(:[0-9A-F]{2}){5}$", model.MacAddress);

      Run(() => { model.IPAddress = "127.0.0.2"; model.IPAddressCommand.Execute(null); model.WriteToDeviceCommand.Execute(null); });
      Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is zennetraPopupPage));
      Run(() => PopupNavigation.Instance.PopAllAsync(false));
      Run(() => navigation.PopAsync());

      // The overview reads the master again on its return: the written address, the rest as it was.
      Assert.True(Until(() => overviewModel.BindingModel != read && overviewModel.BindingModel.IpAddress == "127.0.0.2"));
      Assert.Equal((read.SubnetMask, read.DefaultGateway, read.MacAddress), (overviewModel.BindingModel.SubnetMask, overviewModel.BindingModel.DefaultGateway, overviewModel.BindingModel.MacAddress));
    }
  }
}
