namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {

    public class IoddDefinitionUpdateDto {
        
        /// <summary>
        /// IODD Daten für Update aus Quelle
        /// </summary>
        public IoddDefinitionInfoDto UpdateIodd { get; set; }
        
        /// <summary>
        /// IODD Daten installierter IODD
        /// </summary>
        public IoddDefinitionInfoDto InstalledIodd { get; set; }
    }
}
