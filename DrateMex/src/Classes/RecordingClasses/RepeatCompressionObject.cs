/*
 * Holds one recorded entry: its timestamp, process data and event data as strings, and its data
 * object type.
 */
using StorageParser = DrateMex.Classes.BTPlug.StorageParser;
using Newtonsoft.Json;

namespace DrateMex.Classes.RecordingClasses
{
    public class RepeatCompressionObject
    {
        public StorageParser.RECORD_TIME_STAMP Timestamp;

        public string ProcessData;

        public string EventData;

        public StorageParser.eDataObjectType EdataObjectType;

        public RepeatCompressionObject() { }

    }
}
