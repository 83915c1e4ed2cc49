/*
 * Reads a BLOB by id, reporting through a callback, and can abort.
 */
namespace DrateMex.Services.BLOBTransfer
{
    public interface IBLOBTransferService
    {
        void ReadBlob(string blobId, IBLOBTransferServiceCallback callback);
        void Dispose();
        void Abort();
    }
}
