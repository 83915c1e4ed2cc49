using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceMocks;
using Plugin.CrossLogger;
using Xunit;
using zennetra.Suite.Libraries.IoddProcessDataConverter;
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;

namespace DrateMex.Tests
{
  // 004: process-data hex decoded by IODD items.
  public class ProcessDataConverterTests
  {
    static DeviceProcessItemDto Item(string type, int offset, int length, double? gradient = null) =>
      new DeviceProcessItemDto(type, 1, offset, length, "v", "Value", "d", "Description", "V_1", gradient, null, "bar", null, "1137");

    [Fact]
    public void UIntegerAtBitOffsetIsShiftedAndScaledByGradient()
    {
      var items = new List<DeviceProcessItemDto> { Item("UIntegerT", 16, 16, 0.01), Item("BooleanT", 0, 1) };
      var values = new IoddProcessDataConverter(items).ConvertHexValueToProcessValueList("3E800001", false);

      Assert.Equal(160, values[0].Value.Value, 6);
      Assert.Equal("Value", values[0].Name);
      Assert.Equal(1, values[1].Value);
    }

    [Fact]
    public void ValueInAnInvalidRangeYieldsItsReplacementText()
    {
      var item = Item("IntegerT", 0, 16);
      item.ValueRanges.Add(new DeviceProcessItemsValueRangeDto(32764, 32764, "TI_OL", "OL"));
      var value = new IoddProcessDataConverter(new List<DeviceProcessItemDto> { item }).ConvertHexValueToProcessValueList("7FFC", true).Single();

      Assert.Equal(DeviceProcessValueType.REPLACEMENT_TEXT, value.processValueType);
      Assert.Equal("OL", value.StringValue);
    }

    [Fact]
    public void InvalidProcessDataMarkerDropsValuesUnlessKept()
    {
      var converter = new IoddProcessDataConverter(new List<DeviceProcessItemDto> { Item("UIntegerT", 0, 16) });

      Assert.Empty(converter.ConvertHexValueToProcessValueList("$$LRS_INVALID_PROCESS_VALUE", false));
      Assert.Null(converter.ConvertHexValueToProcessValueList("$$LRS_INVALID_PROCESS_VALUE", true).Single().Value);
    }
  }

  // 009: log lines reach the log file.
  public class CrossLoggerTests
  {
    [Fact]
    public void InfoLineIsWrittenToTheLogFile()
    {
      CrossLogger.Current.Init(null, "unittest");
      CrossLogger.Current.Info("logger line 42");

      var logs = Path.Combine(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, "logs");
      Assert.Contains(Directory.GetFiles(logs, "unittest_*.log"), f => File.ReadAllText(f).Contains("[INFO]") && File.ReadAllText(f).Contains("logger line 42"));
    }

    [Fact]
    public void LoggedExceptionIsWrittenToTheLogFileAtTheDefaultLevel()
    {
      CrossLogger.Current.Init(null, "unittest");
      var message = "logger error " + System.Guid.NewGuid();
      CrossLogger.Current.Log(new System.InvalidOperationException(message));

      var logs = Path.Combine(Android.App.Application.Context.ExternalCacheDir.AbsolutePath, "logs");
      Assert.Contains(Directory.GetFiles(logs, "unittest_*.log"), f => File.ReadAllText(f).Contains("[ERROR]") && File.ReadAllText(f).Contains(message));
    }
  }

  // 001: recorded IoT-Core traffic becomes mock data.
  public class DataRecorderTests
  {
    [Fact]
    public void AcyclicReadRequestAndResponseBecomeAParameterEntry()
    {
      DataRecorder.RecordCommandRequest("{\"code\":10,\"cid\":4711,\"adr\":\"/iolinkmaster/port[2]/iolinkdevice/iolreadacyclic\",\"data\":{\"index\":24,\"subindex\":0}}");
      DataRecorder.RecordCommandResponse("{\"cid\":4711,\"code\":200,\"adr\":\"/iolinkmaster/port[2]/iolinkdevice/iolreadacyclic\",\"data\":{\"value\":\"41424344\"}}");

      var parameter = DataRecorder.DeviceMockJson.IoLinkParameters.Single(p => p.Value == "41424344");
      Assert.Equal((24, 0), (parameter.Index, parameter.Subindex));
      Assert.Contains("41424344", DataRecorder.GetParameterJson());
    }
  }
}
