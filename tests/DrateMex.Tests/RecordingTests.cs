using System.Linq;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Models;
using Xunit;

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
}
