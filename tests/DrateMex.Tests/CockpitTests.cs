/*
 * The POC cockpit screens as their holders build them, on the stand-in platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Platform;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Themes.cmnThemes;
using FreshMvvm;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using Xunit;
using static DrateMex.Tests.MainLoop;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  [Collection("simulator")]
  public class CockpitTests : IDisposable
  {
    readonly NavigationPage navigation;

    public CockpitTests()
    {
      // The app's data (its IODD catalogue) in a folder of this run.
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DrateMexCockpitTests-" + Environment.ProcessId));
      IoddParserTests.Open();
      navigation = MainLoop.Load();
      MultiAdapterTests.ScriptedAdapter.Answer = r => (200, null);
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, MultiAdapterTests.ScriptedAdapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
    }

    public void Dispose()
    {
      Run(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync());
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Clear();
      ParameterConfigurationSingleton.CurrentProcessValue = 0;
      POC_Area.Pages.ConfigureSSCPage._ChartData?.Clear();
      ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
      Drain();
      CrossBluetooth.UseMock = false;
      Strings.SetValue(null, null);
      ParameterizationBasePageModel.BindingModels = null;
      ParameterizationBasePageModel.TCCBindingModels = null;
      ParameterizationBasePageModel.ProcessValueForParameterModel = null;
      // The parameterization page the test opened, which a TCC holder's next read would still call back.
      typeof(ParameterizationBasePageModel).GetProperty("UICallBack", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      Classes.BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal = Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal = 0;
      App.SelectedPortNumber = 0;
      IoddParserTests.Open();
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
    }

    // One more request after all sent before: its reply means the queue has done theirs (so no call to the
    // simulation service is left open when the service stops).
    static void Drain()
    {
      var last = new PlugCommandApi.Classes.Models.IoTCore.Request.IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber ?? 1, 16, 0);
      last.CommandId = PlugCommandApi.Classes.Util.GetCommandId();
      var done = false;
      EventHandler<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs> replied = (s, e) => done |= e.CommandId == last.CommandId;
      PlugCommandApi.Queuing.QueueProcessor.Instance.CommandResponseReceived += replied;
      last.SendCommand();
      Headless.Forms.MainLoop.RunUntil(() => done, TimeSpan.FromSeconds(10));
      PlugCommandApi.Queuing.QueueProcessor.Instance.CommandResponseReceived -= replied;
    }

    // A master on the simulation service whose port holds the device of the given id (310/595 on port 2,
    // 310/1129 on port 3), the device's IODD in the app's IODD catalogue and the mock as the adapter; the device's
    // parameters hold its IODD's defaults and the given values. The port is tapped on the master overview: the device's cockpit opens with its IODD.
    static void ConnectSimulatedDevice(int port, int deviceId, params (int Index, string Value)[] parameters)
    {
      Catalogue(deviceId.ToString());
      var client = MockApiClientLib.MockApiClient.Instance;
      var before = client.MasterId;
      OnMainLoop(() => client.ProvisionMaster(IoLinkSimulator.Models.ClientMasterConfig.MasterConfiguration.GetDefaultConfiguration(3).Item1));
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => client.MasterId != before, TimeSpan.FromSeconds(10)));
      foreach (var (index, value) in parameters)
      {
        var written = false;
        OnMainLoop(() => client.WriteAcyclicDataToDevice(index, 0, value, port, ok => written = ok));
        Assert.True(Headless.Forms.MainLoop.RunUntil(() => written, TimeSpan.FromSeconds(10)));
      }
      CrossBluetooth.UseMock = true;
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.MultiPlug);
      App.SelectedPortNumber = port;
      // As the app's start sets it (App.SetUILanguage); the resource class is internal.
      Strings.SetValue(null, new System.Globalization.CultureInfo("en"));
      Classes.BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal = 310;
      Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal = deviceId;
      TapPort(port);
      var navigation = (NavigationPage)Application.Current.MainPage;
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => !(navigation.CurrentPage.BindingContext is PageModels.MasterOverviewPageModel), TimeSpan.FromSeconds(20)));
      // The tests open the device's screens themselves: back to the start, once the requests of the tap's read are answered.
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      Drain();
    }

    // The mock client's calls are async void: made on the main loop as the app makes them, they resume there. Made from
    // the test's own thread, xunit waits for their last resume after the test, which is queued on the main loop that no
    // one runs any more: the run hangs.
    static void OnMainLoop(Action call) => Headless.Forms.MainLoop.Post(call);

    static string ReadFromSimulatedDevice(int port, int index)
    {
      string value = null;
      OnMainLoop(() => MockApiClientLib.MockApiClient.Instance.ReadAcyclicDataFromDevice(index, 0, port, r => value = r.Value));
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => value != null, TimeSpan.FromSeconds(10)));
      return value;
    }

    static void Tap(Controls.HamburgerSlideMenu.HamburgerSlideMenu menu, string icon)
    {
      var image = ((Layout<View>)((Layout<View>)menu.Content).Children[2]).Children.Single(v => v.AutomationId == icon);
      image.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(image);
    }

    [Fact]
    public void TccCarouselWritesAnEditedSetPointThatReadsBack()
    {
      // The device's parameters as its IODD gives them: ASP (index 82) -25.
      ConnectSimulatedDevice(3, 1129);
      var overview = (POC_Area.Pages.TCCSensorPages.TCCParameterizationPage)FreshPageModelResolver.ResolvePageModel<POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel>();
      var overviewModel = (POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel)overview.BindingContext;
      overviewModel.StartReadingParameterValues();
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 5, TimeSpan.FromSeconds(20)));
      Run(() => navigation.PushAsync(overview));
      Assert.Equal("-25.00", overviewModel.OutputConfigPageModel.ASPTemprature);

      Run(() => overviewModel.NavigateToOutputConfigCommand.Execute(null));
      var carousel = (POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationCarouselPageModel)navigation.CurrentPage.BindingContext;
      POC_Area.PageModels.ParameterizationBasePageModel.TCCBindingModels[1].ASPTemprature = "80";
      Run(() => Tap(carousel.HamburgerSlideMenu, "write_from_device.png"));

      // The carousel goes back to the overview, which reads the device again: the edit is then the value read.
      var step = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[1];
      Assert.True(step.ContainsDirtyChange);
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => navigation.CurrentPage == overview && !step.ContainsDirtyChange, TimeSpan.FromSeconds(30)));
      Assert.Equal("80.00", overviewModel.OutputConfigPageModel.ASPTemprature);
      Assert.Equal("0050", ReadFromSimulatedDevice(3, 82));
    }

    // The TCC overview left by back with nothing edited no longer takes the device's process values.
    [Fact]
    public void TccParameterizationLeftByBackTakesNoMoreProcessValues()
    {
      ConnectSimulatedDevice(3, 1129);
      var overview = (POC_Area.Pages.TCCSensorPages.TCCParameterizationPage)FreshPageModelResolver.ResolvePageModel<POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel>();
      ((POC_Area.PageModels.TCCSensorPageModels.TCCParameterizationPageModel)overview.BindingContext).StartReadingParameterValues();
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 5, TimeSpan.FromSeconds(20)));
      Run(() => navigation.PushAsync(overview));

      Run(() => overview.NavigateBack());

      var handlers = (Delegate)typeof(ProcessValueSingleton).GetField("OnProcessValueChange", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ProcessValueSingleton.Instance);
      Assert.NotSame(overview, navigation.CurrentPage);
      Assert.DoesNotContain(overview, handlers?.GetInvocationList().Select(h => h.Target) ?? Enumerable.Empty<object>());
    }

    internal static readonly PropertyInfo Strings = typeof(App).Assembly.GetType("DrateMex.Resources.Localization.cmnLocalization.pvrResource").GetProperty("Culture", BindingFlags.Static | BindingFlags.NonPublic);

    [Fact]
    public void SscCockpitPieTakesAProcessValueUpdate()
    {
      var parameters = new List<CockpitProcessValuePage.ProcessParameterModel> { new CockpitProcessValuePage.ProcessParameterModel { ParameterName = "SP1", IsVisible = true } };
      App.SelectedPortNumber = 1;
      // A device whose template has no diagnosis menu: the carousel holds the process value and event pages.
      Services.ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>().SetDeviceDto(new Classes.GenericParameterization.Models.DeviceDto { ParametersMenuDtos = new() });
      var page = FreshPageModelResolver.ResolvePageModel<CockpitCarouselPageModel>(parameters);
      Run(() => navigation.PushAsync(page));

      ParameterConfigurationSingleton.CurrentProcessValue = 0;
      var update = new ProcessValueEventArgs { PDList = new List<DeviceProcessValueDto> { new DeviceProcessValueDto { Value = 42.5 }, new DeviceProcessValueDto { Value = 1 } } };
      Run(() => typeof(ProcessValueSingleton).GetMethod("OnProcessValueChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ProcessValueSingleton.Instance, new object[] { update }));

      Assert.Equal(42.5f, ParameterConfigurationSingleton.CurrentProcessValue);
    }

    // The TCC cockpit page on port 1 with its parameters (TEMP, REF. TEMP, OUT 2 shown; unit 0, AEP 150, ASP -25, OU2 10).
    static (POC_Area.Pages.TCCSensorPages.TCCCockpitProcessValuePage, List<CockpitProcessValuePage.ProcessParameterModel>) TccCockpitPage()
    {
      var parameters = new[] { ("TEMP", true, " "), ("REF. TEMP", true, " "), ("OUT 2", true, " "), ("UNIT", false, "0"), ("AEP", false, "150"), ("ASP", false, "-25"), ("OU2", false, "10") }
        .Select(p => new CockpitProcessValuePage.ProcessParameterModel { ParameterName = p.Item1, IsVisible = p.Item2, ParameterValue = p.Item3 }).ToList();
      App.SelectedPortNumber = 1;
      return (new POC_Area.Pages.TCCSensorPages.TCCCockpitProcessValuePage(parameters), parameters);
    }

    // A TCC update whose reference temperature has no value: the actual temperature and OUT 2 are still shown.
    [Fact]
    public void TccCockpitTakesAnUpdateWithoutAReferenceTemperature()
    {
      var (page, parameters) = TccCockpitPage();
      var update = new ProcessValueEventArgs { PDList = new List<DeviceProcessValueDto> { new DeviceProcessValueDto { Value = 20 }, new DeviceProcessValueDto(), new DeviceProcessValueDto { Value = 0 }, new DeviceProcessValueDto { Value = 1 } } };

      page.OnResposeDataReceived(null, update);

      Assert.Equal(("20.00", "1"), (parameters[0].ParameterValue, parameters[2].ParameterValue));
    }

    // A TCC update whose actual temperature is above the range while its reference temperature is within it: the error stays shown.
    [Fact]
    public void TccCockpitKeepsTheErrorOfAnActualTemperatureOutOfRange()
    {
      var (page, _) = TccCockpitPage();
      (page.AEPHighLimit, page.ASPLowLimit) = (150, -25);
      var update = new ProcessValueEventArgs { PDList = new List<DeviceProcessValueDto> { new DeviceProcessValueDto { Value = 200 }, new DeviceProcessValueDto { Value = 20 }, new DeviceProcessValueDto { Value = 0 }, new DeviceProcessValueDto { Value = 1 } } };

      page.OnResposeDataReceived(null, update);

      Assert.True(((View)page.FindByName<Label>("Errorpopup").Parent).IsVisible);
    }

    // The SSC parameterization as its overview opens it on the first switching channel, after the overview's read.
    (POC_Area.Pages.ParameterizationPage, ParameterizationCarouselPageModel, POC_Area.Pages.ConfigureSSCPage) OpenSscCarousel()
    {
      // SSC 1 at 10 degrees (index 64); the rest as the device's IODD and the service (its status, index 36: 0) give it.
      ConnectSimulatedDevice(2, 595, (64, "000A0000"));
      var overview = (POC_Area.Pages.ParameterizationPage)FreshPageModelResolver.ResolvePageModel<ParameterizationPageModel>();
      var overviewModel = (ParameterizationPageModel)overview.BindingContext;
      overviewModel.StartReadingParameterValues();
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 8, TimeSpan.FromSeconds(20)));
      Run(() => navigation.PushAsync(overview));
      Assert.Equal("10", ParameterizationBasePageModel.BindingModels[1].SSCValue);
      Run(() => overviewModel.NavigateToConfigureCommand.Execute(overviewModel.ParamMockDataModels[0]));
      // The overview shows its wait popup first, then opens the carousel.
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => navigation.CurrentPage.BindingContext is ParameterizationCarouselPageModel, TimeSpan.FromSeconds(10)));
      var carousel = (ParameterizationCarouselPageModel)navigation.CurrentPage.BindingContext;
      return (overview, carousel, (POC_Area.Pages.ConfigureSSCPage)carousel.ParameterizationPages[1]);
    }

    [Fact]
    public void SscCarouselWritesAnEditedSwitchPointThatReadsBack()
    {
      var (overview, carousel, ssc1) = OpenSscCarousel();
      var name = ssc1.FindByName<Label>("NameValue");
      Run(() => name.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(name));
      var dialog = (Pages.zennetraDialogObject)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last().BindingContext;
      dialog.Caption = "20";
      Run(() => dialog.PosCommand.Execute(null));
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => name.Text == "20.0º", TimeSpan.FromSeconds(5)));
      Run(() => Tap(carousel.HamburgerSlideMenu, "write_from_device.png"));

      // The carousel goes back to the overview, which reads the device again: the edit is then the value read.
      var step = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[1];
      Assert.True(step.ContainsDirtyChange);
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => navigation.CurrentPage == overview && !step.ContainsDirtyChange, TimeSpan.FromSeconds(30)));
      Assert.Equal("20", ParameterizationBasePageModel.BindingModels[1].SSCValue);
      Assert.Equal("00140000", ReadFromSimulatedDevice(2, 64));
    }

    [Fact]
    public void SscTeachTakesTheCurrentAngleAsSwitchPoint()
    {
      var (_, _, ssc1) = OpenSscCarousel();
      // The valve stands at 30 degrees (the live process values stopped, so none moves it).
      ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
      Drain();
      ParameterConfigurationSingleton.CurrentProcessValue = 30;
      Run(() => ssc1.FindByName<Button>("TeachButton").SendClicked());

      Assert.True(Headless.Forms.MainLoop.RunUntil(() => ParameterizationBasePageModel.BindingModels[1].SSCValue == "30", TimeSpan.FromSeconds(10)));
      Assert.Equal(("01", "41"), (ReadFromSimulatedDevice(2, 58), ReadFromSimulatedDevice(2, 2)));
    }

    // The TCC's simulation page, read from the device (the simulation switch, index 570, off) and past an answer of its poll.
    (PageModels.MultiAdapter.SimulationJSONUIPageModel Model, Services.TemplateParameters.ITemplateParametersProvider Provider) OpenReadSimulationPage()
    {
      ConnectSimulatedDevice(3, 1129);
      var provider = Services.ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>().InitDeviceDetails("310", "1129", "TT-1129", "en");
      var page = FreshPageModelResolver.ResolvePageModel<PageModels.MultiAdapter.SimulationJSONUIPageModel>();
      var model = (PageModels.MultiAdapter.SimulationJSONUIPageModel)page.BindingContext;
      Run(() => navigation.PushAsync(page));
      var template = provider.GetDeviceDto();
      model.OnReadFromDeviceClicked();
      // The read's end makes the device's values anew, and closes its dialog (a write before would share its reader).
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => provider.GetDeviceDto() != template && SimulationSwitch(provider)?.CurrentValue == "0" && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0, TimeSpan.FromSeconds(20)));

      // The page asks the device for its switch every 5 s (command id 125) and shows its answer: a change
      // follows an answer the page has shown, so that the next one comes after a write has taken the change.
      var answers = 0;
      EventHandler<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs> onAnswer = (sender, e) => answers += e.CommandId == 125 ? 1 : 0;
      PlugCommandApi.Queuing.QueueProcessor.Instance.CommandResponseReceived += onAnswer;
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => answers > 0, TimeSpan.FromSeconds(10)));
      PlugCommandApi.Queuing.QueueProcessor.Instance.CommandResponseReceived -= onAnswer;
      return (model, provider);
    }

    static Classes.GenericParameterization.Models.ReferencedDataModel SimulationSwitch(Services.TemplateParameters.ITemplateParametersProvider provider) =>
      provider.GetDeviceDto()?.SimulationMenu?.ParameterDtos?.Find(p => p.Id == "TI_S-On_Name")?.ReferencedDataModel;

    [Fact]
    public void SimulationPageSwitchesTheDeviceSimulationOn()
    {
      var (model, provider) = OpenReadSimulationPage();
      Headless.Forms.MainLoop.RunUntil(() => false, TimeSpan.FromMilliseconds(300));

      var read = provider.GetDeviceDto();
      SimulationSwitch(provider).NewValue = "1";
      model.OnWriteToDeviceClicked();

      // After the write the page reads the device again.
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => provider.GetDeviceDto() != read && SimulationSwitch(provider)?.CurrentValue == "1", TimeSpan.FromSeconds(30)));
      Assert.Equal("01", ReadFromSimulatedDevice(3, 570));
    }

    [Fact]
    public void SimulationPageAsksBeforeTheCockpitEntryDiscardsAChangedValue()
    {
      var (model, provider) = OpenReadSimulationPage();

      SimulationSwitch(provider).NewValue = "1";
      Run(() => AppUiTests.Tap(model.SlideMenu, Controls.HamburgerSlideMenu.HamburgerSlideMenu.Cockpit));

      Assert.Equal((Text("DlgGoBackToCockpit"), "1"), (TopDialog()?.Title, SimulationSwitch(provider).NewValue));
    }

    [Fact]
    public void TccSimulationSendsStartAndStop()
    {
      // The simulation step (the fifth) as a read of the device leaves it: start/stop, time, temperature and reference modes.
      ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Clear();
      for (int i = 0; i < 5; i++)
        ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Add(new ConfigurationStep());
      for (int i = 0; i < 4; i++)
        ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4].ConfigurationCommands.Add(new ConfigurationCommand<Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>
        {
          CommandType = new Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object> { Value = "0", DeviceParameterDto = new Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterEditEntryDto { Name = "P" + i, MinValue = -50, MaxValue = 150, DeviceParameter = new Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.DeviceParameterDto() } }
        });
      App.SelectedPortNumber = 1;
      var page = (POC_Area.Pages.TCCSensorPages.TCCSimulationPage)FreshPageModelResolver.ResolvePageModel<POC_Area.PageModels.TCCSensorPageModels.TCCSimulationPageModel>();
      Run(() => navigation.PushAsync(page));
      lock (MultiAdapterTests.ScriptedAdapter.Requests)
        MultiAdapterTests.ScriptedAdapter.Requests.Clear();

      Run(() => page.OnStartStopButtonSelectedCommand.Execute(new Controls.SelectableButtons.SelectableButtons.SelectableButton { State = 1 }));
      Run(() => page.OnStartStopButtonSelectedCommand.Execute(new Controls.SelectableButtons.SelectableButtons.SelectableButton { State = 0 }));

      Assert.True(Headless.Forms.MainLoop.RunUntil(() => { lock (MultiAdapterTests.ScriptedAdapter.Requests) return MultiAdapterTests.ScriptedAdapter.Requests.Count >= 2; }, TimeSpan.FromSeconds(10)));
      lock (MultiAdapterTests.ScriptedAdapter.Requests)
      {
        var writes = MultiAdapterTests.ScriptedAdapter.Requests.Where(r => ((string)r["adr"]).EndsWith("/iolinkmaster/port[1]/iolinkdevice/iolwriteacyclic")).ToList();
        Assert.Equal(new[] { "B0", "B1" }, writes.Select(r => (string)r["data"]["data"]));
        Assert.All(writes, r => Assert.Equal(2, (int)r["data"]["index"]));
      }
      var startStop = (ConfigurationCommand<Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>)ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4].ConfigurationCommands[0];
      Assert.True(Headless.Forms.MainLoop.RunUntil(() => startStop.CommandType.DeviceParameterDto.DeviceParameter.Value as string == "0", TimeSpan.FromSeconds(10)));
    }
  }
}
