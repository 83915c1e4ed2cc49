namespace DrateMex.Classes.Messages
{
    // Sender of the catalogue download progress in percent.
    public class DownloadProgressNotificationMessage
    {
    }
}
