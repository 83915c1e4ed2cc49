/*
 * Wraps one deserialized IODD 1.0.1 device description together with the matching standard
 * definitions and unit table, and answers lookups on its variables, menus, process data, events,
 * device variants and localized texts. The constructor loads texts eagerly into per-language
 * tables: the primary language first, then German and English. Any other language is loaded on its
 * first request. Every later text lookup falls back from the requested language to the primary
 * language and finally to the text id itself. initData must run before variable, datatype, event
 * and process-data queries, because it fills those tables and then picks the active output process
 * data from factory default values; menus are built lazily per language and cached.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1;
using DatatypeT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.DatatypeT;
using ExternalTextDocumentT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1.ExternalTextDocumentT;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    /// <summary>
    /// Device DTO for the 1.0.1 schema. Its state fills in two stages: the constructor builds the
    /// text tables, and initData fills the variable, datatype, event and process data tables
    /// exactly once. Queries that read the second group see empty tables, or a null mProcessDataT,
    /// until initData has run.
    /// </summary>
    [global::System.Serializable]
    class IoddDeviceDto_1_0_1 : AbstractIoddDeviceDto, IoddDeviceInterface
    {

        /// <summary>
        /// Root of the deserialized device description. Almost every method walks down from here
        /// without null checks on ProfileBody, DeviceFunction or DeviceIdentity, so it must be set;
        /// the parameterless constructor leaves it null.
        /// </summary>
        public IODevice mIoDevice { get; set; }

        /// <summary>
        /// Output process data entry chosen by initProcessDataOut: the first ProcessData whose
        /// condition holds for factory defaults and that has a ProcessDataOut. It stays null when
        /// no entry qualifies, which makes IsSupportingProcessDataOut return false and the output
        /// bit length null.
        /// </summary>
        public ProcessDataT mProcessDataT { get; private set; }

        /// <summary>
        /// Standard variables by id, taken from the standard definitions. A standard variable is
        /// exposed as a device variable only when the device also lists a StdVariableRef with the
        /// same id.
        /// </summary>
        private Dictionary<string, IODDStandardVariableT> mStandardVariableDict = new Dictionary<string, IODDStandardVariableT>();

        public const String FILENAME_STANDARD_IODD_1_0 = "IODD-StandardDefinitions1.0.1";
        public const String FILENAME_STANDARD_UNIT_1_0 = "IODD-StandardUnitDefinitions1.0.1.xml";

        private string mDirectoryName;
        private string mFileName;
        private IODDStandardDefinitionsT mStandardDefinition;
        /// <summary>
        /// The single StdDirectParameterRef of the device's variable collection, or null. It is not
        /// stored in any dictionary and is matched by its id wherever it is used.
        /// </summary>
        private AbstractVariableT mStdDirectParameterRef = null;
        /// <summary>
        /// Maps a unit code to its unit entry; read by getUnitText.
        /// </summary>
        private IDictionary<String, UnitCollectionTUnit> mUnitCollectionMap;

        /// <summary>
        /// Device-specific variables by id; for duplicate ids the first occurrence is kept.
        /// </summary>
        private Dictionary<string, VariableT> mVariablen = new Dictionary<string, VariableT>();
        /// <summary>
        /// Standard variable references of the device by id; for duplicate ids the first occurrence
        /// is kept.
        /// </summary>
        private Dictionary<string, StdVariableRefT> mRefVariablen = new Dictionary<string, StdVariableRefT>();

        /// <summary>
        /// All process data entries by id; used to find the largest ProcessDataIn bit length.
        /// </summary>
        private Dictionary<string, ProcessDataT> mProcessData = new Dictionary<string, ProcessDataT>();

        /// <summary>
        /// Datatype wrappers by id, filled by loadDataType and read by getDatatypePerId.
        /// </summary>
        private Dictionary<string, DatatypeDto_1_0_1> mDatatypeDictionary = new Dictionary<string, DatatypeDto_1_0_1>();

        /// <summary>
        /// Per-language cache of built menu trees. Only loadMenu adds to it, so it holds exactly
        /// the languages requested so far through getMenuPerRole.
        /// </summary>
        private MenuDataHelper mMenu = new MenuDataHelper();
        private MenuDataTransformer_1_0_1 mMenuDataTransformer;

        /// <summary>
        /// Text tables keyed by lower-cased language key, each mapping a text id to its text.
        /// Within a table the first value added for an id is kept, so the order of the loading
        /// steps decides which source wins.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> mLanguageKey = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Lower-cased keys of the languages loadLanguage has finished. A key is added only after
        /// the whole load, and it is added even when the language file was missing or could not be
        /// read.
        /// </summary>
        private HashSet<string> mLoadedLanguages = new HashSet<string>();

        /**
         * Constructor.
         * 
         * @param pIoDevice
         * @param pStandardDefinition
         */
        public IoddDeviceDto_1_0_1()
        {

        }

        /// <summary>
        /// Order matters here. loadPrimaryLanguage sets mPrimaryLanguage and fills its table first,
        /// because loadLanguage copies primary texts into a language that has no file of its own,
        /// and getLocalizedText falls back to the primary table. The menu transformer receives this
        /// instance so it can call back into these lookups.
        /// </summary>
        public IoddDeviceDto_1_0_1(IODevice pIoDevice, IODDStandardDefinitionsT pStandardDefinition, string pDirectoryName, string pFileName, IDictionary<String, UnitCollectionTUnit> pUnitCollectionMap)
        {
            this.mIoDevice = pIoDevice;
            this.mDirectoryName = pDirectoryName;
            this.mFileName = pFileName;
            this.mStandardDefinition = pStandardDefinition;
            this.mUnitCollectionMap = pUnitCollectionMap;
            this.mMenuDataTransformer = new MenuDataTransformer_1_0_1(this);
            
            this.loadPrimaryLanguage();
            this.loadLanguage("de");
            this.loadLanguage("en");

        }

        /// <summary>
        /// initializeLock guards the one-time run of initData. menuLock guards the lazy menu build
        /// in getMenuPerRole.
        /// </summary>
        private object initializeLock = new Object();
        private object menuLock = new Object();
        private bool dataInitialized = false;

        /// <summary>
        /// Idempotent. The first caller fills the tables under initializeLock and sets
        /// dataInitialized only after every step has succeeded, so a concurrent caller waits on the
        /// lock and then returns without doing any work.
        /// </summary>
        public void initData()
        {
            lock (initializeLock)
            {
                if (dataInitialized)
                {
                    return;
                }


                // loadEvents can run first because it needs only the text tables built by the
                // constructor. initProcessDataOut must run last: it builds factory-default
                // variables from the dictionaries filled by loadVariablen, then scans the process
                // data collection.
                this.loadEvents();
                this.loadDataType();
                this.loadVariablen();
                this.loadProcessData();

                // Initialize local story.
                this.initProcessDataOut();

                this.dataInitialized = true;
            }

        }

        /// <summary>
        /// Events in document order. Their names and descriptions are translated into the primary
        /// language at load time, and getEvents re-translates them in place.
        /// </summary>
        private List<IoddEventDto> mEventList = new List<IoddEventDto>();

        /// <summary>
        /// Fills the three variable sources from the device description and the standard
        /// definitions; for duplicate ids the first occurrence is kept. The standard dictionary
        /// takes every standard variable, not only the referenced ones, so readers check
        /// mRefVariablen before exposing one.
        /// </summary>
        private void loadVariablen()
        {

            VariableT[] lVariablen = this.mIoDevice.ProfileBody.DeviceFunction.VariableCollection.Variable;
            if (lVariablen != null)
            {
                foreach (VariableT lVariable in lVariablen)
                {
                    if (!this.mVariablen.ContainsKey(lVariable.id))
                    {
                        this.mVariablen.Add(lVariable.id, lVariable);
                    }
                }
            }

            IODDStandardVariableT[] lStandardVariable = this.mStandardDefinition.VariableCollection.Variable;
            if (lStandardVariable != null)
            {
                foreach (IODDStandardVariableT lVariable in lStandardVariable)
                {
                    if (!this.mStandardVariableDict.ContainsKey(lVariable.id))
                    {
                        this.mStandardVariableDict.Add(lVariable.id, lVariable);
                    }
                }
            }

            StdVariableRefT[] lRefVariablen = this.mIoDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef;
            if (lRefVariablen != null)
            {
                foreach (StdVariableRefT lVariable in lRefVariablen)
                {
                    if (!this.mRefVariablen.ContainsKey(lVariable.id))
                    {
                        this.mRefVariablen.Add(lVariable.id, lVariable);
                    }

                }
            }

            // A single reference, not an array, stored as found; it may be null.
            this.mStdDirectParameterRef = this.mIoDevice.ProfileBody.DeviceFunction.VariableCollection.StdDirectParameterRef;
        }

        /// <summary>
        /// Returns a new wrapper only when pIdent equals the id of the direct parameter reference;
        /// otherwise it returns null.
        /// </summary>
        public VariableInterface getStdDirectParameterRef(string pIdent)
        {
            if (this.mStdDirectParameterRef != null && this.mStdDirectParameterRef.id.Equals(pIdent))
            {
                return new VariableDto_1_0_1(this, this.mStdDirectParameterRef);
            }

            return null;
        }

        /// <summary>
        /// Lookup order is device variable, then standard reference, then direct parameter
        /// reference. Because of the else-if chain, an id found in mRefVariablen without a matching
        /// standard variable returns null without checking the direct parameter reference. Each hit
        /// builds a new VariableDto_1_0_1.
        /// </summary>
        public VariableInterface getVariablePerId(string pIdent)
        {
            if (this.mVariablen.ContainsKey(pIdent))
            {
                VariableT lVariableT = this.mVariablen[pIdent];

                return new VariableDto_1_0_1(this, lVariableT);
            }
            else if (this.mRefVariablen.ContainsKey(pIdent))
            {
                StdVariableRefT lRefVariableT = this.mRefVariablen[pIdent];
                // A reference is usable only when the standard definitions hold a variable with
                // the same id. The wrapper combines that standard variable with the device's
                // reference entry.
                if (mStandardVariableDict.ContainsKey(lRefVariableT.id))
                {
                    IODDStandardVariableT lStandardVariable = this.mStandardVariableDict[lRefVariableT.id];
                    VariableDto_1_0_1 lVariableDto_1_0 = new VariableDto_1_0_1(this, lStandardVariable, lRefVariableT);

                    if ("V_ProcessDataOut".Equals(pIdent) && this.mProcessDataT != null)
                    {
                        if (this.mProcessDataT.ProcessDataOut != null)
                        {
                            object lItem = this.mProcessDataT.ProcessDataOut.Item;
                        }
                    }

                    return lVariableDto_1_0;
                }

            }
            else if (this.mStdDirectParameterRef != null && this.mStdDirectParameterRef.id.Equals(pIdent))
            {
                return new VariableDto_1_0_1(this, this.mStdDirectParameterRef);
            }

            return null;
        }

        /// <summary>
        /// Indexes every ProcessData by id; for duplicate ids the first occurrence is kept.
        /// ProcessDataCollection is dereferenced directly, so the device description must contain
        /// it.
        /// </summary>
        private void loadProcessData()
        {
            ProcessDataT[] lProcessData = this.mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessData != null)
            {
                foreach (ProcessDataT lProcess in lProcessData)
                {
                    if (!mProcessData.ContainsKey(lProcess.id))
                    {
                        this.mProcessData.Add(lProcess.id, lProcess);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each datatype. Add is used without a duplicate check, so datatype ids must be
        /// unique and this method may run only once per instance, which initData's flag ensures.
        /// </summary>
        private void loadDataType()
        {
            if (mIoDevice.ProfileBody.DeviceFunction.DatatypeCollection != null)
            {
                DatatypeT[] lDatatypeTs = mIoDevice.ProfileBody.DeviceFunction.DatatypeCollection.Datatype;
                if (lDatatypeTs != null)
                {
                    foreach (DatatypeT lDatatype in lDatatypeTs)
                    {
                        DatatypeDto_1_0_1 lDatatypeDto = new DatatypeDto_1_0_1(lDatatype);

                        this.mDatatypeDictionary.Add(lDatatype.id, lDatatypeDto);
                    }
                }
            }

        }

        /// <summary>
        /// Builds one IoddEventDto per event. When an event has no Description, its name text id is
        /// reused, so both translated fields show the name. Every event must have a Name.
        /// </summary>
        private void loadEvents()
        {
            if (mIoDevice.ProfileBody.DeviceFunction.EventCollection != null)
            {
                EventT[] lEventCollection = mIoDevice.ProfileBody.DeviceFunction.EventCollection.Event;
                if (lEventCollection != null)
                {
                    foreach (EventT lEvent in lEventCollection)
                    {
                        int lCode = lEvent.code;
                        string lType = lEvent.type.ToString();
                        string lNameTextId = lEvent.Name.textId;
                        // Translated into the primary language at load time; getEvents later
                        // overwrites this text for the locale it is asked for.
                        string lNameTranslated = this.getLocalizedTextWithPrimaryLanguage(lNameTextId);

                        string lDescriptionTextId = null;
                        if (lEvent.Description != null)
                        {
                            lDescriptionTextId = lEvent.Description.textId;
                        } else
                        {
                            lDescriptionTextId = lNameTextId;
                        }

                        string lDescriptionTranslated = this.getLocalizedTextWithPrimaryLanguage(lDescriptionTextId);

                        IoddEventDto lEventDto = new IoddEventDto(lCode, lType, lNameTextId, lNameTranslated, lDescriptionTextId, lDescriptionTranslated);

                        this.mEventList.Add(lEventDto);
                    }
                }
            }

        }

        /// <summary>
        /// Builds the full menu tree for one language through the transformer, passing it the
        /// variable and reference dictionaries and the standard definitions, and stores the result
        /// in mMenu under languageKey. The caller checks ContainsMenu first, under menuLock.
        /// </summary>
        private void loadMenu(string languageKey)
        {
            MenuT[] lMenuArray = this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu;

            MenuDataHelper lMenuHelper = this.mMenu;

            lMenuHelper.AddMenu(languageKey,
                this.mMenuDataTransformer.getMenuItem(lMenuArray,
                                this.mVariablen,
                                this.mRefVariablen,
                                this.mStandardDefinition,
                                languageKey)
            );

        }

        /// <summary>
        /// Returns pButtonValue only if a menu with id pMenuId contains a UIVariableRefT for
        /// pVariableId whose buttonValue equals it; otherwise returns null, including when
        /// pButtonValue is null. All menus sharing the id are searched, and a menu with an empty
        /// Items array is skipped. Example: menu "M_1" references V_Mode with buttonValue "1";
        /// ("M_1","V_Mode","1") returns "1" and ("M_1","V_Mode","2") returns null.
        /// </summary>
        public string getButtonValue(string pMenuId, string pVariableId, string pButtonValue)
        {

            foreach (MenuT lMenuT in this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu)
            {
                if (lMenuT.id.Equals(pMenuId))
                {
                    if (lMenuT.Items.Length <= 0)
                    {
                        continue;
                    }

                    foreach (Object item in lMenuT.Items)
                    {
                        if (item is UIVariableRefT)
                        {
                            UIVariableRefT lUiVariablenRef = (UIVariableRefT)item;
                            if (lUiVariablenRef.variableId.Equals(pVariableId))
                            {
                                if (pButtonValue != null && pButtonValue.Equals(lUiVariablenRef.buttonValue))
                                {
                                    return lUiVariablenRef.buttonValue;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public string getLocalizedTextWithPrimaryLanguage(string pTextId)
        {
            return this.getLocalizedText(mPrimaryLanguage, pTextId);
        }

        /// <summary>
        /// Resolves a text id in three steps: the requested language's table, then the primary
        /// language's table, then the id itself. Example: "TI_Name" missing from "fr" but present
        /// in the primary table returns the primary text, and missing from both returns "TI_Name".
        /// A null textId returns null before any language is loaded.
        /// </summary>
        public string getLocalizedText(string langkey, string textId) {

            if (textId == null)
            {
                return null;
            }

            // Loads the language on demand. loadLanguage always creates a table for the key, so
            // the requested table normally exists afterwards, even for a language the device does
            // not describe.
            this.loadLanguage(langkey);

            // Check the language and load the language file.
            if (!mLanguageKey.ContainsKey(langkey.ToLower(CultureInfo.InvariantCulture)))
            {
                if (!mLanguageKey.ContainsKey(mPrimaryLanguage))
                {
                    return textId;
                }
                // Switches to the primary key so that the table read just below exists.
                langkey = mPrimaryLanguage;
            }

            Dictionary<string, string> lTextDictionary = mLanguageKey[langkey.ToLower(CultureInfo.InvariantCulture)];

            if (!lTextDictionary.ContainsKey(textId))
            {
                lTextDictionary = mLanguageKey[mPrimaryLanguage.ToLower(CultureInfo.InvariantCulture)];

                if (!lTextDictionary.ContainsKey(textId))
                {
                    return textId;
                }
            }


            return lTextDictionary[textId];
        }

        /// <summary>
        /// Builds the primary-language table and the tables for the device's other languages. The
        /// standard definitions' primary texts are added first with a plain Add, so their ids must
        /// be unique and the table must still be empty. Device primary texts are then added only
        /// for ids not yet present, so a standard text wins when both primary languages share a
        /// key.
        /// </summary>
        private void loadPrimaryLanguage()
        {
            mPrimaryLanguage = mStandardDefinition.ExternalTextCollection.PrimaryLanguage.lang;

            IoddStandardObjects_1_0_1.TextDefinitionT[] lTextDefinitions = mStandardDefinition.ExternalTextCollection.PrimaryLanguage.Text;

            Dictionary<string, string> lTextDictionary = getLanguageDict(mPrimaryLanguage);

            foreach (IoddStandardObjects_1_0_1.TextDefinitionT lTextDefinition in lTextDefinitions)
            {
                lTextDictionary.Add(lTextDefinition.id, lTextDefinition.value);
            }

            // mPrimaryLanguage is replaced with the device's own primary language, which becomes
            // the fallback for every later lookup. If it differs from the standard definitions'
            // primary language, its texts go into a separate table.
            mPrimaryLanguage = this.mIoDevice.ExternalTextCollection.PrimaryLanguage.lang;

            IoddObjects_1_0_1.TextDefinitionT[] lDeviceTextDefinitions = this.mIoDevice.ExternalTextCollection.PrimaryLanguage.Text;
            lTextDictionary = getLanguageDict(mPrimaryLanguage);

            foreach (IoddObjects_1_0_1.TextDefinitionT lTextDefinition in lDeviceTextDefinitions)
            {
                if (!lTextDictionary.ContainsKey(lTextDefinition.id))
                {
                    lTextDictionary.Add(lTextDefinition.id, lTextDefinition.value);
                }
            }

            // Each additional device language gets its own table, and the first value per id wins.
            // These texts are added before loadLanguage ever runs for that language, so device
            // translations take precedence over standard translations and language files.
            IoddObjects_1_0_1.LanguageT[] lLanguageTs = mIoDevice.ExternalTextCollection.Language;
            if (lLanguageTs != null)
            {
                foreach (IoddObjects_1_0_1.LanguageT lLanguage in lLanguageTs)
                {
                    IoddObjects_1_0_1.TextDefinitionT[] lTextDefs = lLanguage.Text;

                    lTextDictionary = getLanguageDict(lLanguage.lang);
                    foreach (IoddObjects_1_0_1.TextDefinitionT lTextDefinition in lTextDefs)
                    {
                        if (!lTextDictionary.ContainsKey(lTextDefinition.id))
                        {
                            lTextDictionary.Add(lTextDefinition.id, lTextDefinition.value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the table for a language and creates an empty one on first use. The key is
        /// lower-cased with the invariant culture, so "DE" and "de" share one table. Creation
        /// happens under a lock on mLanguageKey, so two threads cannot add the same key.
        /// </summary>
        private Dictionary<string, string> getLanguageDict(string langkey)
        {
            Dictionary<string, string> lTextDictionary = null;

            string ll = langkey.ToLower(CultureInfo.InvariantCulture);

            lock (mLanguageKey)
            {
                if (mLanguageKey.ContainsKey(ll))
                {
                    lTextDictionary = mLanguageKey[ll];
                }
                else
                {
                    lTextDictionary = new Dictionary<string, string>();
                    mLanguageKey.Add(ll, lTextDictionary);
                }
            }

            return lTextDictionary;
        }

        /// <summary>
        /// Fills one language's table only once. It first adds the standard texts for that
        /// language, or the standard primary texts if the language is not listed. It then adds the
        /// texts from the device's external language file. Both steps add only ids that are
        /// missing. The lock on mLoadedLanguages serializes loads. The loaded mark uses the
        /// lower-cased key, while the standard language match compares lang exactly as given.
        /// </summary>
        private void loadLanguage(string langkey)
        {
            lock (mLoadedLanguages)
            {

            // If the language is already loaded, no extra load is
            // necessary.
            //
            if (mLoadedLanguages.Contains(langkey.ToLower(CultureInfo.InvariantCulture)))
            {
                return;
            }

            // Read the external definition.
            IoddCacheProvider.getInstance().LoadStandardDefinitionTranslation_1_0_1(langkey);

            Dictionary<string, string> lTextDictionary = getLanguageDict(langkey);

            IoddStandardObjects_1_0_1.LanguageT lLanguage = mStandardDefinition.ExternalTextCollection.Language.FirstOrDefault(item => item.lang == langkey);

            // When the standard definitions have no entry for this language, their primary texts
            // fill the gaps instead, so standard text ids still resolve to primary-language text.
            if (lLanguage == null)
            {
                lLanguage = mStandardDefinition.ExternalTextCollection.PrimaryLanguage;
            }

            if (lLanguage != null)
            {
                foreach (IoddStandardObjects_1_0_1.TextDefinitionT lTextDefinition in lLanguage.Text)
                {
                    if (!lTextDictionary.ContainsKey(lTextDefinition.id))
                    {
                        lTextDictionary.Add(lTextDefinition.id, lTextDefinition.value);
                    }
                }
            }


            // Runs even when standard texts were found, and adds whatever the device's language
            // file holds for ids not yet present.
            this.LoadLanguageFile(langkey, lTextDictionary);

            // The language is marked after the file step, even when the file was missing or failed
            // to parse, so it is not read again.
            mLoadedLanguages.Add(langkey.ToLower(CultureInfo.InvariantCulture));
            }
        }

        /**
         * Load the external text file.
         * 
         * @param lLanguage
         * @param lTextDictionary
         */
        private void LoadLanguageFile(string langkey, Dictionary<string, string> textDictionary)
        {

            // Reads the device's per-language text file from the IODD file's directory. The file
            // name is the IODD file name with its last four characters dropped, plus "-", langkey
            // and ".xml": for "Dev.xml" and "de" that is "Dev-de.xml" in mDirectoryName. Without a
            // file name nothing happens.
            XmlSerializer lExternalTextDocumentSerializer = new XmlSerializer(typeof(ExternalTextDocumentT));
            if (!String.IsNullOrEmpty(mFileName)) {
                // Get the language name based on the IODD file name.
                String lLanguageFileName = this.mFileName.Substring(0, this.mFileName.Length - 4) + "-" + langkey + ".xml";

                FileInfo lIoddFileInfo = new FileInfo(Path.Combine(this.mDirectoryName, lLanguageFileName));

                // With no file for this language, primary-language texts are copied in for any
                // missing ids, so the table still answers every primary text id.
                if (!lIoddFileInfo.Exists)
                {
                    if (mLanguageKey.ContainsKey(mPrimaryLanguage))
                    {
                        foreach (var pair in mLanguageKey[mPrimaryLanguage])
                        {
                            if (!textDictionary.ContainsKey(pair.Key))
                            {
                                textDictionary.Add(pair.Key, pair.Value);
                            }
                        }
                    }
                    return;
                }

                ExternalTextDocumentT lExternalText = null;
                // Any read or deserialization error ends the method silently, leaving the table
                // with the texts it already had.
                try
                {
                    using (MemoryStream lIoddFileStream = Zalrovia.Linerecorder.IoddParserLibrary.IoddServices.IoddFileStreamProvider.GetIoddFileStream(lIoddFileInfo))
                    {
                        lExternalText = (ExternalTextDocumentT)lExternalTextDocumentSerializer.Deserialize(lIoddFileStream);
                    }

                }
                catch
                {
                    return;
                }


                // File texts only fill ids that the device description or the standard definitions
                // have not already set.
                IoddObjects_1_0_1.TextDefinitionT[] lTextDefinitions = lExternalText.Language.Text;
                foreach (IoddObjects_1_0_1.TextDefinitionT lTextDefinition in lTextDefinitions)
                {
                    if (!textDictionary.ContainsKey(lTextDefinition.id))
                    {
                        textDictionary.Add(lTextDefinition.id, lTextDefinition.value);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the role's menu set, using the specialist set for any other role, and builds the
        /// language's menu tree once under menuLock. It returns each of the up to four root menus
        /// the set defines, keyed by kind. Each root is marked RootMenu and given a fixed
        /// RootMenuId, which is also stamped on its direct MenuReferences but not on deeper levels.
        /// </summary>
        public Dictionary<IoddMenu, DeviceParameterMenuDto> getMenuPerRole(string pLangkey, IoddMenuRole pIoddMenuRole)
        {
            Dictionary<IoddMenu, DeviceParameterMenuDto> lReturn = new Dictionary<IoddMenu, DeviceParameterMenuDto>();

            MenuSetT lMenu = null;
            switch (pIoddMenuRole)
            {
                case IoddMenuRole.MaintenanceRoleMenuSet:
                    {
                        lMenu = this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet;
                        break;
                    }
                case IoddMenuRole.ObserverRoleMenuSet:
                    {
                        lMenu = this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet;
                        break;
                    }

                case IoddMenuRole.SpecialistRoleMenuSet:
                    {
                        lMenu = this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
                        break;
                    }

                default:
                    {
                        // Take specialist as default menu.
                        lMenu = this.mIoDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
                        break;
                    }
            }

            // Enable threadsafety.
            lock (menuLock)
            {
                // The ContainsMenu check and loadMenu share the lock, so two callers asking for
                // the same language do not both build the tree.
                if (!this.mMenu.ContainsMenu(pLangkey))
                {
                    this.loadMenu(pLangkey);
                }
            }

            // Check identification menu.
            if (lMenu.IdentificationMenu != null)
            {
                // The menu returned by GetMenu is used without a null check, so the menu id named
                // in the set must exist in the built tree.
                DeviceParameterMenuDto lMenuDto = this.mMenu.GetMenu(pLangkey, lMenu.IdentificationMenu.menuId);
                lMenuDto.RootMenu = true;
                lMenuDto.RootMenuId = "IdentificationMenu";

                foreach (DeviceParameterMenuDto iE in lMenuDto.MenuReferences)
                {
                    iE.RootMenuId = lMenuDto.RootMenuId;
                }

                lReturn.Add(IoddMenu.IdentificationMenu, lMenuDto);
            }

            if (lMenu.ParameterMenu != null)
            {
                DeviceParameterMenuDto lMenuDto = this.mMenu.GetMenu(pLangkey, lMenu.ParameterMenu.menuId);
                lMenuDto.RootMenu = true;
                lMenuDto.RootMenuId = "ParameterMenu";

                foreach (DeviceParameterMenuDto iE in lMenuDto.MenuReferences)
                {
                    iE.RootMenuId = lMenuDto.RootMenuId;
                }

                lReturn.Add(IoddMenu.ParameterMenu, lMenuDto);
            }

            if (lMenu.ObservationMenu != null)
            {
                DeviceParameterMenuDto lMenuDto = this.mMenu.GetMenu(pLangkey, lMenu.ObservationMenu.menuId);
                lMenuDto.RootMenu = true;
                lMenuDto.RootMenuId = "ObservationMenu";

                foreach (DeviceParameterMenuDto iE in lMenuDto.MenuReferences)
                {
                    iE.RootMenuId = lMenuDto.RootMenuId;
                }
                lReturn.Add(IoddMenu.ObservationMenu, lMenuDto);
            }

            if (lMenu.DiagnosisMenu != null)
            {
                DeviceParameterMenuDto lMenuDto = this.mMenu.GetMenu(pLangkey, lMenu.DiagnosisMenu.menuId);

                lMenuDto.RootMenu = true;
                lMenuDto.RootMenuId = "DiagnosisMenu";

                foreach (DeviceParameterMenuDto iE in lMenuDto.MenuReferences)
                {
                    iE.RootMenuId = lMenuDto.RootMenuId;
                }

                lReturn.Add(IoddMenu.DiagnosisMenu, lMenuDto);
            }

            return lReturn;

        }

        /// <summary>
        /// Returns the internal dictionary itself, not a copy, so changes made by the caller affect
        /// every later lookup.
        /// </summary>
        public Dictionary<string, VariableT> getVariablen()
        {
            return this.mVariablen;
        }

        /// <summary>
        /// Returns the live reference dictionary; as with getVariablen, caller changes are visible
        /// to all lookups.
        /// </summary>
        public Dictionary<string, StdVariableRefT> getRefVariablen()
        {
            return this.mRefVariablen;
        }

        public string getDirectory()
        {
            return this.mDirectoryName;
        }

        public string getFileName()
        {
            return this.mFileName;
        }

        public IODDStandardDefinitionsT getStandardDefinition()
        {
            return this.mStandardDefinition;
        }

        /// <summary>
        /// True only for ids listed as StdVariableRef. The direct parameter reference and device
        /// variables give false.
        /// </summary>
        public bool isStandardVariable(string dataId)
        {

            if (this.mRefVariablen.ContainsKey(dataId))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Returns null for unknown ids, and for every id before initData has filled the table.
        /// </summary>
        public DatatypeDto_1_0_1 getDatatypePerId(string pDatatypeId)
        {
            if (mDatatypeDictionary.ContainsKey(pDatatypeId))
            {
                return mDatatypeDictionary[pDatatypeId];
            }

            return null;

        }

        /// <summary>
        /// Finds only device-specific variables; a DataId that belongs to a standard reference
        /// gives null.
        /// </summary>
        public VariableDto_1_0_1 getVariable(DeviceParameterDto pDeviceParameter)
        {
            if (mVariablen.ContainsKey(pDeviceParameter.DataId))
            {
                VariableT lVariableT = mVariablen[pDeviceParameter.DataId];
                return new VariableDto_1_0_1(this, lVariableT);
            }

            return null;
        }

        /// <summary>
        /// Both overloads end in getVariableList(false).
        /// </summary>
        public List<VariableInterface> getVariables()
        {
            return this.getVariables(true);
        }

        public List<VariableInterface> getVariables(bool withProcessDataOut)
        {


            return this.getVariableList(false);
        }

        private void getVariablesRegardingOutProcessData(List<VariableInterface> pVariableList)
        {

            foreach(VariableInterface lVariable in pVariableList)
            {

            }
        }

        /// <summary>
        /// Builds a fresh variable list and sets each parameter's Value to its DefaultValue where
        /// one is defined. Parameters without a default keep the Value the wrapper gave them.
        /// initProcessDataOut uses this list to evaluate process data conditions.
        /// </summary>
        public List<VariableInterface> getFactoryDefault(bool pProcessDataIncluded)
        {

            List<VariableInterface> lVariableList = this.getVariableList(pProcessDataIncluded);
            foreach (VariableInterface iE in lVariableList)
            {
                foreach (DeviceParameterDto lDeviceParameter in iE.getDeviceParameter())
                {
                    if (lDeviceParameter.DefaultValue != null)
                    {
                        lDeviceParameter.Value = lDeviceParameter.DefaultValue;
                    }
                }
            }

            this.getVariablesRegardingOutProcessData(lVariableList);

            return lVariableList;
        }

        /// <summary>
        /// Collects wrappers in three groups, in this order: device variables that pass
        /// isValidVariable for pProcessDataIncluded; standard references that pass it and have a
        /// matching standard variable; and the direct parameter reference, if present, which is
        /// added without the isValidVariable check. Within each group the order follows dictionary
        /// enumeration.
        /// </summary>
        private List<VariableInterface> getVariableList(bool pProcessDataIncluded)
        {

            List<VariableInterface> lVariableList = new List<VariableInterface>();

            foreach (String lIdent in this.mVariablen.Keys)
            {



                if (this.isValidVariable(lIdent, pProcessDataIncluded))
                {

                    VariableT lVariableT = this.mVariablen[lIdent];
                    VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, lVariableT);



                    lVariableList.Add(lVariableDto);
                }
            }

            foreach (String lIdent in mRefVariablen.Keys)
            {



                if (this.isValidVariable(lIdent, pProcessDataIncluded))
                {

                    StdVariableRefT lVariableT = mRefVariablen[lIdent];


                    if (this.mStandardVariableDict.ContainsKey(lVariableT.id))
                    {

                        IODDStandardVariableT lStandardVariable = this.mStandardVariableDict[lVariableT.id];

                        VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, lStandardVariable, lVariableT);



                        lVariableList.Add(lVariableDto);
                    }
                }
            }

            if (this.mStdDirectParameterRef != null)
            {
                VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, this.mStdDirectParameterRef);


                foreach (DeviceParameterDto lDeviceParameter in lVariableDto.getDeviceParameter())
                {

                }


                lVariableList.Add(lVariableDto);
            }

            return lVariableList;
        }

        /// <summary>
        /// Lists the text ids of the primary language.
        /// </summary>
        public List<string> getLanguageKeysByPrimaryLanguage()
        {

            return this.getLanguageKeys(this.mPrimaryLanguage);
        }

        /// <summary>
        /// Lists the text ids held for a language, using a lower-cased lookup. Unlike
        /// getLocalizedText it does not load the language, so a language not yet loaded gives an
        /// empty list.
        /// </summary>
        public List<string> getLanguageKeys(string pLanguageKey)
        {
            List<string> mLanguageKeysReturn = new List<string>();

            if (this.mLanguageKey.ContainsKey(pLanguageKey.ToLower(CultureInfo.InvariantCulture)))
            {
                foreach (string iE in this.mLanguageKey[pLanguageKey.ToLower(CultureInfo.InvariantCulture)].Keys)
                {
                    mLanguageKeysReturn.Add(iE);
                }
            }

            return mLanguageKeysReturn;
        }

        /**
         * Search by device id the description.
         */
        public string getDescriptionLocalized(string pLanugageKey, string pProductId)
        {
            // Makes two passes over the device variants. The first compares pProductId with each
            // ProductName text id and translates that variant's ProductText, or its ProductName if
            // there is none. The second compares pProductId with productId, and only a variant
            // that has a ProductText gives a result. Example: "TN_P1" matching a ProductName id
            // returns its product text, while "P1" matching only a productId on a variant without
            // ProductText returns null.
            DeviceVariantT[] lDeviceVariantTs = this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {

                if (lDeviceVariantT.ProductName.textId.Equals(pProductId))
                {
                    if (lDeviceVariantT.ProductText != null)
                    {
                        return this.getLocalizedText(pLanugageKey, lDeviceVariantT.ProductText.textId);
                    }
                    else
                    {
                        return this.getLocalizedText(pLanugageKey, lDeviceVariantT.ProductName.textId);
                    }
                }
            }

            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {

                if (lDeviceVariantT.productId.Equals(pProductId))
                {
                    if (lDeviceVariantT.ProductText != null)
                    {
                        return this.getLocalizedText(pLanugageKey, lDeviceVariantT.ProductText.textId);
                    }
                }
            }

            return null;
        }

        public string getVendorName()
        {
            return mIoDevice.ProfileBody.DeviceIdentity.vendorName;
        }

        /// <summary>
        /// Returns null when the device has no DeviceFamily.
        /// </summary>
        public string getDeviceFamilyLocalizedWithPrimaryLanguage()
        {
            return this.getDeviceFamilyLocalized(mPrimaryLanguage);
        }

        public string getDeviceFamilyLocalized(string pLanguageKey)
        {
            if ((mIoDevice.ProfileBody.DeviceIdentity.DeviceFamily) != null)
            {
                return this.getLocalizedText(pLanguageKey, mIoDevice.ProfileBody.DeviceIdentity.DeviceFamily.textId);
            }
            return null;
        }

        /// <summary>
        /// A null or empty pProductId returns the first variant's translated name. Otherwise a
        /// variant is matched by productId, and failing that by comparing pProductId with each
        /// variant's name in the primary language, so a displayed name also works as a key. No
        /// match, or no variants, gives null.
        /// </summary>
        public string getProductNameLocalized(string pLanguageKey, string pProductId)
        {
            DeviceVariantT[] lDeviceVariantTs = this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {

                if (String.IsNullOrEmpty(pProductId))
                {
                    return this.getLocalizedText(pLanguageKey, lDeviceVariantT.ProductName.textId);
                }

                if (lDeviceVariantT.productId.Equals(pProductId))
                {
                    return this.getLocalizedText(pLanguageKey, lDeviceVariantT.ProductName.textId);
                }
            }

            if (!String.IsNullOrEmpty(pProductId))
            {
                foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
                {
                    if (pProductId.Equals(this.getLocalizedTextWithPrimaryLanguage(lDeviceVariantT.ProductName.textId)))
                    {
                        return this.getLocalizedText(pLanguageKey, lDeviceVariantT.ProductName.textId);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An empty pProductId gives the first variant's symbol. Otherwise the first pass matches
        /// the ProductName text id and the second matches productId. The result is null if nothing
        /// matches.
        /// </summary>
        public string getPictureName(string pProductId)
        {
            DeviceVariantT[] lDeviceVariantTs = this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {

                if (string.IsNullOrEmpty(pProductId))
                {
                    return lDeviceVariantT.deviceSymbol;
                }

                if (lDeviceVariantT.ProductName.textId.Equals(pProductId))
                {
                    return lDeviceVariantT.deviceSymbol;
                }
            }

            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {
                if (lDeviceVariantT.productId.Equals(pProductId))
                {
                    return lDeviceVariantT.deviceSymbol;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the ProductName text ids in variant order; these are the keys that the first
        /// pass of getDescriptionLocalized and getPictureName accepts.
        /// </summary>
        public List<string> getProductNameKeys()
        {
            List<string> lProductKeys = new List<string>();

            DeviceVariantT[] lDeviceVariantTs = this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT lDeviceVariantT in lDeviceVariantTs)
            {
                lProductKeys.Add(lDeviceVariantT.ProductName.textId);
            }

            return lProductKeys;
        }

        /// <summary>
        /// Returns pProductId unchanged; pProductNameKey is not read.
        /// </summary>
        public string GetProductIdNative(string pProductId, string pProductNameKey)
        {
            return pProductId;
        }

        public bool isSupportingBlockParameterization()
        {
            return false;
        }

        /// <summary>
        /// Flattens the parameters of every variable returned by getVariables into one list.
        /// </summary>
        public List<DeviceParameterDto> GetParametersByDevice()
        {
            List<DeviceParameterDto> lReturnList = new List<DeviceParameterDto>();

            foreach (VariableInterface iE in getVariables())
            {
                lReturnList.AddRange(iE.getDeviceParameter());
            }

            return lReturnList;
        }

        /// <summary>
        /// Translates every stored event into pLocale and returns the internal list itself, so the
        /// same DTOs carry the texts of the most recently requested locale for every caller. The
        /// list is empty until initData has run.
        /// </summary>
        public List<IoddEventDto> getEvents(string pLocale)
        {
            
            foreach (IoddEventDto lEvent in mEventList)
            {
                lEvent.NameTranslated = this.getLocalizedText(pLocale, lEvent.NameTextId);
                lEvent.DescriptionTranslated = this.getLocalizedText(pLocale, lEvent.DescriptionTextId);
            }

            return mEventList;
        }


        /**
       * {@inheritDoc}
       */
        public bool isSupportingDataStorage()
        {

            return false;
        }

        /// <summary>
        /// Uses the first device variable whose index matches. Standard references are not
        /// considered, and no match gives false.
        /// </summary>
        public bool isSubindexAccessSupported(int parameterIndex)
        {

            foreach (string lIdent in mVariablen.Keys)
            {
                VariableT lVariable = mVariablen[lIdent];
                if (lVariable.index == parameterIndex)
                {
                    VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, lVariable);
                    return lVariableDto.isSubindexAccessSupported();
                }
               
            }

            return false;
        }

        /// <summary>
        /// Handles three cases. The output process data index returns the bit length of the entry
        /// picked by initProcessDataOut. The input index returns the largest ProcessDataIn bit
        /// length over all entries, so entries of 16 and 32 bits give 32. Any other index is looked
        /// up first among device variables, then among the standard variables the device
        /// references. Null when nothing matches.
        /// </summary>
        public int? getRecordBitlengthForParameterIndex(int parameterIndex)
        {
            if (parameterIndex == IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT)
            {
                if (this.mProcessDataT != null)
                {
                    if (this.mProcessDataT.ProcessDataOut != null)
                    {
                        return this.mProcessDataT.ProcessDataOut.bitLength;
                    }
                }

                return null;
            }

            if(parameterIndex == IoddParser.PARAMETER_INDEX_PROCESS_DATA_IN)
            {
                try
                {
                    // With no ProcessDataIn at all the result is null, either directly or through
                    // the catch.
                    return this.mProcessData.Values.Where(x => x.ProcessDataIn != null).Max(x => x.ProcessDataIn.bitLength);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                foreach (string lIdent in mVariablen.Keys)
                {
                    VariableT lVariable = mVariablen[lIdent];
                    if (lVariable.index == parameterIndex)
                    {
                        VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, lVariable);
                        return lVariableDto.getVariableBitLength();
                    }

                }

                foreach (string lIdent in mStandardVariableDict.Keys)
                {
                    IODDStandardVariableT lVariable = mStandardVariableDict[lIdent];
                    // A standard variable counts only if the device references its id, so a
                    // standard index the device does not use gives null.
                    if (lVariable.index == parameterIndex && mRefVariablen.ContainsKey(lVariable.id))
                    {
                        VariableDto_1_0_1 lVariableDto = new VariableDto_1_0_1(this, lVariable, mRefVariablen[lVariable.id]);
                        return lVariableDto.getVariableBitLength();
                    }

                }
            }

            return null;
        }

        /**
                 * {@inheritDoc}
                 */
        public DateTime? getReleaseDateAsDate()
        {
            return mIoDevice.DocumentInfo.releaseDate;
        }

        /**
         * {@inheritDoc}
         */
        public System.Version getFileVersion()
        {
            // The letter V in either case becomes a space before parsing, so "V1.0.1" is passed on
            // as " 1.0.1". A string that Version.Parse rejects raises an exception.
            return System.Version.Parse(mIoDevice.DocumentInfo.version.Replace('V', ' ').Replace('v', ' '));
        }

        /**
          * {@inheritDoc}
          */
        public string getVendorId()
        {
            // The numeric id is returned as its ToString text.
            return mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
        }

        /**
        * {@inheritDoc}
        */
        public string getDeviceId()
        {
            return mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();
        }

        /**
        * {@inheritDoc}
        */
        public List<string> getAdditionalDeviceIds()
        {

            // Returns an empty list for this schema.
            return new List<string>();
        }

        /**
        * {@inheritDoc}
        */
        public List<string> getProductIds()
        {

            List<string> lDeviceIds = new List<string>();
            foreach (DeviceVariantT lDeviceVariantT in mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant)
            {
                lDeviceIds.Add(lDeviceVariantT.productId);
            }

            return lDeviceIds;
        }

        /**
        * {@inheritDoc}
        */
        public List<IoddDeviceShortInfoDto> getDevicesShortInfoWithProductName(string pLocale)
        {
            return this.getDevicesShortInfo(pLocale, true);
        }

        /**
        * {@inheritDoc}
        */
        public List<IoddDeviceShortInfoDto> getDevicesShortInfo()
        {
            return this.getDevicesShortInfo(null, false);
        }

        /**
        * Build the short info list.
        * 
        * @param pLocale
        * @return
        */
        private List<IoddDeviceShortInfoDto> getDevicesShortInfo(string pLocale, bool withProductName)
        {

            // Creates one entry per device variant, holding the vendor id, device id, product id
            // and symbol. The product name is translated only when withProductName is set, so the
            // null locale passed by the parameterless overload is never used. With no variants, a
            // single entry with null product id and symbol is returned, so the list is never
            // empty.
            string lVendorId = this.mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
            string lDeviceId = this.mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();

            List<IoddDeviceShortInfoDto> lReturn = new List<IoddDeviceShortInfoDto>();
            foreach (DeviceVariantT lDeviceVariantT in this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant)
            {
                IoddDeviceShortInfoDto lShortInfo = new IoddDeviceShortInfoDto(lVendorId,
                                lDeviceId,
                                lDeviceVariantT.productId,
                                lDeviceVariantT.deviceSymbol);

                if (withProductName)
                {
                    lShortInfo.ProductName = this.getLocalizedText(pLocale, lDeviceVariantT.ProductName.textId);
                }

                lReturn.Add(lShortInfo);
            }

            if (lReturn.Count == 0)
            {
                lReturn.Add(new IoddDeviceShortInfoDto(lVendorId,
                                lDeviceId,
                                null, null));
            }

            return lReturn;
        }

        /**
         * {@inheritDoc}
         */
        public List<string> getDeviceIcons()
        {
            // Returns one icon name per variant, in order, with null values kept as they are.
            List<string> lReturn = new List<string>();
            foreach (DeviceVariantT lDeviceVariantT in this.mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant)
            {
                lReturn.Add(lDeviceVariantT.deviceIcon);
            }

            return lReturn;
        }

        public System.Version getIoddVersion()
        {

            // Returns a fixed version constant, whatever version string the document itself
            // carries.
            return IoddParser.IODD_VERSION_1_0;
        }

        /// <summary>
        /// Returns a fixed placeholder key whatever the arguments; the three methods below do the
        /// same.
        /// </summary>
        public string getErrorTypeMessage(string errorCodeType, string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            // This is not supported yet.
            return "{ERROR_TYPES_UNSUPPORTED_IODD}";
        }

        public string getStandardErrorTypeName(string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            // This is not supported yet.
            return "{ERROR_TYPES_UNSUPPORTED_IODD}";
        }

        public string getErrorTypeDescription(string errorCode, string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            // This is not supported yet.
            return "{ERROR_TYPES_UNSUPPORTED_IODD}";
        }

        public string getStandardErrorTypeDescription(string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            // This is not supported yet.
            return "{ERROR_TYPES_UNSUPPORTED_IODD}";
        }

        /// <summary>
        /// A null or unknown code gives an empty string, so callers can append the result without
        /// checks. A known code gives the unit abbreviation.
        /// </summary>
        public string getUnitText(string unitcode)
        {

            if (unitcode == null)
            {
                return "";
            }

            if (mUnitCollectionMap.ContainsKey(unitcode))
            {
                UnitCollectionTUnit lUnit = mUnitCollectionMap[unitcode];

                return lUnit.abbr;
            }

            return "";
        }

        /// <summary>
        /// Collects process items from every ProcessData whose Condition, if it has one, holds for
        /// the given parameters; entries without a condition always contribute. The condition value
        /// is passed as a string, and the subindex only when subindexSpecified is set.
        /// </summary>
        public List<DeviceProcessItemDto> getProcessingItems(string pLocale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType pTransmissionType)
        {

            List<DeviceProcessItemDto> lReturn = new List<DeviceProcessItemDto>();
            ProcessDataT[] lProcessDataElements = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessDataElements != null)
            {
                foreach (ProcessDataT lProcessData in lProcessDataElements)
                {
                    if (lProcessData.Condition != null)
                    {
                        int? lSubIndex = null;
                        if (lProcessData.Condition.subindexSpecified)
                        {
                            lSubIndex = Convert.ToInt32(lProcessData.Condition.subindex);
                        }

                        if (!this.IsConditionMet(parameters, lProcessData.Condition.variableId, lSubIndex, lProcessData.Condition.value.ToString()))
                        {
                            continue;
                        }

                    }

                    ProcessDto_1_0_1 lProcessDto = new ProcessDto_1_0_1(this, lProcessData);

                    lReturn.AddRange(lProcessDto.getDeviceProcessItem(pTransmissionType, pLocale));
                }
            }

            return lReturn;
        }

        /// <summary>
        /// Chooses the active output process data. The values from getFactoryDefault(false) act as
        /// the current parameter values. The first ProcessData that has no condition or whose
        /// condition holds, and that has a ProcessDataOut, is stored in mProcessDataT. If no entry
        /// qualifies, mProcessDataT stays null.
        /// </summary>
        private void initProcessDataOut()
        {

            List<VariableInterface> lDefaultList = this.getFactoryDefault(false);
            List<DeviceParameterDto> lPreselectedList = new List<DeviceParameterDto>();
            foreach (VariableInterface lVariable in lDefaultList)
            {
                lPreselectedList.AddRange(lVariable.getDeviceParameter());
            }

            ProcessDataT[] lProcessDataElements = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessDataElements != null)
            {
                foreach (ProcessDataT lProcessData in lProcessDataElements)
                {
                    if (lProcessData.Condition != null)
                    {
                        int? lSubIndex = null;
                        if (lProcessData.Condition.subindexSpecified)
                        {
                            lSubIndex = Convert.ToInt32(lProcessData.Condition.subindex);
                        }

                        if (!this.IsConditionMet(lPreselectedList, lProcessData.Condition.variableId, lSubIndex, lProcessData.Condition.value.ToString()))
                        {
                            continue;
                        }

                    }

                    // Entries with only input data are skipped even when their condition holds.
                    if (lProcessData.ProcessDataOut == null)
                    {
                        continue;
                    }

                    this.mProcessDataT = lProcessData;

                    return;
                }
            }

            return;
        }

        /// <summary>
        /// Returns null for every id and subindex.
        /// </summary>
        public DeviceParameterConversationRuleDto getProcessDataRef(string pDataId, int pSubIndex)
        {
            return null;
        }

        /**
         * {@inheritDoc}
         */
        public List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataInCollection()
        {

            // Adds one condition per ProcessData that has both a ProcessDataIn and a Condition, in
            // document order. The subindex is passed as text, or as null when it is not specified.
            // Duplicate conditions are kept.
            List<DeviceParameterMenuConditionDto> lConditionList = new List<DeviceParameterMenuConditionDto>();

            ProcessDataT[] lProcessDataElements = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessDataElements != null)
            {
                foreach (ProcessDataT lProcessData in lProcessDataElements)
                {
                    if (lProcessData.ProcessDataIn == null)
                    {
                        continue;
                    }

                    if (lProcessData.Condition == null)
                    {
                        continue;
                    }

                    string lSubIndex = null;

                    if (lProcessData.Condition.subindexSpecified)
                    {
                        lSubIndex = lProcessData.Condition.subindex.ToString();
                    }

                    lConditionList.Add(new DeviceParameterMenuConditionDto(lProcessData.Condition.variableId,
                                    lProcessData.Condition.value.ToString(),
                                    lSubIndex, null));

                }
            }

            return lConditionList;
        }

        /**
         * {@inheritDoc}
         */
        public List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataOutCollection()
        {

            // Works like the input version, but for entries that have a ProcessDataOut.
            List<DeviceParameterMenuConditionDto> lConditionList = new List<DeviceParameterMenuConditionDto>();

            ProcessDataT[] lProcessDataElements = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessDataElements != null)
            {
                foreach (ProcessDataT lProcessData in lProcessDataElements)
                {
                    if (lProcessData.ProcessDataOut == null)
                    {
                        continue;
                    }

                    if (lProcessData.Condition == null)
                    {
                        continue;
                    }

                    string lSubIndex = null;

                    if (lProcessData.Condition.subindexSpecified)
                    {
                        lSubIndex = lProcessData.Condition.subindex.ToString();
                    }

                    lConditionList.Add(new DeviceParameterMenuConditionDto(lProcessData.Condition.variableId,
                                    lProcessData.Condition.value.ToString(),
                                    lSubIndex, null));

                }
            }

            return lConditionList;
        }

        /// <summary>
        /// True only when initProcessDataOut picked an entry whose ProcessDataOut has a non-null
        /// Item.
        /// </summary>
        public bool IsSupportingProcessDataOut()
        {

            if (mProcessDataT != null)
            {
                if (mProcessDataT.ProcessDataOut != null)
                {
                    if (mProcessDataT.ProcessDataOut.Item != null)
                    {
                        return true;
                    }

                    return false;
                }

                return false;

            }

            return false;
        }


        /// <summary>
        /// Checks the ids of all ProcessDataOut entries, not only the picked one, against mMenu.
        /// Only menus already built through getMenuPerRole are searched.
        /// </summary>
        public bool IsProcessDataOutReferencedInMenu()
        {
            List<string> lVariableList = new List<string>();
            ProcessDataT[] lProcessDataElements = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (lProcessDataElements != null)
            {
                foreach (ProcessDataT lProcessData in lProcessDataElements)
                {

                    if (lProcessData.ProcessDataOut == null)
                    {
                        continue;
                    }

                    lVariableList.Add(lProcessData.ProcessDataOut.id);
                }
            }

            foreach (string lVariableId in lVariableList)
            {
                if (this.mMenu.IsVariableIdReferencedInMenu(lVariableId, null))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the id of the picked ProcessDataOut, or null whenever IsSupportingProcessDataOut
        /// is false.
        /// </summary>
        public string GetProcessDataOutVariableId()
        {
            if (this.IsSupportingProcessDataOut())
            {
                return this.mProcessDataT.ProcessDataOut.id;
            }

            return null;
        }

        public ushort[] GetProfileCharacteristics()
        {
            // NOT SUPPORTED YET
            return null;
        }
        /// <summary>
        /// Variable ids registered through AddConditionVariable. Duplicates are kept, and
        /// getConditionVariables returns the live list.
        /// </summary>
        private List<string> conditionVariables = new List<string>();

        public void AddConditionVariable(string s)
        {
            conditionVariables.Add(s);
        }

        public List<string> getConditionVariables()
        {
            return conditionVariables;
        }

        public string GetVendorUrlTextKey()
        {
            // VendorUrl must be present; the text id is returned untranslated.
            return mIoDevice.ProfileBody.DeviceIdentity.VendorUrl.textId;
        }

        /// <summary>
        /// Loads the locale if needed and returns a copy of its table, so callers can change the
        /// result without affecting lookups. The locale must not be null.
        /// </summary>
        public Dictionary<string, string> GetLocalizedTexts(string locale)
        {

            this.loadLanguage(locale);
            return this.mLanguageKey[locale.ToLower(CultureInfo.InvariantCulture)].ToDictionary(entry => entry.Key, entry => entry.Value);

        }
    }
}
