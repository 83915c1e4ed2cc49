/*
 * The app core's services (005 Services, Classes/ParameterizationConfiguration): template validation rules and the set
 * of parameters a write sends, on the small test IODD of IoddParserTests (its licence gate opened there, in test code).
 */
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Models;
using DrateMex.Services.ValidationRuleParser;
using Xunit;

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
  }
}
