/*
 * The app core's services (005 Services, Classes/ParameterizationConfiguration): template validation rules and the set
 * of parameters a write sends, on the small test IODD of IoddParserTests (its licence gate opened there, in test code);
 * a BLOB read on the scripted adapter of MultiAdapterTests (whose page tests cover the read itself and its CRC check).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;
using DrateMex.Services.BLOBTransfer;
using DrateMex.Services.ValidationRuleParser;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Xunit;
using Adapter = DrateMex.Tests.MultiAdapterTests.ScriptedAdapter;
using Api = PlugCommandApi.PlugCommandApi;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  public class ServicesTests
  {
    [Fact]
    public void ValidationRulesAcceptAValueThatKeepsThemAndNameTheRulesABadValueBreaks()
    {
      var belowLimit = new ValidationRule { Rule = "[ref#Current] <= [ref#Limit]" };
      var stepOfFive = new ValidationRule { Rule = "mod{[ref#Current] % 5} = 0" };
      var notZero = new ValidationRule { Rule = "[ref#Current] = 0", InvertResult = true };
      var rules = new List<ValidationRule> { belowLimit, stepOfFive, notZero };
      var referenced = new List<ParameterDto> { new ParameterDto { Id = "ref#Limit", ReferencedDataModel = new ReferencedDataModel { NewValue = "50" } } };
      var parser = new ValidationRuleParserService();

      Assert.Equal((true, (List<ValidationRule>)null), parser.IsValueValid("45", rules, referenced));
      Assert.Equal(new[] { belowLimit, stepOfFive }, parser.IsValueValid("62", rules, referenced).Item2);
      Assert.Equal(new[] { notZero }, parser.IsValueValid("0", rules, referenced).Item2);
    }

    [Fact]
    public void TheExchangeSetHoldsTheDirtyEditsWithTheirRecordSiblingsOnly()
    {
      var entries = IoddParserTests.Open().GetIoddServiceParameters().GetParameterEditEntriesByDeviceWithDefaultValues("4711", "1001", "TS-100", "en");
      var step = new ConfigurationStep();
      foreach (var entry in entries.Where(e => e.DeviceParameter.DataId == "V_Setpoint" || e.DeviceParameter.DataId == "V_Config"))
        step.Parameters.Add(new CustomDeviceParameterEditEntryDto { DeviceParameterDto = entry, NewValue = entry.DeviceParameter.Value });
      step.Parameters.Single(p => p.DeviceParameterDto.DeviceParameter.DataId == "V_Config" && p.DeviceParameterDto.DeviceParameter.ParamSubIndex == 2).NewValue = "20";
      var configuration = new ParameterConfigurationSingleton();
      configuration.ConfigurationSteps.Add(step);

      var exchange = configuration.GetParameterExchangeDtos("4711", "1001", "TS-100");

      Assert.Equal(("65", "0114"), exchange.Select(x => (x.ParamIndex.ToString(), x.HexValue)).Single());
    }
  
    class BlobCallback : IBLOBTransferServiceCallback
    {
      public bool Started;
      public List<string> Errors;
      public void FinishedReadingBlob(string blobData, int blobSize) { }
      public void StartedReadingBlob() => Started = true;
      public void BlobReadingAborted(List<string> errors) => Errors = errors;
      public void OnProgressUpdated(int progress) { }
    }

    // The device's BLOB channel idle (0000), its size read refused: the read starts, is aborted and hands on that error.
    // The channel busy with another BLOB (0001): nothing is started or written, the caller gets the start error.
    [Theory]
    [InlineData("0000", true, "TxtBlobReadBlobSizeError", new[] { "F1F000", "F0" })]
    [InlineData("0001", false, "TxtBlobReadStartError", new string[0])]
    public void ABlobReadThatCannotGoOnIsAbortedAndHandsOnTheError(string blobState, bool started, string error, string[] writes)
    {
      Environment.SetEnvironmentVariable("DRATEMEX_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DrateMexServicesTests-" + Environment.ProcessId));
      Headless.Forms.Init();
      DrateMex.Platform.AppStartup.Init();
      lock (Adapter.Requests)
        Adapter.Requests.Clear();
      Adapter.Answer = r => ((string)r["adr"]).EndsWith("iolwriteacyclic") ? (200, null) : (int)r["data"]["index"] == 49 ? (200, blobState) : (500, null);
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, Adapter>(), RuntimePlatform.Android, DeviceType.MultiPlug);
      var callback = new BlobCallback();
      var service = new BLOBTransferService();
      try
      {
        service.ReadBlob("F000", callback);

        Assert.True(Headless.Forms.MainLoop.RunUntil(() => callback.Errors != null, TimeSpan.FromSeconds(20)));
      }
      finally
      {
        service.Dispose();
        Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
      }
      Assert.Equal(started, callback.Started);
      Assert.Equal(new[] { new System.Resources.ResourceManager("DrateMex.Resources.Localization.cmnLocalization.pvrResource", typeof(BLOBTransferService).Assembly).GetString(error) }, callback.Errors);
      lock (Adapter.Requests)
        Assert.Equal(writes, Adapter.Requests.Where(r => ((string)r["adr"]).EndsWith("iolwriteacyclic")).Select(r => (string)r["data"]["data"]));
    }
  }
}
