/*
 * Holds one IO-Link device's identity with its parameter edit entries, plus a parent unique id, a
 * gateway flag and a port id for placing it in a hierarchy. The constructor creates an empty
 * device and list so callers can fill them directly; sParentUniqueId and sPortId start null.
 */
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {

    /// <summary>
    /// Klasse hält Gerätedaten des IO-Link IODD-Gerätes und Parameterdaten für EditEntries
    /// </summary>
    public class HierarchicalIoddDeviceDto {

        public IoddDeviceInfoDto oDevice { get; set; }

        public List<DeviceParameterEditEntryDto> loParameterEditEntries { get; set; }
        
        public string sParentUniqueId { get; set; }
        
        public bool bGateway { get; set; }
        
        public string sPortId { get; set; }       

        public HierarchicalIoddDeviceDto() {
            
            this.oDevice = new IoddDeviceInfoDto();
            this.loParameterEditEntries = new List<DeviceParameterEditEntryDto>();            
        }
    }
}
