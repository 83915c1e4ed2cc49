using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Interfaces;

namespace DrateMex.Platform
{
    /// <summary>
    /// The app's folders under its data root, each created on first use, and its file operations.
    /// Recorded CSV files are written to and listed from the recorded-data folder, where the
    /// recording helpers read them back.
    /// </summary>
    public class DirectoryBrowser : IDirectoryBrowser
    {
        /// <summary>
        /// Picking a folder needs a picker of the phone; there is none here, so nothing is picked.
        /// </summary>
        public Task<string> OpenDirectoryBrowser()
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Creates the CSV file of that name in the recorded-data folder, writes the text and leaves
        /// the writer open for the caller's rows.
        /// </summary>
        public StreamWriter SaveFileToCache(string filename, string fileData)
        {
            var writer = new StreamWriter(Path.Combine(RecordedDataPath(), filename + ".csv"), false);
            writer.Write(fileData);
            return writer;
        }

        public List<string> GetAllCSVFiles()
        {
            return Directory.GetFiles(recordcsvPath(), "*.csv").ToList();
        }

        public bool CreateZipFromDirectory(string sourceDirectory, string destinationDirectory)
        {
            try
            {
                ZipFile.CreateFromDirectory(sourceDirectory, destinationDirectory);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("CreateZipFromDirectory: " + ex.Message);
                return false;
            }
        }

        public string GetIODDCacheLocation() => AppFolders.Folder("IODDCache");

        public string zennetraQuickLookPath() => AppFolders.Folder("QuickLook");

        public string RecordedDataPath() => AppFolders.Folder("RecordedData");

        public string ParametrizationFilesPath() => AppFolders.Folder("ParametrizationFiles");

        public string BlobFilespath() => AppFolders.Folder("BlobFiles");

        public string BLOBFilesPath() => BlobFilespath();

        public string zennetraDeviceJSONPath() => AppFolders.Folder("DeviceJSON");

        public string zipLocationPath() => AppFolders.Folder("IODDZip");

        public string IODDCataloguePath() => AppFolders.Folder("IODDCatalogue");

        public string recordcsvPath() => RecordedDataPath();

        public string LRPFilesPath() => AppFolders.Folder("LRPFiles");

        public string downLoadsDirectoryPath() => AppFolders.Folder("Download");

        public bool CheckIfFileExists(string fullyQualifiedFileName)
        {
            return File.Exists(fullyQualifiedFileName);
        }

        public bool DeleteFile(string fullyQualifiedFileName)
        {
            if (!File.Exists(fullyQualifiedFileName))
                return false;
            File.Delete(fullyQualifiedFileName);
            return true;
        }
    }
}
