/*
 * Turns IO-Link device description files (IODD) into parameter, menu, process-data and error-text
 * DTOs for one vendor, device and product in one language. GetInstance hands out parsers from a
 * static cache keyed by vendor, device, product and two-letter language, and clones an entry when
 * only the language differs. Every instance reaches the parsed description through
 * getIoddDeviceInterface. With the parser cache enabled, that call asks IoddCacheProvider each
 * time; with it disabled, the instance keeps one interface of its own. getMenus and
 * getProcessingItems fill the shared menu and observation-menu fields lazily, and getBean and
 * getValidation convert and check user-entered values against enums, scaling rules and limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Microsoft.Extensions.Logging;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using System.Collections.Concurrent;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddCore
{
    /// <summary>
    /// Zentrale Verarbeitung aller IO-Device-Daten
    /// </summary>
    internal class IoddParser
    {
        /// <summary>
        /// Set once in the constructor from IoddServiceFactory. A MemberwiseClone made in
        /// GetInstance shares the same logger reference, and the catch blocks in this class use it
        /// to report parse and lookup errors.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        #region Constant members

        /// <summary>
        /// ZENNETRA's vendor id in decimal notation
        /// </summary>
        public const string VENDOR_ID_ZENNETRA = "310";

        /// <summary>
        /// Jalrimex's vendor id in decimal notation
        /// </summary>
        public const string VENDOR_ID_JALRIMEX = "837";

	    /// <summary>
        /// Turck's vendor id in decimal notation
        /// </summary>
        public const string VENDOR_ID_TURCK = "317";

        //id used in standard menuset
        /// <summary>
        /// Expert role menu set id
        /// </summary>
        public const IoddMenuRole DEFAULT_MENU_SET_ROLE = IoddMenuRole.SpecialistRoleMenuSet;
        /// <summary>
        /// statement for devices not supporting at least iodd version 1.1
        /// </summary>
        public const string ERROR_TYPE_CODE_STANDARD = "128";

        // device specific error code
        public const string ERROR_TYPE_CODE_VENDORSPEFICIC = "129";


        public const string ERROR_TYPE_UNSUPPORTED_IODD_VERSION_DEFAULT_MESSAGE = "{ERROR_TYPES_UNSUPPORTED_IODD}";

        // display formats
        public const string DISPLAYFORMAT_DEC = "Dec";

        /// <summary>
        /// Prefix of a fixed-decimals display format. isDisplayFormatDecimalFixed tests for it with
        /// StartsWith, and getDecimalsForGradientOrDisplayFormat parses everything after its four
        /// characters as the digit count, so "Dec.2" yields 2 decimals.
        /// </summary>
        public const string DISPLAYFORMAT_DECIMAL_FIXED = "Dec.";

        public const string DISPLAYFORMAT_BUTTON = "Button";

        /// <summary>
        /// Data ids of the process-data variables for the two IODD schema generations.
        /// IsProcessDataIn and IsProcessDataOut accept either spelling, so observation-menu rules
        /// match for files of both versions.
        /// </summary>
        public const string STANDARD_PARAMETER_PROCESSIN_IODD1_01 = "V_ProcessDataIn";

        public const string STANDARD_PARAMETER_PROCESSIN_IODD1_1 = "V_ProcessDataInput";

        public const string STANDARD_PARAMETER_PROCESSOUT_IODD1_01 = "V_ProcessDataOut";

        public const string STANDARD_PARAMETER_PROCESSOUT_IODD1_1 = "V_ProcessDataOutput";

        public const int PARAMETER_INDEX_DIRECT_PARAMETER_PAGE_2 = 1;

        public const int PARAMETER_INDEX_SYSTEMCOMMAND = 2;

        /// <summary>
        /// Index of the access-lock parameter. IsDeviceAccessLockDataStorageSubParameter pairs it
        /// with subindex 2 to find the data-storage lock flag.
        /// </summary>
        public const int PARAMETER_INDEX_DEVICEACCESSLOCKS = 12;

        /// <summary>
        /// Index looked up by both getApplicationSpecificTagValue overloads to find the
        /// application-specific tag among a parameter list.
        /// </summary>
        public const int PARAMETER_INDEX_APPLICATION_SPECIFIC_IDENTIFIER = 24;

        public const int PARAMETER_INDEX_PROCESS_DATA_IN = 40;

        /// <summary>
        /// Compared by IsProcessDataOut(int) to classify a parameter by index rather than by data
        /// id.
        /// </summary>
        public const int PARAMETER_INDEX_PROCESS_DATA_OUT = 41;

        /// <summary>
        /// standard device block
        /// </summary>
        private const short PROFILE_CHARACTERISTIC_BLOB = 0x0030;

        /// <summary>
        /// standard device based firmware update
        /// </summary>
        private const short PROFILE_CHARACTERISTIC_BLOB_FIRMWARE = 0x0031;

        /// <summary>
        /// isIoddVersion1_0 and isIoddVersion1_1 compare these with Version.Equals, which checks
        /// all four components. A version built from two numbers has build and revision -1, so only
        /// a version read back with exactly the same two components matches.
        /// </summary>
        public static readonly System.Version IODD_VERSION_1_0 = new System.Version(1, 0);
        public static readonly System.Version IODD_VERSION_1_1 = new System.Version(1, 1);
        public const IoddObjects_1_1.ProfileHeaderTProfileRevision IODD_1_1_HELPER = IoddObjects_1_1.ProfileHeaderTProfileRevision.Item11;
        /// <summary>
        /// Maps "vendor;device;product;language" keys to parser instances. GetInstance and
        /// DeleteInstance lock on the dictionary itself so that their multi-step lookups, clones
        /// and removals stay atomic with respect to each other.
        /// </summary>
        private static ConcurrentDictionary<string, IoddParser> IoddParserCache = new ConcurrentDictionary<string, IoddParser>();
        #endregion

        //local variables
        #region Local

        static IoddFilesManager sm_cFiles;
        /// <summary>
        /// Decimal places RoundNumber uses when the caller passes no count.
        /// </summary>
        private const int DEFAULT_COUNT_DIGITS = 5;

        /// <summary>
        /// Holds this instance's description only while the parser cache is disabled. Both
        /// getIoddDeviceInterface overloads fill it lazily under lock(this) and then return the
        /// value already held, whichever overload filled it first.
        /// </summary>
        IoddDeviceInterface deviceInterfaceCacheIfIoddCacheProviderDisabled;
        /// <summary>
        /// Text key of the product name chosen in the constructor. It stays null when no key's
        /// localized text matched. getPictureName and getDescriptionLocalized then fall back to the
        /// product id, and GetProductIdNative receives the null.
        /// </summary>
        private string                                      m_sProductNameKey;

        /// <summary>
        /// Menu list built on the first getMenus call. An empty list is treated like null, so a
        /// device without menus is re-read on every call. resetLocaleSpecificMembers clears it
        /// because menu names depend on the locale.
        /// </summary>
        private List<DeviceParameterMenuDto>       m_vMenus;
        /// <summary>
        /// Observation menu found either by getMenus or by getProcessingItems, whichever runs
        /// first. getConditionsForProcessValues reads it through MenuObservation.
        /// </summary>
        private DeviceParameterMenuDto             m_cMenuObservation;
        /// <summary>
        /// Lets getProcessingItems look up the observation menu at most once. After a lookup finds
        /// nothing, the flag turns false and no further lookup happens until
        /// resetLocaleSpecificMembers sets it back to true.
        /// </summary>
        private bool needsObservationMenuLoad = true;


        /// <summary>
        /// Read from the description in the constructor. Because it is readonly, a MemberwiseClone
        /// keeps the value of the instance it was copied from.
        /// </summary>
        private readonly Version                            m_IoddSpecVersion;

        #endregion

        #region Private constructor - use getInstance
        /// <summary>
        /// Returns a cached or new parser. The culture is reduced to its first two letters first,
        /// so "de-CH" and "de-DE" both become "de" and share one cache entry.
        /// </summary>
        internal static IoddParser GetInstance(string productId, string deviceId, string vendorId, CultureInfo loc)
        {
            //do not distinguish between e.g. de-DE and de-CH or de-LI; two letters are enough
            if (loc != null && loc.IetfLanguageTag.Length > 2)
                loc = CultureInfo.GetCultureInfoByIetfLanguageTag(loc.IetfLanguageTag.Substring(0, 2));

            // With the parser cache disabled, nothing is stored and every call constructs a fresh
            // parser that reads its description again.
            if (!IoddServiceFactory.GetConfiguration().DisableParserCache)
            {
                // Holding the lock across TryGetValue, the prefix search and TryAdd stops two
                // threads from both constructing or cloning a parser for the same key.
                lock (IoddParserCache)
                {
                    // Example: vendor "42", device "7", product "P1" and culture "de" give the key
                    // "42;7;P1;de".
                    var cacheKey = createKeyForInstanceCache(vendorId, deviceId, productId, loc);
                    IoddParser result = null;
                    if (!IoddParserCache.TryGetValue(cacheKey, out result))
                    {
                        // No entry exists for this language, so a parser for the same vendor,
                        // device and product is searched for under any language. The key without a
                        // language, "42;7;P1", is tested with StartsWith against existing keys
                        // such as "42;7;P1;en".
                        var existingKeyValue = IoddParserCache.FirstOrDefault(t =>
                            t.Key.StartsWith(createKeyForInstanceCacheWithoutLocation(vendorId, deviceId, productId)));
                        if (existingKeyValue.Key != null)
                        {
                            //take existing value but change locale
                            var parserClone = (IoddParser)existingKeyValue.Value.MemberwiseClone();
                            // The clone is shallow: it keeps the product name key, the spec
                            // version and the cached interface reference of its source. Only the
                            // locale changes, falling back to the default culture when none was
                            // given. Menus are then reset so that they are rebuilt with names in
                            // the new language.
                            parserClone.m_cLocale = loc ?? ServiceIoddParameters.getDefaultCulture();
                            parserClone.resetLocaleSpecificMembers();
                            IoddParserCache.TryAdd(cacheKey, parserClone);
                            return parserClone;
                        }
                        else
                        {
                            // The constructor throws DeviceUnknownException for an unknown device
                            // or a missing file. In that case nothing is added to the cache, and
                            // the next call tries again.
                            result = new IoddParser(productId, deviceId, vendorId, loc);
                            IoddParserCache.TryAdd(cacheKey, result);
                        }
                    }
                    // Here result is either the cache hit from TryGetValue or the parser that was
                    // just constructed and stored.
                    return result;
                }
            }
            else
            {
                return new IoddParser(productId, deviceId, vendorId, loc);
            }
        }

        /// <summary>
        /// Removes the cached parsers for one vendor and device across all products and languages,
        /// for example all keys starting with "42;7;".
        /// </summary>
        public static void DeleteInstance(string vendorId, string deviceId)
        {
            lock (IoddParserCache)
            {
                // The prefix ends with a semicolon, so device "7" does not also remove entries of
                // device "70".
                var genericKey = createProductlessKeyForInstanceCache(vendorId, deviceId);
                // The matching keys are copied into a list first, so the dictionary is not
                // enumerated while entries are removed from it.
                var entriesToRemove = IoddParserCache.Keys.Where(item => item.StartsWith(genericKey)).ToList();
                foreach (var toRemove in entriesToRemove)
                {
                    IoddParser removedParser;
                    IoddParserCache.TryRemove(toRemove, out removedParser);
                }
            }
        }

        /// <summary>
        /// cache-Key should differ locale; reason instance is replicated with different locale
        /// </summary>
        private static string createKeyForInstanceCache(string vendorId, string deviceId, string productId, CultureInfo loc)
        {
            // Appends the two-letter language to the three-part key. Example: "42;7;?" with
            // culture "en" becomes "42;7;?;en".
            var result = createKeyForInstanceCacheWithoutLocation(vendorId, deviceId, productId);
            result += ";";
            // A null culture gives "?". The constructor still falls back to the default culture,
            // so this key and the parser's locale can differ.
            if (loc == null)
                result += "?";
            else
                result += loc.TwoLetterISOLanguageName;

            return result;
        }

        /// <summary>
        /// Each missing or empty id becomes "?", so the key always has three parts separated by
        /// semicolons. Example: vendor "42", empty device and product "P1" give "42;?;P1".
        /// </summary>
        private static string createKeyForInstanceCacheWithoutLocation(string vendorId, string deviceId, string productId)
        {
            var result = "";
            if (string.IsNullOrEmpty(vendorId))
                result += "?";
            else
                result += vendorId;

            result += ";";
            if (string.IsNullOrEmpty(deviceId))
                result += "?";
            else
                result += deviceId;

            result += ";";
            if (string.IsNullOrEmpty(productId))
                result += "?";
            else
                result += productId;

            return result;
        }

        /// <summary>
        /// create a key considering only vendorId and deviceId (not productId)
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static string createProductlessKeyForInstanceCache(string vendorId, string deviceId)
        {
            // Builds "vendor;device;" with a trailing semicolon. Example: vendor "42" and device
            // "7" give "42;7;", and a missing device gives "42;?;".
            var result = "";
            if (string.IsNullOrEmpty(vendorId))
                result += "?";
            else
                result += vendorId;
            result += ";";
            if (string.IsNullOrEmpty(deviceId))
                result += "?;";
            else
                result = result + deviceId + ";";

            return result;
        }



        internal string m_sProductId { get; private set; }
        internal string m_sDeviceId { get; private set; }
        internal string m_sVendorId { get; private set; }
        /// <summary>
        /// Set by the constructor. GetInstance also assigns it on a clone, which the private setter
        /// allows because the clone is of the same class.
        /// </summary>
        internal System.Globalization.CultureInfo m_cLocale { get; private set; }



        /// <summary>
        /// Order matters here. The locale must be set before any localize call. The description is
        /// fetched without full initialisation and checked for existence and for its file on disk.
        /// Only then are the spec version and the product name key derived from it.
        /// </summary>
        private IoddParser(string productId, string deviceId, string vendorId, CultureInfo loc)
        {
    	    _logger = IoddServiceFactory.GetLogger<IoddParser>();
            m_sProductId = productId;
            m_sDeviceId = deviceId;
            m_sVendorId = vendorId;
            m_cLocale = loc;
            // Check, if locale is set - otherwise use default
            if (m_cLocale == null)
            {
                m_cLocale = ServiceIoddParameters.getDefaultCulture();
            }

            // Set up the data structure IODevice containing the information from the IODD-XML File
            var deviceIoddInterface = getIoddDeviceInterface(vendorId, deviceId, false);
            // A null interface means no description is registered for this vendor and device.
            if (deviceIoddInterface == null)
            {
                throw new DeviceUnknownException(vendorId, deviceId, productId);
            }
            
            // The device is also rejected when the description names a directory and a file but
            // that file is no longer present on disk.
            if (!string.IsNullOrEmpty(deviceIoddInterface.getDirectory())
                && !string.IsNullOrEmpty(deviceIoddInterface.getFileName())
                && !(new FileInfo(Path.Combine(deviceIoddInterface.getDirectory(), deviceIoddInterface.getFileName())).Exists))
            {
                throw new DeviceUnknownException(vendorId, deviceId, productId);
            }

            m_IoddSpecVersion = GetIoddVersion(deviceIoddInterface);

            // Any exception raised while matching product name keys is swallowed. The parser is
            // still created, but m_sProductNameKey remains null.
            try
            {
                // When the file has exactly one product name key, that key is taken without
                // comparing names. The non-short-circuit | still calls localize for that key
                // first.
                var ignorePname = deviceIoddInterface.getProductNameKeys().Count == 1;
                foreach (var pname in deviceIoddInterface.getProductNameKeys())
                {
                    // localize splits the key at dots and translates each segment through the
                    // device's text tables in the current locale.
                    var name = localize(pname);
                    if (name.Equals(productId) | ignorePname)
                    {
                        m_sProductNameKey = pname;
                        break;
                    }
                }

                // Second pass: compares the keys against the localized name the description
                // returns for the product id, instead of against the product id itself.
                if (string.IsNullOrEmpty(m_sProductNameKey))
                {
                    var localizedProductId = getProductNameLocalized();
                    foreach (var pname in deviceIoddInterface.getProductNameKeys())
                    {
                        var name = localize(pname);
                        if (name.Equals(localizedProductId))
                        {
                            m_sProductNameKey = pname;
                            break;
                        }
                    }
                }

            }
            catch { }

        }

        /// <summary>
        /// Clears everything whose content depends on the locale, so that a clone made for another
        /// language rebuilds its menus and looks up its observation menu again.
        /// </summary>
        private void resetLocaleSpecificMembers()
        {
            m_vMenus = null;
            m_cMenuObservation = null;
            needsObservationMenuLoad = true;
        }

        #endregion

        #region non-deserialization-methods

        // non-deserialization-methods

        public static void ensureContextFiles()
        {
            // Creates the shared files manager on first use. It is replaced by resetIoddFileHash.
            if (sm_cFiles == null)
            {
                sm_cFiles = IoddFilesManager.GetInstance();
            }
        }

        /// <summary>
        /// returns the product Id of this instance - be careful, not every instance is reliable
        /// </summary>
        /// <returns></returns>
        public string getProductId()
        {
            return m_sProductId;
        }

        /// <summary>
        /// returns the device Id of this instance - be careful, not every instance is reliable
        /// </summary>
        /// <returns></returns>
        public string getDeviceId()
        {
            return m_sDeviceId;
        }

        /// <summary>
        /// returns the vendor Id of this instance - be careful, not every instance is reliable
        /// </summary>
        /// <returns></returns>
        public string getVendorId()
        {
            return m_sVendorId;
        }

        /// <summary>
        /// returns the locale of this instance
        /// </summary>
        /// <returns></returns>
        public CultureInfo getLocale()
        {
            return m_cLocale;
        }

        /**
         * This method returns a list of further vendor device ids (in decimal format) for one device family,
         * where all devices share the same ioddfile.
         *
         * @return further device ids
         */

        public List<string> getAdditionalDeviceIds()
        {
            // Passes true for initialisation, so with the parser cache disabled initData runs
            // again on each call.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getAdditionalDeviceIds();
        }

        /// <summary>
        /// deliver all menus
        /// </summary>
        /// <returns></returns>
        public List<DeviceParameterMenuDto> getMenus()
        {
            // Builds the menu tree only when no non-empty list is held yet. Later calls reuse the
            // same objects.
            if (m_vMenus is null || m_vMenus.Count == 0)
            {
                // getAllMenusByRole requests the specialist role menu set from the description in
                // the two-letter language.
                m_vMenus = getAllMenusByRole(IoddMenuRole.SpecialistRoleMenuSet);
                // Assigns each menu its depth before names are set, with roots at level 0.
                SetMenuLevels(m_vMenus);
                foreach (DeviceParameterMenuDto menu in m_vMenus)
                {
                    // Replaces each root menu's name with the translation of its RootMenuId in the
                    // current locale.
                    menu.Name = Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents.IoddMenuRootTranslator.Get().GetIoddRootMenuName(menu.RootMenuId, m_cLocale);
                }
                if (m_cMenuObservation == null)
                {
                    // The observation menu is the root whose RootMenuId equals the name of the
                    // ObservationMenu enum member. When it is found, getProcessingItems no longer
                    // needs its own lookup.
                    m_cMenuObservation = m_vMenus.FirstOrDefault(x => IoddParserComponents.IoddMenu.ObservationMenu.ToString().Equals(x.RootMenuId));
                    if (m_cMenuObservation != null)
                    {
                        needsObservationMenuLoad = false;
                    }
                }
            }
            
            // Returns a copy of the list, so callers may add or remove entries without changing
            // the cached list. The menu objects inside are shared.
            var result = new List<DeviceParameterMenuDto>();
            result.AddRange(m_vMenus);
            return result;
        }

        private void SetMenuLevels(List<DeviceParameterMenuDto> menus)
        {
            foreach (DeviceParameterMenuDto menu in menus)
            {
                SetMenuLevels(menu, 0);
            }
        }

        /// <summary>
        /// Recurses into MenuReferences with level+1. Example: a root gets 0, its submenu 1 and
        /// that submenu's child 2.
        /// </summary>
        private void SetMenuLevels(DeviceParameterMenuDto menu, int menuLevel)
        {
            menu.Level = menuLevel;
            menuLevel++;
            foreach (DeviceParameterMenuDto subMenu in menu.MenuReferences)
            {
                SetMenuLevels(subMenu, menuLevel);
            }
        }

        /// <summary>
        /// returns the dto-object with the observation menu (--> "feedback-beholden"-menu of a vendor-device)
        /// </summary>
        /// <returns></returns>
        public DeviceParameterMenuDto MenuObservation()
        {
            // Returns null until getMenus or getProcessingItems has found an observation menu, and
            // also when the device has none.
            return m_cMenuObservation;
        }

        /// <summary>
        /// returns the ioddSearchFiles that have been found on the base of serach paths
        /// </summary>
        /// <returns></returns>
        public static IoddFilesManager getContextFiles()
        {
            ensureContextFiles();
            return sm_cFiles;
        }

        /// <summary>
        /// Returns false for null. Example: "Dec.3" gives true, while "Dec" and "Button" give
        /// false.
        /// </summary>
        private static bool isDisplayFormatDecimalFixed(string displayFormat)
        {
            if (displayFormat is null)
            {
                return false;
            }
            return displayFormat.StartsWith(DISPLAYFORMAT_DECIMAL_FIXED);
        }

        /// <summary>
        /// returns the name of the picture of the device
        /// </summary>
        /// <returns></returns>
        public string getPictureName()
        {
            // The picture is looked up by the product name key when one was resolved, otherwise by
            // the raw product id. An empty string is returned when no picture is named or the file
            // is not found in the IODD folder.
            var pictureName = "";
            if (m_sProductNameKey != null)
            {
                pictureName = getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getPictureName(m_sProductNameKey);
            }
            else
            {
                pictureName = getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getPictureName(m_sProductId);
            }
            if (string.IsNullOrEmpty(pictureName))
            {
                return "";
            }

            ensureContextFiles();

            if (sm_cFiles.ExistsFileInIoddFolder(pictureName))
            {
                return pictureName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// With the parser cache enabled, every call goes to IoddCacheProvider. With it disabled,
        /// the first result is stored in the shared field and returned afterwards.
        /// </summary>
        public IoddDeviceInterface getIoddDeviceInterface(FileInfo pFile)
        {
            if (!IoddServiceFactory.GetConfiguration().DisableParserCache)
            {
                return IoddCacheProvider.getInstance().getIoddDevice(pFile);
            }

            lock (this)
			{
				if (deviceInterfaceCacheIfIoddCacheProviderDisabled is null)
				{
                    deviceInterfaceCacheIfIoddCacheProviderDisabled = IoddCacheProvider.getInstance().getIoddDevice(pFile);
				}
			}
			
			return deviceInterfaceCacheIfIoddCacheProviderDisabled;
        }

        /// <summary>
        /// With the parser cache enabled, pInit is passed to the provider on every call. With it
        /// disabled, the interface is fetched once, but initData runs on every call that passes
        /// pInit true.
        /// </summary>
        private IoddDeviceInterface getIoddDeviceInterface(string vendorId, string deviceId, bool pInit = true)
        {
            if (!IoddServiceFactory.GetConfiguration().DisableParserCache)
            {
                return IoddCacheProvider.getInstance().getIoddDevice(vendorId, deviceId, pInit);
            }

            lock (this)
            {
                if (deviceInterfaceCacheIfIoddCacheProviderDisabled is null)
                {
                    deviceInterfaceCacheIfIoddCacheProviderDisabled = IoddCacheProvider.getInstance().getIoddDevice(vendorId, deviceId, pInit);
                }

                if (pInit && (deviceInterfaceCacheIfIoddCacheProviderDisabled != null))
                {
                    deviceInterfaceCacheIfIoddCacheProviderDisabled.initData();
                }
            }

            return deviceInterfaceCacheIfIoddCacheProviderDisabled;
        }

        /// <summary>
        /// deliver the locale-specific name of the device instance with productId
        /// </summary>
        /// <returns></returns>
        public string getProductNameLocalized()
        {
            // Looks up the localized name of this instance's product id in the two-letter
            // language.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getProductNameLocalized(m_cLocale.TwoLetterISOLanguageName, m_sProductId);
        }

        /// <summary>
        /// deliver the locale-specific name of the device instance with productId
        /// </summary>
        /// <returns></returns>
        public string GetProductNameLocalizedForProductId(string productId)
        {
            // Same lookup as getProductNameLocalized, but for any product id of the same
            // description.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getProductNameLocalized(m_cLocale.TwoLetterISOLanguageName, productId);
        }

        /// <summary>
        /// deliver a representative vendor name
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string getVendorName(FileInfo file)
        {
            // Resolves the description from the file through the same cache rules as the id-based
            // lookups. A null interface yields null.
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface == null)
            {
                return null;
            }

            return deviceInterface.getVendorName();
        }

        /// <summary>
        /// deliver a representative vendor name (like Optris) of a specific IODD-file - not the vendor instance!
        /// </summary>
        /// <returns></returns>
        public string getVendorName()
        {
            // Vendor name stored in the description file, looked up by vendor and device id
            // without forcing initialisation.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getVendorName();
        }

        /// <summary>
        /// deliver a representative device family (like CERTEC-DEVICE-PACKAGE-PROTECT) of a specific IODD-file - not the device instance!
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string getDeviceFamilyLocalized(FileInfo file)
        {
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface == null)
            {
                return null;
            }

            // Unlike most lookups in this class, this passes the culture's full Name rather than
            // its two-letter code.
            return deviceInterface.getDeviceFamilyLocalized(m_cLocale.Name);
        }
        /// <summary>
        /// deliver a representative device family (like CERTEC-DEVICE-PACKAGE-PROTECT) of a specific IODD-file - not the device instance!
        /// </summary>
        /// <returns></returns>
        public string getDeviceFamilyLocalized()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getDeviceFamilyLocalized(m_cLocale.Name);
        }

        /// <summary>
        /// deliver the locale-specific description text of the device instance with productId
        /// </summary>
        /// <returns></returns>
        public string getDescriptionLocalized()
        {
            // Tries the resolved product name key first and falls back to the product id when that
            // gives null or an empty string.
            var localizeSTR = getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getDescriptionLocalized(m_cLocale.TwoLetterISOLanguageName, m_sProductNameKey);
            if (string.IsNullOrEmpty(localizeSTR))
            {
                localizeSTR = getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getDescriptionLocalized(m_cLocale.TwoLetterISOLanguageName, m_sProductId);
            }
            return localizeSTR;
        }

        /// <summary>
        /// Returns a list of all storage beans (variables or communication variables), which are valid for the current device instance.
        /// The list is sorted from index to subindex
        /// </summary>
        /// <returns></returns>
        public List<DeviceParameterDto> getParameters()
        {
            // Delegates to the description with initialisation forced, so the variables are loaded
            // before the parameters are built.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).GetParametersByDevice();
        }

        /// <summary>
        /// Fallback process-data description for one vendor's IODD 1.0 files. It is read from
        /// parameters at index 225: subindex 3 holds a unit code, subindex 4 a decimal exponent for
        /// the gradient and subindex 6 a bit length. Null means the fallback does not apply or
        /// failed.
        /// </summary>
        private List<DeviceProcessItemDto> getProcessingDescriptionsForIFMdevicesAtIndex225(List<DeviceParameterDto> parameters)
        {
            if (!isZennetraDevice(m_sVendorId) || !isIoddVersion1_0())
            {
                return null;
            }

            try
            {
                var parametersWithIndex = new List<DeviceParameterDto>();
                foreach (DeviceParameterDto parameter in parameters)
                {
                    if (225 == parameter.ParamIndex)
                    {
                        parametersWithIndex.Add(parameter);
                    }
                }

                // No parameter at index 225 means there is nothing to describe.
                if (parametersWithIndex.Count == 0)
                {
                    return null;
                }

                String unitSTR = null;
                double? gradient = null;
                int? bitlength = null;

                foreach (DeviceParameterDto parameter in parametersWithIndex)
                {
                    if (parameter.ParamSubIndex.HasValue)
                    {
                        if (parameter.ParamSubIndex.Value == 3)
                        {
                            unitSTR = parameter.Value;
                        }
                    }
                    if (parameter.ParamSubIndex.HasValue)
                    {
                        if (parameter.ParamSubIndex.Value == 4)
                        {
                            double parsedValue = 0;
                            if (!string.IsNullOrEmpty(parameter.Value) && double.TryParse(parameter.Value, out parsedValue))
                            {
                                // The value is a power of ten. Example: "-2" gives a gradient of
                                // 0.01 and "1" gives 10. The double.TryParse used here reads the
                                // value in the current culture.
                                gradient = Math.Pow(10, parsedValue);
                            }
                        }
                    }
                    if (parameter.ParamSubIndex.HasValue)
                    {
                        if (parameter.ParamSubIndex.Value == 6)
                        {
                            try
                            {
                                // A bit length that does not parse is only logged. The item is
                                // still built, just without a bit length.
                                bitlength = int.Parse(parameter.Value);
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e, "Error getting process data description @ index 225, subindex 6, value='" + parameter.Value);
                            }
                        }
                    }
                }
                // Always returns a single item. getProcessingItems applies it to every non-boolean
                // process item.
                var result = new List<DeviceProcessItemDto>();

                var processItem = new DeviceProcessItemDto();
                processItem.Unit = getUnitText(unitSTR);
                processItem.Gradient = gradient;
                if (bitlength.HasValue)
                {
                    processItem.BitLength = bitlength.Value;
                }
                result.Add(processItem);

                return result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unexpected error getProcessingDescriptionsForIFMdevicesAtIndex225");
                return null;
            }
        }

        /// <summary>
        /// Returns process items with scaling, unit and display format applied. The observation
        /// menu wins when one exists. Otherwise each item's ProcessDataRef rule is used, and then
        /// the index-225 fallback. Vendor-specific changes, unique names and default number formats
        /// are applied last.
        /// </summary>
        public List<DeviceProcessItemDto> getProcessingItems(List<DeviceParameterDto> parameterList, DeviceProcessItemDto.TransmissionType pTransmissionType)
        {
            if (parameterList == null || parameterList.Count == 0)
            {
                // A null or empty list is replaced by the factory defaults including process data,
                // so the items can still be resolved without values read from the device.
                parameterList = getFactoryDefaults(true);
            }

            var instance = getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true);
            var result = instance.getProcessingItems(m_cLocale.TwoLetterISOLanguageName, parameterList, pTransmissionType);
            // The observation menu is looked up at most once, and only when getMenus has not found
            // it already.
            if (m_cMenuObservation == null && needsObservationMenuLoad)
            {
                var menusPerRole = instance.getMenuPerRole(m_cLocale.TwoLetterISOLanguageName, IoddMenuRole.SpecialistRoleMenuSet);
                menusPerRole.TryGetValue(IoddParserComponents.IoddMenu.ObservationMenu, out m_cMenuObservation);
                needsObservationMenuLoad = false;
            }

            List<DeviceProcessItemDto> processingValuesSTR = new List<DeviceProcessItemDto>();

            try
            {
                if (m_cMenuObservation != null)
                {
                    // A SortedList keyed by the rule's order number returns the items in the order
                    // the menu defines.
                    SortedList<ushort, DeviceProcessItemDto> resultList = new SortedList<ushort, DeviceProcessItemDto>();
                    formatProcessValuesByObservationMenu(result, parameterList, m_cMenuObservation, instance, resultList,
                        pTransmissionType);
                    // When the observation menu matched nothing, the unformatted items are
                    // returned instead of an empty list.
                    if (resultList.Count == 0 && result.Count > 0)
                    {
                        processingValuesSTR = result;
                    }
                    else
                    {
                        processingValuesSTR.AddRange(resultList.Values);
                    }
                }
                else
                {
                    // Without an observation menu, only items that have a subindex and a matching
                    // ProcessDataRef rule are kept.
                    formatProcessValuesByProcessDataRef(result, parameterList, instance, processingValuesSTR, pTransmissionType);
                    // When no item had a rule, the index-225 fallback is tried. Booleans pass
                    // through unchanged, and every other item takes the fallback's gradient, its
                    // unit and, when it is positive and different, its bit length.
                    if (0 == processingValuesSTR.Count)
                    {
                        try
                        {
                            var additionalInfos = getProcessingDescriptionsForIFMdevicesAtIndex225(parameterList);
                            if (additionalInfos != null && additionalInfos.Count > 0)
                            {
                                foreach (var item in result)
                                {
                                    if (item.isDataTypeBoolean())
                                    {
                                        processingValuesSTR.Add(item);
                                    }
                                    else
                                    {
                                        var info = additionalInfos[0];
                                        item.Gradient = info.Gradient;
                                        item.Unit = info.Unit;
                                        if (info.BitLength > 0 && item.BitLength != info.BitLength)
                                        {
                                            item.BitLength = info.BitLength;
                                        }
                                        processingValuesSTR.Add(item);
                                    }
                                }
                            }
                            else
                            {
                                // Neither source produced a description, so the unformatted items
                                // are used.
                                processingValuesSTR = result;
                            }
                        }
                        catch
                        {
                            processingValuesSTR = result;
                        }
                    }
                }

                // Reached only without an exception. If the try block throws, result still holds
                // the unformatted items from the description.
                result = processingValuesSTR;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while parsing process values");
            }

            // Some vendor and device combinations need per-item adjustment.
            // SpecialDevicesHandlingNotNecessaryException marks an item that needs none and is
            // ignored.
            if (SpecialDevicesHandling.deviceNeedsSpecialHandlingForProcessValues(m_sVendorId, m_sDeviceId))
            {
                foreach (DeviceProcessItemDto bean in result)
                {
                    try
                    {
                        SpecialDevicesHandling.manipulateDeviceProcessItem(bean, m_sVendorId, m_sDeviceId);
                    }
                    catch (SpecialDevicesHandlingNotNecessaryException)
                    {
                        //nothing to do
                    }
                }
            }
            // Renaming duplicates comes before the format defaults. Both steps change the items in
            // place.
            EnsureUniqueNameOfProcessItems(result);
            EnsureNumberTypeHasFormatAndValueRange(result);
            return result;
        }
        /// <summary>
        /// If format and/or valueRange for process items are missing, we calculate the format and/or value range from the type of the item
        /// </summary>
        /// <param name="processList"></param>
        /// <returns></returns>
        private List<DeviceProcessItemDto> EnsureNumberTypeHasFormatAndValueRange(List<DeviceProcessItemDto> processList)
        {
            // Numeric items that have a subindex get defaults: display format "Dec.5" for Float32T
            // and "Dec.0" otherwise. When no value range is given, one is built from the data
            // type's minimum and maximum, and only when both are known. The list is changed in
            // place and returned.
            foreach (var info in processList)
            {
                if (info.Subindex.HasValue && DeviceParameterDto.IsKindOfDatatypeNumber(info.DataType))
                {
                    info.DisplayFormat = info.DisplayFormat ?? ("Float32T".Equals(info.DataType) ? "Dec.5" : "Dec.0");
                    info.ValueRanges = info.ValueRanges ?? new List<DeviceProcessItemsValueRangeDto>();
                    if (!info.ValueRanges.Any())
                    {
                        var min = IDataType.GetDataTypeForName(info).GetMinValidValue();
                        var max = IDataType.GetDataTypeForName(info).GetMaxValidValue();
                        if (min != null && max != null)
                        {
                            info.ValueRanges.Add(new DeviceProcessItemsValueRangeDto { Min = min.Value, Max = max.Value });
                        }
                    }
                }
            }
            return processList;
        }

        /// <summary>
        /// Makes translated names unique by appending a running number to repeats. Example: A, A,
        /// B, A becomes A, A_1, B, A_2, and the first occurrence keeps its name.
        /// </summary>
        private void EnsureUniqueNameOfProcessItems(List<DeviceProcessItemDto> processItems)
        {
            //proofed structure
            var numberOfVariety = processItems.Select(x => x.TranslatedName).Distinct().Count();

            // Every name is already distinct, so nothing needs renaming.
            if (processItems.Count == numberOfVariety)
            {
                //no changes needed
                return;
            }
            //needs check and change
            var result = new Dictionary<String, byte>();

            foreach (DeviceProcessItemDto item in processItems)
            {
                String name = item.TranslatedName;
                if (result.ContainsKey(name))
                {
                    result[name]++;
                    item.TranslatedName = item.TranslatedName + "_" + result[name];
                }
                else
                {
                    result.Add(name, 0);
                }
            }

        }

        /// <summary>
        /// Walks a menu tree recursively and adds a formatted clone of each matching process item
        /// to resultList. A menu that has conditions is used only when at least one condition fits
        /// some parameter. When none fits, the menu and all of its submenus are skipped.
        /// </summary>
        private void formatProcessValuesByObservationMenu(List<DeviceProcessItemDto> unformattedProcessValues, List<DeviceParameterDto> parameterList, DeviceParameterMenuDto menu, IoddDeviceInterface ioddDeviceInterface, SortedList<ushort, DeviceProcessItemDto> resultList, DeviceProcessItemDto.TransmissionType pTransmissionType)
        {
            bool takeResult = true;

            if (menu.MenuConditions.Count > 0)
            {
                bool appropriate = false;
                foreach (DeviceParameterMenuConditionDto condition in menu.MenuConditions)
                {
                    foreach (DeviceParameterDto parameter in parameterList)
                    {
                        if (condition.isAppropiate(parameter))
                        {
                            appropriate = true;
                            break;
                        }
                    }
                }

                if (!appropriate)
                {
                    takeResult = false;
                }
            }

            if (takeResult)
            {
                foreach (DeviceParameterConversationRuleDto rule in menu.ParameterConversationRules)
                {
                    // A rule counts only when its variable fits the requested direction:
                    // process-data input ids for incoming, output ids for outgoing.
                    if ((pTransmissionType == DeviceProcessItemDto.TransmissionType.incoming && IsProcessDataIn(rule.VariableId)) || (pTransmissionType == DeviceProcessItemDto.TransmissionType.outgoing && IsProcessDataOut(rule.VariableId)))
                    {

                        foreach (DeviceProcessItemDto processValue in unformattedProcessValues)
                        {
                            // A rule with a subindex applies to the item with that subindex. A
                            // rule without one applies to every item.
                            if (rule.SubIndex.HasValue)
                            {
                                if (processValue.Subindex != rule.SubIndex)
                                {
                                    continue;
                                }
                            }

                            // Items are cloned here, so the unformatted list stays unchanged and
                            // one item can appear under several rules.
                            var resultProcessValue = processValue.Clone() as DeviceProcessItemDto;
                            resultProcessValue.Unit = ioddDeviceInterface.getUnitText(rule.UnitCode);
                            resultProcessValue.UnitCode = rule.UnitCode;
                            resultProcessValue.Gradient = rule.Gradient;
                            resultProcessValue.Offset = rule.Offset;
                            resultProcessValue.DisplayFormat = rule.DisplayFormat;
                            var mappedIndex = rule.OrderNumber;
                            // When the order number is already taken, the entry goes after the
                            // current largest key. Example: keys 1 and 2 exist and another rule
                            // has order 1, so it is stored under 3.
                            if (resultList.ContainsKey(mappedIndex))
                            {
                                mappedIndex = (ushort)(resultList.Keys.Max() + 1);
                            }

                            resultList.Add(mappedIndex, resultProcessValue);
                            // A rule with a subindex matches at most one item, so the search stops
                            // after the first hit.
                            if (rule.SubIndex.HasValue)
                            {
                                //Zuordnung ist gefunden
                                break;
                            }
                        }
                    }
                }

                // Submenus are processed after this menu's own rules, and they share the same
                // resultList and numbering.
                foreach (DeviceParameterMenuDto menuReferences in menu.MenuReferences)
                {
                    formatProcessValuesByObservationMenu(unformattedProcessValues, parameterList, menuReferences, ioddDeviceInterface, resultList, pTransmissionType);
                }

            }
        }

        /**
         * Formats the process values if there is no observation menu.
         *
         * @param unformattedProcessValues
         * @param parameterList
         * @param ioddDeviceInterface
         * @param resultList
         * @param pTransmissionType
         */

        private void formatProcessValuesByProcessDataRef(List<DeviceProcessItemDto> unformattedProcessValues, List<DeviceParameterDto> parameterList, IoddDeviceInterface ioddDeviceInterface, List<DeviceProcessItemDto> resultList, DeviceProcessItemDto.TransmissionType pTransmissionType)
        {
            // Unlike the observation-menu path, this changes the given items in place and adds
            // those same objects to resultList.
            foreach (DeviceProcessItemDto processValue in unformattedProcessValues)
            {
                if (processValue.Subindex.HasValue)
                {
                    DeviceParameterConversationRuleDto rule = ioddDeviceInterface.getProcessDataRef(processValue.DataId, processValue.Subindex.Value);
                    if (rule != null)
                    {
                        processValue.Unit = ioddDeviceInterface.getUnitText(rule.UnitCode);
                        processValue.UnitCode = rule.UnitCode;
                        processValue.Gradient = rule.Gradient;
                        processValue.Offset = rule.Offset;
                        processValue.DisplayFormat = rule.DisplayFormat;
                        resultList.Add(processValue);
                    }
                }
            }
        }
        /**
         * Converts bean to editentry.
         *
         * @param sbean the bean to be parameterized in the drop down view
         * @param conversationRule a rule with additional information for the bean
         * @return the beans parameterizing data
         */
        public DeviceParameterEditEntryDto getEditEntry(DeviceParameterDto sbean, DeviceParameterConversationRuleDto conversationRule)
        {
            // For a Button rule, the current value is passed on as the combobox value. Otherwise
            // no value is preselected.
            string comboboxValue = conversationRule.Button ? sbean.Value : null;

            var result = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getVariablePerId(sbean.DataId).getEditEntry(sbean, conversationRule, m_cLocale.TwoLetterISOLanguageName, comboboxValue, null);
            // Parameters that appear in any condition are flagged, so the web application knows
            // that changing them affects other entries.
            if (getConditionVariables().Contains(sbean.DataId))
            {
                //Dropdown field is containing a conditional rule -> web-application need to know this information
                result.Conditional = true;
            }

            return result;
        }

        /// <summary>
        /// Converts an editentry to a bean.
        /// </summary>
        public DeviceParameterDto getBean(DeviceParameterEditEntryDto editentry)
        {

            // Converts a user-edited entry back into a parameter value. In order, it tries a
            // selected combobox entry, then an enum key typed into an edit field, and then
            // gradient/offset scaling of a number. The text as typed is kept when none of these
            // applies.
            var bean = editentry.DeviceParameter;

            if (editentry.isButton())
            {
                //bean has already all appropriate values
                return bean;
            }

            var ioddDeviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);

            var conversationRule = editentry.ConversationRule;
            // An empty edit value becomes null here. For StringT, the check below restores the
            // empty string, so a string can be cleared on purpose.
            var editfield = string.IsNullOrEmpty(editentry.Value) ? null : editentry.Value;

            if (editfield != null && !"StringT".Equals(editentry.DeviceParameter.DataType))
            {
                editfield = editfield.Trim();
            }

            if ("StringT".Equals(editentry.DeviceParameter.DataType) && string.Empty.Equals(editentry.Value))
            {
                editfield = string.Empty;
            }

            var variable = ioddDeviceInterface.getVariablePerId(bean.DataId);
            bool isEditFieldAndComboBoxEntry = variable.isEditFieldAndComboBoxEntry(bean.ParamSubIndex);
            bool isValueRange = variable.isValueRange(bean.ParamSubIndex);

            #region editfield is not restricted to given values but can contain

            bool valid = false;
            // A combobox entry matches when its key or its value equals the edit text and it is
            // marked selected.
            if ((editentry.Combo != null) && (editentry.Combo.getSize() > 0))
            {
                //combobox
                var enumValue = editentry.Combo.ComboboxStringEntryList.Find(item => (item.Key == editfield | item.Value == editfield) && item.Selected );

                if (enumValue != null)
                {
                    //combobox-value is selected
                    if (isEventParameter(bean))
                    {
                        // Event parameters, which use index 37, store the key as a six-digit hex
                        // octet string. Example: "255" becomes "0000FF" before
                        // doOctetStringConvert.
                        var iValue = int.Parse(enumValue.Key);
                        var stringValue = iValue.ToString("X6");
                        bean.Value = IoddConversationHelper.doOctetStringConvert(stringValue);
                    }
                    else
                    {
                        bean.Value = enumValue.Key;
                    }
                    valid = true;
                }
                else
                {
                    //no value selected / using entry as given in editfield
                    bean.Value = editfield;
                }
            }
            else if (isEditFieldAndComboBoxEntry && !valid)
            {
                //search in value range list if given value is contained
                foreach (var enumValue in variable.getEnums(bean.ParamSubIndex))
                {
                    try
                    {
                        // For edit fields that also offer enums, only an exact key match counts. A
                        // match stores the key and marks the value as valid.
                        var key = enumValue.Key;
                        if (key.Equals(editfield))
                        {
                            valid = true;
                            editfield = key;
                            bean.Value = editfield;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Enum key couldn't be found");
                        continue;
                    }
                }

            }

            #endregion

            // Scaling applies only when there is a conversion rule, no enum matched and the type
            // is not a string. Afterwards the value always counts as valid.
            if (conversationRule != null)
            {
                if ((!valid) && (!"StringT".Equals(editentry.DeviceParameter.DataType)) && (!"OctetStringT".Equals(editentry.DeviceParameter.DataType)))
                {

                    //no valid id selectes, now we need to do some calculations - if it is not a string value
                    try
                    {

                        //mathematical operations on data-type for the conversion
                        var displayFormat = conversationRule.DisplayFormat;
                        var gradientSTR = conversationRule.getGradientAsString();
                        var offsetSTR = conversationRule.getOffsetAsString();
                        // Only Dec, Dec.n and Button are expected. Any other display format is
                        // logged, and the conversion still goes ahead.
                        if (displayFormat != null && !displayFormat.Equals(DISPLAYFORMAT_DEC) && !isDisplayFormatDecimalFixed(displayFormat) && !displayFormat.Equals(DISPLAYFORMAT_BUTTON))
                        {

                            _logger.LogWarning("Display format was defined, but isn't 'Dec' or 'Button' but '" + displayFormat + "'");
                        }

                        // The gradient defaults to 1 and the offset to 0 when they are missing or
                        // fail to parse, so the value passes through unscaled.
                        double gradient = 1;
                        //calculate factor for negative gradient
                        if (gradientSTR != null)
                        {
                            try
                            {
                                gradient = double.Parse(gradientSTR, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }

                        //calculate factor for offset
                        double offset = 0;
                        if (offsetSTR != null)
                        {
                            try
                            {
                                offset = double.Parse(offsetSTR, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }

                        double fValue = 0;
                        try
                        {
 	                        // The comma becomes a point so that "12,5" parses as 12.5 with the
 	                        // invariant culture. A null edit text throws here and is handled by
 	                        // the catch below, which stores null.
 	                        editfield = editfield.Replace(",", ".");
	                        fValue = double.Parse(editfield, CultureInfo.InvariantCulture);

	                        // Inverts display = raw * gradient + offset. Example: display 25.5,
	                        // offset 5 and gradient 0.5 give (25.5 - 5) / 0.5 = 41.
	                        var corrValue = (fValue - offset) / gradient;
	                        bean.Value = corrValue.ToString(CultureInfo.InvariantCulture);

	                        if ("UIntegerT".Equals(bean.DataType) || "IntegerT".Equals(bean.DataType))
	                        {
		                        // Math.Round without a mode rounds half to even, so 2.5 becomes 2
		                        // and 3.5 becomes 4.
		                        var roundedValue = (long) Math.Round(corrValue);
		                        bean.Value = roundedValue.ToString(CultureInfo.InvariantCulture);
                                // The typed number goes in as the third argument and the converted
                                // raw value as the fourth, which validateLimits compares against
                                // the variable's limits.
                                validateLimits(editentry, fValue, corrValue, bean);
	                        }
	                        else if ("Float32T".Equals(bean.DataType))
	                        {
		                        validateLimits(editentry, fValue, corrValue, bean);
	                        }
	                        
                        }
                        catch
                        {
                            // Text that does not parse as a number is stored as typed. Only texts
                            // other than "true" and "false" are logged.
                            if (!"true".Equals(editfield) && !"false".Equals(editfield))
                            {
                                _logger.LogWarning("Value couldn't be recognized as number: '" + editfield + "'");
                            }

                            bean.Value = editfield;
                        }

                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Error while getting scaling attribute");
                        bean.Value = editfield;
                    }

                    valid = true;
                }
            }

            // No enum matched and no scaling ran, so the edit text itself becomes the value.
            if (!valid)
            {
                bean.Value = editfield;
            }
            return bean;
        }

        /// <summary>
        /// When the raw value (pFValue) lies beyond a parsable limit and the typed value
        /// (pBeanValue) equals the entry's MaxValue or MinValue, the stored value is set to that
        /// limit. Example: upper limit "100" and raw 100.4 from a typed maximum give "100".
        /// </summary>
        private void validateLimits(DeviceParameterEditEntryDto pEntryDto, double pBeanValue, double pFValue, DeviceParameterDto bean)
        {
            var variable = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getVariablePerId(pEntryDto.DeviceParameter.DataId);
            var upperLimit = variable.getUpperValue(pEntryDto.DeviceParameter.ParamSubIndex);
            var lowerLimit = variable.getLowerValue(pEntryDto.DeviceParameter.ParamSubIndex);

            if (!string.IsNullOrEmpty(upperLimit))
            {
                double compare = 0;
                if (double.TryParse(upperLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out compare))
                {
                    if (pFValue > compare)
                    {
                        if (pBeanValue == pEntryDto.MaxValue.Value)
                        {
                            bean.Value = compare.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }

            }

            if (!string.IsNullOrEmpty(lowerLimit))
            {
                double compare = 0;
                if (double.TryParse(lowerLimit, NumberStyles.Float, CultureInfo.InvariantCulture, out compare))
                {
                    if (pFValue < compare)
                    {
                        if (pBeanValue == pEntryDto.MinValue.Value)
                        {
                            bean.Value = compare.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks entry for validity.
        /// </summary>
        /// <param name="val">the state of the editentry, which could be checked</param>
        /// <returns><code>True</code>, if entry is without errors; otherwise <code>false</code>;</returns>
        public bool isValueValid(ParameterValidation val)
        {
            // Only VALID counts as valid. Every ERROR_* value gives false.
            return val == ParameterValidation.VALID;
        }

        /// <summary>
        /// Returns the minimum value for a parameter.
        /// </summary>
        /// <param name="pDeviceParameterDto"></param>
        /// <returns>an integer value; if noch minimum value is defined null will be returned</returns>
        public string getLowerValue(DeviceParameterDto pDeviceParameterDto)
        {
            // Returns the variable's lower limit for this subindex as text, parsed by callers with
            // the invariant culture.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getVariablePerId(pDeviceParameterDto.DataId).getLowerValue(pDeviceParameterDto.ParamSubIndex);
        }

        /// <summary>
        /// Returns the maximum value for a parameter.
        /// </summary>
        /// <param name="pDeviceParameterDto"></param>
        /// <returns>an integer value; if noch maximum value is defined null will be returned</returns>
        public string getUpperValue(DeviceParameterDto pDeviceParameterDto)
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getVariablePerId(pDeviceParameterDto.DataId).getUpperValue(pDeviceParameterDto.ParamSubIndex);
        }

        /// <summary>
        /// Checks bean for valid values and returns the state.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>ParameterValidation constant</returns>
        public ParameterValidation getValidation(DeviceParameterDto parameter)
        {
            // Checks in order: empty value, enum membership (case-insensitive), numeric range
            // limits, and then type-specific formats for OctetStringT, TimeT and TimeSpanT. For
            // BooleanT, "1" and "0" are mapped to "true" and "false" before the enum check.
            string value = null;
            if ("BooleanT".Equals(parameter.DataType))
            {
                if (parameter.Value != null && parameter.Value.ToLower(CultureInfo.InvariantCulture).Equals("1"))
                {
                    value = "true";
                }
                else if (parameter.Value != null && parameter.Value.ToLower(CultureInfo.InvariantCulture).Equals("0"))
                {
                    value = "false";
                }
                else
                {
                    value = parameter.Value;
                }
            }
            else
            {
                value = parameter.Value;
            }

            // A null value, or one that is blank after trimming, is reported as empty before any
            // lookup.
            if (value == null)
            {
                return ParameterValidation.ERROR_EMPTY;
            }

            value = value.Trim();
            if (value.Equals(""))
            {
                return ParameterValidation.ERROR_EMPTY;
            }
            var deviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);
            if (deviceInterface != null)
            {
                bool foundInValueList = false;
                var variable = deviceInterface.getVariablePerId(parameter.DataId);
                var enums = variable.getEnums(parameter.ParamSubIndex);

                if (enums.Count > 0)
                {
                    //select op values are given
                    foreach (var entry in enums)
                    {
                        if (value.ToLower(CultureInfo.InvariantCulture).Equals(entry.Key.ToLower(CultureInfo.InvariantCulture)))
                        {
                            foundInValueList = true;
                            break;
                        }
                    }

                    // Not in the enum list and not a range means the choice is invalid. A value
                    // that is in the list is valid at once, without any range check.
                    if (!foundInValueList && !variable.isValueRange(parameter.ParamSubIndex))
                    {
                        return ParameterValidation.ERROR_INVALIDCHOICE;
                    }
                    else if (foundInValueList)
                    {
                        return ParameterValidation.VALID;
                    }
                }

                if (variable.isValueRange(parameter.ParamSubIndex))
                {
                    //limits can be checked
                    var lowerLimit = variable.getLowerValue(parameter.ParamSubIndex);
                    var upperLimit = variable.getUpperValue(parameter.ParamSubIndex);
                    // A comma is read as the decimal point, so "3,5" is checked as 3.5.
                    value = value.Replace(",", ".");

                    if (lowerLimit != null || upperLimit != null)
                    {
                        //limits given
                        double fValue = 0;
                        try
                        {
                            fValue = double.Parse(value, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // Text that is not a number is reported as an invalid choice when
                            // enums exist, and otherwise as not a number.
                            if (enums.Count > 0)
                            {
                                return ParameterValidation.ERROR_INVALIDCHOICE;
                            }
                            else
                            {
                                return ParameterValidation.ERROR_NONUMBER;
                            }
                        }

                        if (lowerLimit != null)
                        {
                            //check lower limit

                            try
                            {
                                double fLower = double.Parse(lowerLimit, CultureInfo.InvariantCulture);

                                if (fValue < fLower)
                                {
                                    return ParameterValidation.ERROR_TOOLOW;
                                }
                            }
                            catch
                            {
                                // A limit that cannot be parsed is only logged, and that side is
                                // then not checked.
                                _logger.LogWarning("Lower limit couldn't be parsed into a number: '" + lowerLimit + "'");
                            }
                        }

                        if (upperLimit != null)
                        {
                            //check upper limit
                            try
                            {
                                double fUpper = double.Parse(upperLimit, CultureInfo.InvariantCulture);

                                if (fValue > fUpper)
                                {
                                    return ParameterValidation.ERROR_TOOHIGH;
                                }
                            }
                            catch
                            {
                                _logger.LogWarning("Upper limit couldn't be parsed into a number: '" + upperLimit + "'");
                            }
                        }
                    }
                }
            }
            // The type checks below use the untrimmed parameter value, not the normalised one.
            if ("OctetStringT".Equals(parameter.DataType) && !DataTypeOctetStringT.IsValidFormat(parameter.Value))
            {
                return ParameterValidation.ERROR_FORMAT;
            }
            if ("TimeT".Equals(parameter.DataType))
            {
                try
                {
                    var datetimeSTR = parameter.Value;
                    // The value must match "yyyy-MM-ddTHH:mm:ss.fff" exactly, including
                    // milliseconds. Any other shape gives ERROR_FORMAT.
                    DateTime dt = DateTime.ParseExact(datetimeSTR, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                    if (dt > DataTypeTimeT.VALUE_USER_MAX)
                    {
                        return ParameterValidation.ERROR_TOOHIGH;
                    }
                    else if (dt < DataTypeTimeT.VALUE_USER_MIN)
                    {
                        return ParameterValidation.ERROR_TOOLOW;
                    }
                }
                catch
                {
                    return ParameterValidation.ERROR_FORMAT;
                }
            }
            if ("TimeSpanT".Equals(parameter.DataType))
            {
                try
                {
                    // Expects an XML Schema duration. Example: "PT1.5S" gives 1500 milliseconds,
                    // which is compared with the TimeSpanT limits.
                    var parsedValue = XmlConvert.ToTimeSpan(parameter.Value);
                    var milliSeconds = parsedValue.TotalMilliseconds;
                    var dataTypeTimespan = new DataTypeTimeSpanT();
                    if (milliSeconds > dataTypeTimespan.GetMaxValidValue())
                    {
                        return ParameterValidation.ERROR_TOOHIGH;
                    }
                    else if (milliSeconds < dataTypeTimespan.GetMinValidValue())
                    {
                        return ParameterValidation.ERROR_TOOLOW;
                    }
                }
                catch
                {
                    return ParameterValidation.ERROR_FORMAT;
                }
            }
            return ParameterValidation.VALID;
        }

        public List<DeviceParameterDto> getFactoryDefaults(bool pProcessDataIncluded)
        {
            List<DeviceParameterDto> result = new List<DeviceParameterDto>();

            // Each variable with a factory default can contribute several parameters, one per
            // subindex, and all of them are flattened into one list.
            foreach (VariableInterface variable in getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getFactoryDefault(pProcessDataIncluded))
            {
                result.AddRange(variable.getDeviceParameter());
            }

            return result;
        }

        /// <summary>
        /// returns a given string localized - only for files, that must be translated, not the device file.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string localize(string key)
        {
            // Translates a dotted key segment by segment. Example: "A.B" gives localizeSingle("A")
            // + "." + localizeSingle("B"). A segment that fails is logged and kept as it was.
            var splittedKeys = key.Split(new Char[] { '.' });

            string result = "";
            for (int i = 0; i < splittedKeys.Length; i++)
            {
                // A dot is added only once some text has been collected, so leading segments that
                // translate to empty text leave no separator.
                if (!result.Equals(""))
                {
                    result += ".";
                }
                try
                {
                    result += localizeSingle(splittedKeys[i]);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Unexpected error localize");
                    result += splittedKeys[i];
                }
            }
            return result;
        }

        public Int32? getRecordBitlengthForParameterIndex(Int32 paramIndex)
        {
            var deviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);
            return deviceInterface.getRecordBitlengthForParameterIndex(paramIndex);
        }

        /// <summary>
        /// returns the release date of an iodd file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static DateTime? getReleaseDateAsDate(FileInfo file)
        {
            // Always goes through IoddCacheProvider, whatever the parser cache setting.
            var deviceInterface = IoddCacheProvider.getInstance().getIoddDevice(file);
            return deviceInterface.getReleaseDateAsDate();
        }

        /// <summary>
        /// deliver the release date of the device ioddfile as a zoned 8601-datetime-object
        /// </summary>
        /// <returns></returns>
        public DateTime? getReleaseDateAsDate()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getReleaseDateAsDate();
        }

        /// <summary>
        /// returns the file version of an iodd file
        /// </summary>
        /// <returns></returns>
        public Version getFileVersion()
        {
            // Uses the description of this instance with initialisation forced.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, true).getFileVersion();
        }

        /// <summary>
        /// returns the file version of an iodd file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Version getFileVersion(FileInfo file)
        {
            // Goes through the FileInfo lookup, so the cache rules of
            // getIoddDeviceInterface(FileInfo) apply. A null interface yields null.
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface != null)
            {
                return deviceInterface.getFileVersion();
            }
            return null;
        }

        /// <summary>
        /// returns the vendor id of an iodd file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string getVendorId(FileInfo file)
        {
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface != null)
            {
                return deviceInterface.getVendorId();
            }

            return null;
        }

        /// <summary>
        /// returns variables with a default value
        /// </summary>
        /// <param name="ioddFile"></param>
        /// <returns></returns>
        public List<DeviceParameterDto> getVariablesWithFactoryDefault(FileInfo ioddFile)
        {
            // The FileInfo lookup does not initialise the description, so initData is called
            // before factory defaults are read. Process-data variables are left out.
            var result = new List<DeviceParameterDto>();
            var deviceInterface = getIoddDeviceInterface(ioddFile);

            if (deviceInterface != null)
            {
                deviceInterface.initData();
                foreach (var variableInterface in deviceInterface.getFactoryDefault(false))
                {
                    result.AddRange(variableInterface.getDeviceParameter());
                }
            }

            return result;
        }

        /// <summary>
        /// deliver a list with all productIds - but in native format
        /// e.g. Q38965EEE for Ba9 or II281 for Ai6
        /// </summary>
        /// <returns></returns>
        public List<string> GetProductIds()
        {
            var deviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);
            return deviceInterface.getProductIds();
        }

        /// <summary>
        /// deliver the first of all productIds - but in native format
        /// e.g. Q38965EEE for Ba9 or II281 for Ai6
        /// </summary>
        /// <returns></returns>
        public string GetAnyProductId()
        {
            var deviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);
            // The first id in the list returned by the description. An empty list gives null.
            var list = deviceInterface.getProductIds();
            if (list.Count > 0)
            {
                return list.First();
            }
            return null;
        }

        public static List<string> getDeviceIcons(FileInfo file)
        {
            // Static, so it asks IoddCacheProvider directly.
            return IoddCacheProvider.getInstance().getIoddDevice(file).getDeviceIcons();
        }

        /// <summary>
        /// get basic infos for all devices in the file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static List<IoddDeviceShortInfoDto> getDevicesShortInfo(FileInfo file)
        {
            // we need iodd functionality
            return IoddCacheProvider.getInstance().getIoddDevice(file).getDevicesShortInfo();
        }

        /// <summary>
        /// returns the product name keys of the device iodd instance
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public List<string> getProductNameKeys(FileInfo file)
        {
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface == null)
            {
                return null;
            }

            return deviceInterface.getProductNameKeys();
        }

        /// <summary>
        /// returns the product names in primary language like "Light Curtain Standard Pin 4 - 800"
        /// </summary>
        /// <param name="pIoddDeviceInterface"></param>
        /// <returns></returns>
        public static List<string> getProductNamesInPrimaryLanguage(IoddDeviceInterface pIoddDeviceInterface)
        {
            if (pIoddDeviceInterface is null)
            {
                return null;
            }

            // Translates every product name key into the file's primary language, keeping the
            // order of the keys.
            var productNameKeys = pIoddDeviceInterface.getProductNameKeys();
            var result = new List<string>();
            foreach (String productNameKey in productNameKeys)
            {
                result.Add(pIoddDeviceInterface.getLocalizedTextWithPrimaryLanguage(productNameKey));
            }
            return result;
        }

        /// <summary>
        /// returns localizations of primary language
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Dictionary<string, string> getPrimaryLocalizations(FileInfo file)
        {
            var deviceInterface = getIoddDeviceInterface(file);
            if (deviceInterface == null)
            {
                return null;
            }

            // Builds a key-to-text map of every text in the file's primary language.
            // Dictionary.Add throws if a key appears twice.
            var languageKeys = deviceInterface.getLanguageKeysByPrimaryLanguage();
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string key in languageKeys)
            {
                var translation = deviceInterface.getLocalizedTextWithPrimaryLanguage(key);
                result.Add(key, translation);
            }

            return result;
        }

        /// <summary>
        /// returns localizations of current locale
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> getLocalizations()
        {
            // All texts of the current two-letter language, looked up by vendor and device id.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).GetLocalizedTexts(m_cLocale.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// returns the schema version of an iodd file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static Version getIoddVersion(FileInfo file)
        {
            // Reads the schema version from a file through IoddCacheProvider.
            // isValidIoddDefinitionFile uses a null result to reject a file.
            return GetIoddVersion(IoddCacheProvider.getInstance().getIoddDevice(file));
        }

        public Version getIoddVersion()
        {
            return GetIoddVersion(getIoddDeviceInterface(m_sVendorId, m_sDeviceId));
        }

        /// <summary>
        /// Null-safe helper shared by the constructor and both getIoddVersion methods.
        /// </summary>
        private static Version GetIoddVersion(IoddDeviceInterface ioddDeviceInterface)
        {
            if (ioddDeviceInterface is null)
            {
                return null;
            }
            return ioddDeviceInterface.getIoddVersion();
        }

        public bool isIoddVersion1_0()
        {
            // True only when the version equals 1.0 as compared by Version.Equals.
            if (IODD_VERSION_1_0.Equals(this.getIoddVersion()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool isIoddVersion1_1()
        {
            if (IODD_VERSION_1_1.Equals(this.getIoddVersion()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// deliver a localized error message for the codes
        /// </summary>
        /// <param name="errorCodeType"></param>
        /// <param name="additionalCode"></param>
        /// <param name="defaultText"></param>
        /// <returns></returns>
        public string getErrorTypeMessage(string errorCodeType, string additionalCode, string defaultText)
        {
            // Passes the full culture object, unlike the lookups that pass a language code.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getErrorTypeMessage(errorCodeType, additionalCode, defaultText, m_cLocale);
        }

        /// <summary>
        /// deliver an empty string or a text description (no localization)
        /// </summary>
        /// <param name="errorCodeType"></param>
        /// <param name="additionalCode"></param>
        /// <param name="defaultText"></param>
        /// <returns></returns>
        public string getErrorTypeDescription(string errorCodeType, string additionalCode, string defaultText)
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getErrorTypeDescription(errorCodeType, additionalCode, defaultText, m_cLocale);
        }

        /// <summary>
        /// returns the unit text of a unit code from the device specific IODD-file
        /// </summary>
        /// <param name="unitcode"></param>
        /// <returns></returns>
        public string getUnitText(string unitcode)
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getUnitText(unitcode);
        }

        private string localizeSingle(string key)
        {
            // Looks up the text without forcing initialisation and uses the culture's full Name.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getLocalizedText(m_cLocale.Name, key);
        }

        /// <summary>
        /// localize method for generic IODD-documents
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string localizeStandardFile(string key)
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId, false).getLocalizedText(m_cLocale.Name, key);
        }

        /// <summary>
        /// Find out, how many decimal places should be toggled for a float variable
        /// </summary>
        /// <param name="gradient"></param>
        /// <param name="displayFormat"></param>
        /// <param name="unitCode"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static int? getDecimalsForGradientOrDisplayFormat(double gradient, string displayFormat, string unitCode, string dataType)
        {
            // Chooses the number of decimals: none for Float32T with plain "Dec", the digits after
            // "Dec." when given, or the number of fraction digits of the gradient. Example:
            // gradient 0.01 is written "0.01" and gives 2. Gradient 1 with "Dec" gives 0, and
            // gradient 1e-7 is written "1E-07", has no point and gives null unless the format is
            // "Dec".
            if ("Float32T".Equals(dataType) && DISPLAYFORMAT_DEC.Equals(displayFormat))
            {
                return null;
            }
            if (isDisplayFormatDecimalFixed(displayFormat))
            {
                return int.Parse(displayFormat.Substring(4));
            }

            var gradStr = gradient.ToString(CultureInfo.InvariantCulture);
            var index = gradStr.IndexOf(".");

            if (index > 0)
            {
                return gradStr.Substring(index + 1).Length;
            }

            if (index == -1 && DISPLAYFORMAT_DEC.Equals(displayFormat))
            {
                return 0;
            }

            //DisplayFormat must have 'Dec.' - Structure
            //If format is "Dec", the gradient might contain zero decimals, if not given, use 5 decimals
            //If format is "Float32T", use 5 decimal, if format isn't given/isn't "Dec"
            return null;
        }

        /// <summary>
        /// gives back a list, where each value is a menu descriptor, with all language specific aspects.
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        private List<DeviceParameterMenuDto> getAllMenusByRole(IoddMenuRole role)
        {
            // Asks for the specialist menu set in the two-letter language. A missing description
            // gives an empty list because of the ?. operator.
            var menu = getIoddDeviceInterface(m_sVendorId, m_sDeviceId)?.getMenuPerRole(m_cLocale.TwoLetterISOLanguageName, IoddMenuRole.SpecialistRoleMenuSet);

            var result = new List<DeviceParameterMenuDto>();
            if (menu != null)
            {
                // Collects the menus in the order the returned dictionary enumerates its keys.
                foreach (IoddParserComponents.IoddMenu ease in menu.Keys)
                {
                    result.Add(menu[ease]);
                }
            }

            return result;
        }

        /**
         * Create an parameter dto with an error description
         *
         * @param parameterBean
         * @param conversationRule
         * @return
         */
        public DeviceParameterEditEntryDto createErrorEntryForParameter(DeviceParameterDto parameterBean, DeviceParameterConversationRuleDto conversationRule)
        {
            // Builds the normal edit entry and adds the expanded error text for the parameter's
            // error code.
            var result = getEditEntry(parameterBean, conversationRule);
            result.ErrorText = getCompleteErrorText(parameterBean.ErrorCode);
            return result;
        }

        /// <summary>
        /// Expands a "code|additional|default" string into display text. Example: "128|5" gives
        /// "[805]: " followed by the message, then " - " and the description, because 128 is hex
        /// 80. With only "128" the result is "[80]: " followed by the message.
        /// </summary>
        public String getCompleteErrorText(String pErrorCode)
        {
            String sErrorCode = null;
            String sErrorAdditionalCode  = null;
            String defaultText = null;

            //"128" + "|" + errorCode
            String[] strings = splitErrorParameterContents(pErrorCode);
            if (strings.Length >= 1)
            {
                sErrorCode = strings[0];
            }
            if (strings.Length >= 2)
            {
                sErrorAdditionalCode = strings[1];
            }
            if (strings.Length >= 3)
            {
                defaultText = strings[2];
            }

            int iErrorCode;
            int iErrorAdditionalCode;
            string errorText = "";
            // A code that does not parse leaves the bracket part empty. If the additional code
            // does parse, iErrorCode is 0 after the failed TryParse, so "x|5" gives "[05]".
            if (int.TryParse(sErrorCode, out iErrorCode))
            {
                errorText = "[" + iErrorCode.ToString("X") + "]";
            }

            if ((!string.IsNullOrEmpty(sErrorAdditionalCode)) && int.TryParse(sErrorAdditionalCode, out iErrorAdditionalCode))
            {
                errorText = "[" + iErrorCode.ToString("X") + iErrorAdditionalCode.ToString("X") + "]";
            }

            errorText = errorText + ": " + getErrorTypeMessage(sErrorCode, sErrorAdditionalCode, defaultText);

            if ((!string.IsNullOrEmpty(sErrorAdditionalCode)) && int.TryParse(sErrorAdditionalCode, out iErrorAdditionalCode))
            {
                errorText = errorText + " - " + getErrorTypeDescription(sErrorCode, sErrorAdditionalCode, defaultText);
            }

            return errorText;
        }

        static String[] splitErrorParameterContents(String errorText)
        {
            // Splits at '|'. CreateErrorExchangeText builds the matching two-part form.
            return errorText.Split(new Char[] { '|' });
        }

        public static String CreateErrorExchangeText(String errorCode, String additionalCode)
        {
            return errorCode + "|" + additionalCode;
        }

        /// <summary>
        /// Returns a list of DeviceParameterMenuCondition with all conditions of the current device which realize conditions for comments.
        /// If the optional argument is used, only conditions with unique baseValue, additionalValueX or valueX will be returned.
        /// </summary>
        public List<DeviceParameterMenuConditionDto> getConditionsForProcessValues(bool onlyUniqueConditions)
        {

            // Combines the description's process-data-in conditions with those of the observation
            // menu's submenus and their submenus, two levels deep. The observation-menu conditions
            // are only added after getMenus or getProcessingItems has set that menu.
            var result = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getConditionsOfProcessDataInCollection();

            if (MenuObservation() == null)
            {
                return result;
            }

            foreach (DeviceParameterMenuDto menu in MenuObservation().MenuReferences)
            {
                result.AddRange(menu.MenuConditions);

                foreach (DeviceParameterMenuDto subMenu in menu.MenuReferences)
                {
                    result.AddRange(subMenu.MenuConditions);
                }
            }

            if (!onlyUniqueConditions)
            {
                return result;
            }

            List<DeviceParameterMenuConditionDto> resultUnique = new List<DeviceParameterMenuConditionDto>();

            // Keeps the first condition of each group that equalsBaseOf treats as equal,
            // preserving the original order. Each new condition is compared with every condition
            // kept so far.
            foreach (DeviceParameterMenuConditionDto condition in result)
            {
                bool found = false;

                foreach (DeviceParameterMenuConditionDto compare in resultUnique)
                {
                    if (condition.equalsBaseOf(compare))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    resultUnique.Add(condition);
                }
            }
            return resultUnique;
        }

        /// <summary>
        /// Returns a list of DeviceParameterMenuCondition with all conditions of the current device which realize conditions for comments.
        /// If the optional argument is used, only conditions with unique baseValue, additionalValueX or valueX will be returned.
        /// </summary>
        public List<DeviceParameterMenuConditionDto> getConditionsForPDoutProcessValues(bool onlyUniqueConditions)
        {

            // Uses only the description's process-data-out conditions. The observation menu plays
            // no part here.
            var result = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getConditionsOfProcessDataOutCollection();
            if (!onlyUniqueConditions)
            {
                return result;
            }
            List<DeviceParameterMenuConditionDto> resultUnique = new List<DeviceParameterMenuConditionDto>();

            foreach (DeviceParameterMenuConditionDto condition in result)
            {
                bool found = false;
                foreach (DeviceParameterMenuConditionDto compare in resultUnique)
                {
                    if (condition.equalsBaseOf(compare))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    resultUnique.Add(condition);
                }
            }
            return resultUnique;
        }

        /// <summary>
        /// Returns a list of all possible event of an device
        /// </summary>
        /// <returns></returns>
        public List<IoddEventDto> getEvents()
        {
            // Events are localized in the two-letter language of this instance.
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getEvents(m_cLocale.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Returns a list with all variables in conditions
        /// </summary>
        /// <returns></returns>
        public List<string> getConditionVariables()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).getConditionVariables();
        }

        /// <summary>
        /// checks, if ioddfile is valid --> search for mandatory elements located on root level
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool isValidIoddDefinitionFile(FileInfo file)
        {
            bool result = false;
            // The name must end in ".xml" in any letter case, and the schema version must be
            // readable from the file.
            if (file.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
            {

                return getIoddVersion(file) != null;
            }
            return result;
        }

        public static bool isValidLocalizationFile(FileInfo file)
        {
            // Accepts a language file when it deserializes as an IODD 1.1 external text document
            // with at least one item, or else as a 1.0.1 document with at least one text. DTD
            // processing is prohibited and no resolver is set.
            if (file.Name.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml"))
            {
                //The IODD uses 4 Languafe documents. So we check every file, if it has the right root element and a valid sub element
                var strm = new FileStream(Path.Combine(file.DirectoryName, file.Name), FileMode.Open, FileAccess.Read, FileShare.Read);
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                try
                {
                    var xs1 = new XmlSerializer(typeof(IoddObjects_1_1.ExternalTextDocumentT));
                    var iTextDocument = (IoddObjects_1_1.ExternalTextDocumentT)xs1.Deserialize(XmlReader.Create(strm, readerSettings));
                    var iLanguage = iTextDocument.Language;

                    return iLanguage.Items != null && iLanguage.Items.Length !=0;
                }
                catch (Exception) //try next iodd version
                {
                    try
                    {
                        // The first attempt may have consumed part of the stream, so it is rewound
                        // before the second schema is tried.
                        strm.Seek(0, SeekOrigin.Begin);
                        var xs1 = new XmlSerializer(typeof(IoddObjects_1_0_1.ExternalTextDocumentT));
                        var pTextDocument = (IoddObjects_1_0_1.ExternalTextDocumentT)xs1.Deserialize(XmlReader.Create(strm, readerSettings));
                        var pLanguage = pTextDocument.Language;

                        return pLanguage.Text != null && pLanguage.Text.Length != 0;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                finally
                {
                    // The stream is closed on every path, including after a successful return from
                    // inside the try block.
                    strm.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the supportedBlockParameterization attribute of the UserInterface element of the first variable of the iodd-file
        /// or false if not set.
        /// If device is not correctly set up false is given as default.
        /// </summary>
        public bool isSupportingBlockParameterization()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).isSupportingBlockParameterization();
        }

        public bool isSupportingDataStorage()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).isSupportingDataStorage();
        }
        public bool isSubindexAccessSupported(int parameterIndex)
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).isSubindexAccessSupported(parameterIndex);
        }
        /// <summary>
        /// returns the prodId in its native format e.g. for Ai6 II281 and for Ba9 Q38965EEE
        /// </summary>
        /// <returns></returns>
        public string GetProductIdNative()
        {
            return getIoddDeviceInterface(m_sVendorId, m_sDeviceId).GetProductIdNative(m_sProductId, m_sProductNameKey);
        }

        /// <summary>
        /// returns true, if the device is an IO-Link device supporting the blob protocol
        /// (firmware update with IODD file)
        /// </summary>
        /// <returns></returns>
        public bool IsSupportingBlob()
        {
            // Only the blob characteristic 0x0030 is checked. A description without profile
            // characteristics gives false.
            ushort[] profileCharacteristics = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).GetProfileCharacteristics();
            if (profileCharacteristics != null)
            {
                return profileCharacteristics.Any(x => x == PROFILE_CHARACTERISTIC_BLOB);
            }
            return false;
        }

        /// <summary>
        /// returns all objectIDs
        /// </summary>
        /// <returns></returns>
        public List<ComboboxStringEntryDto> GetBlobObjectIDs()
        {
            // Collects the enum entries of the "V_BLOB_ID" variable across all its parameters.
            // Entries already contained are skipped, and the value of each new entry is replaced
            // in place by its translation. The result is empty when the variable does not exist.
            var deviceInterface = getIoddDeviceInterface(m_sVendorId, m_sDeviceId);
            VariableInterface variable = deviceInterface.getVariablePerId("V_BLOB_ID");
            if (variable != null)
            {
                var result = new List<ComboboxStringEntryDto>();
                foreach (var dpDto in variable.getDeviceParameter())
                {
                    foreach(var comboEntry in variable.getEnums(dpDto.ParamSubIndex))
                    {
                        if(!result.Contains(comboEntry))
                        {
                            comboEntry.Value = deviceInterface.getLocalizedText(m_cLocale.Name, comboEntry.Value);
                            result.Add(comboEntry);
                        }
                    }
                }
                return result;
            }
            return new List<ComboboxStringEntryDto>();
        }

        public string GetVendorUrl()
        {
            // The vendor URL is stored as a text key and is translated like any other single
            // segment.
            var urlKey = getIoddDeviceInterface(m_sVendorId, m_sDeviceId).GetVendorUrlTextKey();
            return localizeSingle(urlKey);
        }

        public static void resetIoddFileHash(FileInfo fileInfo)
        {
            // Reads the vendor and device from the file and drops all their cached parsers, so the
            // next GetInstance reads the file again. The files manager is refreshed as well.
            var info = IoddCacheProvider.getInstance().getIoddDevice(fileInfo);
            DeleteInstance(info.getVendorId(), info.getDeviceId());
            sm_cFiles = IoddFilesManager.GetInstance();
        }

        /// <summary>
        /// removes all variables, whose access types are READONLY or WRITEONLY
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<DeviceParameterDto> extractOnlyReadableAndWriteableVariables(List<DeviceParameterDto> list)
        {
            // Builds a new list and leaves the input unchanged. Only entries that are neither
            // read-only nor write-only are copied.
            var filtered = new List<DeviceParameterDto>();
            foreach (var item in list)
            {
                if (item.isReadOnly() || item.isWriteOnly())
                {
                    continue;
                }
                filtered.Add(item);
            }
            return filtered;
        }

        private bool isBooleanNumber(string value)
        {
            return "0".Equals(value) || "1".Equals(value);
        }

        private bool isBooleanText(string value)
        {
            return "true".Equals(value) || "false".Equals(value);
        }

        /// <summary>
        /// Returns true if the Parameter is a device status parameter.
        /// </summary>
        public static bool isEventParameter(DeviceParameterDto p)
        {
            // Index 37 marks the event parameter. getBean stores its selected combobox key as a
            // hex octet string.
            return p.ParamIndex == 37;
        }

        public static bool isZennetraDevice(string vendorId)
        {
            return VENDOR_ID_ZENNETRA.Equals(vendorId);
        }

        public static bool isJalrimexDevice(string vendorId)
        {
            return VENDOR_ID_JALRIMEX.Equals(vendorId);
        }

	    public static bool isTurckDevice(string vendorId)
        {
            return VENDOR_ID_TURCK.Equals(vendorId);
        }

        public static string getApplicationSpecificTagValue(List<DeviceParameterDto> parameterList)
        {
            try
            {

                // First throws when no parameter has the index, and the catch turns that into
                // null. A null list also ends in null.
                var foundParameter = parameterList.First(a => a.ParamIndex == PARAMETER_INDEX_APPLICATION_SPECIFIC_IDENTIFIER);
                if (foundParameter != null)
                {
                    return TrimApplicationSpecificNameParameterValue(foundParameter.Value);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static string getApplicationSpecificTagValue(List<DeviceParameterEditEntryDto> parameterList)
        {
            try
            {

                // Same lookup as the overload above, but on the edit entries' parameters,
                // returning the edit value rather than the stored value.
                var foundParameter = parameterList.First(a => a.DeviceParameter.ParamIndex == PARAMETER_INDEX_APPLICATION_SPECIFIC_IDENTIFIER);
                if (foundParameter != null)
                {
                    return TrimApplicationSpecificNameParameterValue(foundParameter.Value);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Round the value to the given countDecimals
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <param name="countDecimals">The count of decimals to round to. If unset uses DEFAULT_COUNT_DIGITS</param>
        /// <returns>The rounded value</returns>
        public static double RoundNumber(Double value, int? countDecimals)
        {
            if (countDecimals != null)
            {
                // Rounds midpoints away from zero. Example: 2.5 with 0 decimals gives 3, where the
                // default mode would give 2.
                return Math.Round(value, countDecimals.Value, MidpointRounding.AwayFromZero);
            }
            else
            {
                return Math.Round(value, DEFAULT_COUNT_DIGITS, MidpointRounding.AwayFromZero);
            }
        }

        private static string FormatNumber(Double value, int? countDecimals)
        {
            // Formats with the installed UI culture of the machine.
            return FormatNumber(value, countDecimals, CultureInfo.InstalledUICulture);
        }

        public static string FormatNumber(Double value, int? countDecimals, String culture_in)
        {
            CultureInfo culture;
            // A null or empty culture name falls back to the installed UI culture. Any other name
            // is resolved through ServiceIoddParameters.
            if (culture_in is null || culture_in.Equals(""))
            {
                culture = CultureInfo.InstalledUICulture;
            }
            else
            {
                culture = ServiceIoddParameters.generateCultureInfo(culture_in);
            }
            return FormatNumber(value, countDecimals, culture);
        }

        public static string FormatNumber(Double value, int? countDecimals, CultureInfo culture_in)
        {
            var valueString = value.ToString(culture_in);
            // Values whose default text uses exponent notation are shown in scientific form with
            // five decimals. Example: 1E-07 becomes "1.00000E-07", with the culture's decimal
            // separator.
            if (valueString.ToLower(CultureInfo.InvariantCulture).Contains("e"))
            {
                return string.Format(culture_in, "{0:0.00000E+00}", value);
            }

            if (countDecimals != null)
            {
                // Builds a custom format with the requested number of zeros after the point.
                // Example: 3 gives "{0:0.000}", so 2.5 is shown as "2.500".
                var formatString = "{0:0.";
                for (int counter = 0; counter < countDecimals; counter++)
                {
                    formatString += 0.ToString();
                }
                formatString += "}";
                return string.Format(culture_in, formatString, value);
            }
            else
            {
                // Trailing zeros are trimmed only when a decimal separator is present, so "100"
                // stays "100". A separator left at the end is removed as well.
                if (valueString.Contains(".") || valueString.Contains(","))
                {
                    valueString = valueString.TrimEnd(new char[] { '0' });
                    if (valueString.EndsWith("."))
                    {
                        valueString = valueString.TrimEnd(new char[] { '.' });
                    }
                    else if (valueString.EndsWith(","))
                    {
                        valueString = valueString.TrimEnd(new char[] { ',' });
                    }
                }
            }

            return valueString;
        }

        public static string TrimApplicationSpecificNameParameterValue(string applicationSpecificTagValue)
        {
            if (applicationSpecificTagValue == null)
            {
                return null;
            }

            var result = applicationSpecificTagValue.Trim();
            // A tag that is empty after trimming, or made up only of asterisks such as "***",
            // counts as unset and gives null. Otherwise the trimmed text is returned.
            if (result.Equals("") || result.All(c => "*".Contains(c)))
            {
                return null;
            }
            return result;
        }

        public static bool IsDeviceAccessLockDataStorageSubParameter(DeviceParameterDto parameter)
        {
            // True only for subindex 2 of the access-lock parameter. A parameter without a
            // subindex gives false.
            if (PARAMETER_INDEX_DEVICEACCESSLOCKS == parameter.ParamIndex)
            {
                if (parameter.ParamSubIndex != null)
                {
                    return parameter.ParamSubIndex.Value == 2;
                }
            }
            return false;
        }

        public static bool IsDeviceAccessLockDataStorageSubParameterLocked(string value)
        {
            // Counts "true" in any letter case, or "1", as locked. Null and empty values are not
            // locked.
            return !string.IsNullOrEmpty(value) && ("true".Equals(value.ToLowerInvariant()) || "1".Equals(value));
        }

        public static bool IsProcessDataIn(string dataId)
        {
            // Accepts the process-data-in id of either schema generation.
            return STANDARD_PARAMETER_PROCESSIN_IODD1_1.Equals(dataId) || STANDARD_PARAMETER_PROCESSIN_IODD1_01.Equals(dataId);
        }

        public static bool IsProcessDataOut(string dataId)
        {
            return STANDARD_PARAMETER_PROCESSOUT_IODD1_1.Equals(dataId) || STANDARD_PARAMETER_PROCESSOUT_IODD1_01.Equals(dataId);
        }

        public static bool IsProcessDataOut(int parameterIndex)
        {
            // Classifies by index. The overload above classifies by data id.
            return PARAMETER_INDEX_PROCESS_DATA_OUT == parameterIndex;
        }

        #endregion

    }
}
