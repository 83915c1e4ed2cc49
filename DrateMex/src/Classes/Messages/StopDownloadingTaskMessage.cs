namespace DrateMex.Classes.Messages
{
    // Asks to stop the IODD catalogue download.
    public class StopDownloadingTaskMessage
    {
    }
}
