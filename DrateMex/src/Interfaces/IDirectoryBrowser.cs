/*
 * A platform file service. It picks a directory, writes files into the cache, lists CSV files,
 * zips one directory into another, and checks or deletes files by fully qualified name. Each path
 * getter returns the folder for one kind of data: IODD files, recordings, parameter files, blobs,
 * device JSON, zips or downloads.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DrateMex.Interfaces
{
    public interface IDirectoryBrowser
    {
        Task<string> OpenDirectoryBrowser();

        StreamWriter SaveFileToCache(string filename, string fileData);

        List<string> GetAllCSVFiles();

        bool CreateZipFromDirectory(string sourceDirectory, string destinationDirectory);

        string GetIODDCacheLocation();

        string zennetraQuickLookPath();

        string RecordedDataPath();

        string ParametrizationFilesPath();

        string BlobFilespath();

        string zennetraDeviceJSONPath();

        string zipLocationPath();

        string IODDCataloguePath();

        string recordcsvPath();

        string LRPFilesPath();

        string BLOBFilesPath();

        string downLoadsDirectoryPath();

        bool CheckIfFileExists(string fullyQualifiedFileName);

        bool DeleteFile(string fullyQualifiedFileName);
    }
}
