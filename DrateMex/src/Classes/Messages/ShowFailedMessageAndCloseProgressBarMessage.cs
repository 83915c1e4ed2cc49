namespace DrateMex.Classes.Messages
{
    // Closes the download progress and shows the download-failed text.
    public class ShowFailedMessageAndCloseProgressBarMessage
    {
    }
}
