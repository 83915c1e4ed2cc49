using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// Device and parameters read from a parameter file.
    /// </summary>
    public class ParameterFileInfoDto
    {
        public IoddDeviceInfoDto DeviceInfo { get; set; }

        public List<DeviceParameterDto> Parameters { get; set; }

        public List<DeviceParameterEditEntryDto> ParameterEditEntries { get; set; }
    }
}
