/*
 * Copies each requested device's IODD files from its own vendor/device source folder into one
 * shared cache folder, and returns the devices that could not be cached. AddIODDToCache first
 * resolves and creates the cache directory through CreateDirectory, which also stores that path in
 * the static IoDDCacheLocation. A device is returned when its source folder holds no files or when
 * any step for it throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using Newtonsoft.Json;
using Plugin.CrossLogger;
using DrateMex.Classes.Utility.FileIO;

using IoLinkSimulator.Models.ClientMasterConfig;

namespace DrateMex.Classes.IODD.CacheManager
{
    public class IODDCacheManager
    {
        public static string IoDDCacheLocation { get; set; }

        /// <summary>
        /// An empty list comes back for null or empty input and also when the cache directory
        /// cannot be created, so an empty result alone does not prove that every device was cached.
        /// </summary>
        public List<MasterConfiguration.Device> AddIODDToCache(List<MasterConfiguration.Device> devicesIoddToCache)
        {
            List<MasterConfiguration.Device> ioddNotPresentInSourceFolder = new List<MasterConfiguration.Device>();
            if (devicesIoddToCache == null)
            {
                return ioddNotPresentInSourceFolder;
            }
            if (devicesIoddToCache.Count == 0)
            {
                return ioddNotPresentInSourceFolder;
            }
            var resultingList = IoddSuccessfulDownloadHelper.GetIoddSuccessfulDownloadInfos();
            CreateDirectory(out var targetPath, out bool isDirectoryCreated);
            if (!isDirectoryCreated)
            {
                return ioddNotPresentInSourceFolder;
            }
            // Each device has its own try block, so one failing device is logged and returned
            // while the loop moves on to the next.
            foreach (var ioddToCache in devicesIoddToCache)
            {
                try
                {
                    string sourcePath = Path.Combine(Util.GetIODDFolderPath(ioddToCache.VendorId.ToString(), ioddToCache.DeviceId.ToString(), false));
                    var files = Directory.GetFiles(sourcePath);
                    if (files == null || files.Length == 0)
                    {
                        ioddNotPresentInSourceFolder.Add(ioddToCache);
                        continue;
                    }

                    foreach (var file in files)
                    {
                        if (App.DirectoryService.CheckIfFileExists(file))
                        {
                            var fileName = Path.GetFileName(file);
                            // All devices share one flat target folder and overwrite is on, so a
                            // later device's file replaces an earlier file with the same name.
                            File.Copy(Path.Combine(sourcePath, fileName), Path.Combine(targetPath, fileName), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CrossLogger.Current.Info($"IODD cache failure for vendorid: {ioddToCache.VendorId}, deviceid: {ioddToCache.DeviceId}");
                    CrossLogger.Current.Debug(ex.Message, ex.StackTrace);
                    ioddNotPresentInSourceFolder.Add(ioddToCache);
                }
            }
            return ioddNotPresentInSourceFolder;
        }

        /// <summary>
        /// IoDDCacheLocation is set even when the path is blank or creation fails, so it may name a
        /// folder that does not exist.
        /// </summary>
        private static void CreateDirectory(out string path, out bool isDirectoryCreated)
        {
            path = App.DirectoryService.GetIODDCacheLocation();
            isDirectoryCreated = false;
            if (!String.IsNullOrWhiteSpace(path))
            {
                isDirectoryCreated = new FileManager().CreateDirectory(path, true);
            }


            IoDDCacheLocation = path;
        }
    }
}
