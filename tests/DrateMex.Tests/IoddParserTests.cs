using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;

namespace DrateMex.Tests
{
  // 002: the IODD library on the two small IODDs in Data/Iodd (1.1: TS-100, 1.0.1: TS-200).
  // The library's licence gate is opened by reflection here, in test code only.
  public class IoddParserTests
  {
    const string Vendor = "4711", Device11 = "1001", Device101 = "1002";

    internal static IoddServiceFactory Open(string folder = null)
    {
      var protection = typeof(IoddServiceFactory).Assembly.GetType("Zalrovia.Linerecorder.IoddParserLibrary.Utilities.LibraryProtection");
      var instance = protection.GetMethod("getInstance").Invoke(null, null);
      protection.GetField("initialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(instance, true);
      var factoryField = typeof(IoddServiceFactory).GetField("mServiceFactory", BindingFlags.NonPublic | BindingFlags.Static);
      if (factoryField.GetValue(null) == null)
        factoryField.SetValue(null, Activator.CreateInstance(typeof(IoddServiceFactory), true));
      // The library keeps each device's IODD, once parsed, across folders; the port tap's IODD cache holds only the last
      // tapped device's: each caller starts with none parsed.
      var cache = typeof(IoddServiceFactory).Assembly.GetType("Zalrovia.Linerecorder.IoddParserLibrary.IoddServices.IoddCacheProvider");
      cache.GetMethod("clearContentCache").Invoke(cache.GetMethod("getInstance").Invoke(null, null), null);
      ((System.Collections.IDictionary)typeof(IoddServiceFactory).Assembly.GetType("Zalrovia.Linerecorder.IoddParserLibrary.IoddCore.IoddParser").GetField("IoddParserCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
      // Set on every call: other tests (MultiAdapterTests) point the library at their own folder.
      var factory = IoddServiceFactory.GetInstance();
      factory.GetIoddServiceFiles().SetIoddFolder(folder ?? Path.Combine(AppContext.BaseDirectory, "Data", "Iodd"));
      return factory;
    }

    // The library on a changed copy of one of the two IODDs, alone in a folder of its own.
    internal static IoddServiceFactory OpenChanged(string file, Func<string, string> change)
    {
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DrateMexIoddParserTests-" + Environment.ProcessId, Guid.NewGuid().ToString("N")));
      File.WriteAllText(Path.Combine(folder.FullName, file), change(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Iodd", file))));
      return Open(folder.FullName);
    }

    [Fact]
    public void FactoryRefusesWithoutCredentials()
    {
      IoddServiceFactory.Init("YOUR_APP_ID", "YOUR_APP_SECRET");

      var e = Assert.Throws<ZennetraDefaultException>(() => IoddServiceFactory.GetInstance());
      Assert.Equal(BackendErrorCode.AccessDenied, e.Code);
    }

    [Fact]
    public void SetIoddFolderLoadsBothIoddVersionsIntoTheCatalog()
    {
      var catalog = Open().GetIoddServiceFiles().GetDeviceCatalog("en").OrderBy(c => c.DeviceId).ToList();

      Assert.Equal(new[] { "TS-100", "TS-200" }, catalog.Select(c => c.ProductId));
      Assert.Equal(new[] { new Version(1, 1), new Version(1, 0) }, catalog.Select(c => c.IolRevision));
      Assert.Equal("Test sensors", catalog[0].Family);
    }

    [Fact]
    public void DeviceInfoIsReadFromBothIoddVersions()
    {
      var info = Open().GetIoddServiceInfo();

      Assert.Equal("Test Vendor", info.GetVendorName(Vendor, Device11));
      Assert.Equal("TS-100", info.GetProductName(Vendor, Device11, "TS-100", "en"));
      Assert.Equal("Test sensors", info.GetDeviceFamily(Vendor, Device11, "en"));
      Assert.Equal("TS-200", info.GetProductName(Vendor, Device101, "TS-200", "en"));
      Assert.Equal("Old test sensors", info.GetDeviceFamily(Vendor, Device101, "en"));
    }

    [Fact]
    public void EditEntriesCarryDefaultsChoicesAndUnitsAndMenusFollowTheRoleMenuSet()
    {
      var parameters = Open().GetIoddServiceParameters();
      var entries = parameters.GetParameterEditEntriesByDeviceWithDefaultValues(Vendor, Device11, "TS-100", "en");

      var setpoint = entries.Single(e => e.DeviceParameter.DataId == "V_Setpoint");
      Assert.Equal(("100", "°C"), (setpoint.Value, setpoint.Unit));
      var mode = entries.Single(e => e.DeviceParameter.DataId == "V_Config" && e.DeviceParameter.ParamSubIndex == 1);
      Assert.True(mode.isCombobox());
      Assert.Equal("On", mode.Value);
      Assert.True(entries.Single(e => e.DeviceParameter.DataId == "V_SystemCommand").isButton());
      Assert.Equal("High", parameters.GetAllParameterEditEntriesByDevice(Vendor, Device101, "TS-200", "en").Single().Value);

      var menus = parameters.GetMenusByDevice(Vendor, Device11, "TS-100", "en");
      Assert.Equal(new[] { "Identification", "Parameter", "Observation", "Diagnosis" }, menus.Select(m => m.Name));
    }

    // A record item's info without a default value: the record is read all the same.
    [Fact]
    public void ARecordItemInfoWithoutADefaultValueLeavesTheRecordReadable()
    {
      var parameters = OpenChanged("TestVendor-TS100-20240101-IODD1.1.xml", iodd => iodd.Replace("<RecordItemInfo subindex=\"2\" defaultValue=\"10\"/>", "<RecordItemInfo subindex=\"2\"/>")).GetIoddServiceParameters();
      var entries = parameters.GetParameterEditEntriesByDeviceWithDefaultValues(Vendor, Device11, "TS-100", "en");

      Assert.Equal("On", entries.Single(e => e.DeviceParameter.DataId == "V_Config" && e.DeviceParameter.ParamSubIndex == 1).Value);
    }

    // A value with a range and named values, edited without its combobox: a named value typed in is stored.
    [Fact]
    public void ANamedValueTypedForAValueWithARangeIsStored()
    {
      var parameters = OpenChanged("TestVendor-TS100-20240101-IODD1.1.xml", iodd => iodd.Replace("<ValueRange lowerValue=\"0\" upperValue=\"1000\"/>", "<SingleValue value=\"0\"><Name textId=\"TN_Mode_Off\"/></SingleValue><ValueRange lowerValue=\"0\" upperValue=\"1000\"/>")).GetIoddServiceParameters();
      var setpoint = parameters.GetParameterEditEntriesByDeviceWithDefaultValues(Vendor, Device11, "TS-100", "en").Single(e => e.DeviceParameter.DataId == "V_Setpoint");
      setpoint.Combo = null;
      setpoint.Value = "0";

      Assert.Equal("0", parameters.GetParameterByParameterEditEntry(setpoint, Vendor, Device11, "TS-100").Value);
    }

    [Fact]
    public void HexAndParameterValuesConvertBothWaysForARecordAndASingleValue()
    {
      var parameters = Open().GetIoddServiceParameters();

      var record = parameters.GetParameterByRawValue(65, "0114", Vendor, Device11, "TS-100");
      Assert.Equal(new[] { "1", "20" }, record.OrderBy(p => p.ParamSubIndex).Select(p => p.Value));
      var single = parameters.GetParameterByRawValue(64, "03E8", Vendor, Device11, "TS-100");
      Assert.Equal("1000", single.Single().Value);

      var hex = parameters.GetRawDataForParameters(record.Concat(single).ToList(), Vendor, Device11, "TS-100");
      Assert.Equal(new[] { "0114", "03E8" }, hex.OrderByDescending(x => x.ParamIndex).Select(x => x.HexValue));
    }

    [Fact]
    public void TimeAndTimeSpanValuesConvertToHexAndBack()
    {
      // A 1.0 time span keeps its minutes, and its milliseconds below 100 read back as such.
      Assert.Equal("0000005A80000000", IoddConversationHelper.convertFromTimespan_1_0_ToHex("PT90.5S"));
      var span = new DeviceParameterDto();
      IoddConversationHelper.doTimespanConvert_1_0(span, "000000010147AE14");
      Assert.Equal("PT1.005S", span.Value);
      // A time with a fraction of a second is written as plain hex and reads back the same.
      var time = new DeviceParameterDto();
      IoddConversationHelper.doTimeConvert(time, IoddConversationHelper.convertFromTimeToHex("2020-01-01T00:00:00.500"));
      Assert.Equal("2020-01-01T00:00:00.500", time.Value);
    }

    [Fact]
    public void ProcessDataItemsAndDecodedValues()
    {
      var processItems = Open().GetIoddServiceProcessItems();

      var itemsIn = processItems.GetProcessDataInByDevice(Vendor, Device11, "TS-100", "en");
      Assert.Equal(new[] { "Temperature", "Level", "Switch state" }, itemsIn.Select(i => i.TranslatedName));
      Assert.Equal("UIntegerT", processItems.GetProcessDataOutByDevice(Vendor, Device11, "TS-100", "en").Single().DataType);

      var values = processItems.GetProcessValuesFromProcessDataInHexValue("00FB2A01", Vendor, Device11, "TS-100", "en", null);
      Assert.Equal((25.1, "°C"), (values[0].Value.Value, values[0].Unit));
      Assert.Equal(42, values[1].Value);
      Assert.Equal("true", values[2].StringValue);
    }

    // A 1.0 IODD of vendor 310 without process data references: the unit read at index 225 goes to the value after a boolean item.
    [Fact]
    public void TheIndex225UnitReachesTheValueAfterABooleanItem()
    {
      var record = "<Datatype xsi:type=\"RecordT\" bitLength=\"16\"><RecordItem subindex=\"1\" bitOffset=\"15\"><SimpleDatatype xsi:type=\"BooleanT\"/><Name textId=\"TN_PDin\"/></RecordItem>"
        + "<RecordItem subindex=\"2\" bitOffset=\"0\"><SimpleDatatype xsi:type=\"UIntegerT\" bitLength=\"14\"/><Name textId=\"TN_PDin\"/></RecordItem></Datatype>";
      var processItems = OpenChanged("TestVendor-TS200-20240101-IODD1.0.1.xml", iodd => iodd.Replace("vendorId=\"4711\"", "vendorId=\"310\"").Replace("<Datatype xsi:type=\"UIntegerT\" bitLength=\"16\"/>", record)).GetIoddServiceProcessItems();

      var items = processItems.GetProcessDataInByDevice("310", Device101, "TS-200", "en", new List<DeviceParameterDto> { new DeviceParameterDto { ParamIndex = 225, ParamSubIndex = 3, Value = "1001" } });
      Assert.Equal("°C", items.Single(i => !i.isDataTypeBoolean()).Unit);
    }

    [Fact]
    public void EventsOfTheIoddAndOfTheStandardDefinitions()
    {
      var events = Open().GetIoddServiceEvents();

      var events11 = events.GetEventsByDevice(Vendor, Device11, "en");
      Assert.Equal(("Warning", "Sensor dirty"), events11.Where(e => e.EventCode == 6144).Select(e => (e.Type, e.NameTranslated)).Single());
      Assert.Contains(events11, e => e.EventCode == 0x4000 && e.NameTranslated == "Temperature fault");
      Assert.Equal("Level low", events.GetEventsByDevice(Vendor, Device101, "en").Single().NameTranslated);
    }

    [Fact]
    public void ParameterFileIsExportedAndReadBack()
    {
      var parameters = Open().GetIoddServiceParameters();
      var entries = parameters.GetParameterEditEntriesByDeviceWithDefaultValues(Vendor, Device11, "TS-100", "en");
      entries.Single(e => e.DeviceParameter.DataId == "V_Setpoint").Value = "250";

      var file = parameters.CreateParameterFileExport(new IoddDeviceInfoDto(Vendor, Device11, "TS-100"), entries);
      var read = parameters.GetParametersAndDeviceInfoByParameterFile(file, "en");

      Assert.Equal(("4711", "1001", "TS-100"), (read.DeviceInfo.VendorId, read.DeviceInfo.DeviceId, read.DeviceInfo.ProductId));
      Assert.Equal("250", read.Parameters.Single(p => p.DataId == "V_Setpoint").Value);
      Assert.Equal("10", read.Parameters.Single(p => p.DataId == "V_Config" && p.ParamSubIndex == 2).Value);
    }

    // Archives unpacked into one folder: one without an IODD is taken out again, but not a file a valid one before it brought.
    [Fact]
    public void AnArchiveWithoutAnIoddLeavesTheFilesOfAValidOneBeforeIt()
    {
      Open();
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DrateMexIoddParserTests-" + Environment.ProcessId, Guid.NewGuid().ToString("N")));
      using (var zip = ZipFile.Open(Path.Combine(folder.FullName, "valid.zip"), ZipArchiveMode.Create))
      {
        zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "Data", "Iodd", "TestVendor-TS100-20240101-IODD1.1.xml"), "TestVendor-TS100-20240101-IODD1.1.xml");
        zip.CreateEntry("TestVendor-logo.png");
      }
      // in a subfolder: unpacked after the one above
      using (var zip = ZipFile.Open(Path.Combine(folder.CreateSubdirectory("later").FullName, "other.zip"), ZipArchiveMode.Create))
        zip.CreateEntry("TestVendor-logo.png");

      typeof(IoddServiceFactory).Assembly.GetType("Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper.CompressionHelper").GetMethod("extractZipFiles").Invoke(null, new object[] { folder, folder });

      Assert.True(File.Exists(Path.Combine(folder.FullName, "TestVendor-logo.png")));
    }

    [Fact]
    public void ParameterFileOfAnotherFormatIsRefused()
    {
      var parameters = Open().GetIoddServiceParameters();
      var file = Encoding.UTF8.GetBytes("<Linerecorder_Sensor xmlns=\"http://www.zennetra.com/datalink/LinerecorderSensor4\"><Sensor/></Linerecorder_Sensor>");

      var e = Assert.Throws<ZennetraDefaultException>(() => parameters.GetParametersAndDeviceInfoByParameterFile(file, "en"));
      Assert.Equal(BackendErrorCode.IoddParameterImportFileInvalidFormat, e.Code);
    }
  }
}
