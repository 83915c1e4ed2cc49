namespace DrateMex.Classes.Messages
{
    // Asks for the recorded data of the adapter to be downloaded.
    public class StartDownloadAndFetchRecordedDataMessage
    {
    }
}
