/*
 * Keeps one process-wide cache of parsed IODD device descriptions, keyed both by vendor and device
 * id and by directory and file name. It also loads the embedded standard definition, unit and
 * translation resources that those descriptions are built against. The refresh paths and the
 * vendor/device lookup path try the 1.1 object model first and, when that yields null, rewind the
 * stream and try 1.0.1. A newly parsed device replaces a cached one for the same key only when
 * forced, or when IoddImportPreview ranks it better by IODD and file version. Nothing is cached
 * while the configuration's DisableParserCache flag is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Cache provider for IoddDeviceInterfaces that wrap the Device-File objects.
    /// Mind the following:
    /// The Cache stores devices by vendor-id and device-id.
    /// There might be several files that propose changes to a device.
    /// It is determined by the highest iodd version and the file version.
    /// Other files will not be used.
    /// 
    /// Implementation requirements: OOP CACHE solution.
    /// 
    /// </summary>
    internal class IoddCacheProvider
    {
        /// <summary>
        /// Assigned from IoddServiceFactory in the constructor and used only to log load failures,
        /// which are otherwise swallowed.
        /// </summary>
        private ILogger<IoddCacheProvider> _logger;

        #region singleton implementation
        //singleton
        private static IoddCacheProvider mIoddCacheProvider;
        /// <summary>
        /// Built once when the type initializes and reused by every load. There is one serializer
        /// per object model (device, standard definitions, external text document) for each of the
        /// 1.1 and 1.0.1 schemas.
        /// </summary>
        private static XmlSerializer mySerializer_1_1 = new XmlSerializer(typeof(IoddObjects_1_1.IODevice));
        private static XmlSerializer myDefaultSerializer_1_1 = new XmlSerializer(typeof(IoddStandardObjects_1_1.IODDStandardDefinitionsT));
        private static XmlSerializer myTextDocSerializer_1_1 = new XmlSerializer(typeof(IoddStandardObjects_1_1.ExternalTextDocumentT));

        private static XmlSerializer mySerializer_1_0_1 = new XmlSerializer(typeof(IoddObjects_1_0_1.IODevice));
        private static XmlSerializer myDefaultSerializer_1_0_1 = new XmlSerializer(typeof(IoddStandardObjects_1_0_1.IODDStandardDefinitionsT));
        private static XmlSerializer myTextDocSerializer_1_0_1 = new XmlSerializer(typeof(IoddStandardObjects_1_0_1.ExternalTextDocumentT));
        /// <summary>
        /// Static monitor used only to guard the lazy creation in getInstance; the cache maps are
        /// locked separately through ioddCacheMap.
        /// </summary>
        private static object lockObject = new object();


        //map with DeviceFileDTOs, key is a combination from vendor and device id.
        private Dictionary<string, IoddDeviceInterface> ioddCacheMap;


        //map with DeviceFileDTOs, key is a combination from directory and file name.
        private Dictionary<string, IoddDeviceInterface> ioddCacheMapPerFileName;


        //map with IoddMetaData, key is a combination from vendor and device id.
        private Dictionary<string, IoddMetaData> ioddMetaDataMap;


        /// <summary>
        /// Parsed from an embedded resource in the constructor and passed into every 1.1 device
        /// DTO. LoadStandardDefinitionTranslation_1_1 later appends languages to it. It stays null
        /// if the resource is absent.
        /// </summary>
        private IoddStandardObjects_1_1.IODDStandardDefinitionsT ioddStandardDefinition_1_1;


        /// <summary>
        /// 1.0.1 counterpart of the field above, passed into every 1.0.1 device DTO and extended by
        /// LoadStandardDefinitionTranslation_1_0_1.
        /// </summary>
        private IoddStandardObjects_1_0_1.IODDStandardDefinitionsT ioddStandardDefinition_1_0_1;


        private IDictionary<string, IoddStandardObjects_1_1.IODDStandardDefinitionsT> ioddDefaultCacheList_1_1;



        private IDictionary<string, IoddStandardObjects_1_0_1.IODDStandardDefinitionsT> ioddDefaultCacheList_1_0_1;


        /// <summary>
        /// Keyed by unit code and filled once in loadIoddStandardFiles. When a code appears twice,
        /// the first occurrence is kept.
        /// </summary>
        private IDictionary<string, IoddStandardObjects_1_0_1.UnitCollectionTUnit> ioddUnitCacheList_1_0_1;


        /// <summary>
        /// Keyed by unit code and also scanned by abbreviation in GetUnitCodeForUnit. Each 1.1 DTO
        /// receives this same dictionary instance.
        /// </summary>
        private IDictionary<string, IoddStandardObjects_1_1.UnitCollectionTUnit> ioddUnitCacheList_1_1;

        /// <summary>
        /// Has to be set through SetVendorDeviceLookup before getIoddDevice can load a device that
        /// is not yet cached. Without it, a cache miss throws inside getIoddDevice, and the catch
        /// there turns that into a null result.
        /// </summary>
        private VendorDeviceIoddLookup vendorDeviceIoddLookup;

        /// <summary>
        /// The first call runs the constructor inside the lock, so that caller pays for parsing
        /// every embedded standard file. Later calls return the same instance.
        /// </summary>
        public static IoddCacheProvider getInstance()
        {
            lock (lockObject)
            {
                if (mIoddCacheProvider == null)
                    mIoddCacheProvider = new IoddCacheProvider();
            }

            return mIoddCacheProvider;
        }
        #endregion

        public void SetVendorDeviceLookup(VendorDeviceIoddLookup lookup)
        {
            this.vendorDeviceIoddLookup = lookup;
        }

        /// <summary>
        /// Reverse lookup from a unit abbreviation to its unit code, using only the 1.1 unit table.
        /// The match is an exact, case-sensitive string comparison. The method returns null when
        /// nothing matches or when the table is missing.
        /// </summary>
        public string GetUnitCodeForUnit(string unit)
        {
            string unitCode = null;

            if (ioddUnitCacheList_1_1 != null)
            {
                if (ioddUnitCacheList_1_1.Count == 0)
                {
                    IoddFilesManager iofm = IoddFilesManager.GetInstance();
                }

                // The dictionary is keyed by code, so finding by abbreviation needs a linear scan;
                // the first entry in enumeration order whose abbr equals the argument wins.
                var res = ioddUnitCacheList_1_1.FirstOrDefault(x => x.Value.abbr.Equals(unit));
                // When nothing matches, FirstOrDefault yields a default KeyValuePair whose Key and
                // Value are both null, which this check filters out.
                if (res.Key != null && res.Value != null)
                {
                    return res.Value.code;
                }
            }
            return unitCode;
        }

        /// <summary>
        /// Standard IODD files. Default translations are loaded independent on demand.
        /// </summary>
        private void loadIoddStandardFiles()
        {
            // Each of the four embedded resources is optional: a missing one leaves its field null
            // or its unit map empty, and the remaining files still load.
            Assembly assembly = Assembly.GetExecutingAssembly();

            Stream stream = assembly.GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardDefinitions1.0.1.xml");
            if (stream != null)
            {
                ioddStandardDefinition_1_0_1 = (IoddStandardObjects_1_0_1.IODDStandardDefinitionsT)myDefaultSerializer_1_0_1.Deserialize(stream);
                stream.Close();

                // Guaranteeing a non-null list matters because the translation loaders lock on it,
                // search it with Find and Add to it.
                if (ioddStandardDefinition_1_0_1.ExternalTextCollection.Language == null)
                {
                    //even if not translated else getLanguage will not get default text
                    ioddStandardDefinition_1_0_1.ExternalTextCollection.Language = new List<IoddStandardObjects_1_0_1.LanguageT>();
                }
            }


            stream = assembly.GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardDefinitions1.1.xml");
            if (stream != null)
            {
                ioddStandardDefinition_1_1 = (IoddStandardObjects_1_1.IODDStandardDefinitionsT)myDefaultSerializer_1_1.Deserialize(stream);
                stream.Close();


                if (ioddStandardDefinition_1_1.ExternalTextCollection.Language == null)
                {
                    //even if not translated else getLanguage will not get default text
                    ioddStandardDefinition_1_1.ExternalTextCollection.Language = new List<IoddStandardObjects_1_1.LanguageT>();
                }
            }





            stream = assembly.GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardUnitDefinitions1.0.1.xml");
            if (stream != null)
            {
                // A local serializer is created because no static one exists for unit definitions;
                // this method runs only once, from the constructor.
                XmlSerializer unitDefSerializer = new XmlSerializer(typeof(IoddStandardObjects_1_0_1.IODDStandardUnitDefinitionsT));
                IoddStandardObjects_1_0_1.IODDStandardUnitDefinitionsT unitDef = (IoddStandardObjects_1_0_1.IODDStandardUnitDefinitionsT)unitDefSerializer.Deserialize(stream);

                IList<IoddStandardObjects_1_0_1.UnitCollectionTUnit> list = unitDef.UnitCollection.Unit;
                foreach (var item in list)
                {
                    // Skips repeated codes instead of letting Add throw. For example, two units
                    // sharing one code keep only the first one read.
                    if (!ioddUnitCacheList_1_0_1.ContainsKey(item.code))
                        ioddUnitCacheList_1_0_1.Add(item.code, item);
                }

                stream.Close();
            }

            stream = assembly.GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardUnitDefinitions1.1.xml");
            if (stream != null)
            {
                XmlSerializer unitDefSerializer = new XmlSerializer(typeof(IoddStandardObjects_1_1.IODDStandardUnitDefinitionsT));
                IoddStandardObjects_1_1.IODDStandardUnitDefinitionsT unitDef = (IoddStandardObjects_1_1.IODDStandardUnitDefinitionsT)unitDefSerializer.Deserialize(stream);

                IList<IoddStandardObjects_1_1.UnitCollectionTUnit> list = unitDef.UnitCollection.Unit;
                foreach (var item in list)
                {
                    if (!ioddUnitCacheList_1_1.ContainsKey(item.code))
                        ioddUnitCacheList_1_1.Add(item.code, item);
                }

                stream.Close();
            }
        }

        /// <summary>
        /// Update Cache with a new file. Set forceSwitch to true if you are importing the file and you want it to be used even if a better file is already there.
        /// </summary>
        /// <param name="pXmlContent"></param>
        /// <param name="pForceSwitch"></param>
        public void refreshCache(string pXmlContent, bool pForceSwitch)
        {
            // The text is turned into UTF-8 bytes so the same stream can be rewound for the second
            // parse attempt. With empty directory and file names, only the vendor/device map is
            // updated, never the per-file map.
            Stream fileStream = new MemoryStream(Encoding.UTF8.GetBytes(pXmlContent));

            lock (ioddCacheMap)
            {
                //try versions, the first one is correct or null
                IoddDeviceDto_1_1 ioddDeviceDto_1_1 = loadIodd_1_1(fileStream, "", "", mySerializer_1_1, pForceSwitch);
                // A null result means either the 1.1 deserialization failed or the cache update
                // threw. Either way the content is tried again as 1.0.1.
                if (ioddDeviceDto_1_1 == null)
                {
                    // The first Deserialize consumed the stream, so it has to go back to the start
                    // before the 1.0.1 serializer reads it.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    loadIodd_1_0(fileStream, "", "", mySerializer_1_0_1, pForceSwitch);
                }
            }
        }


        /// <summary>
        /// Update Cache with a new file. Set forceSwitch to true if you are importing the file and you want it to be used even if a better file is already there.
        /// </summary>
        /// <param name="pXmlContent"></param>
        /// <param name="pForceSwitch"></param>
        public void refreshCache(byte[] pXmlContent, bool pForceSwitch)
        {
            // Same flow as the string overload, with the bytes wrapped directly. No file name is
            // passed, so the per-file map is left untouched.
            Stream fileStream = new MemoryStream(pXmlContent);

            lock (ioddCacheMap)
            {
                //try versions, the first one is correct or null
                IoddDeviceDto_1_1 ioddDeviceDto_1_1 = loadIodd_1_1(fileStream, "", "", mySerializer_1_1, pForceSwitch);
                if (ioddDeviceDto_1_1 == null)
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    loadIodd_1_0(fileStream, "", "", mySerializer_1_0_1, pForceSwitch);
                }
            }
        }


        public void refreshCache(FileInfo[] pFileInfoArray, bool pForceSwitch)
        {
            // With the parser cache disabled, the whole batch is skipped and no file is parsed.
            if (!(IoddServiceFactory.GetConfiguration().DisableParserCache))
            {
                foreach (FileInfo aFileInfo in pFileInfoArray)
                {
                    refreshCache(aFileInfo, pForceSwitch);

                    //### parsing a file with references to other files
                    //may change all following parsing results
                    if (pForceSwitch)
                        IoddParser.resetIoddFileHash(aFileInfo);
                }
            }
        }

        public void refreshCache(FileInfo pFileInfo, bool pForceSwitch)
        {
            lock (ioddCacheMap)
            {
                try
                {
                    // Opening the stream sits inside the try, so a missing or unreadable file is
                    // logged and the method continues instead of throwing.
                    using (Stream fileStream = IoddFileStreamProvider.GetIoddFileStream(pFileInfo))
                    {
                        //try versions, the first one is correct or null
                        IoddDeviceDto_1_1 ioddDeviceDto_1_1 = loadIodd_1_1(fileStream, pFileInfo.DirectoryName, pFileInfo.Name, mySerializer_1_1, pForceSwitch);
                        if (ioddDeviceDto_1_1 == null)
                        {
                            fileStream.Seek(0, SeekOrigin.Begin);
                            loadIodd_1_0(fileStream, pFileInfo.DirectoryName, pFileInfo.Name, mySerializer_1_0_1, pForceSwitch);
                        }
                    }
                }
                catch (Exception _e)
                {
                    _logger.LogError(_e, "ERROR refreshCache loadIodd failed: " + pFileInfo.FullName + ".");
                }
            }

            // Runs after the lock is released and regardless of whether loading succeeded.
            if (pForceSwitch)
                IoddParser.resetIoddFileHash(pFileInfo);
        }


        private IoddDeviceDto_1_1 getIoddDeviceFile_1_1(FileInfo fileInfo, XmlSerializer mySerializer)
        {
            using (Stream fileStream = IoddFileStreamProvider.GetIoddFileStream(fileInfo))
            {
                return getIoddDeviceFile_1_1(fileStream, fileInfo.DirectoryName, fileInfo.Name, mySerializer);
            }
        }

        /// <summary>
        /// Returns null on any deserialization or DTO construction failure. Callers read that null
        /// as "not this schema version" and move on to the other parser.
        /// </summary>
        private IoddDeviceDto_1_1 getIoddDeviceFile_1_1(Stream ioddStream, string directoryName, string fileName, XmlSerializer mySerializer)
        {
            try
            {
                IoddObjects_1_1.IODevice iodd = (IoddObjects_1_1.IODevice)mySerializer.Deserialize(ioddStream);

                return new IoddDeviceDto_1_1(iodd, ioddStandardDefinition_1_1, directoryName, fileName, ioddUnitCacheList_1_1);
            }
            catch (Exception _e)
            {
                string message = _e.Message;
            }

            return null;
        }


        /// <summary>
        /// Opens its own stream per call, so a caller that tries both versions through the FileInfo
        /// overloads needs no rewind.
        /// </summary>
        private IoddDeviceDto_1_0_1 getIoddDeviceFile_1_0_1(FileInfo fileInfo, XmlSerializer mySerializer)
        {
            using (Stream fileStream = IoddFileStreamProvider.GetIoddFileStream(fileInfo))
            {
                return getIoddDeviceFile_1_0_1(fileStream, fileInfo.DirectoryName, fileInfo.Name, mySerializer);
            }
        }

        private IoddDeviceDto_1_0_1 getIoddDeviceFile_1_0_1(Stream ioddStream, string directoryName, string fileName, XmlSerializer mySerializer)
        {
            try
            {
                IoddObjects_1_0_1.IODevice iodd = (IoddObjects_1_0_1.IODevice)mySerializer.Deserialize(ioddStream);

                return new IoddDeviceDto_1_0_1(iodd, ioddStandardDefinition_1_0_1, directoryName, fileName, ioddUnitCacheList_1_0_1);
            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Parses one 1.1 device and, unless caching is disabled, registers it in both maps. It
        /// returns the parsed DTO even when a better cached entry was kept instead. Callers hold
        /// the ioddCacheMap lock around it.
        /// </summary>
        private IoddDeviceDto_1_1 loadIodd_1_1(Stream ioddStream, string directoryName, string fileName, XmlSerializer mySerializer, bool pForceSwitch)
        {
            IoddDeviceDto_1_1 dto = null;
            try
            {
                dto = getIoddDeviceFile_1_1(ioddStream, directoryName, fileName, mySerializer);
                if (dto == null)
                {
                    return null;
                }

                //*****************local cache one key----devicedto*********************
                if (!(IoddServiceFactory.GetConfiguration().DisableParserCache))
                {
                    // The cache key comes from the DeviceIdentity inside the file, not from any id
                    // the caller asked for.
                    string vendorId = dto.mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
                    string deviceId = dto.mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();

                    string key = getKey(vendorId, deviceId);

                    // For an existing key, a forced load always replaces the entry. Otherwise
                    // IoddImportPreview compares IODD version and file version, and the new DTO
                    // wins only if it is better.
                    if (ioddCacheMap.ContainsKey(key))
                    {
                        //delete all files from cache (same vendorId and deviceId)
                        if (pForceSwitch)
                        {
                            // Removing and then adding acts as an overwrite. The metadata entry is
                            // left alone because its vendor and device ids are the same for this
                            // key.
                            ioddCacheMap.Remove(key);
                            ioddCacheMap.Add(key, dto); //the file is imported, use it!
                        }
                        else
                        {
                            IoddDeviceInterface cacheDevice = ioddCacheMap[key];
                            IoddImportPreview cachedDevicePreview = new IoddImportPreview(cacheDevice.getIoddVersion(), cacheDevice.getFileVersion());
                            IoddImportPreview thisFilePreview = new IoddImportPreview(dto.getIoddVersion(), dto.getFileVersion());

                            //override if file is better (iodd version higher or file version higher)
                            if (thisFilePreview.isBetterThan(cachedDevicePreview))
                            {
                                ioddCacheMap.Remove(key);
                                ioddCacheMap.Add(key, dto);
                            }
                        }
                    }
                    else
                    {
                        // Metadata is created only when a vendor/device key is first seen, so both
                        // maps gain this key together.
                        ioddCacheMap.Add(key, dto);
                        ioddMetaDataMap.Add(key, new IoddMetaData(vendorId, deviceId));
                    }

                    //*****************local cache one directoryName-fileName ----devicedto*********************
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        // Same directory-dash-name format as getKey(FileInfo), so
                        // getIoddDevice(FileInfo) can find entries stored here. Loads from raw
                        // content have an empty file name and skip this map.
                        key = getKeyPerFilename(directoryName, fileName);

                        if (!ioddCacheMapPerFileName.ContainsKey(key))
                        {
                            ioddCacheMapPerFileName.Add(key, dto);
                        }
                        else
                        {
                            if (pForceSwitch)
                            {
                                ioddCacheMapPerFileName.Remove(key);
                                ioddCacheMapPerFileName.Add(key, dto); //the file is imported, use it!
                            }
                            else
                            {
                                IoddDeviceInterface cacheDevice = ioddCacheMapPerFileName[key];
                                IoddImportPreview cachedDevicePreview = new IoddImportPreview(cacheDevice.getIoddVersion(), cacheDevice.getFileVersion());
                                IoddImportPreview thisFilePreview = new IoddImportPreview(dto.getIoddVersion(), dto.getFileVersion());

                                //override if file is better (iodd version higher or file version higher)
                                if (thisFilePreview.isBetterThan(cachedDevicePreview))
                                {
                                    ioddCacheMapPerFileName.Remove(key);
                                    ioddCacheMapPerFileName.Add(key, dto);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // Any failure while reading identity or updating the maps is logged and turned
                // into null, which sends refresh callers on to the 1.0.1 attempt.
                _logger.LogError(_e, "ERROR loadIodd_1_1 failed: " + directoryName + "-" + fileName + ".");
                return null;
            }

            return dto;
        }


        /// <summary>
        /// Same registration rules as loadIodd_1_1, applied to the 1.0.1 object model, unit table
        /// and standard definitions.
        /// </summary>
        private IoddDeviceDto_1_0_1 loadIodd_1_0(Stream ioddStream, string directoryName, string fileName, XmlSerializer mySerializer, bool pForceSwitch)
        {
            IoddDeviceDto_1_0_1 dto = null;
            try
            {
                dto = getIoddDeviceFile_1_0_1(ioddStream, directoryName, fileName, mySerializer);
                if (dto == null)
                {
                    return null;
                }

                //*****************local cache one key----devicedto*********************
                if (!(IoddServiceFactory.GetConfiguration().DisableParserCache))
                {
                    string vendorId = dto.mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
                    string deviceId = dto.mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();

                    String key = getKey(vendorId, deviceId);

                    if (ioddCacheMap.ContainsKey(key))
                    {
                        //delete all files from cache (same vendorId and deviceId)
                        if (pForceSwitch)
                        {
                            ioddCacheMap.Remove(key);
                            ioddCacheMap.Add(key, dto); //the file is imported, use it!
                        }
                        else
                        {
                            IoddDeviceInterface cacheDevice = ioddCacheMap[key];
                            IoddImportPreview cachedDevicePreview = new IoddImportPreview(cacheDevice.getIoddVersion(), cacheDevice.getFileVersion());
                            IoddImportPreview thisFilePreview = new IoddImportPreview(dto.getIoddVersion(), dto.getFileVersion());

                            //override if file is better (iodd version higher or file version higher)
                            if (thisFilePreview.isBetterThan(cachedDevicePreview))
                            {
                                ioddCacheMap.Remove(key);
                                ioddCacheMap.Add(key, dto);
                            }
                        }
                    }
                    else
                    {
                        ioddCacheMap.Add(key, dto);
                        ioddMetaDataMap.Add(key, new IoddMetaData(vendorId, deviceId));
                    }

                    //*****************local cache on directoryName-fileName ----devicedto*********************
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        key = getKeyPerFilename(directoryName, fileName);

                        if (!ioddCacheMapPerFileName.ContainsKey(key))
                        {
                            ioddCacheMapPerFileName.Add(key, dto);
                        }
                        else
                        {
                            if (pForceSwitch)
                            {
                                ioddCacheMapPerFileName.Remove(key);
                                ioddCacheMapPerFileName.Add(key, dto); //the file is imported, use it!
                            }
                            else
                            {
                                IoddDeviceInterface cacheDevice = ioddCacheMapPerFileName[key];
                                IoddImportPreview cachedDevicePreview = new IoddImportPreview(cacheDevice.getIoddVersion(), cacheDevice.getFileVersion());
                                IoddImportPreview thisFilePreview = new IoddImportPreview(dto.getIoddVersion(), dto.getFileVersion());

                                //override if file is better (iodd version higher or file version higher)
                                if (thisFilePreview.isBetterThan(cachedDevicePreview))
                                {
                                    ioddCacheMapPerFileName.Remove(key);
                                    ioddCacheMapPerFileName.Add(key, dto);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                _logger.LogError(_e, "ERROR loadIodd_1_0 failed: " + directoryName + "-" + fileName + ".");
                return null;
            }

            return dto;
        }

        /// <summary>
        /// Private so that instances come only from getInstance.
        /// </summary>
        private IoddCacheProvider()
        {
            _logger = IoddServiceFactory.GetLogger<IoddCacheProvider>();

            ioddCacheMap = new Dictionary<string, IoddDeviceInterface>();
            ioddCacheMapPerFileName = new Dictionary<string, IoddDeviceInterface>();
            ioddMetaDataMap = new Dictionary<string, IoddMetaData>();

            // The unit dictionaries must exist before loadIoddStandardFiles runs, because it adds
            // to them directly.
            ioddDefaultCacheList_1_1 = new Dictionary<string, IoddStandardObjects_1_1.IODDStandardDefinitionsT>();
            ioddDefaultCacheList_1_0_1 = new Dictionary<string, IoddStandardObjects_1_0_1.IODDStandardDefinitionsT>();
            ioddUnitCacheList_1_0_1 = new Dictionary<string, IoddStandardObjects_1_0_1.UnitCollectionTUnit>();
            ioddUnitCacheList_1_1 = new Dictionary<string, IoddStandardObjects_1_1.UnitCollectionTUnit>();

            // Runs last so every field it fills or adds to is already set up.
            loadIoddStandardFiles();
        }



        /// <summary>
        /// Adds a language to the 1.0.1 standard texts at most once per language key. Example:
        /// langkey "de" reads the resource whose name ends in "1.0.1-de.xml". If that resource is
        /// absent, nothing is added and a later call tries again. It relies on the 1.0.1 standard
        /// definitions having loaded.
        /// </summary>
        internal void LoadStandardDefinitionTranslation_1_0_1(string langkey)
        {
            // The language list itself serves as the lock, so concurrent requests for the same
            // language cannot both add it.
            lock (ioddStandardDefinition_1_0_1.ExternalTextCollection.Language)
            {
                var languageData = ioddStandardDefinition_1_0_1.ExternalTextCollection.Language.Find(item => item.lang == langkey);
                if (languageData == null)
                {
                    // übersetzungsdatei
                    using (Stream stream2 = Assembly.GetExecutingAssembly().GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardDefinitions1.0.1-" + langkey + ".xml"))
                    {

                        //*********standard definition translation**********
                        if (stream2 != null)
                        {
                            IoddStandardObjects_1_0_1.ExternalTextDocumentT externalTextDocument = (IoddStandardObjects_1_0_1.ExternalTextDocumentT)myTextDocSerializer_1_0_1.Deserialize(stream2);
                            ioddStandardDefinition_1_0_1.ExternalTextCollection.Language.Add(externalTextDocument.Language);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 1.1 counterpart of the method above: the same once-per-language check under a lock on
        /// the list, reading the 1.1 translation resource.
        /// </summary>
        internal void LoadStandardDefinitionTranslation_1_1(string langkey)
        {
            lock (ioddStandardDefinition_1_1.ExternalTextCollection.Language)
            {
                var languageData = ioddStandardDefinition_1_1.ExternalTextCollection.Language.Find(item => item.lang == langkey);
                if (languageData == null)
                {
                    // übersetzungsdatei
                    using (Stream stream2 = Assembly.GetExecutingAssembly().GetManifestResourceStream($"LorvoRio.ioddStandardFiles.IODD-StandardDefinitions1.1-" + langkey + ".xml"))
                    {

                        //*********standard definition translation**********
                        if (stream2 != null)
                        {
                            IoddStandardObjects_1_1.ExternalTextDocumentT externalTextDocument = (IoddStandardObjects_1_1.ExternalTextDocumentT)myTextDocSerializer_1_1.Deserialize(stream2);
                            ioddStandardDefinition_1_1.ExternalTextCollection.Language.Add(externalTextDocument.Language);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that always initializes the returned device's data.
        /// </summary>
        public IoddDeviceInterface getIoddDevice(string vendorId, string deviceId)
        {
            return getIoddDevice(vendorId, deviceId, true);
        }

        /// <summary>
        /// Checks the cache first. On a miss it asks the lookup for the device's main file, parses
        /// it without forcing, and then reads the cache again by key. A file whose declared ids
        /// differ from the requested ones therefore yields null. With caching disabled, the freshly
        /// parsed DTO is returned as it is.
        /// </summary>
        public IoddDeviceInterface getIoddDevice(string vendorId,
                                             string deviceId,
                                             bool pInit)
        {
            string key = getKey(vendorId, deviceId);
            try
            {
                IoddDeviceInterface ioddDeviceX = null;
                lock (ioddCacheMap)
                {
                    ioddCacheMap.TryGetValue(key, out ioddDeviceX);
                }
                if (ioddDeviceX == null)
                {
                    // Only reached on a miss; a null entry means no known file, and the device
                    // stays null.
                    IoddParserFileCacheEntry vdil = vendorDeviceIoddLookup.GetIoddFileEntry(vendorId, deviceId);
                    if (vdil != null)
                    {
                        FileInfo fileInfo = vdil.IoddMainFile.FileInfo;
                        // The lock also covers opening the file stream, so parsing and cache
                        // registration run as one step against other loaders.
                        lock (ioddCacheMap)
                        using (Stream fileStream = IoddFileStreamProvider.GetIoddFileStream(fileInfo))
                        {
                            //try versions, the first one is correct or null
                            ioddDeviceX =
                                loadIodd_1_1(fileStream,
                                                fileInfo.DirectoryName,
                                                fileInfo.Name,
                                                mySerializer_1_1,
                                                false);
                            if (ioddDeviceX == null)
                            {
                                // The 1.1 attempt read the stream, so it has to be rewound before
                                // the 1.0.1 parser reads it.
                                fileStream.Seek(0, SeekOrigin.Begin);
                                ioddDeviceX =
                                    loadIodd_1_0(fileStream,
                                                    fileInfo.DirectoryName,
                                                    fileInfo.Name,
                                                    mySerializer_1_0_1,
                                                    false);
                            }
                        }
                    }
                    // The cache is read again here because, on a non-forced load, the stored entry
                    // is the winner of the version comparison and may be a different DTO from the
                    // one just parsed.
                    if (!(IoddServiceFactory.GetConfiguration().DisableParserCache))
                    {
                        lock (ioddCacheMap)
                        {
                            ioddCacheMap.TryGetValue(key, out ioddDeviceX);
                        }
                    }
                }

                if (ioddDeviceX != null)
                {
                    // initData runs on every call with pInit true, including for devices served
                    // from the cache.
                    if (pInit)
                        ioddDeviceX.initData();
                }

                return ioddDeviceX;
            }
            catch
            {
                // Any exception, including one from initData or from a missing lookup, is reported
                // as no device.
                return null;
            }
        }



        /// <summary>
        /// Returns the per-file cache entry when present, without calling initData. Otherwise it
        /// parses the file directly and adds the result to neither map. This path tries 1.0.1
        /// before 1.1.
        /// </summary>
        public IoddDeviceInterface getIoddDevice(FileInfo pFileInfo)
        {
            if (pFileInfo == null)
                return null;

            string key = getKey(pFileInfo);

            // Runs without the ioddCacheMap lock used by the load paths.
            if (ioddCacheMapPerFileName.ContainsKey(key))
                return ioddCacheMapPerFileName[key];

            //else try parse the file
            IoddDeviceInterface ioddDeviceX =
                                    getIoddDeviceFile_1_0_1(pFileInfo,
                                                    mySerializer_1_0_1);
            if (ioddDeviceX == null)
            {
                ioddDeviceX =
                      getIoddDeviceFile_1_1(pFileInfo,
                                          mySerializer_1_1);
            }

            return ioddDeviceX;
        }

        /// <summary>
        /// Builds "vendor;device;" and puts "?" in place of a null or empty part. Example: "310"
        /// and "1234" give "310;1234;", while an empty vendor gives "?;1234;".
        /// </summary>
        private static string getKey(string vendorId,
                                     string deviceId)
        {
            var key = new StringBuilder();
            if (!String.IsNullOrEmpty(vendorId))
            {
                key.Append(vendorId);
            }
            else
            {
                key.Append('?');
            }
            key.Append(';');
            if (!String.IsNullOrEmpty(deviceId))
            {
                key.Append(deviceId);
            }
            else
            {
                key.Append('?');
            }
            key.Append(';');

            return key.ToString();
        }

        /// <summary>
        /// Produces the same format as getKeyPerFilename. Example: directory "C:\iodd" and name
        /// "dev.xml" give "C:\iodd-dev.xml".
        /// </summary>
        private static string getKey(FileInfo pFileInfo)
        {
            return pFileInfo.DirectoryName + "-" +
                                pFileInfo.Name;
        }

        private static string getKeyPerFilename(string directory, string fileName)
        {
            return directory + "-" + fileName;
        }


        #region maintenance methods
        /// <summary>
        /// Returns a copy of the vendor/device keys, so the caller can keep it while the cache
        /// changes; the copy is taken without locking.
        /// </summary>
        public List<string> getKeyList()
        {
            var keySet = ioddCacheMap.Keys;


            return new List<string>(keySet);
        }

        /// <summary>
        /// Keys are in getKey format; an unknown key returns null.
        /// </summary>
        public IoddMetaData getIoddMetaData(string key)
        {
            if (ioddMetaDataMap.ContainsKey(key))
            {
                return ioddMetaDataMap[key];
            }

            return null;
        }

        /// <summary>
        /// Empties only the device and metadata maps. The standard definitions, loaded translations
        /// and unit tables stay loaded.
        /// </summary>
        public void clearContentCache()
        {
            ioddMetaDataMap.Clear();
            ioddCacheMap.Clear();
            ioddCacheMapPerFileName.Clear();
        }

        /// <summary>
        /// Removes the device from the vendor/device map and the metadata map; its entries in the
        /// per-file map remain, so getIoddDevice(FileInfo) can still return it.
        /// </summary>
        public void deleteIoddDevice(String vendorId,
                                      String deviceId)
        {
            string key = getKey(vendorId, deviceId);
            ioddCacheMap.Remove(key);
            ioddMetaDataMap.Remove(key);
        }
        #endregion
    }
}
