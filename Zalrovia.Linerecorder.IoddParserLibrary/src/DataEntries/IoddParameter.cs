using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class IoddParameter
    {
        public string Name { get; set; }

        public int? Subindex { get; set; }

        public string DataType { get; set; }

        public int BitLength { get; set; }

        public int BitOffset { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public string DefaultValue { get; set; }

        public bool IsReadOnly { get; set; }

        public Dictionary<string, string> SelectBoxItems { get; set; }
    }
}
