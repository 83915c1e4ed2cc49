/*
 * Wraps one deserialized IO-Link device description (IODevice) together with its standard
 * definitions and unit map, and answers queries about variables, datatypes, process data, menus,
 * events, error types, identity and localized texts. The constructor loads the primary-language
 * texts; initData then fills the lookup dictionaries once. Text lookups load further languages
 * lazily under a lock on mLanguageKey, and menus are built lazily per language under menuLock.
 * initData must run before any variable, datatype or process-data query, because those methods
 * read only the dictionaries and mProcessDataT that it fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1;
using ExternalTextDocumentT = Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1.ExternalTextDocumentT;



namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
	[Serializable()]
	class IoddDeviceDto_1_1 : AbstractIoddDeviceDto, IoddDeviceInterface
	{
		public const string FILENAME_STANDARD_IODD_1_1 = "IODD-StandardDefinitions1.1";
		public const string FILENAME_STANDARD_UNIT_1_1 = "IODD-StandardUnitDefinitions1.1";

	    /// <summary>
	    /// Directory of the device file; LoadLanguageFile combines it with a name derived from
	    /// mFileName to find per-language text files.
	    /// </summary>
	    private String mDirectoryName;
		private String mFileName;
		/// <summary>
		/// Shared standard definitions, which supply standard variables, datatypes, events, error
		/// types and fallback texts; loadPrimaryLanguage, loadVariablen, loadDataType and the error
		/// lookups dereference it without a null check.
		/// </summary>
		private IODDStandardDefinitionsT mStandardDefinition;

		/// <summary>
		/// Standard variables keyed by id. Variables become visible only through an entry in
		/// mRefVariablen with the same id.
		/// </summary>
		private Dictionary<String, IODDStandardVariableT> mStandardVariableDict = new Dictionary<String, IODDStandardVariableT>();
		/// <summary>
		/// Device variables keyed by id. When the same id appears more than once, loadVariablen
		/// keeps the first one.
		/// </summary>
		private Dictionary<String, VariableCollectionTVariable> mVariablen = new Dictionary<String, VariableCollectionTVariable>();
		/// <summary>
		/// StdVariableRef entries keyed by id. The same id is the key into mStandardVariableDict,
		/// so a reference with no matching standard variable is never returned.
		/// </summary>
		private Dictionary<String, StdVariableRefT> mRefVariablen = new Dictionary<String, StdVariableRefT>();
		/// <summary>
		/// Optional DirectParameterOverlay variable, which stays null when the device declares
		/// none.
		/// </summary>
		private AbstractVariableT mDirectParameterOverlay;

		/// <summary>
		/// Guarded by initializeLock. It is set only after every load step in initData has
		/// finished.
		/// </summary>
		private bool dataInitialized = false;
		private Dictionary<String, ProcessDataT> mProcessData = new Dictionary<String, ProcessDataT>();
		/// <summary>
		/// Datatypes keyed by id: the device's own entries first, then the standard ones. Add
		/// throws on a repeated id.
		/// </summary>
		private Dictionary<String, DatatypeDto_1_1> mDatatypeDictionary = new Dictionary<String, DatatypeDto_1_1>();

		/// <summary>
		/// Menu trees per language key, filled by loadMenu on first request from getMenuPerRole.
		/// </summary>
		private MenuDataHelper mMenu = new MenuDataHelper();
		/// <summary>
		/// Texts per lower-cased language key, mapping text id to text. This dictionary is also the
		/// lock object for every language load.
		/// </summary>
		private Dictionary<String, Dictionary<string, string>> mLanguageKey = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Lower-cased language keys for which loadLanguage has finished. Languages filled only by
		/// loadPrimaryLanguage are not in this set.
		/// </summary>
		private HashSet<string> mLoadedLanguages = new HashSet<string>();
		/// <summary>
		/// Unit code to unit entry, read by getUnitText.
		/// </summary>
		private IDictionary<String, UnitCollectionTUnit> mUnitCollectionMap;

		private object initializeLock = new object();
		private object menuLock = new object();

		/// <summary>
		/// Events built once by loadEvents. getEvents rewrites their translated texts in place.
		/// </summary>
		private List<IoddEventDto> mEventList = new List<IoddEventDto>();
		/// <summary>
		/// Filled by AddConditionVariable in call order, with duplicates kept.
		/// </summary>
		private List<string> conditionVariables = new List<string>();

		/// <summary>
		/// Created with this instance, so the transformer can call back into it while it builds
		/// menus.
		/// </summary>
		private MenuDataTransformer_1_1 mMenuDataTransformer;
        public IODevice mIoDevice { get; set; }

		/// <summary>
		/// The process data entry chosen by initProcessDataOut: the first entry that has output
		/// data and whose condition holds under factory defaults. It stays null when no entry
		/// qualifies.
		/// </summary>
		public ProcessDataT mProcessDataT { get; private set; }

		/// <summary>
		/// Leaves mIoDevice, mStandardDefinition and the unit map unset; only fields with
		/// initializers get values.
		/// </summary>
		public IoddDeviceDto_1_1()
		{
		}

		/// <summary>
		/// Stores the inputs and loads primary-language texts at once, so pIoDevice and
		/// pStandardDefinition must both carry ExternalTextCollection data at this point.
		/// </summary>
		public IoddDeviceDto_1_1(IODevice pIoDevice, IODDStandardDefinitionsT pStandardDefinition, String pDirectoryName, String pFileName, IDictionary<string, UnitCollectionTUnit> pUnitCollectionMap)
		{
			mIoDevice = pIoDevice;
			mDirectoryName = pDirectoryName;
			mFileName = pFileName;
			mStandardDefinition = pStandardDefinition;
			mUnitCollectionMap = pUnitCollectionMap;
			mMenuDataTransformer = new MenuDataTransformer_1_1(this);

            loadPrimaryLanguage();
		}

		public void initData()
		{
			lock (initializeLock)
			{
				// Makes repeated calls no-ops once the first call has finished.
				if(dataInitialized)
				{
					return;
				}

				// loadEvents translates texts through the primary language already set by the
				// constructor. initProcessDataOut must come last, because getFactoryDefault reads
				// the variable dictionaries that loadVariablen fills.
				loadEvents();
				loadDataType();
				loadVariablen();
				loadProcessData();
				initProcessDataOut();
				dataInitialized = true;
			}
		}

		/// <summary>
		/// Fills three tables from three sources: device variables, standard variables and the
		/// device's references to standard variables. Each table skips null arrays and keeps the
		/// first entry for a repeated id. The VariableCollection objects themselves are
		/// dereferenced without a check.
		/// </summary>
		private void loadVariablen()
		{
			VariableCollectionTVariable[] varsFromIodd = mIoDevice.ProfileBody.DeviceFunction.VariableCollection.Variable;
			if (varsFromIodd != null)
			{
				foreach (VariableCollectionTVariable variable in varsFromIodd)
				{
					if (!mVariablen.ContainsKey(variable.id))
					{
						mVariablen.Add(variable.id, variable);
					}
				}
			}

			IODDStandardVariableT[] stdVarsFromIodd1_0 = mStandardDefinition.VariableCollection.Variable;
			if (stdVarsFromIodd1_0 != null)
			{
				foreach (IODDStandardVariableT variable in stdVarsFromIodd1_0)
				{
					if (!mStandardVariableDict.ContainsKey(variable.id))
					{
						mStandardVariableDict.Add(variable.id, variable);
					}
				}
			}

			StdVariableRefT[] stdVarsFromIodd = mIoDevice.ProfileBody.DeviceFunction.VariableCollection.StdVariableRef;
			if (stdVarsFromIodd != null)
			{
				foreach (StdVariableRefT stdVariable in stdVarsFromIodd)
				{
					if (!mRefVariablen.ContainsKey(stdVariable.id))
					{
						mRefVariablen.Add(stdVariable.id, stdVariable);
					}
				}
			}

			// Replaced on every call; null when the device has no overlay.
			mDirectParameterOverlay = mIoDevice.ProfileBody.DeviceFunction.VariableCollection.DirectParameterOverlay;
		}

		/// <summary>
		/// Returns a new wrapper on each call, and only when pIdent equals the overlay's id;
		/// otherwise returns null.
		/// </summary>
		public VariableInterface getDirectParameterOverlay(String pIdent)
		{
			if (mDirectParameterOverlay != null && mDirectParameterOverlay.id.Equals(pIdent))
			{
				return new VariableDto_1_1(this, mDirectParameterOverlay);
			}

			return null;
		}

		/// <summary>
		/// Lookup order is device variables, then standard references, then the overlay. A device
		/// variable and a reference with the same id resolve to the device variable. A reference
		/// whose standard variable is missing yields null without checking the overlay, because the
		/// branches are exclusive.
		/// </summary>
		public VariableInterface getVariablePerId(String pIdent)
		{
			if (mVariablen.ContainsKey(pIdent))
			{
				return new VariableDto_1_1(this, mVariablen[pIdent]);
			}
			else if (mRefVariablen.ContainsKey(pIdent))
			{
				StdVariableRefT stdVariableRefT = mRefVariablen[pIdent];
				// The reference's own id is the key into the standard table; the wrapper gets both
				// the standard definition and the reference.
				if (mStandardVariableDict.ContainsKey(stdVariableRefT.id))
				{
					return new VariableDto_1_1(this, mStandardVariableDict[stdVariableRefT.id], stdVariableRefT);
				}
			}
			else if (mDirectParameterOverlay != null && mDirectParameterOverlay.id.Equals(pIdent))
			{
				return new VariableDto_1_1(this, mDirectParameterOverlay);
			}

			return null;
		}

		/// <summary>
		/// Indexes process data entries by id, keeping the first entry for a repeated id.
		/// mProcessData is read by the process-data-in case of getRecordBitlengthForParameterIndex.
		/// </summary>
		private void loadProcessData()
		{
			ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
			if (processDataT != null)
			{
				foreach (ProcessDataT processData in processDataT)
				{
					if (!mProcessData.ContainsKey(processData.id))
					{
						mProcessData.Add(processData.id, processData);
					}
				}
			}
		}

		/// <summary>
		/// The device's DatatypeCollection is optional, but the standard DatatypeCollection and its
		/// array are used unchecked. A device datatype with the same id as a standard one makes the
		/// second Add throw ArgumentException.
		/// </summary>
		private void loadDataType()
		{
			if (mIoDevice.ProfileBody.DeviceFunction.DatatypeCollection != null)
			{
				IoddObjects_1_1.DatatypeT[] datatypeIODD = mIoDevice.ProfileBody.DeviceFunction.DatatypeCollection.Datatype;
				if (datatypeIODD != null)
				{
					foreach (IoddObjects_1_1.DatatypeT datatype in datatypeIODD)
					{
						DatatypeDto_1_1 datatypeDto = new DatatypeDto_1_1(datatype);
						mDatatypeDictionary.Add(datatype.id, datatypeDto);
					}
				}
			}

			IoddStandardObjects_1_1.DatatypeT[] datatypeStandardDef = mStandardDefinition.DatatypeCollection.Datatype;
			foreach (IoddStandardObjects_1_1.DatatypeT datatype in datatypeStandardDef)
			{
				DatatypeDto_1_1 datatypeDto = new DatatypeDto_1_1(datatype);
				mDatatypeDictionary.Add(datatype.id, datatypeDto);
			}
		}

		/// <summary>
		/// Device events come first, then standard events, each translated into the primary
		/// language at load time. getEvents later retranslates them for a requested locale.
		/// </summary>
		private void loadEvents()
		{
			if (mIoDevice.ProfileBody.DeviceFunction.EventCollection != null)
			{
				IoddObjects_1_1.EventDescT[] eventsIODD = mIoDevice.ProfileBody.DeviceFunction.EventCollection.Event;
				if (eventsIODD != null)
				{
					foreach (IoddObjects_1_1.EventDescT eventFromIODD in eventsIODD)
					{
						int code = eventFromIODD.code;
						string type = eventFromIODD.type.ToString();
						string nameTextId = eventFromIODD.Name.textId;
						string nameTranslated = getLocalizedTextWithPrimaryLanguage(nameTextId);
						string descrTextId;
						// A device event without a description reuses its name text id, so its
						// description text equals its name text.
						if (eventFromIODD.Description != null)
						{
							descrTextId = eventFromIODD.Description.textId;
						}
						else
						{
							descrTextId = nameTextId;
                        }
						string descrTranslated = getLocalizedTextWithPrimaryLanguage(descrTextId);
						IoddEventDto eventDto = new IoddEventDto(code, type, nameTextId, nameTranslated, descrTextId, descrTranslated);
						mEventList.Add(eventDto);
					}
				}
			}
			
			if (mStandardDefinition.EventCollection != null)
			{
				IoddStandardObjects_1_1.EventDescT[] eventsStandardDef = mStandardDefinition.EventCollection.Event;
				if (eventsStandardDef != null)
				{
					foreach (IoddStandardObjects_1_1.EventDescT eventFromStandarDef in eventsStandardDef)
					{
						int code = eventFromStandarDef.code;
						string type = eventFromStandarDef.type.ToString();
						string nameTextId = eventFromStandarDef.Name.textId;
						string nameTranslated = getLocalizedTextWithPrimaryLanguage(nameTextId);
						// A standard event without a description keeps empty strings for both its
						// text id and its text.
						string descrTextId = "";
						string descrTranslated = "";
						if (eventFromStandarDef.Description != null)
						{
							descrTextId = eventFromStandarDef.Description.textId;
							descrTranslated = getLocalizedTextWithPrimaryLanguage(descrTextId);
						}
						IoddEventDto eventDto = new IoddEventDto(code, type, nameTextId, nameTranslated, descrTextId, descrTranslated);
						mEventList.Add(eventDto);
					}
				}
			}
		}

		/// <summary>
		/// Builds the whole menu tree for one language from the device menus and the variable
		/// tables, and stores it under that key. The caller holds menuLock.
		/// </summary>
		private void loadMenu(String languageKey)
		{
			MenuT[] menu = mIoDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu;
			mMenu.AddMenu(languageKey, mMenuDataTransformer.getMenuItem(menu, mVariablen, mRefVariablen, mStandardDefinition, languageKey));
		}

		/// <summary>
		/// Scans every menu with the given id for a UIVariableRef to pVariableId whose Button value
		/// equals pButtonValue. It returns that value, which equals the input, or null when there
		/// is no such button or pButtonValue is null.
		/// </summary>
		public String getButtonValue(String pMenuId, String pVariableId, String pButtonValue)
		{
			foreach (MenuT menu in mIoDevice.ProfileBody.DeviceFunction.UserInterface.MenuCollection.Menu)
			{
				if (menu.id.Equals(pMenuId) && menu.Items.Length > 0)
				{
					foreach (Object item in menu.Items)
					{
						if (item is UIVariableRefT)
						{
							UIVariableRefT variableRefT = (UIVariableRefT)item;
							if (variableRefT.Button != null && variableRefT.variableId.Equals(pVariableId))
							{
								if (pButtonValue != null && pButtonValue.Equals(variableRefT.Button.buttonValue))
								{
									return variableRefT.Button.buttonValue;
								}
							}
						}
					}
				}
			}
			return null;
		}

		public String getLocalizedTextWithPrimaryLanguage(String pTextId)
		{
			return getLocalizedText(mPrimaryLanguage, pTextId);
		}

		/// <summary>
		/// Resolves a text id in three steps: the requested language, then the primary language,
		/// then the text id itself. For example, with "de" and "TI_X", it returns the "de" text if
		/// present, else the primary-language text, else "TI_X". A null text id returns null before
		/// any language is loaded.
		/// </summary>
		public String getLocalizedText(String langkey, String textId)
		{
			if (textId == null)
			{
				return null;
			}

			// Loads the language on first use, which creates a dictionary for its lower-cased key.
			loadLanguage(langkey);
			if (!mLanguageKey.ContainsKey(langkey.ToLower(CultureInfo.InvariantCulture)))
			{
				if (!mLanguageKey.ContainsKey(mPrimaryLanguage))
				{
					return textId;
				}
				// Switches to the primary language when the requested one has no dictionary at
				// all.
				langkey = mPrimaryLanguage;
			}

			Dictionary<string, string> langkeyDict = mLanguageKey[langkey.ToLower(CultureInfo.InvariantCulture)];
			// A text missing in the chosen language is looked up in the primary-language
			// dictionary before falling back to the id.
			if (!langkeyDict.ContainsKey(textId))
			{
				langkeyDict = mLanguageKey[mPrimaryLanguage.ToLower(CultureInfo.InvariantCulture)];
				if (!langkeyDict.ContainsKey(textId))
				{
					return textId;
				}
			}

			return langkeyDict[textId];
		}

		/// <summary>
		/// Seeds texts from the standard definitions' primary language, then overwrites
		/// mPrimaryLanguage with the device's primary language and adds its texts. Additional
		/// device languages follow. When both primary languages share a key, device texts replace
		/// standard texts with the same id.
		/// </summary>
		private void loadPrimaryLanguage()
		{
			// This value is temporary; it only selects the dictionary for the standard texts and
			// is replaced a few lines later.
			mPrimaryLanguage = mStandardDefinition.ExternalTextCollection.PrimaryLanguage.lang;
			IoddStandardObjects_1_1.TextDefinitionT[] standardTextDefinitionArray = mStandardDefinition.ExternalTextCollection.PrimaryLanguage.Items;
			Dictionary<string, string> langkeyDict = getLanguageDict(mPrimaryLanguage);
			foreach (IoddStandardObjects_1_1.TextDefinitionT textDefinition in standardTextDefinitionArray)
			{
				langkeyDict.Add(textDefinition.id, textDefinition.value);
			}

			mPrimaryLanguage = mIoDevice.ExternalTextCollection.PrimaryLanguage.lang;
			IoddObjects_1_1.TextDefinitionT[] textDefinitionArray = mIoDevice.ExternalTextCollection.PrimaryLanguage.Items;
			langkeyDict = getLanguageDict(mPrimaryLanguage);
			foreach (IoddObjects_1_1.TextDefinitionT textDefinition in textDefinitionArray)
			{
				// A repeated id makes Add throw, so the catch overwrites the existing entry and
				// the device text wins over a standard text with the same id.
				try
				{
					langkeyDict.Add(textDefinition.id, textDefinition.value);
				}
				catch (ArgumentException)
				{
					// The key is present whenever the catch runs after a repeated id, so the
					// overwrite always happens in that case.
					if (langkeyDict.ContainsKey(textDefinition.id))
					{
						langkeyDict[textDefinition.id] = textDefinition.value;
					}
				}
			}
			IoddObjects_1_1.LanguageT[] languageArray = mIoDevice.ExternalTextCollection.Language;
			if (languageArray != null)
			{
				foreach (IoddObjects_1_1.LanguageT language in languageArray)
				{
					// Each additional language gets its own dictionary. A repeated text id within
					// one language makes the plain Add throw, which is not caught here.
					textDefinitionArray = language.Items;
					langkeyDict = getLanguageDict(language.lang);
					foreach (IoddObjects_1_1.TextDefinitionT textDefinition in textDefinitionArray)
					{
						langkeyDict.Add(textDefinition.id, textDefinition.value);
					}
				}
			}
		}

		/// <summary>
		/// Returns the dictionary for the lower-cased key, creating and registering an empty one if
		/// absent. The lock is re-entrant, so loadLanguage can call this while it already holds the
		/// same lock.
		/// </summary>
		private Dictionary<string, string> getLanguageDict(String langkey)
		{
			Dictionary<string, string> langDictionary = null;
			string langKeyLower = langkey.ToLower(CultureInfo.InvariantCulture);
			lock (mLanguageKey)
			{
				if (mLanguageKey.ContainsKey(langKeyLower))
				{
					langDictionary = mLanguageKey[langKeyLower];
				}
				else
				{
					langDictionary = new Dictionary<string, string>();
					mLanguageKey.Add(langKeyLower, langDictionary);
				}
			}
			return langDictionary;
		}

		/// <summary>
		/// Runs once per lower-cased key: it asks the shared cache provider to load standard
		/// translations, adds standard texts, then adds texts from the device's language file, and
		/// finally marks the key as loaded. At every step, texts already in the dictionary keep
		/// precedence.
		/// </summary>
		private void loadLanguage(string langkey)
		{
			lock (mLanguageKey)
			{
				if (mLoadedLanguages.Contains(langkey.ToLower(CultureInfo.InvariantCulture)))
				{
					return;
				}

				// load standard texts
				IoddCacheProvider.getInstance().LoadStandardDefinitionTranslation_1_1(langkey);

				// Create new language dictionary using key
				Dictionary<string, string> keyDictionary = getLanguageDict(langkey);

				// The match is case-sensitive, while the loaded set is lower-cased, so the casing
				// used on the first call decides whether a standard language matches.
				IoddStandardObjects_1_1.LanguageT language = mStandardDefinition.ExternalTextCollection.Language.FirstOrDefault(item => item.lang == langkey);

				// When no standard language matches the key, the standard primary-language texts
				// fill the gaps instead.
				if (language == null)
				{
					language = mStandardDefinition.ExternalTextCollection.PrimaryLanguage;   //fallback to primary language
				}

				if (language != null)
				{
					foreach (IoddStandardObjects_1_1.TextDefinitionT textItem in language.Items)
					{
						// Only missing ids are added, so device texts loaded earlier by
						// loadPrimaryLanguage are not replaced.
						if (!keyDictionary.ContainsKey(textItem.id))
						{
							keyDictionary.Add(textItem.id, textItem.value);
						}
					}
				}


				// The key is marked as loaded only after the file step returns, whether or not a
				// file was found.
				LoadLanguageFile(langkey, keyDictionary);
				mLoadedLanguages.Add(langkey.ToLower(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Adds texts from the device's per-language file to textDictionary, without replacing
		/// existing ids. With an empty mFileName nothing is added.
		/// </summary>
		private void LoadLanguageFile(string langkey, Dictionary<string, string> textDictionary)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ExternalTextDocumentT));
			if (!String.IsNullOrEmpty(mFileName))
			{
				// Drops the last four characters of the file name and appends the language. For
				// example, "Device-IODD1.1.xml" with "de" becomes "Device-IODD1.1-de.xml".
				String externaText = mFileName.Substring(0, mFileName.Length - 4) + "-" + langkey + ".xml";

                FileInfo iddeviceTranslationFile = new FileInfo(Path.Combine(mDirectoryName, externaText));

				// Without a language file, the gaps are filled from the primary-language
				// dictionary, looked up under mPrimaryLanguage as stored.
				if (!iddeviceTranslationFile.Exists)
				{
					if (mLanguageKey.ContainsKey(mPrimaryLanguage))
					{
						foreach (KeyValuePair<string, string> entry in mLanguageKey[mPrimaryLanguage])
						{
							if (!textDictionary.ContainsKey(entry.Key))
							{
								textDictionary.Add(entry.Key, entry.Value);
							}
						}
					}
					return;
				}

				ExternalTextDocumentT iddeviceTranslationDoc = null;
				// Any failure while opening or deserializing leaves the dictionary as it is, with
				// no file texts added; the caller still marks the language as loaded.
				try
				{
					using (var filestream = Zalrovia.Linerecorder.IoddParserLibrary.IoddServices.IoddFileStreamProvider.GetIoddFileStream(iddeviceTranslationFile))
					{
						iddeviceTranslationDoc = (ExternalTextDocumentT)serializer.Deserialize(filestream);
					}
				}
				catch
				{
					return;
				}

				foreach (IoddObjects_1_1.TextDefinitionT textItem in iddeviceTranslationDoc.Language.Items)
				{
					if (!textDictionary.ContainsKey(textItem.id))
					{
						textDictionary.Add(textItem.id, textItem.value);
					}
				}
			}
		}

		/// <summary>
		/// Picks the menu set for the role, with any other role value falling back to the
		/// specialist set. It builds the menus for the language once, then returns each root menu
		/// that the set defines, keyed by its kind. Absent root menus get no entry, so the result
		/// can be empty.
		/// </summary>
		public Dictionary<IoddMenu, DeviceParameterMenuDto> getMenuPerRole(String pLangkey, IoddMenuRole pIoddMenuRole)
		{
			Dictionary<IoddMenu, DeviceParameterMenuDto> result = new Dictionary<IoddMenu, DeviceParameterMenuDto>();

			MenuSetT menuSet;
			if (pIoddMenuRole == IoddMenuRole.MaintenanceRoleMenuSet)
			{
				menuSet = mIoDevice.ProfileBody.DeviceFunction.UserInterface.MaintenanceRoleMenuSet;
			}
			else if (pIoddMenuRole == IoddMenuRole.ObserverRoleMenuSet)
			{
				menuSet = mIoDevice.ProfileBody.DeviceFunction.UserInterface.ObserverRoleMenuSet;
			}
			else if (pIoddMenuRole == IoddMenuRole.SpecialistRoleMenuSet)
			{
				menuSet = mIoDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
			}
			else
			{
				menuSet = mIoDevice.ProfileBody.DeviceFunction.UserInterface.SpecialistRoleMenuSet;
			}

			lock (menuLock)
			{
				// The check and the build share menuLock, so concurrent first calls for one
				// language build the menus only once.
				if (!mMenu.ContainsMenu(pLangkey))
				{
					loadMenu(pLangkey);
				}
			}

			if (menuSet.IdentificationMenu != null)
			{
				DeviceParameterMenuDto parameterMenuDto = mMenu.GetMenu(pLangkey, menuSet.IdentificationMenu.menuId);
				// These DTOs are the cached instances from mMenu, so marking them as roots changes
				// them for every later caller. Only the direct MenuReferences, one level deep,
				// receive the root id.
				parameterMenuDto.RootMenu = true;
				parameterMenuDto.RootMenuId = "IdentificationMenu";
				foreach (DeviceParameterMenuDto parameterMenuDtoVar in parameterMenuDto.MenuReferences)
				{
					parameterMenuDtoVar.RootMenuId = parameterMenuDto.RootMenuId;
				}
				result.Add(IoddMenu.IdentificationMenu, parameterMenuDto);
			}

			if (menuSet.ParameterMenu != null)
			{
				DeviceParameterMenuDto parameterMenuDto = mMenu.GetMenu(pLangkey, menuSet.ParameterMenu.menuId);
				parameterMenuDto.RootMenu = true;
				parameterMenuDto.RootMenuId = "ParameterMenu";
				foreach (DeviceParameterMenuDto parameterMenuDtoVar in parameterMenuDto.MenuReferences)
				{
					parameterMenuDtoVar.RootMenuId = parameterMenuDto.RootMenuId;
				}
				result.Add(IoddMenu.ParameterMenu, parameterMenuDto);
			}

			if (menuSet.ObservationMenu != null)
			{
				DeviceParameterMenuDto parameterMenuDto = mMenu.GetMenu(pLangkey, menuSet.ObservationMenu.menuId);
				parameterMenuDto.RootMenu = true;
				parameterMenuDto.RootMenuId = "ObservationMenu";
				foreach (DeviceParameterMenuDto parameterMenuDtoVar in parameterMenuDto.MenuReferences)
				{
					parameterMenuDtoVar.RootMenuId = parameterMenuDto.RootMenuId;
				}
				result.Add(IoddMenu.ObservationMenu, parameterMenuDto);
			}

			if (menuSet.DiagnosisMenu != null)
			{
				DeviceParameterMenuDto parameterMenuDto = mMenu.GetMenu(pLangkey, menuSet.DiagnosisMenu.menuId);
				parameterMenuDto.RootMenu = true;
				parameterMenuDto.RootMenuId = "DiagnosisMenu";
				foreach (DeviceParameterMenuDto parameterMenuDtoVar in parameterMenuDto.MenuReferences)
				{
					parameterMenuDtoVar.RootMenuId = parameterMenuDto.RootMenuId;
				}
				result.Add(IoddMenu.DiagnosisMenu, parameterMenuDto);
			}

			return result;
		}

        /// <summary>
        /// Returns the internal dictionary itself, so changes made by a caller alter later lookups.
        /// </summary>
        public Dictionary<String, VariableCollectionTVariable> getVariablen()
        {
            return mVariablen;
        }

        public Dictionary<String, StdVariableRefT> getRefVariablen()
        {
            return mRefVariablen;
        }

        public String getDirectory()
		{
			return mDirectoryName;
		}

		public String getFileName()
		{
			return mFileName;
		}

        public IODDStandardDefinitionsT getStandardDefinition()
        {
            return mStandardDefinition;
        }

        /// <summary>
        /// True only for ids listed as standard variable references; it does not check that the
        /// standard definition itself exists.
        /// </summary>
        public bool isStandardVariable(String dataId)
		{
			if (mRefVariablen.ContainsKey(dataId))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null for an unknown id. The dictionary is empty until initData has run.
		/// </summary>
		public DatatypeDto_1_1 getDatatypePerId(String pDatatypeId)
		{
			if (mDatatypeDictionary.ContainsKey(pDatatypeId))
			{
				return mDatatypeDictionary[pDatatypeId];
			}

			return null;
		}

		/// <summary>
		/// Looks only at device variables, by the parameter's DataId, and returns null for standard
		/// or overlay variables.
		/// </summary>
		public VariableDto_1_1 getVariable(DeviceParameterDto pDeviceParameter)
		{
			if (mVariablen.ContainsKey(pDeviceParameter.DataId))
			{
				return new VariableDto_1_1(this, mVariablen[pDeviceParameter.DataId]);
			}
			return null;
		}

		public List<VariableInterface> getVariables()
		{
			return getVariables(true);
		}

        /// <summary>
        /// The flag is not read: the list is always built with process data excluded.
        /// </summary>
        public List<VariableInterface> getVariables(bool withProcessDataOut)
        {
            return getVariableList(false);
        }

		/// <summary>
		/// Builds a new variable list and sets each parameter's Value to its DefaultValue where one
		/// is defined. Parameters without a default keep the value their wrapper gave them.
		/// </summary>
		public List<VariableInterface> getFactoryDefault(Boolean pProcessDataIncluded)
		{
			List<VariableInterface> variableList = getVariableList(pProcessDataIncluded);

			foreach(VariableInterface variable in variableList) {

				foreach (DeviceParameterDto deviceParam in variable.getDeviceParameter()) {

					if (deviceParam.DefaultValue != null) {
						deviceParam.Value = deviceParam.DefaultValue;
					}
				}
			}

			return variableList;
		}

		/// <summary>
		/// Collects device variables, then resolvable standard references, each filtered by
		/// isValidVariable with the given flag. The overlay then replaces the first variable that
		/// has a parameter at index 1, if any, and is appended last.
		/// </summary>
		private List<VariableInterface> getVariableList(bool pProcessDataIncluded)
		{
			List<VariableInterface> variableList = new List<VariableInterface>();

			foreach (String id in mVariablen.Keys)
			{
				if (isValidVariable(id, pProcessDataIncluded))
				{
					VariableDto_1_1 variableDto = new VariableDto_1_1(this, mVariablen[id]);
					variableList.Add(variableDto);
				}
			}
			foreach (String id in mRefVariablen.Keys)
			{
				if (isValidVariable(id,pProcessDataIncluded))
				{
					StdVariableRefT stdVariableRefT = mRefVariablen[id];
					if (mStandardVariableDict.ContainsKey(stdVariableRefT.id))
					{
						VariableDto_1_1 variableDto = new VariableDto_1_1(this, mStandardVariableDict[stdVariableRefT.id], stdVariableRefT);
						variableList.Add(variableDto);
					}
				}
			}

			if (mDirectParameterOverlay != null)
			{
				// Only the first variable with a parameter at ParamIndex 1 is removed. For
				// example, if two variables both expose index 1, the second one stays next to the
				// overlay.
				VariableInterface variableOverlap = variableList.FirstOrDefault(x => x.getDeviceParameter().Exists(p => p.ParamIndex == 1));
				if (variableOverlap != null)
				{
					variableList.Remove(variableOverlap);
				}

				VariableDto_1_1 variableDto = new VariableDto_1_1(this, mDirectParameterOverlay);
				variableList.Add(variableDto);
			}

			return variableList;
		}

		public List<String> getLanguageKeysByPrimaryLanguage()
		{
			return getLanguageKeys(mPrimaryLanguage);
		}

		/// <summary>
		/// Gibt die verfügbaren Sprachschluessel des IODD Devices zurück. Falls kein passender Key gefunden wird, gibt die Methode eine leere Liste zurück.
		/// </summary>
		/// <param name="pLanguageKey"></param>
		/// <returns>gefundene keys bzw leere Liste</returns>
		public List<String> getLanguageKeys(String pLanguageKey)
		{
			// The returned strings are the text ids stored for that language, not language codes.
			// The list is a copy. This method does not call loadLanguage, so a language that has
			// not been loaded yet yields an empty list.
			List<String> keyList = new List<String>();

			if (mLanguageKey.ContainsKey(pLanguageKey.ToLower(CultureInfo.InvariantCulture)))
			{
				foreach (String key in mLanguageKey[pLanguageKey.ToLower(CultureInfo.InvariantCulture)].Keys)
				{
					keyList.Add(key);
				}
			}

			return keyList;
		}

		/// <summary>
		/// First treats pProductId as a variant's name text id and returns the description, or else
		/// the name. It then treats pProductId as a product id, but there a match returns only when
		/// the variant has a description. Otherwise it returns null.
		/// </summary>
		public String getDescriptionLocalized(String pLanugageKey, String pProductId)
		{
			DeviceVariantT[] deviceVariantTArray = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				if (deviceVariant.Name.textId.Equals(pProductId))
				{
					if (deviceVariant.Description != null)
					{
						return getLocalizedText(pLanugageKey, deviceVariant.Description.textId);
					}
					return getLocalizedText(pLanugageKey, deviceVariant.Name.textId);
				}
			}

			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				if (deviceVariant.productId.Equals(pProductId))
				{
					if (deviceVariant.Description != null)
					{
						return getLocalizedText(pLanugageKey, deviceVariant.Description.textId);
					}
				}
			}
			return null;
		}

		public String getVendorName()
		{
			return mIoDevice.ProfileBody.DeviceIdentity.vendorName;
		}

		public String getDeviceFamilyLocalizedWithPrimaryLanguage()
		{
			return getDeviceFamilyLocalized(mPrimaryLanguage);
		}

		/// <summary>
		/// Returns null when the device declares no family.
		/// </summary>
		public String getDeviceFamilyLocalized(String pLanguageKey)
		{
			if (mIoDevice.ProfileBody.DeviceIdentity.DeviceFamily != null)
			{
				return getLocalizedText(pLanguageKey, mIoDevice.ProfileBody.DeviceIdentity.DeviceFamily.textId);
			}
			return null;
		}

		/// <summary>
		/// An empty or null pProductId returns the first variant's name. Otherwise the method
		/// matches product ids first, then the primary-language translation of each name. For
		/// example, pProductId "Sensor A" matching a translated name returns that name in
		/// pLanguageKey. It returns null when nothing matches or there are no variants.
		/// </summary>
		public String getProductNameLocalized(String pLanguageKey, String pProductId)
		{
			DeviceVariantT[] deviceVariantTArray = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				if (string.IsNullOrEmpty(pProductId))
				{
					return getLocalizedText(pLanguageKey, deviceVariant.Name.textId);
				}
				else if (deviceVariant.productId.Equals(pProductId))
				{
					return getLocalizedText(pLanguageKey, deviceVariant.Name.textId);
				}
            }
			if (!string.IsNullOrEmpty(pProductId))
			{
				foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
				{
					if (pProductId.Equals(getLocalizedTextWithPrimaryLanguage(deviceVariant.Name.textId)))
					{
						return getLocalizedText(pLanguageKey, deviceVariant.Name.textId);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// An empty pProductId returns the first variant's symbol. Otherwise the method matches
		/// name text ids first, then product ids, and returns null without a match.
		/// </summary>
		public String getPictureName(String pProductId)
		{
			DeviceVariantT[] deviceVariantTArray = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				if (string.IsNullOrEmpty(pProductId))
				{
					return deviceVariant.deviceSymbol;
				}
				if (deviceVariant.Name.textId.Equals(pProductId))
				{
					return deviceVariant.deviceSymbol;
				}
			}

			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				if (deviceVariant.productId.Equals(pProductId))
				{
					return deviceVariant.deviceSymbol;
				}
			}
			return null;
		}

		public List<String> getProductNameKeys()
		{
			List<String> result = new List<string>();
			DeviceVariantT[] deviceVariantTArray = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
			foreach (DeviceVariantT deviceVariant in deviceVariantTArray)
			{
				result.Add(deviceVariant.Name.textId);
			}
			return result;
		}

        /// <summary>
        /// An empty pProductId returns the first product id. Otherwise pProductId is not compared:
        /// the result is the product id of the first variant whose name text id equals
        /// pProductNameKey, or null.
        /// </summary>
        public string GetProductIdNative(string pProductId, string pProductNameKey)
        {
            List<string> productIds = getProductIds();
            if (string.IsNullOrEmpty(pProductId) && productIds.Count > 0)
            {
                return productIds[0];
            }

            DeviceVariantT[] deviceVariants = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT deviceVariant in deviceVariants)
            {
                if (deviceVariant.Name.textId.Equals(pProductNameKey))
                {
                    return deviceVariant.productId;
                }
            }

            return null;
        }

        public bool isSupportingBlockParameterization()
        {
            // A device without a Features element counts as not supporting block parameterization.
            return mIoDevice.ProfileBody.DeviceFunction.Features != null && mIoDevice.ProfileBody.DeviceFunction.Features.blockParameter;
        }

        /// <summary>
        /// Flattens the parameters of every variable from getVariables, so process data is excluded
        /// and the overlay replacement applies.
        /// </summary>
        public List<DeviceParameterDto> GetParametersByDevice()
        {
            List<DeviceParameterDto> result = new List<DeviceParameterDto>();
            List<VariableInterface> variableList = getVariables();
            foreach (VariableInterface variable in variableList)
            {
                result.AddRange(variable.getDeviceParameter());
            }
            return result;
        }

        /// <summary>
        /// Retranslates the shared event objects and returns the internal list itself, so every
        /// holder of the list sees the locale of the most recent call.
        /// </summary>
        public List<IoddEventDto> getEvents(String pLocale)
        {
            foreach (IoddEventDto eventEntry in mEventList)
            {
                eventEntry.NameTranslated = getLocalizedText(pLocale, eventEntry.NameTextId);
                eventEntry.DescriptionTranslated = getLocalizedText(pLocale, eventEntry.DescriptionTextId);
            }
            return mEventList;
        }

        public bool isSupportingDataStorage()
        {
            return mIoDevice.ProfileBody.DeviceFunction.Features.dataStorage;
        }

        /// <summary>
        /// Checks only device variables and uses the first one at that index; standard variables
        /// are not considered, and an unmatched index gives false.
        /// </summary>
        public bool isSubindexAccessSupported(int parameterIndex)
        {
            foreach (String key in mVariablen.Keys)
            {
                VariableCollectionTVariable variable = mVariablen[key];
                if (variable.index == parameterIndex)
                {
                    VariableDto_1_1 varDto = new VariableDto_1_1(this, variable);
                    return varDto.isSubindexAccessSupported();
                }
            }
            return false;
        }

        /// <summary>
        /// Process data out reads the entry chosen by initProcessDataOut. Process data in returns
        /// the largest input bit length over all entries. Any other index is looked up among device
        /// variables first, then among standard variables that the device references. It returns
        /// null when nothing matches.
        /// </summary>
        public int? getRecordBitlengthForParameterIndex(int parameterIndex)
        {
            if (parameterIndex == IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT)
            {
                if (mProcessDataT != null && mProcessDataT.ProcessDataOut != null)
                {
                    return mProcessDataT.ProcessDataOut.bitLength;
                }
                return null;
            }
            else if (parameterIndex == IoddParser.PARAMETER_INDEX_PROCESS_DATA_IN)
            {
                try
                {
                    // Max over an empty sequence of non-nullable values throws, so a device
                    // without input data reaches the catch and returns null.
                    return mProcessData.Values.Where(x => x.ProcessDataIn != null).Max(x => x.ProcessDataIn.bitLength);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                foreach (String key in mVariablen.Keys)
                {
                    VariableT variable = mVariablen[key];
                    if (variable.index == parameterIndex)
                    {
                        VariableDto_1_1 varDto = new VariableDto_1_1(this, variable);
                        return varDto.getVariableBitLength();
                    }
                }
                foreach (String key in mStandardVariableDict.Keys)
                {
                    IODDStandardVariableT variable = mStandardVariableDict[key];
                    // A standard variable counts only if the device references it, because the
                    // reference is needed to build the wrapper.
                    if (variable.index == parameterIndex && mRefVariablen.ContainsKey(variable.id))
                    {
                        VariableDto_1_1 varDto = new VariableDto_1_1(this, variable, mRefVariablen[variable.id]);
                        return varDto.getVariableBitLength();
                    }
                }
            }
            return null;
        }

        public DateTime? getReleaseDateAsDate()
        {
            return mIoDevice.DocumentInfo.releaseDate;
        }

        /// <summary>
        /// Replaces every 'V' or 'v' with a space before parsing, so "V1.2" reaches Version.Parse
        /// as " 1.2". A parse failure is not caught here.
        /// </summary>
        public Version getFileVersion()
        {
            return Version.Parse(mIoDevice.DocumentInfo.version.Replace('V', ' ').Replace('v', ' '));
        }

        public String getVendorId()
        {
            return mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
        }

        public String getDeviceId()
        {
            return mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();
        }

        public List<String> getAdditionalDeviceIds()
        {
            if (mIoDevice.ProfileBody.DeviceIdentity.additionalDeviceIds != null)
            {
                // Converts each additional id to text in declaration order, and returns an empty
                // list when there are none.
                return mIoDevice.ProfileBody.DeviceIdentity.additionalDeviceIds.Select(id => id.ToString()).ToList();
            }
            else
            {
                return new List<String>();
            }
        }

        /// <summary>
        /// Returns product ids in variant order. GetProductIdNative relies on index 0 being the
        /// first variant.
        /// </summary>
        public List<String> getProductIds()
        {
            List<String> result = new List<string>();

            DeviceVariantT[] deviceVariantCollection = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT deviceVariantT in deviceVariantCollection)
            {
                result.Add(deviceVariantT.productId);
            }

            return result;
        }

        /// <summary>
        /// Produces one entry per variant, sharing the vendor and device id. When there are no
        /// variants, a single entry with null product id and symbol is returned, so the list is
        /// never empty.
        /// </summary>
        private List<IoddDeviceShortInfoDto> getDevicesShortInfo(String pLocale, bool withProductName)
        {

            String vendorId = mIoDevice.ProfileBody.DeviceIdentity.vendorId.ToString();
            String deviceId = mIoDevice.ProfileBody.DeviceIdentity.deviceId.ToString();

            List<IoddDeviceShortInfoDto> result = new List<IoddDeviceShortInfoDto>();
            DeviceVariantT[] deviceVariantCollection = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT deviceVariantT in deviceVariantCollection)
            {
                IoddDeviceShortInfoDto deviceShortInfo = new IoddDeviceShortInfoDto(vendorId, deviceId, deviceVariantT.productId, deviceVariantT.deviceSymbol);
                if (withProductName)
                {
                    deviceShortInfo.ProductName = getLocalizedText(pLocale, deviceVariantT.Name.textId);
                }

                result.Add(deviceShortInfo);
            }

            if (result.Count == 0)
            {
                result.Add(new IoddDeviceShortInfoDto(vendorId, deviceId, null, null));
            }

            return result;
        }

        public List<IoddDeviceShortInfoDto> getDevicesShortInfoWithProductName(String pLocale)
        {
            return getDevicesShortInfo(pLocale, true);
        }

        public List<IoddDeviceShortInfoDto> getDevicesShortInfo()
        {
            return getDevicesShortInfo(null, false);
        }

        public List<String> getDeviceIcons()
        {
            List<String> result = new List<string>();
            DeviceVariantT[] deviceVariantCollection = mIoDevice.ProfileBody.DeviceIdentity.DeviceVariantCollection.DeviceVariant;
            foreach (DeviceVariantT deviceVariantT in deviceVariantCollection)
            {
                result.Add(deviceVariantT.deviceIcon);
            }
            return result;
        }

        /// <summary>
        /// Maps the 1.1 marker revision to the known version constant and parses any other revision
        /// from its text. Any exception gives null.
        /// </summary>
        public Version getIoddVersion()
        {
            try
            {
                if (mIoDevice.ProfileHeader.ProfileRevision == IoddParser.IODD_1_1_HELPER)
                {
                    return IoddParser.IODD_VERSION_1_1;
                }
                else
                {
                    return Version.Parse(mIoDevice.ProfileHeader.ProfileRevision.ToString());
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Standard codes are delegated to getStandardErrorTypeName. Vendor-specific codes search
        /// the device's error types, comparing each entry's code text with errorCodeType itself and
        /// its additional code with additionalCode. It returns the name in the culture's two-letter
        /// language, or defaultText when nothing matches.
        /// </summary>
        public string getErrorTypeMessage(string errorCodeType, string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            string result = defaultText;
            if (errorCodeType.Equals(IoddParser.ERROR_TYPE_CODE_STANDARD))
            {
                return getStandardErrorTypeName(additionalCode, defaultText, pCultureInfo);
            }
            else if (errorCodeType.Equals(IoddParser.ERROR_TYPE_CODE_VENDORSPEFICIC))
            {
                ErrorType129T[] error129TArray = mIoDevice.ProfileBody.DeviceFunction.ErrorTypeCollection != null ? mIoDevice.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType : null;
                if (error129TArray != null)
                {
                    foreach (ErrorType129T error129T in error129TArray)
                    {
                        // Codes are compared as strings after ToString, so "0129" would not match
                        // a code of 129.
                        if (error129T.code.ToString().Equals(errorCodeType))
                        {
                            if (error129T.additionalCode.ToString().Equals(additionalCode))
                            {
                                return getLocalizedText(pCultureInfo.TwoLetterISOLanguageName, error129T.Name.textId);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans the standard error types for entries whose code text equals the standard code
        /// constant and whose additional code matches. The standard ErrorTypeCollection is used
        /// without a null check.
        /// </summary>
        public string getStandardErrorTypeName(string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            ErrorType128T[] error128TArray = mStandardDefinition.ErrorTypeCollection.ErrorType;
            if (error128TArray != null)
            {
                foreach (ErrorType128T error128T in error128TArray)
                {
                    if (error128T.code.ToString().Equals(IoddParser.ERROR_TYPE_CODE_STANDARD))
                    {
                        if (error128T.additionalCode.ToString().Equals(additionalCode))
                        {
                            return getLocalizedText(pCultureInfo.TwoLetterISOLanguageName, error128T.Name.textId);
                        }
                    }
                }
            }
            return defaultText;
        }

        /// <summary>
        /// Same search as getErrorTypeMessage, but returns the localized description instead of the
        /// name, and defaultText when nothing matches.
        /// </summary>
        public string getErrorTypeDescription(string errorCode, string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            if (errorCode.Equals(IoddParser.ERROR_TYPE_CODE_STANDARD))
            {
                return getStandardErrorTypeDescription(additionalCode, defaultText, pCultureInfo);
            }
            else if (errorCode.Equals(IoddParser.ERROR_TYPE_CODE_VENDORSPEFICIC))
            {
                ErrorType129T[] error129TArray = mIoDevice.ProfileBody.DeviceFunction.ErrorTypeCollection != null ? mIoDevice.ProfileBody.DeviceFunction.ErrorTypeCollection.ErrorType : null;
                if (error129TArray != null)
                {
                    foreach (ErrorType129T error129T in error129TArray)
                    {
                        if (error129T.code.ToString().Equals(errorCode))
                        {
                            if (error129T.additionalCode.ToString().Equals(additionalCode))
                            {
                                return getLocalizedText(pCultureInfo.TwoLetterISOLanguageName, error129T.Description.textId);
                            }
                        }
                    }
                }
            }
            return defaultText;
        }


        public string getStandardErrorTypeDescription(string additionalCode, string defaultText, CultureInfo pCultureInfo)
        {
            ErrorType128T[] error128TArray = mStandardDefinition.ErrorTypeCollection.ErrorType;
            if (error128TArray != null)
            {
                foreach (ErrorType128T error128T in error128TArray)
                {
                    if (error128T.code.ToString().Equals(IoddParser.ERROR_TYPE_CODE_STANDARD))
                    {
                        if (error128T.additionalCode.ToString().Equals(additionalCode))
                        {
                            return getLocalizedText(pCultureInfo.TwoLetterISOLanguageName, error128T.Description.textId);
                        }
                    }
                }
            }
            return defaultText;
        }

        /// <summary>
        /// Returns the unit abbreviation, or an empty string for a null or unknown code.
        /// </summary>
        public string getUnitText(string unitcode)
        {
            if (unitcode == null)
            {
                return "";
            }
            if (mUnitCollectionMap.ContainsKey(unitcode))
            {
                return mUnitCollectionMap[unitcode].abbr;
            }
            return "";
        }

        /// <summary>
        /// Collects display items from every process data entry whose condition, if any, holds for
        /// the given parameters. An entry without a condition is always included, and the items
        /// keep process data order.
        /// </summary>
        public List<DeviceProcessItemDto> getProcessingItems(String pLocale, List<DeviceParameterDto> parameters, DeviceProcessItemDto.TransmissionType pTransmissionType)
        {
            List<DeviceProcessItemDto> result = new List<DeviceProcessItemDto>();

            ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (processDataT != null)
            {
                foreach (ProcessDataT processDataEntry in processDataT)
                {
                    if (processDataEntry.Condition != null)
                    {
                        int? subIndex = null;
                        // The subindex is passed only when the condition declares one; otherwise
                        // the condition applies to the variable as a whole.
                        if (processDataEntry.Condition.subindexSpecified)
                        {
                            subIndex = Convert.ToInt32(processDataEntry.Condition.subindex);
                        }

                        bool test = IsConditionMet(parameters, processDataEntry.Condition.variableId, subIndex, processDataEntry.Condition.value.ToString());
                        if (!test)
                        {
                            continue;
                        }
                    }

                    ProcessDto_1_1 processDto = new ProcessDto_1_1(this, processDataEntry);
                    result.AddRange(processDto.getDeviceProcessItem(pTransmissionType, pLocale));
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates process data conditions against factory-default parameter values and stores
        /// the first entry that has output data. For example, with entries conditioned on value 0
        /// and value 1 of one variable whose default is 0, the first entry is chosen.
        /// </summary>
        private void initProcessDataOut()
        {
            List<VariableInterface> variableList = getFactoryDefault(false);
            List<DeviceParameterDto> deviceParams = new List<DeviceParameterDto>();

            foreach (VariableInterface variable in variableList)
            {
                deviceParams.AddRange(variable.getDeviceParameter());
            }

            ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (processDataT != null)
            {
                foreach (ProcessDataT processDataEntry in processDataT)
                {
                    if (processDataEntry.Condition != null)
                    {
                        int? subIndex = null;
                        if (processDataEntry.Condition.subindexSpecified)
                        {
                            subIndex = Convert.ToInt32(processDataEntry.Condition.subindex);
                        }

                        bool test = IsConditionMet(deviceParams, processDataEntry.Condition.variableId, subIndex, processDataEntry.Condition.value.ToString());
                        if (!test)
                        {
                            continue;
                        }
                    }

                    // An entry whose condition holds but which has no output data is skipped, and
                    // the search continues.
                    if (processDataEntry.ProcessDataOut != null)
                    {
                        mProcessDataT = processDataEntry;
                        return;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Finds the reference for pDataId and returns a conversion rule from its first record item
        /// with the given subindex. Gradient and offset are copied only when specified, so
        /// otherwise they keep the DTO's own defaults. It returns null without a match.
        /// </summary>
        public DeviceParameterConversationRuleDto getProcessDataRef(string pDataId, int pSubIndex)
        {
            ProcessDataRefT[] arrayProcessDataRef = mIoDevice.ProfileBody.DeviceFunction.UserInterface.ProcessDataRefCollection;
            if (arrayProcessDataRef != null)
            {
                foreach (ProcessDataRefT entry in arrayProcessDataRef)
                {
                    if (entry.processDataId.Equals(pDataId))
                    {
                        foreach (ProcessDataInfoT item in entry.Items)
                        {
                            // Other kinds of process data info are skipped.
                            if (item is ProcessDataRecordItemInfoT)
                            {
                                ProcessDataRecordItemInfoT entryItem = (ProcessDataRecordItemInfoT)item;
                                if (entryItem.subindex == pSubIndex)
                                {
                                    DeviceParameterConversationRuleDto conversationRule = new DeviceParameterConversationRuleDto();
                                    conversationRule.DisplayFormat = entryItem.displayFormat;
                                    if (entryItem.gradientSpecified)
                                    {
                                        conversationRule.Gradient = (double)entryItem.gradient;
                                    }
                                    if (entryItem.offsetSpecified)
                                    {
                                        conversationRule.Offset = (double)entryItem.offset;
                                    }
                                    conversationRule.SubIndex = pSubIndex;
                                    conversationRule.UnitCode = entryItem.unitCode;
                                    return conversationRule;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the conditions of entries that have input data, with the subindex as text or null,
        /// and the last constructor argument always null.
        /// </summary>
        public List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataInCollection()
        {
            List<DeviceParameterMenuConditionDto> result = new List<DeviceParameterMenuConditionDto>();

            ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (processDataT != null)
            {
                foreach (ProcessDataT processData in processDataT)
                {
                    if (processData.ProcessDataIn != null && processData.Condition != null)
                    {
                        string subIndex = null;
                        if (processData.Condition.subindexSpecified)
                        {
                            subIndex = processData.Condition.subindex.ToString();
                        }

                        result.Add(new DeviceParameterMenuConditionDto(processData.Condition.variableId, processData.Condition.value.ToString(), subIndex, null));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same as the input variant, but for entries that have output data.
        /// </summary>
        public List<DeviceParameterMenuConditionDto> getConditionsOfProcessDataOutCollection()
        {
            List<DeviceParameterMenuConditionDto> result = new List<DeviceParameterMenuConditionDto>();

            ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (processDataT != null)
            {
                foreach (ProcessDataT processData in processDataT)
                {
                    if (processData.ProcessDataOut != null && processData.Condition != null)
                    {
                        string subIndex = null;
                        if (processData.Condition.subindexSpecified)
                        {
                            subIndex = processData.Condition.subindex.ToString();
                        }

                        result.Add(new DeviceParameterMenuConditionDto(processData.Condition.variableId, processData.Condition.value.ToString(), subIndex, null));
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// True only when initProcessDataOut chose an entry and its output data defines an item.
        /// </summary>
        public bool IsSupportingProcessDataOut()
        {
            return mProcessDataT != null && mProcessDataT.ProcessDataOut != null &&
                   mProcessDataT.ProcessDataOut.Item != null;
        }

        /// <summary>
        /// Collects output ids from all process data entries, regardless of their conditions, and
        /// asks mMenu about each one. mMenu holds only the menus that getMenuPerRole has built so
        /// far.
        /// </summary>
        public bool IsProcessDataOutReferencedInMenu()
        {
            List<string> processDataOutVariableIds = new List<string>();

            ProcessDataT[] processDataT = mIoDevice.ProfileBody.DeviceFunction.ProcessDataCollection.ProcessData;
            if (processDataT != null)
            {
                foreach (ProcessDataT processData in processDataT)
                {
                    if (processData.ProcessDataOut != null)
                    {
                        processDataOutVariableIds.Add(processData.ProcessDataOut.id);
                    }
                }
            }

            foreach (string variableId in processDataOutVariableIds)
            {
                if (mMenu.IsVariableIdReferencedInMenu(variableId, null))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null unless IsSupportingProcessDataOut holds, so callers never see the id of an
        /// output without an item.
        /// </summary>
        public string GetProcessDataOutVariableId()
        {
            if (this.IsSupportingProcessDataOut())
            {
                return mProcessDataT.ProcessDataOut.id;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the device has no Features element.
        /// </summary>
        public ushort[] GetProfileCharacteristics()
        {
            if(mIoDevice.ProfileBody.DeviceFunction.Features != null)
            {
                return mIoDevice.ProfileBody.DeviceFunction.Features.profileCharacteristic;
            }
            return null;
        }

        public void AddConditionVariable(string s)
        {
            conditionVariables.Add(s);
        }


        /// <summary>
        /// Returns the internal list, not a copy.
        /// </summary>
        public List<string> getConditionVariables()
        {
            return conditionVariables;
        }

        /// <summary>
        /// VendorUrl is dereferenced without a null check.
        /// </summary>
        public string GetVendorUrlTextKey()
        {
            return mIoDevice.ProfileBody.DeviceIdentity.VendorUrl.textId;
        }

        /// <summary>
        /// Loads the language if needed and returns a copy, so changes by the caller do not affect
        /// the cache.
        /// </summary>
        public Dictionary<string, string> GetLocalizedTexts(string locale)
        {
            loadLanguage(locale);
            return mLanguageKey[locale.ToLower(CultureInfo.InvariantCulture)].ToDictionary(entry => entry.Key, entry => entry.Value);
        }
    }
}
