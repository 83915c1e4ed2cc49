namespace DrateMex.Classes.Messages
{
    // The IODD catalogue download ended: close its progress and show the result.
    public class IODDDownloadCloseProgressUpdateStatusMessage
    {
    }
}
