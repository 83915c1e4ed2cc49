/*
 * What a recording was made with: the adapter's name and identification, the record rate in
 * milliseconds, the duration in minutes, the circular-buffer flag and the recorded ports. Ports
 * fill the array from index 0, up to the seven an adapter records; the first null entry ends the
 * list.
 */
namespace DrateMex.Classes.BTPlug.StorageParser
{
    public class RecordedDataInfo
    {
        public string AdaptorName = "";
        public PLUG_PARAMETERS PlugParameters = new PLUG_PARAMETERS();
        public uint record_rate;
        public uint record_duration;
        public bool circular_buffer;
        public RecordedPort[] ports = new RecordedPort[7];
    }
}
