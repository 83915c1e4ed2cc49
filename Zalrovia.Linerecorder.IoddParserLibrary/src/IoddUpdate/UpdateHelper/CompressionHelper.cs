/*
 * Unpacks ZIP archives into a target folder and keeps only the contents of archives holding a file
 * that FileImportHelper.isPrimaryValidIoddFile accepts; it can also pack a list of files into a
 * new archive. extractZipFiles drives the flow: it finds .zip files recursively, extracts each
 * through decompressZipFile, and checks the extracted files. It deletes the files of a rejected
 * archive unless an earlier accepted archive already produced the same path. Finally it removes
 * the archives themselves.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper
{
    class CompressionHelper
    {

        /// <summary>
        /// Opening the archive is outside the try, so an unreadable ZIP throws to the caller, while
        /// a failure on a single entry is only logged and that entry is left out of the returned
        /// list of full paths.
        /// </summary>
        public static List<String> decompressZipFile(string pZipFile, string pTarget)
        {
            ILogger<CompressionHelper> logger = IoddServiceFactory.GetLogger<CompressionHelper>();
            List<String> listUnzippedFiles = new List<String>();

            using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(pZipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    try
                    {
                        // Directory entries have an empty Name or a trailing slash and produce no
                        // file.
                        if (entry.Name.Equals("") || entry.FullName.EndsWith("/"))
                        {
                            continue;
                        }

                        // Only entry.Name is used, so folders inside the archive are flattened:
                        // "docs/dev.xml" becomes pTarget/dev.xml, and a later entry with the same
                        // name overwrites an earlier one.
                        var uncompressedFile = Path.GetFullPath(Path.Combine(pTarget, entry.Name));
                        // Creates pTarget itself when it does not exist yet, because every
                        // extracted path lies directly in it.
                        if (!Directory.Exists(Path.GetDirectoryName(uncompressedFile)))
                            Directory.CreateDirectory(Path.GetDirectoryName(uncompressedFile));

                        entry.ExtractToFile(uncompressedFile, true);
                        listUnzippedFiles.Add(uncompressedFile);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "CompressionHelper Exception in decompressZipFile()");
                    }

                }
            }

            return listUnzippedFiles;
        }

        /// <summary>
        /// Any existing archive with this name is deleted first. Each file is stored flat under its
        /// bare file name, without its directory.
        /// </summary>
        public static void compressFilesToZipFile(string pZipFileName, List<FileInfo> pFiles)
        {
            if (File.Exists(pZipFileName))
            {
                File.Delete(pZipFileName);
            }

            using (ZipArchive archive = System.IO.Compression.ZipFile.Open(pZipFileName, ZipArchiveMode.Create))
            {
                foreach (FileInfo file in pFiles)
                {
                    archive.CreateEntryFromFile(file.FullName, file.Name);
                }
            }
        }

        public static void extractZipFiles(DirectoryInfo pSourceDirectory, DirectoryInfo pTargetDirectory)
        {
            // The query is lazy, so the deletion loop below scans the directory again and sees it
            // as it is at that point.
            var zips = pSourceDirectory.EnumerateFiles("*.*", SearchOption.AllDirectories)
                        .Where(file => file.FullName.ToLowerInvariant().EndsWith(".zip"));

            // Paths produced by accepted archives. Because extraction flattens names, a later
            // rejected archive can write the same path, for example dev.xml from both a.zip
            // (accepted) and b.zip (rejected). This set keeps that file from being deleted.
            HashSet<String> keptFiles = new HashSet<String>();
            foreach (FileInfo zip in zips)
            {
                List<String> listUnzippedFiles = decompressZipFile(zip.FullName, pTargetDirectory.FullName);

                // check if a valid IODD file was in the packed ZIP archive
                bool validIoddFileFound = false;
                // One accepted file is enough for the whole archive to be kept.
                foreach (String unzippedFileName in listUnzippedFiles)
                {
                    var unzippedFile = new FileInfo(unzippedFileName);
                    if (FileImportHelper.isPrimaryValidIoddFile(unzippedFile))
                    {
                        // we can break out as this is sufficient
                        validIoddFileFound = true;
                        break;
                    }
                }

                if (!validIoddFileFound)
                {
                    // no valid IODD file, delete the unzipped files again (but not those of an earlier valid archive)
                    foreach (String unzippedFileName in listUnzippedFiles.Where(file => !keptFiles.Contains(file)))
                    {
                        var unzippedFile = new FileInfo(unzippedFileName);
                        // Clears the read-only attribute so the deletion below does not fail on
                        // files extracted with that attribute.
                        unzippedFile.IsReadOnly = false;
                        unzippedFile.Delete();
                    }
                }
                else
                {
                    keptFiles.UnionWith(listUnzippedFiles);
                }
            }
            // delete ZIP files
            foreach (FileInfo zip in zips)
            {
                // Archives that are read-only, or that are already gone, are left in place.
                if (zip.Exists && !zip.IsReadOnly)
                {
                    zip.Delete();
                }
            }
        }
    }
}
