using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class IoddInformationsDto
    {
        public List<IoddDeviceInfoDto> DeviceInfos { get; set; } = new List<IoddDeviceInfoDto>();

        public List<IoddDefinitionInfoDto> IoddDefinitions { get; set; } = new List<IoddDefinitionInfoDto>();
    }
}
