/*
 * Immutable pair reporting whether a download succeeded and the file it produced, both set once in
 * the constructor.
 */
using System.IO;

namespace DrateMex.Classes
{
    public class FileDownloadInfoWithStatus
    {
        public bool IsSuccess { get; }
        public FileInfo FileInfoInstance { get; }

        public FileDownloadInfoWithStatus(bool isSuccess, FileInfo fileInfoInstance) => (IsSuccess, FileInfoInstance) = (isSuccess, fileInfoInstance);
    }
}
