/*
 * Checks file extensions, decodes byte arrays as UTF-8 text, writes text files, and pulls matching
 * XML entries out of a zip archive into a folder created from the catalogue path, device id and
 * vendor id. Every method catches its own exceptions and logs them through
 * WriteExceptionToConsole. On failure, callers get false, an empty string, or whatever name was
 * extracted before the failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xamarin.Forms;
using System.IO.Compression;
using DrateMex.Classes;
using Plugin.CrossLogger;

namespace DrateMex.Classes
{
    internal static class FileProcessingHelper
    {
        #region IODD Catalogue

        /// <summary>
        /// Check whether the input file has the correct extension or not
        /// </summary>
        /// <param name="fileName">File name or path as input.</param>
        /// <param name="extensionName">Extension based on which the validity has to be checked.</param>
        /// <returns>Return true/ false.</returns>
        public static bool CheckForValidExtension(string fileName, string extensionName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(extensionName))
                {
                    return false;
                }

                // Only the text after the last dot is compared, trimmed and lower-cased, so
                // "Sensor.IODD.XML" with "xml" matches. A name with no dot is compared as a whole,
                // so "xml" alone also matches.
                var splittedArray = fileName.Split('.');
                if (splittedArray != null)
                {

                    var actualExtension = splittedArray.LastOrDefault();
                    if (!string.IsNullOrWhiteSpace(actualExtension))
                    {
                        return actualExtension.Trim().ToLower() == extensionName.Trim().ToLower();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CheckForValidExtension));
            }

            return false;
        }

        /// <summary>
        /// Get the xml string from the input byte array.
        /// </summary>
        /// <param name="inputByteArray">Byte array as input.</param>
        /// <returns>XML string.</returns>
        public static string GetXmlStringFromByteArray(this byte[] inputByteArray)
        {
            try
            {
                if (inputByteArray != null)
                {
                    var xmlDocument = new System.Xml.XmlDocument();

                    // The bytes are decoded as UTF-8 and returned as they are; nothing here parses
                    // or checks the XML.
                    return System.Text.Encoding.UTF8.GetString(inputByteArray);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(GetXmlStringFromByteArray));
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes the given content into a file with provided file path.
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="content"></param>

        public static void WriteContentToFile(string fileFullPath, string content)
        {
            try
            {
                // Empty or whitespace content returns early, so an existing file keeps its old
                // text instead of being emptied.
                if (string.IsNullOrWhiteSpace(fileFullPath) || string.IsNullOrWhiteSpace(content))
                {
                    return;
                }

                // WriteAllText replaces any existing file content rather than appending.
                File.WriteAllText(fileFullPath, content);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(WriteContentToFile));
            }
        }

        public static string ExtractIODDFromZipFile(string zipPath,string deviceId,string vendorId)
        {
            var extractionDirectory = Classes.IODDDownload.IODDCatalogueUpdater.CreateFolderForExtraction(App.IODDCataloguePath, deviceId, vendorId);
            string fileExtracted = "";
            int fileCount = 0;

            try
            {
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
                {
                    foreach (var currentFile in archive.Entries)
                    {
                        // Matching ignores case and looks only at the end of the entry's full
                        // name, so an entry in a subfolder can match too.
                        if (currentFile.FullName.EndsWith("1.xml", StringComparison.OrdinalIgnoreCase) |
                            currentFile.FullName.EndsWith("1-de.xml", StringComparison.OrdinalIgnoreCase))
                        {
                            // The entry name is resolved to a full path. An entry whose path falls
                            // outside the extraction directory is counted but not extracted.
                            string destinationPath = Path.GetFullPath(Path.Combine(extractionDirectory, currentFile.FullName));
                            if (destinationPath.StartsWith(extractionDirectory, StringComparison.Ordinal))
                            {
                                currentFile.ExtractToFile(destinationPath, true);
                                fileExtracted = currentFile.FullName;
                            }
                            // Skipped matches count toward the limit as well. The loop stops at
                            // the second match, so at most two files are written, and
                            // fileExtracted holds the later extracted one.
                            fileCount++;

                            if (fileCount > 1)
                            {
                                break;
                            }
                        }
                    }
                }

                // Returns an empty string when no entry matched or none fell inside the extraction
                // directory.
                return fileExtracted;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ExtractIODDFromZipFile));
                // On failure, the name of the last entry extracted before the exception is
                // returned, or an empty string.
                return fileExtracted;
            }
        }
        #endregion
    }
}
