namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor
{
    /// <summary>
    /// One decoded process value, as the library hands it out (see ServiceIoddProcessItems).
    /// </summary>
    public class DeviceProcessValueDto
    {
        public double? Value { get; set; }

        public string Unit { get; set; }

        public string StringValue { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DataType { get; set; }

        public int? SubIndex { get; set; }
    }
}
