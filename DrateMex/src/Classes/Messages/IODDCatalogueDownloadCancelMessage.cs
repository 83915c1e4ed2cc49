namespace DrateMex.Classes.Messages
{
    // The IODD catalogue download was cancelled.
    public class IODDCatalogueDownloadCancelMessage
    {
    }
}
