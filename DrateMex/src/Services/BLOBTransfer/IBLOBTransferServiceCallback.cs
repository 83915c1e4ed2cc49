using System.Collections.Generic;

namespace DrateMex.Services.BLOBTransfer
{
    public interface IBLOBTransferServiceCallback
    {
        /// <summary>
        /// Notifies if the reading of BLOB is complete.
        /// </summary>
        void FinishedReadingBlob(string blobData, int blobSize);
        void StartedReadingBlob();
        void BlobReadingAborted(List<string> errors);
        void OnProgressUpdated(int progress);
    }
}
