using DrateMex.Classes.IODDDownload;

namespace DrateMex.Classes.Messages
{
    // Asks for the IODD catalogue download with the updater that reports its progress.
    public class StartDownloadingTaskMessage
    {
        public IODDCatalogueUpdater iODDCatalogueUpdater { get; set; }
    }
}
