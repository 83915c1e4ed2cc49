/*
 * Holds decoded recording parameters; DecodeAndShowRecordingParameter fills and serializes it.
 */
namespace PlugCommandApi.Classes.BTPlug
{
   public class GetRecordingParameterResponse
   {
       public string SampleRate { get; set; }
       public string SampleTime { get; set; }
       public bool ShouldStopRecordingWhenMemoryFull { get; set; }
    }
}
