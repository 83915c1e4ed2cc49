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
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Xamarin.Forms;
using Xunit;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  public class CockpitTests : IDisposable
  {
    readonly NavigationPage navigation;

    public CockpitTests()
    {
      IoddParserTests.Open();
      Headless.Forms.Init();
      AppStartup.Init();
      var app = new Application();
      app.Resources.MergedDictionaries.Add(new cmnBaseTheme());
      app.Resources.MergedDictionaries.Add(new cmnLightTheme());
      app.MainPage = navigation = new NavigationPage(new ContentPage());
      Headless.Forms.LoadApplication(app);
      MultiAdapterTests.ScriptedAdapter.Answer = r => (200, null);
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, MultiAdapterTests.ScriptedAdapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
    }

    public void Dispose()
    {
      while (navigation.Navigation.NavigationStack.Count > 1)
        Run(() => navigation.PopAsync());
      ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Clear();
      Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
    }

    static void Run(Action action)
    {
      action();
      Headless.Forms.MainLoop.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
    }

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
