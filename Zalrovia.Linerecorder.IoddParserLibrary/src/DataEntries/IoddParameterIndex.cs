using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// One ISDU index of a device with its parameters (see IoddParameter).
    /// </summary>
    public class IoddParameterIndex
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public uint BitLengthComplete { get; set; }

        public List<IoddParameter> Parameters { get; set; }
    }
}
