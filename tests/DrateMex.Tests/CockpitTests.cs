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
      // A device whose template has no diagnosis menu: the carousel holds the process value and event pages.
      Services.ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>().SetDeviceDto(new Classes.GenericParameterization.Models.DeviceDto { ParametersMenuDtos = new() });
      var page = FreshPageModelResolver.ResolvePageModel<CockpitCarouselPageModel>(parameters);
      Run(() => navigation.PushAsync(page));

      ParameterConfigurationSingleton.CurrentProcessValue = 0;
      var update = new ProcessValueEventArgs { PDList = new List<DeviceProcessValueDto> { new DeviceProcessValueDto { Value = 42.5 }, new DeviceProcessValueDto { Value = 1 } } };
      Run(() => typeof(ProcessValueSingleton).GetMethod("OnProcessValueChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ProcessValueSingleton.Instance, new object[] { update }));

      Assert.Equal(42.5f, ParameterConfigurationSingleton.CurrentProcessValue);
    }
  }
}
