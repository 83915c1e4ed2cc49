using System.Linq;
using System.Reflection;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Models;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Rg.Plugins.Popup.Services;
using Xunit;
using Api = PlugCommandApi.PlugCommandApi;
using static DrateMex.Tests.MainLoop;

namespace DrateMex.Tests
{
  // 005: IO-Link events as ProcessValueParser keeps them, named from the TS-100 IODD in Data/Iodd
  // (licence gate opened by IoddParserTests.Open, in test code only).
  public class ProcessValueParserTests
  {
    [Fact]
    public void IoTCoreEventAppearsAsActiveAndMovesToPastWhenItDisappears()
    {
      IoddParserTests.Open();
      var parser = ProcessValueParser.Instance;
      parser.EventsAvailable.Clear();
      parser.PastEvents.Clear();

      // IoT-Core event data: mode in byte 1 (bits 7-6), type in byte 2 (bits 5-4), code 0x1800 in bytes 6 and 5.
      parser.ParseAndAddEventFromIoTCore(new byte[] { 0, 0xC0, 0x20, 0, 0, 0x00, 0x18 }, "4711", "1001", "", "en");
      var active = parser.GetAvailableEvents().Single();
      Assert.Equal(("0x1800", "Sensor dirty", EventMode.Appears, EventState.Warning), (active.EventCode, active.EventName, active.Mode, active.EventState));
      Assert.True(active.IsActive);

      parser.ParseAndAddEventFromIoTCore(new byte[] { 0, 0x80, 0x20, 0, 0, 0x00, 0x18 }, "4711", "1001", "", "en");
      Assert.Empty(parser.GetAvailableEvents());
      Assert.Equal("Sensor dirty", parser.GetPastEvents().Single().EventName);
    }
  }

  // The plug file page decodes the plug's stored data info (its JSON reply, hex in data.value).
  public class PlugFileOpsTests
  {
    [Fact]
    public void StoredDataInfoWithDataGivesTheRecordingsHeader()
    {
      MainLoop.Load();
      // Status 5 (data), 256 bytes in 1 sector; rate 1000, duration 60, no circular buffer; port 1: device 1001 of vendor 4711.
      var json = "{\"data\":{\"value\":\"05000001000001000003E80000003C00000003E9126701\"}}";
      var header = (DrateMex.Classes.BTPlug.StorageParser.RecordedDataInfo)new PageModels.PlugFileOpsPageModel().DecodeStoredDataInfo(json)?.Content;
      ProcessValueParser.VendorIDInDecimal = ProcessValueParser.DeviceIDInDecimal = 0;
      Assert.NotNull(header);
      Assert.Equal((1000u, 60u, 1001u, (ushort)4711), (header.record_rate, header.record_duration, header.ports[0].device_id, header.ports[0].vendor_id));
    }

    // Clearing the plug file on a plug that sends no reply (the plug file page's reset storage data, the recorded data
    // page's clear): the page does not say the file was cleared.
    [Theory]
    [InlineData("plug file")]
    [InlineData("recorded data")]
    public void ClearingThePlugFileWithoutAReplyShowsTheFailure(string page)
    {
      var navigation = MainLoop.Load();
      PlugCommandTests.InlinePlug.Reply = null;
      Api.GetInstance().InitCommandApi(DispatchProxy.Create<ICrossBluetooth, PlugCommandTests.InlinePlug>(), RuntimePlatform.Android, DeviceType.InlinePlug);
      try
      {
        var clear = page == "plug file" ? Show<PageModels.PlugFileOpsPageModel>().ClearPlugFileCommand : Show<PageModels.RecordingDataPageModel>().ClearPlugFileCommand;

        Run(() => clear.Execute(null));

        Until(() => TopDialog() != null);
        Assert.Equal(Text("DlgWriteToDeviceFailure"), TopDialog().Caption);
      }
      finally
      {
        Run(() => PopupNavigation.Instance.PopAllAsync(false));
        Run(() => navigation.PopToRootAsync(false));
        Api.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.Both);
      }
    }
  }
}
