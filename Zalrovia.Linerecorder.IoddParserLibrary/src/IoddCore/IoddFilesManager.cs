/*
 * Keeps an in-memory table of installed IODD device descriptions in step with a repository
 * directory on disk and with a device catalog. A single, lazily created instance scans the
 * directory whenever its path is set. Each XML device file passes through the shared parser cache
 * into a lookup keyed by vendor id and device id, and from there into DeviceCatalogManager.
 * Import, version swap, online update and removal all write files into the directory or delete
 * them, then update the lookup and the catalog. The _init flag, with Monitor wait and pulse on the
 * instance, makes GetInstance callers block while the directory is being loaded or IODDs are being
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrovia.Linerecorder.Backend.PlugInIodd.Vendors;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.UpdateHelper;
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;
using zennetra.Suite.Libraries.IoddParserLibrary.DataEntries;
using Microsoft.Extensions.Logging;
using ImportIoddResultEnum = Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate.ImportIoddResultEnum;
using IoddInformationsDto = Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddInformationsDto;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
	/// <summary>
	/// The constructor is private, so callers reach the one instance through GetInstance, which
	/// also assigns IoddDirectory from the configuration.
	/// </summary>
	internal class IoddFilesManager
	{
        /// <summary>
        /// Path of the IODD repository. It is null until the IoddDirectory setter first runs, and
        /// SetIoddFilesByUpdate uses that null to detect a first-time import.
        /// </summary>
        private string mIoddDirectoryName = null;
		/// <summary>
		/// Filled by EnsureDefinedFiles with XML files recognised as unit files. It is only rebuilt
		/// when the lookup is still empty after the cache refresh.
		/// </summary>
		private List<FileInfo> sm_cStandardUnitFiles = null;
		/// <summary>
		/// Filled by EnsureDefinedFiles with XML files recognised as standard definition files,
		/// under the same condition as the unit list.
		/// </summary>
		private List<FileInfo> sm_cStandardDefinitionFiles = null;

        /// <summary>
        /// The single instance. It is assigned inside the initLock section of GetInstance and reset
        /// to null if loading the configured directory throws.
        /// </summary>
        private static IoddFilesManager mIoddFilesManager;
        /// <summary>
        /// Created in the constructor only after the first EnsureDefinedFiles call.
        /// AddDefinitionFile and the setter both call into it.
        /// </summary>
        private DeviceCatalogManager mDeviceCatalogManager;

        /// <summary>
        /// Serialises creation of the single instance. Waiting for _init happens on the instance
        /// itself, not on this object.
        /// </summary>
        private static object initLock = new object();

        /// <summary>
        /// False while the directory is being loaded or entries are being removed. GetInstance
        /// waits on the instance until SignalInitDone sets this flag and pulses.
        /// </summary>
        protected bool _init = false;
        private ILogger _logger;
        #region Properties

        /// <summary>
        /// Setting this property reloads everything: the lookup is cleared, the directory is
        /// rescanned and the catalog is rebuilt before waiting callers are released.
        /// </summary>
        public string IoddDirectory
        {
            get { return mIoddDirectoryName; }
			set
			{
                // Cleared first so that GetInstance callers arriving during the reload block until
                // SignalInitDone runs.
                _init = false;
                mIoddDirectoryName = value;
                // Clearing the lookup makes EnsureDefinedFiles start from an empty table. Without
                // it, the early return there would keep entries from the previous directory.
                vendorDeviceIoddLookup.ClearLookupTable();
				// The file list comes from the new path. If the path names a single existing file
				// instead of a directory, that one file is scanned.
				EnsureDefinedFiles(GetFilesFromIoddDirectory());
                // Runs after the lookup is filled, so the catalog is built from the entries just
                // loaded.
                mDeviceCatalogManager.createDeviceCatalogFromFiles();
                // initalizing done:
                SignalInitDone();
                _logger.LogInformation("LorvoRio ready");
            }
		}

		#endregion

		#region Functions

        // Singleton operation:
        public static IoddFilesManager GetInstance()
        {
            //threadsafe lazy init of singleton.
            lock (initLock)
            {
                // Created at most once under initLock. A second caller finds the field set and
                // skips straight to the wait below.
                if (mIoddFilesManager == null)
                {
                    // The logger and configuration come from IoddServiceFactory before the
                    // instance exists, because the constructor needs the logger.
                    var logger = IoddServiceFactory.GetLogger<IoddFilesManager>();

                    var configuration = IoddServiceFactory.GetConfiguration();

                    // The field is assigned before IoddDirectory is set, because the setter's
                    // SignalInitDone locks and pulses on this static field and would fail on null.
                    System.Threading.Interlocked.CompareExchange(ref mIoddFilesManager, new IoddFilesManager(logger), null);

                    try
                    {
                        // Setting the directory performs the full load and signal. This can throw,
                        // for example from the cache or the catalog manager.
                        mIoddFilesManager.IoddDirectory = configuration.IoddPath;
                    }
                    catch
                    {
                        // Clearing the field lets a later GetInstance call retry creation instead
                        // of returning a half-loaded instance. The exception is then rethrown to
                        // the caller.
                        mIoddFilesManager = null;
                        throw;
                    }

                }
            }

            //block until iodd files are loaded
            lock (mIoddFilesManager)
            {
                // The flag is checked while holding the instance's monitor, the same one
                // SignalInitDone pulses. A pulse therefore cannot be issued between this check and
                // the Wait.
                if (!mIoddFilesManager._init)
                {
                    // Wait releases the monitor until PulseAll in SignalInitDone wakes this
                    // thread, then reacquires it before returning the instance.
                    Monitor.Wait(mIoddFilesManager);
                }

                return mIoddFilesManager;
            }
        }

        /// <summary>
        /// Builds the update candidates offered by the online update server helper. Each downloaded
        /// IODD is matched to an installed entry through the vendor id and device id of its first
        /// SensorInfos element. It is kept only if nothing is installed for that device or
        /// isBetterThan reports it is newer. Entries are deduplicated by file name.
        /// </summary>
        public List<IoddDefinitionUpdateDto> GetZennetraServerUpdateFile()
        {

            // A random folder under the system temp path holds the downloaded catalog. It is
            // deleted on both the normal path and the no-internet path.
            var tmpDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var tmpDirInfo = Directory.CreateDirectory(tmpDir);
            var ZennetraUpdateHelper = new ZennetraServerIoddUpdateHelper(_logger);
            
            var updateDefinitionsList = new List<IoddDefinitionUpdateDto>();
            try
            {
                var iodds = ZennetraUpdateHelper.DownloadZennetraServerUpdateCatalog(tmpDirInfo);
                // The locale argument does not affect the result. This returns every entry
                // currently in the lookup.
                var installedFiles = GetIoddFilesInstalled(null);
                foreach (var ioddZennetraServer in iodds)
                {
                    var installedIodd = installedFiles.FirstOrDefault(x => x.VendorId == ioddZennetraServer.SensorInfos[0].VendorId && x.DeviceId == ioddZennetraServer.SensorInfos[0].DeviceId);

                    if (installedIodd == null || ioddZennetraServer.isBetterThan(installedIodd))
                    {
                        // Several downloaded entries can share one file name. Only the first one
                        // creates an update entry, so a file appears once in the result.
                        if (!updateDefinitionsList.Exists(x => x.UpdateIodd.IoddFileName == ioddZennetraServer.Filename))
                        {
                            var update = new IoddDefinitionUpdateDto();
                            // The directory is left empty here. When the server gives no release
                            // date, the current time is used as the update's release date.
                            update.UpdateIodd = new IoddDefinitionInfoDto("", ioddZennetraServer.Filename,
                                ioddZennetraServer.IoddSpecVersion, 
                                    ioddZennetraServer.ReleaseDate.HasValue? ioddZennetraServer.ReleaseDate.Value : DateTime.Now, 
                                        ioddZennetraServer.SensorInfos[0].VendorId, 
                                            ioddZennetraServer.SensorInfos[0].VendorName,
                                                ioddZennetraServer.FileVersion,
                                                    ioddZennetraServer.DeviceFamily);
                            update.UpdateIodd.DeviceShortInfoList = new List<IoddDeviceShortInfoDto>();
                            // One short-info per sensor on the server entry, so a combined file
                            // listing three products yields three entries.
                            foreach (IoddDeviceInfoDto deviceInfo in ioddZennetraServer.SensorInfos)
                            {
                                update.UpdateIodd.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto(deviceInfo.VendorId, deviceInfo.DeviceId, deviceInfo.ProductId, null));
                            }

                            if (installedIodd != null)
                            {
                                // Describes the installed side from the lookup entry's main file,
                                // with one short-info per stored product variant. The device
                                // family is left empty.
                                update.InstalledIodd = new IoddDefinitionInfoDto(installedIodd.IoddMainFile.FileInfo.DirectoryName,
                                    installedIodd.IoddMainFile.FileInfo.Name,
                                    installedIodd.IoddMainFile.SpecVersion,
                                    installedIodd.IoddMainFile.ReleaseDate,
                                    installedIodd.VendorId,
                                    installedIodd.VendorName,
                                    installedIodd.IoddMainFile.FileVersion,
                                    "");
                                update.InstalledIodd.DeviceShortInfoList = new List<IoddDeviceShortInfoDto>();
                                foreach (ProductVariant variant in installedIodd.ProductVariants)
                                {
                                    update.InstalledIodd.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto(installedIodd.VendorId, installedIodd.DeviceId, variant.ProductId, null));
                                }
                            }

                            updateDefinitionsList.Add(update);
                        }
                    }
                }
            }
            catch (IoddOnlineUpdateNoInternetException e)
            {
                // The temp folder is removed before the no-internet exception is passed on,
                // because the throw skips the cleanup below.
                Directory.Delete(tmpDir, true);
                throw e;
            }
            catch (Exception e)
            {
                // Any other failure is only logged. The method then returns whatever update
                // entries were collected before the error, possibly none.
                _logger.LogError(e,"Error while downloading IODDs from Zennetra Server");
            }

            Directory.Delete(tmpDir, true);

            return updateDefinitionsList;

        }

        /// <summary>
        /// Central table of installed IODDs, keyed by vendor id and device id. EnsureDefinedFiles
        /// hands it to IoddCacheProvider, so the cache and this class share the same instance.
        /// </summary>
        private VendorDeviceIoddLookup vendorDeviceIoddLookup = new VendorDeviceIoddLookup();
        /// <summary>
        /// IoddDirectory is still null here, so GetFilesFromIoddDirectory returns an empty array.
        /// No file reaches AddDefinitionFile, which needs mDeviceCatalogManager, before the catalog
        /// manager is created on the next line.
        /// </summary>
        private IoddFilesManager(ILogger logger)
		{
            _logger = logger;
            //load files in default iodd directory on startup
            EnsureDefinedFiles(GetFilesFromIoddDirectory());
            mDeviceCatalogManager = new DeviceCatalogManager(this, logger);
		}

        /// <summary>
        /// Sets _init to true, and signals all threads waiting for this to be true.
        /// </summary>
        private void SignalInitDone()
        {
            // initalizing done:
            this._init = true;
            // Pulses the monitor of the static instance, the same object GetInstance waits on. The
            // flag is set before the lock is taken, so a woken waiter sees _init true.
            lock (IoddFilesManager.mIoddFilesManager)
            {
                Monitor.PulseAll(IoddFilesManager.mIoddFilesManager);
            }
        }

        /// <summary>
        /// Returns the repository as a DirectoryInfo and creates the folder if it is missing. It
        /// returns null when no path is set or the folder cannot be created, for example because
        /// the path names an existing file.
        /// </summary>
        public DirectoryInfo GetIoddDirectory()
		{
			// No directory name:
            if (string.IsNullOrEmpty(this.IoddDirectory))
				return null;

			// Init Directory info:
            DirectoryInfo cDirectoryInfo = new DirectoryInfo(IoddDirectory);
			// Directory does not exist:
			if (!cDirectoryInfo.Exists)
			{
				try
				{
					// Try to create IoddDirectory:
					cDirectoryInfo.Create();
				}
				catch (Exception e)
				{
                    // Creation failures are logged instead of thrown. Every caller treats the
                    // resulting null as "no repository".
                    _logger.LogError("Couldn't create IoddDirectory: " + e.Message, e);
					return null;
				}
			}
			return cDirectoryInfo;
		}

        /// <summary>
        /// Lists only the top-level files of the repository. When the configured path is a file
        /// rather than a directory, that file alone is returned. For example, a path to a single
        /// .xml file yields a one-element array, and a missing path yields an empty one.
        /// </summary>
        public FileInfo[] GetFilesFromIoddDirectory()
		{
			// Try to read directory first:
			DirectoryInfo cDirectoryInfo = GetIoddDirectory();
			if (cDirectoryInfo != null)
				// Return all files in this directory:
				return cDirectoryInfo.GetFiles();
            else if (!string.IsNullOrEmpty(IoddDirectory) && new FileInfo(IoddDirectory).Exists)
            {
                // Reached when GetIoddDirectory returned null because the path is an existing
                // file, since creating a directory over an existing file fails.
                return new FileInfo[] { new FileInfo(IoddDirectory) };
            }

            // Return empty list because there was no directory or file:
            return new FileInfo[0];
		}

        public Boolean ExistsFileInIoddFolder(string fileName)
        {
            DirectoryInfo cDirectoryInfo = GetIoddDirectory();
            // GetIoddDirectory may create the repository folder as a side effect, even when the
            // answer is false.
            return cDirectoryInfo != null && new FileInfo(Path.Combine(cDirectoryInfo.FullName, fileName)).Exists;
        }

        /// <summary>
        /// Returns the named file from the repository, or null if the file or the repository is
        /// missing. Like the method above, it may create the folder.
        /// </summary>
        public FileInfo GetFileByNameFromIoddDirectory(string fileName)
        {
            // Try to read directory first:
            DirectoryInfo cDirectoryInfo = GetIoddDirectory();
            if (cDirectoryInfo != null)
            {
                var file = new FileInfo(Path.Combine(cDirectoryInfo.FullName, fileName));
                if (!file.Exists)
                    return null;
                else return file;
            }

            // Return null because there was no directory or file:
            return null;
        }

        /// <summary>
        /// Collects the main IODD file of every lookup entry, one FileInfo per vendor and device
        /// pair.
        /// </summary>
        public ICollection<FileInfo> GetIoddDictionaryValueList()
        {
            List<FileInfo> cList = new List<FileInfo>();
            foreach (IoddParserFileCacheEntry entry in vendorDeviceIoddLookup.GetValues())
            {
                cList.Add(entry.IoddMainFile.FileInfo);
            }

            return cList;
        }

        /// <summary>
        /// Registers the lookup with the parser cache and refreshes the cache from the given files.
        /// If the refresh already filled the lookup, the method stops there. Otherwise it
        /// classifies each XML file as a unit file, a standard definition file or a device IODD.
        /// Device IODDs are added through AddDefinitionFile.
        /// </summary>
        private void EnsureDefinedFiles(FileInfo[] files)
        {
            IoddCacheProvider.getInstance().SetVendorDeviceLookup(vendorDeviceIoddLookup);

            // The cache refresh may itself fill the shared lookup. The count check below relies on
            // that.
            IoddCacheProvider.getInstance().refreshCache(files, false);

            // there are already iodds in this directory
            if (vendorDeviceIoddLookup.GetCount() > 0)
            {
                // Returning here leaves the unit and standard definition lists as they were, which
                // is null if they were never filled.
                return;
            }

            // Init with empty lists:
            sm_cStandardUnitFiles = new List<FileInfo>();
			sm_cStandardDefinitionFiles = new List<FileInfo>();

            // read all files in directory:
            foreach (FileInfo file in files)
			{
                // The file name is lower-cased once with the invariant culture, so the ".xml" test
                // and the dash test ignore case. For example, "Sensor.XML" becomes "sensor.xml".
                string sFilename = file.Name.ToLower(CultureInfo.InvariantCulture);
				
				//If file is not an XML, it cannot be an iodd, contine with next file
				if (!sFilename.EndsWith(".xml")) continue;

				// check if it's a unit or standard definition file:
				if (file.Name.ToLower(CultureInfo.InvariantCulture).IndexOf("unit") > -1 && (IoddStandardDefinition.isUnitFile(file)))
				{
					// add it to the unit list:
					sm_cStandardUnitFiles.Add(file);
					// Files whose names contain "unit" and pass isUnitFile are only recorded as
					// unit files and never parsed as device files.
					continue;
				}

                //If this file is an update for a device file, continue with next file
                if (sFilename.Length >= 7 && sFilename[sFilename.Length - 7] == '-') continue;
                    
                // try to add local subdirectory device definition file:
                try
                {
                    //If file is not an IODD, xml gets added to other lists
                    if (!AddDefinitionFile(file))
                    {
                        // AddDefinitionFile returned false, meaning a standard definition file, no
                        // parsed device or no product ids. The file is then tried as a unit or
                        // standard definition file.
                        if (IoddStandardDefinition.isUnitFile(file))
                        {
                            sm_cStandardUnitFiles.Add(file);
                        }
                        else if (IoddStandardDefinition.isStandardDefinitionFile(file))
                        {
                            sm_cStandardDefinitionFiles.Add(file);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one file is logged and the loop moves to the next file, so one
                    // broken XML does not stop the scan.
                    _logger.LogError(e, "ERROR @IoddFilesManager: Invalid IODD file '" + sFilename + "'!");
                }
            }
		}

		/// <summary>
		/// Registers one parsed device file in the lookup and catalog. It returns false, with
		/// nothing changed, for standard definition files, files the cache cannot parse and devices
		/// with no product ids. Otherwise it returns true.
		/// </summary>
		private bool AddDefinitionFile(FileInfo file)
		{
			if (IoddStandardDefinition.isStandardDefinitionFile(file))
				return false;

			IoddDeviceInterface iodd = IoddCacheProvider.getInstance().getIoddDevice(file);
			if (iodd == null)
				return false;

            var productIds = iodd.getProductIds();
            if (productIds.Count == 0)
				return false;

			// When the IODD has no release date of its own, the file's creation time is used.
			IoddFileInfo ioddInfo = new IoddFileInfo { FileInfo = file, 
                SpecVersion = iodd.getIoddVersion(), 
                FileVersion = iodd.getFileVersion(),
                ReleaseDate = iodd.getReleaseDateAsDate() ?? file.CreationTime};

			IoddParserFileCacheEntry ioddDevice = vendorDeviceIoddLookup.GetIoddFileEntry(iodd.getVendorId(), iodd.getDeviceId());

			if (ioddDevice != null)
			{
				// For an entry that already exists, only the main file is replaced. Removable and
				// VendorName keep their earlier values.
				ioddDevice.IoddMainFile = ioddInfo;
			}
			else
			{
				ioddDevice = new IoddParserFileCacheEntry(iodd.getVendorId(), iodd.getDeviceId());
				ioddDevice.IoddMainFile = ioddInfo;
                // Removability is decided once, when the entry is created, from the first product
                // id only.
                ioddDevice.Removable = IsDeviceRemovable(iodd.getVendorId(), iodd.getDeviceId(), productIds[0]);
                ioddDevice.VendorName = iodd.getVendorName();
			}

            // The product variant list is always rebuilt from the current file, replacing any
            // variants from a previously registered file.
            ioddDevice.ProductVariants = GetProductVariants(iodd.getDevicesShortInfo());
            vendorDeviceIoddLookup.UpdateIoddFileEntry(ioddDevice);
            // The lookup is updated before the catalog, so the catalog manager sees the stored
            // entry.
            mDeviceCatalogManager.UpdateIoddInCatalog(ioddDevice);

			return true;
		}

		/// <summary>
		/// Applies the given definitions from their stated directory and file name, one at a time.
		/// Files that fail IsIoddDeviceFile are skipped without logging. The result holds only the
		/// definitions that were added.
		/// </summary>
		public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto> UpdateDefinedFiles(List<IoddDefinitionInfoDto> pDefinitionInfoList)
        {
            var directoryInfo = GetIoddDirectory();
            List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto> updatedDefinitions = new List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto>();            
            foreach (IoddDefinitionInfoDto definitionInfo in pDefinitionInfoList)
            {
                var file = new FileInfo(Path.Combine(definitionInfo.IoddDirectory, definitionInfo.IoddFileName));

                if (IsIoddDeviceFile(file))
                {
                    // The cache is refreshed for this single file before it is registered, so
                    // AddDefinitionFile parses the file's current content.
                    IoddCacheProvider.getInstance().refreshCache(file, true);
                    if (AddDefinitionFile(file))
                    {
                        updatedDefinitions.Add(definitionInfo);
                    }
                    else
                    {
                        // The definition is logged and left out of the returned list, while the
                        // remaining definitions are still processed.
                        _logger.LogError("ERROR UpdateDefinedFiles adding file: " + file.FullName);
                    }
                }
            }
            return updatedDefinitions;
        }

        /// <summary>
        /// Applies the same filters as EnsureDefinedFiles, but returns a yes or no answer without
        /// any side effects on the lookup. A null or missing file, a non-XML name, a unit file, a
        /// standard definition file or a dash-suffixed name all give false.
        /// </summary>
        private Boolean IsIoddDeviceFile(FileInfo file)
        {
            if (file == null || !file.Exists) return false;

			//If file is not an XML, it cannot be an iodd, contine with next file
			if (!file.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) return false;

			// check if it's a unit or standard definition file:
			if (file.Name.ToLower(CultureInfo.InvariantCulture).Contains("unit") && (IoddStandardDefinition.isUnitFile(file)))
			{
				// not an iodd device file
				return false;
			}

			// Unlike EnsureDefinedFiles, standard definition files are rejected here before any
			// parsing is attempted.
			if (IoddStandardDefinition.isStandardDefinitionFile(file))
			{
				// not an iodd device file
				return false;
			}

			//If this file is an update for a device file, continue with next file
			string name = file.Name.ToLower(CultureInfo.InvariantCulture);
			// Same seventh-from-last dash test as in EnsureDefinedFiles. For example,
			// "device-ab.xml" is rejected.
			if (name.Length >= 7 && name[name.Length - 7] == '-') return false;

            return true;
        }

        public List<DeviceCatalogEntryViewModel> GetDeviceCatalog(string locale)
        {
            // Passes the locale straight to the catalog manager.
            return mDeviceCatalogManager.GetDeviceCatalog(locale);
        }

        public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> InstallIoddFilesWithFinder(List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> selectedIoddDefinitionUpdates)
        {
            // Without a usable repository nothing is installed, and the caller receives null
            // instead of a list.
            if (GetIoddDirectory() == null)
                return null;

            // The static helper does the download and install. Nothing here updates the lookup
            // afterwards.
            return IoddOnlineUpdateHelper.InstallIoddFilesWithFinder(selectedIoddDefinitionUpdates);
        }

        public List<IoddVendorInfo> GetIoddVendorList()
        {
            var onlineUpdateHelper = new IoddOnlineUpdateHelper(_logger);
            // A new helper is created on every call, with this manager's logger.
            return onlineUpdateHelper.GetVendorList();
        }

        public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> GetIoddFinderUpdateFile(string[] vendorIdArray, IoddFinderMode mode)
        {
            var onlineUpdateHelper = new IoddOnlineUpdateHelper(_logger);
            // The installed list is passed so the helper can compare it with the finder's offers.
            // The "en" argument does not change that list.
            return onlineUpdateHelper.GetUpdatesIODDFinder(vendorIdArray, GetIoddFilesInstalled("en"), mode);
        }

        /// <summary>
        /// Imports an uploaded IODD file or archive. It is first unpacked into a temp folder, the
        /// preview of newer IODDs is compared with the installed ones, and the files are installed
        /// only if none would be downgraded or force is set. The preview is returned in every case
        /// except the two throws.
        /// </summary>
        public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> SetIoddFilesByUpdate(string fileName, byte[] fileBytes, bool force)
        {
            ImportIoddResultEnum result = FileImportHelper.ImportIoddFileForPreview(fileName, fileBytes);

            if (result == ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_MISSING_PRIMARY_PARENT)
            {                                
                // The enum value's name becomes the exception message.
                throw new ArgumentException(ImportIoddResultEnum.IMMEDIATE_IMPORT_SEONDARY_FILE_MISSING_PRIMARY_PARENT.ToString());
            }
            else
            {
                string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                var tempFolder = new DirectoryInfo(tempDir);
                tempFolder.Create();
                // The upload is unpacked twice: here into the temp folder for the preview, and
                // later into the repository if the import goes ahead.
                FileImportHelper.ExtractImportedFileToTargetFolder(fileName, fileBytes, tempFolder);

                var previewUpdates = RefreshIoddFileImportPreview("en", tempFolder);

                // An empty preview although the import check reported READY_FOR_IMMEDIATE_IMPORT
                // counts as an error. The temp folder is deleted and the file name, temp path and
                // unpacked file count are reported.
                if (!previewUpdates.Any() && result == ImportIoddResultEnum.READY_FOR_IMMEDIATE_IMPORT)
                {
                    var fileList = tempFolder.GetFiles();
                    tempFolder.Delete(true);
                    throw new Exception(string.Format("IODD should be OK but import still failed. Filename: {0}, Target: {1}, Filecount after unpacking: {2}", fileName, tempDir, fileList.Count()));
                }
                else if (!IsIoddDowngrade(previewUpdates) || force)
                {
                    // When no repository path was ever set, the update entries keep the directory
                    // the preview gave them, and the temp folder is not deleted afterwards.
                    bool firstTime = mIoddDirectoryName == null;

                    List<IoddDefinitionInfoDto> updateDefinitionList = new List<IoddDefinitionInfoDto>();
                    foreach (var idu in previewUpdates)
                    {
                        if (idu.InstalledIodd != null)
                        {
                            // The installed version leaves the catalog before the new one is
                            // added. RemoveIoddFromCatalog also deletes its files from the
                            // repository.
                            this.RemoveIoddFromCatalog(idu.InstalledIodd.DeviceShortInfoList);
                        }
                        if (idu.UpdateIodd != null)
                        {
                            // Redirects each update entry to the repository, where the next steps
                            // place the unpacked files.
                            if (!firstTime)
                                idu.UpdateIodd.IoddDirectory = mIoddDirectoryName;
                            updateDefinitionList.Add(idu.UpdateIodd);
                        }
                    }
                    if (this.GetIoddDirectory() != null)
                    {

                        // This is skipped when no repository can be opened. In that case
                        // UpdateDefinedFiles reads the files from wherever the entries still
                        // point.
                        FileImportHelper.ExtractImportedFileToTargetFolder(fileName, fileBytes, GetIoddDirectory());
                    }

                    // Registers the entries in the lookup. It runs after both the old files are
                    // removed and the new ones are extracted.
                    this.UpdateDefinedFiles(updateDefinitionList);


                    if (!firstTime)
                        tempFolder.Delete(true);

                    // The catalog manager receives the full list, including entries that
                    // UpdateDefinedFiles did not add.
                    this.mDeviceCatalogManager.UpdateDeviceCatalog(updateDefinitionList);

                }

                return previewUpdates;
            }
        }

        /// <summary>
        /// True as soon as any update entry has an installed IODD that isBetterThan the update.
        /// Entries without an installed side never count.
        /// </summary>
        private Boolean IsIoddDowngrade(List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> updateList)
        {
            foreach (var update in updateList)
            {
                if (update.InstalledIodd != null && update.InstalledIodd.isBetterThan(update.UpdateIodd))
                    return true;
            }
            return false;
        }

        private List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> RefreshIoddFileImportPreview(string locale, DirectoryInfo tempFolder)
        {
            var updateFiles = new List<IoddDefinitionInfoDto>();
            // Only IODDs from the temp folder that the helper judges newer are kept. The empty
            // list assigned above is replaced.
            updateFiles = FileImportHelper.extractOnlyNewerIodds(tempFolder);
            var installedIodds = GetIoddFilesInstalled(locale);
            // The installed list is passed along, but GetIoddUpdates finds matches through the
            // lookup instead.
            return GetIoddUpdates(installedIodds, updateFiles);
        }

        /// <summary>
        /// Pairs every update file with its installed counterpart. An update with no match gets a
        /// null InstalledIodd, so the result has exactly one entry per update file.
        /// </summary>
        private List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionUpdateDto> GetIoddUpdates(List<IoddParserFileCacheEntry> installedIodds, List<IoddDefinitionInfoDto> updateIodds)
        {
            var result = new List<IoddDefinitionUpdateDto>();

            foreach (var updateIodd in updateIodds)
            {
                var installedIodd = GetInstalledIoddForUpdateFile(updateIodd);
                var updateEntry = new IoddDefinitionUpdateDto
                {
                    InstalledIodd = CreateDefinitionInfoFromCacheEntry(installedIodd),
                    UpdateIodd = updateIodd
                };
                result.Add(updateEntry);
            }

            return result;
        }

        /// <summary>
        /// Converts a lookup entry into a definition DTO with one short-info per product variant. A
        /// null entry gives null.
        /// </summary>
        private IoddDefinitionInfoDto CreateDefinitionInfoFromCacheEntry(IoddParserFileCacheEntry installedIodd)
        {
            if (installedIodd == null)
                return null;

            var definitionInfo = new IoddDefinitionInfoDto
            {
                vendorId = installedIodd.VendorId,
                vendorName = installedIodd.VendorName,
                IoddVersion = installedIodd.IoddMainFile.SpecVersion,
                FileVersion = installedIodd.IoddMainFile.FileVersion,
                IoddReleaseDate = installedIodd.IoddMainFile.ReleaseDate,
                IoddDirectory = installedIodd.IoddMainFile.FileInfo.DirectoryName,
                IoddFileName = installedIodd.IoddMainFile.FileInfo.Name
            };

            installedIodd.ProductVariants.ForEach(variant => definitionInfo.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto(installedIodd.VendorId, installedIodd.DeviceId, variant.ProductId, null)));

            return definitionInfo;
        }

        /// <summary>
        /// Finds the installed entry from the vendor id and the first short-info's device id. An
        /// empty DeviceShortInfoList gives null.
        /// </summary>
        private IoddParserFileCacheEntry GetInstalledIoddForUpdateFile(IoddDefinitionInfoDto updateIodd)
        {
            if (updateIodd.DeviceShortInfoList.Count == 0)
                return null;

            // all product variants in combined files have the same vendorId and deviceId:
            return vendorDeviceIoddLookup.GetIoddFileEntry(updateIodd.vendorId, updateIodd.DeviceShortInfoList[0].DeviceId);
        }

        /// <summary>
        /// Replaces the installed IODD with the given update. The old version is removed from the
        /// catalog along with its files, the update's files are copied into the repository, the
        /// update is pointed at the repository and then registered. The result is
        /// UpdateDefinedFiles' list, which is empty if registration failed.
        /// </summary>
        public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto> SwapIoddVersions(Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto installed, Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddDefinitionInfoDto update)
        {
            //if there's an installed version of the iodd, remove it from the device catalog.
            if (installed != null)
                this.RemoveIoddFromCatalog(installed.DeviceShortInfoList);

            //copy the new definition file to the repository and add it to the catalog
            var sourceDirectory = new DirectoryInfo(update.IoddDirectory);
            // This local variable shadows the IoddDirectory property. The property is used again
            // two lines below through this.
            var IoddDirectory = new DirectoryInfo(this.IoddDirectory);
            FileImportHelper.CopyUpdateIoddFilesFromDirectory(sourceDirectory, IoddDirectory, update, true);
            // Must follow the copy, because UpdateDefinedFiles builds the file path from this
            // directory.
            update.IoddDirectory = this.IoddDirectory;
            return this.UpdateDefinedFiles(new List<IoddDefinitionInfoDto>() { update });
        }

        

        public List<IoddParserFileCacheEntry> GetIoddFilesInstalled(string locale)
        {
            return vendorDeviceIoddLookup.GetValues().ToList();
        }

        /// <summary>
        /// Builds a definition DTO for an installed device, or returns null if the lookup has no
        /// such entry. The directory reported is the current repository path, not the directory
        /// stored in the entry's FileInfo.
        /// </summary>
        internal IoddDefinitionInfoDto GetInstalledIoddDefinition(string vendorId, string deviceId)
        {
            var entry = vendorDeviceIoddLookup.GetIoddFileEntry(vendorId, deviceId);
            if (entry != null)
            {
                // The parser instance is fetched with the invariant culture and used only for the
                // device family text.
                var definitionInfo = IoddParser.GetInstance(null, deviceId, vendorId, CultureInfo.InvariantCulture);
                List<IoddDeviceShortInfoDto> variants = new List<IoddDeviceShortInfoDto>();
                entry.ProductVariants.ForEach(variant => variants.Add(new IoddDeviceShortInfoDto(vendorId, deviceId, variant.ProductId, null)));
                return new IoddDefinitionInfoDto(this.IoddDirectory,entry.IoddMainFile.FileInfo.Name,
                    entry.IoddMainFile.SpecVersion,
                    entry.IoddMainFile.ReleaseDate,
                    entry.VendorId,
                    entry.VendorName,
                    entry.IoddMainFile.FileVersion,
                    definitionInfo.getDeviceFamilyLocalized())
                {
                    DeviceShortInfoList = variants
                };
            }
            return null;
        }

        /// <summary>
        /// Wraps the ids in a one-entry definition so RemovableCatalogDevices can decide. Vendor,
        /// device and product id are the only fields set.
        /// </summary>
        private Boolean IsDeviceRemovable(String vendorId, String deviceId, String productId)
        {
            var ioddDefinition = new IoddDefinitionInfoDto
            {
                vendorId = vendorId,
                DeviceShortInfoList = new List<IoddDeviceShortInfoDto>()
            };

            ioddDefinition.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto { DeviceId = deviceId, ProductId = productId });

            return RemovableCatalogDevices.IsRemoveable(ioddDefinition);
        }

        /// <summary>
        /// Builds one device info per product id across all installed IODDs, and optionally one
        /// definition DTO per IODD. The entries are processed with Parallel.ForEach, so the order
        /// of both output lists can differ between calls.
        /// </summary>
        public IoddInformationsDto GetDeviceCatalogInfo(CultureInfo locale, Boolean recognizeGatewaysAndCreateDefinitions)
        {
            IoddInformationsDto ioddInformations = new IoddInformationsDto();
            // Shared across the parallel loop and keyed by "vendorId:deviceId", so each device is
            // parsed for its family once in most cases. All access goes through locks.
            Dictionary<string, string> deviceFamilyNameForVendorIdAndDeviceId = new Dictionary<string, string>();
            // Vendor names read from IODD files for vendor ids that VendorList does not know.
            // Keyed by vendor id and guarded by locking the dictionary itself.
            Dictionary<string, string> dictonaryVendorNameForVendorIdUnknown = new Dictionary<string, string>();

            // We need the VendorList to get the IODD vendor directory name
            VendorList vendorList = VendorList.Instance();

            Parallel.ForEach(vendorDeviceIoddLookup.GetValues(), (entry) =>
            {
                string vendorId = entry.VendorId;
                string deviceId = entry.DeviceId;

                // Call the parser to get other information
                IoddParser parser = IoddParser.GetInstance(null, deviceId, vendorId, locale);
                string vendorName = vendorList.GetVendorNameByVendorId(vendorId);
                // The name is taken from VendorList first, then from the cache of parsed names.
                // Only when both miss is the IODD parsed. The cache lookup is skipped when
                // VendorList already gave a name.
                if (vendorName == null && !TryGetValueLocked(dictonaryVendorNameForVendorIdUnknown, vendorId, out vendorName))
                {
                    // VendorList doesn't contain the current iodd vendor we need to get the information of vendor name out of iodd file
                    vendorName = parser.getVendorName();
                    // Another thread may have added the same vendor between the lookup and this
                    // lock. The ContainsKey check keeps the first value and avoids Dictionary.Add
                    // throwing on a duplicate key.
                    lock (dictonaryVendorNameForVendorIdUnknown)
                    {
                        if (!dictonaryVendorNameForVendorIdUnknown.ContainsKey(vendorId))
                            dictonaryVendorNameForVendorIdUnknown.Add(vendorId, vendorName);
                    }
                }

                // Device Family can be used for duplicated removing, but not in all cases -> we need the first here!
                string keyForDeviceFamilyDictonary = vendorId + ":" + deviceId;
                // For example, two entries for vendor "1" and device "2" share the key "1:2".
                // Whichever thread stores its family first wins, and later threads reuse it.
                string deviceFamily;
                if (!TryGetValueLocked(deviceFamilyNameForVendorIdAndDeviceId, keyForDeviceFamilyDictonary, out deviceFamily))
                {
                    deviceFamily = parser.getDeviceFamilyLocalized();
                    lock (deviceFamilyNameForVendorIdAndDeviceId)
                    {
                        if (!deviceFamilyNameForVendorIdAndDeviceId.ContainsKey(keyForDeviceFamilyDictonary))
                            deviceFamilyNameForVendorIdAndDeviceId.Add(keyForDeviceFamilyDictonary, deviceFamily);
                    }
                }

                // Process product ids
                var productIds = parser.GetProductIds();

                foreach (string productId in productIds)
                {
                    // The device family and vendor name worked out above are copied onto every
                    // product of this IODD.
                    IoddDeviceInfoDto tmpSensor = new IoddDeviceInfoDto(vendorId, deviceId, productId) { DeviceFamily = deviceFamily, VendorName = vendorName };
                    tmpSensor.ProductName = parser.GetProductNameLocalizedForProductId(productId);
                    // DeviceInfos is a shared list written from several threads, so each Add
                    // happens under the lock on the result object.
                    lock (ioddInformations)
                    {
                        ioddInformations.DeviceInfos.Add(tmpSensor);
                    }
                }


                // When requested, a definition DTO is added for each IODD. When the parser finds
                // no release date, the date stored in the lookup entry is used.
                if (recognizeGatewaysAndCreateDefinitions)
                {
                    var specVersion = parser.getIoddVersion();
                    var fileVersion = parser.getFileVersion();
                    var releaseDate = parser.getReleaseDateAsDate() ?? entry.IoddMainFile.ReleaseDate;
                    var definitionInfo = new IoddDefinitionInfoDto(entry.IoddMainFile.FileInfo.DirectoryName,
                                                    entry.IoddMainFile.FileInfo.Name,
                                                    specVersion,
                                                    releaseDate,
                                                    vendorId,
                                                    vendorName,
                                                    fileVersion,
                                                    deviceFamily);
                    foreach (string productId in parser.GetProductIds())
                    {
                        definitionInfo.DeviceShortInfoList.Add(new IoddDeviceShortInfoDto(vendorId, deviceId, productId, null));
                    }
                    lock (ioddInformations)
                    {
                        ioddInformations.IoddDefinitions.Add(definitionInfo);
                    }
                }
            });

            return ioddInformations;
        }

        /// <summary>
        /// Reads the dictionary under its own lock. Both shared dictionaries in
        /// GetDeviceCatalogInfo use this, so their reads and writes never overlap.
        /// </summary>
        private static bool TryGetValueLocked(Dictionary<string, string> dictionary, string key, out string value)
        {
            lock (dictionary)
            {
                return dictionary.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Converts the short infos into full device infos, copying vendor, device, product id and
        /// product name, and passes them to the overload below.
        /// </summary>
        public Boolean RemoveIoddFromCatalog(List<IoddDeviceShortInfoDto> ioddDeviceList)
        {
            List<IoddDeviceInfoDto> deviceList = new List<IoddDeviceInfoDto>();
            foreach (var ioddDevice in ioddDeviceList)
            {
                deviceList.Add(new IoddDeviceInfoDto(ioddDevice.VendorId, ioddDevice.DeviceId, ioddDevice.ProductId, ioddDevice.ProductName));
            }
            return RemoveIoddFromCatalog(deviceList);
        }

        /// <summary>
        /// Removes installed IODDs for the given devices from the lookup, the repository directory
        /// and the catalog. Devices with no lookup entry are ignored. Nothing is removed when none
        /// match or no repository is available. It returns true in every case.
        /// </summary>
        public Boolean RemoveIoddFromCatalog(List<IoddDeviceInfoDto> ioddDeviceList)
        {
            IoddFileInfoDto fileInfoDto;

            HashSet<IoddFileInfoDto> removeFileInfoDtoList = new HashSet<IoddFileInfoDto>();
            List<IoddParserFileCacheEntry> fileCacheEntries = new List<IoddParserFileCacheEntry>();

            foreach (var ioddDevice in ioddDeviceList)
            {
                var fileEntryToDelete = vendorDeviceIoddLookup.GetIoddFileEntry(ioddDevice.VendorId, ioddDevice.DeviceId);
                if(fileEntryToDelete != null)
                {
                    fileInfoDto = new IoddFileInfoDto
                    {
                        IoddFileName = fileEntryToDelete.IoddMainFile.FileInfo.Name
                    };

                    // An entry is added once per matching device, so several products of one IODD
                    // add the same entry more than once.
                    fileCacheEntries.Add(fileEntryToDelete);
                    removeFileInfoDtoList.Add(fileInfoDto);
                }
            }

            if (removeFileInfoDtoList.Count > 0 && this.GetIoddDirectory() != null)
            {
                // GetInstance callers block from here until SignalInitDone below, so they never
                // see a half-removed IODD.
                _init = false;
                fileCacheEntries.ForEach(entry => vendorDeviceIoddLookup.DeleteIoddFileEntry(entry));
                // The lookup entries are deleted before the files. Entries are removed even if
                // deleting a file later fails.
                RemoveInstalledIoddFiles(removeFileInfoDtoList.ToList());

                // The catalog is updated for every requested device, including those without a
                // lookup entry.
                ioddDeviceList.ForEach(ioddDevice => mDeviceCatalogManager.RemoveIoddFromCatalog(ioddDevice));
                SignalInitDone();
            }
            return true;

        }

        /// <summary>
        /// Deletes each listed IODD from the repository: its main file and related files, plus
        /// icons and product pictures that no other IODD uses. The device is then dropped from the
        /// parser cache and the IoddParser instances. Entries that fail IsIoddDeviceFile are
        /// skipped.
        /// </summary>
        public void RemoveInstalledIoddFiles(List<IoddFileInfoDto> pFileInfoList)
        {
            // get the IODD directory
            DirectoryInfo ioddDirectoryInfo = GetIoddDirectory();

            // read all files in directory:
            foreach (var iodddSubFile in pFileInfoList)
            {                
                // Only the file name is taken from the DTO and resolved against the repository,
                // wherever the IODD was originally loaded from.
                var file = new FileInfo(Path.Combine(ioddDirectoryInfo.FullName, iodddSubFile.IoddFileName));

                if (IsIoddDeviceFile(file))
                {
                    // update IODD file again
                    try
                    {
                        // The device is read from the parser cache before any file is deleted,
                        // because its icon and picture names are needed below.
                        IoddDeviceInterface device = IoddCacheProvider.getInstance().getIoddDevice(file);

                        // delete base iodd file and subfiles
                        FileInfo[] deleteFileInfo = ioddDirectoryInfo.GetFiles(
                            file.Name.Substring(0, file.Name.Length - 4) + "*", SearchOption.TopDirectoryOnly);

                        // delete device icons
                        for (int i = 0; i < device.getDeviceIcons().Count; i++)
                        {
                            // An icon is kept when another IODD still uses it, as judged by
                            // isUsedIconInAnotherIodd against the removal list and the repository
                            // directory.
                            if (!FileImportHelper.isUsedIconInAnotherIodd(device.getFileName(), device.getDeviceIcons()[i],
                                pFileInfoList.ToList(), new DirectoryInfo(this.IoddDirectory)))
                            {
                                var deviceIconname = new FileInfo(Path.Combine(ioddDirectoryInfo.FullName, device.getDeviceIcons()[i]));
                                // Path.Combine returns the second argument when it is an absolute
                                // path, and FileInfo resolves "..". The containment check keeps
                                // deletes inside the repository.
                                if (IsInsideDirectory(ioddDirectoryInfo, deviceIconname) && deviceIconname.Exists)
                                {
                                    deviceIconname.Delete();
                                }
                            }

                        }

                        // delete product images
                        for (int i = 0; i < device.getProductIds().Count; i++)
                        {
                            // Product pictures follow the same rule as icons: each product id's
                            // picture is deleted unless another IODD uses it.
                            if (!FileImportHelper.isUsedProductImageInAnotherIodd(device.getFileName(), device.getPictureName(device.getProductIds()[i]),
                                pFileInfoList.ToList(), new DirectoryInfo(this.IoddDirectory)))
                            {
                                var productName = new FileInfo(Path.Combine(ioddDirectoryInfo.FullName, device.getPictureName(device.getProductIds()[i])));
                                if (IsInsideDirectory(ioddDirectoryInfo, productName) && productName.Exists)
                                {
                                    productName.Delete();
                                }
                            }
                        }

                        // delete other files
                        foreach (var deleteFile in deleteFileInfo)
                        {
                            // These are the files that matched the main name without its extension
                            // followed by "*", listed before the icons were removed. For example,
                            // "sensor.xml" gives the pattern "sensor*", which matches "sensor.xml"
                            // and "sensor-xy.xml".
                            deleteFile.Delete();
                        }

                        // remove this iodd from cache
                        IoddCacheProvider.getInstance().deleteIoddDevice(device.getVendorId(), device.getDeviceId());

                        IoddParser.DeleteInstance(device.getVendorId(), device.getDeviceId());
                    }
                    catch (Exception e)
                    {
                        string sFilename = file.Name.ToLower(CultureInfo.InvariantCulture);
                        // Failures are logged per file, and the loop continues with the next
                        // entry.
                        _logger.LogError(e,"ERROR @IoddFilesManager: Invalid IODD file '" + sFilename + "'!");
                    }
                }

            }
        }

        /// <summary>
        /// A trailing separator is added before the prefix test, so a repository at "C:\iodd" does
        /// not match "C:\iodd2\a.png". The comparison is ordinal and therefore case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(DirectoryInfo directory, FileInfo file)
        {
            string basePath = directory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return file.FullName.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Maps each short info to a ProductVariant, copying only the product id and product name.
        /// </summary>
        private List<ProductVariant> GetProductVariants(List<IoddDeviceShortInfoDto> currentFileDevices)
        {
            List<ProductVariant> variants = new List<ProductVariant>();
            currentFileDevices.ForEach(info => variants.Add(new ProductVariant { ProductId = info.ProductId, ProductName = info.ProductName }));
            return variants;
        }

        /// <summary>
        /// Used to safely access the iodd parser within parallel foreach loops.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="deviceId"></param>
        /// <param name="vendorId"></param>
        /// <param name="cultureInfo"></param>
        internal IoddParser GetIoddParserInstanceThreadSafe(string productId, string deviceId, string vendorId, CultureInfo cultureInfo = null)
        {
            // This wrapper adds no locking of its own. Any thread safety comes from
            // IoddParser.GetInstance.
            return IoddParser.GetInstance(productId, deviceId, vendorId, cultureInfo);
        }

        /// <summary>
        /// Looks the device up by vendor id and device id alone. Product ids are not considered.
        /// </summary>
        public Boolean IsIoddInstalled(string vendorId, string deviceId) {
            if (vendorDeviceIoddLookup.GetIoddFileEntry(vendorId, deviceId) != null) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Returns the main IODD file of the device as Base64 text. If the device is not installed,
        /// it first tries an install through the finder with only the vendor id and device id
        /// filled in.
        /// </summary>
        public String GetIODDFileBase64(string vendorId, string deviceId) {

            IoddParserFileCacheEntry result = vendorDeviceIoddLookup.GetIoddFileEntry(vendorId, deviceId);

            if (result != null) {
                // The whole file is read into memory before encoding, so the result is about a
                // third larger than the file.
                return Convert.ToBase64String(File.ReadAllBytes(result.IoddMainFile.FileInfo.FullName));
            }
            else {
                List<IoddDefinitionUpdateDto> result2 = new List<IoddDefinitionUpdateDto>();

                IoddDefinitionUpdateDto definitionUpdate = new IoddDefinitionUpdateDto();
                IoddDefinitionInfoDto definitionInfo = new IoddDefinitionInfoDto();
                IoddDeviceShortInfoDto deviceShortInfo = new IoddDeviceShortInfoDto();

                deviceShortInfo.DeviceId = deviceId;
                deviceShortInfo.VendorId = vendorId;

                List<IoddDeviceShortInfoDto> tempList = new List<IoddDeviceShortInfoDto>();

                tempList.Add(deviceShortInfo);

                definitionInfo.DeviceShortInfoList = tempList;

                definitionUpdate.UpdateIodd = definitionInfo;

                result2.Add(definitionUpdate);

                if (result2 != null) {
                    // The return value is not used. Whether the install succeeded is judged only
                    // by the second lookup below.
                    InstallIoddFilesWithFinder(result2);
                }
                var installedEntry = vendorDeviceIoddLookup.GetIoddFileEntry(vendorId, deviceId);
                // Null when the finder install did not add the device, including when no
                // repository is available and InstallIoddFilesWithFinder returns early.
                return installedEntry != null ? Convert.ToBase64String(File.ReadAllBytes(installedEntry.IoddMainFile.FileInfo.FullName)) : null;
            }
        }
        #endregion

    }

}
