/*
 * Forms one node of a device tree. Each node holds a device's identity, parameters and edit
 * entries, a gateway flag, a port id and child nodes of the same type. The constructor creates
 * every object and list empty, so a fresh node has no children.
 */
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {
    /// <summary>
    /// Klasse hält Gerätedaten des IO-Link IODD-Gerätes und Parameterdaten für EditEntries
    /// </summary>
    public class HierarchicalParameterFileInfoDto {

        public IoddDeviceInfoDto oDevice { get; set; }

        public List<DeviceParameterDto> loParameters { get; set; }

        public List<DeviceParameterEditEntryDto> loParameterEditEntries { get; set; }
        
        public bool bGateway { get; set; }
        
        public string sPortId { get; set; }

        public List<HierarchicalParameterFileInfoDto> subDevices { get; set; }
        

        public HierarchicalParameterFileInfoDto() {
            
            this.oDevice = new IoddDeviceInfoDto();
            this.loParameters = new List<DeviceParameterDto>();
            this.loParameterEditEntries = new List<DeviceParameterEditEntryDto>();
            this.subDevices = new List<HierarchicalParameterFileInfoDto>();
            
        }


        public bool HasSubDevices ()
        {
            // This relies on subDevices being non-null, as the constructor sets it; assigning null
            // to it makes this call throw.
            return this.subDevices.Count > 0;
        }
    }
}
