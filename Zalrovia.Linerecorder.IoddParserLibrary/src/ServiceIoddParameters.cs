/*
 * Provides device-parameter operations on top of a parsed IODD device description. Each public
 * call gets a parser for the vendor, device and product in a culture built from the locale. It
 * turns parameter values into edit entries tied to the conversation rules found in the menu tree.
 * Menu trees are walked recursively through MenuReferences, and a menu is kept or searched only
 * when its conditions match the current parameter values. Parameters that a menu needs but the
 * caller did not supply are filled in from the parser's own list, either with their defaults or as
 * error entries. The class also converts between parameters and hex exchange items, reads
 * parameter files as UTF-8 XML, writes them through the exporter, and builds per-index bit-length
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using System.Linq;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    /// <summary>
    /// Menus and parameters are re-read from the parser on every call, and the only field is the
    /// options object.
    /// </summary>
    class ServiceIoddParameters : IServiceIoddParameters
    {
        /// <summary>
        /// Stays null until UpdateOptions is called, and each call replaces it as a whole.
        /// </summary>
        private LibraryOptions options;

        public void UpdateOptions(LibraryOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// Produces one entry for each pair of a parameter and a matching rule. A parameter
        /// referenced by three menus gives three entries, and one that no menu references gives
        /// none.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetAllParameterEditEntriesByDevice(string vendorId, string deviceId, string productId, string locale)
        {
            IoddParser iop = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));
            List<DeviceParameterDto> allParameters = iop.getParameters();
            List<DeviceParameterMenuDto> mainMenu = iop.getMenus();
            List<DeviceParameterEditEntryDto> editEntries = new List<DeviceParameterEditEntryDto>();

            foreach (DeviceParameterDto parameter in allParameters)
            {
                // Passing true skips the menu-condition test, so rules are collected from every
                // menu in the tree whatever the current values are.
                foreach (DeviceParameterConversationRuleDto matchingRule in getAllConversationRulesForParameter(parameter, allParameters, mainMenu, true))
                {
                    DeviceParameterEditEntryDto foundEditEntry = iop.getEditEntry(parameter, matchingRule);
                    editEntries.Add(foundEditEntry);
                }
            }

            return editEntries;
        }

        /// <summary>
        /// Walks the menu tree depth first. At each menu it takes the rule for the target parameter
        /// if the menu qualifies, then descends into that menu's references.
        /// </summary>
        private static List<DeviceParameterConversationRuleDto> getAllConversationRulesForParameter(DeviceParameterDto targetParameter,
            List<DeviceParameterDto> allParameters, List<DeviceParameterMenuDto> currentMenu, bool ignoreCondition)
        {
            List<DeviceParameterConversationRuleDto> ConversationRules = new List<DeviceParameterConversationRuleDto>();
            foreach (DeviceParameterMenuDto menu in currentMenu)
            {
                if (ignoreCondition || isMenuAppropriateToParameterConditions(allParameters, menu))
                {
                    DeviceParameterConversationRuleDto foundConversationRule = menu.getConversationRuleForParameter(targetParameter);
                    if (foundConversationRule != null)
                    {
                        ConversationRules.Add(foundConversationRule);
                    }
                }
                // The descent runs even when this menu failed its condition, so a submenu is
                // judged only by its own conditions.
                ConversationRules.AddRange(getAllConversationRulesForParameter(targetParameter, allParameters, menu.MenuReferences, ignoreCondition));
            }
            return ConversationRules;
        }

        /// <summary>
        /// Builds entries from the factory defaults, then keeps only those that are reached through
        /// condition-satisfying menus. It passes true for patchWithDefaults, so any parameter a
        /// menu needs but is missing gets its default value instead of an error entry.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetParameterEditEntriesByDeviceWithDefaultValues(string vendorId, string deviceId, string productId, string locale)
        {
            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));
            List<DeviceParameterMenuDto> menus = ioddParser.getMenus();
            List<DeviceParameterDto> defaultValues = ioddParser.getFactoryDefaults(false);
            List<DeviceParameterEditEntryDto> editEntries = GetParameterEditEntriesByParameters(defaultValues, false, menus, ioddParser);
            return FilterParametersUsedInMenu(menus, editEntries, ioddParser, true);
        }

        public List<DeviceParameterMenuDto> GetMenusByDevice(string vendorId, string deviceId, string productId, string locale)
        {
            return IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale)).getMenus();
        }

        /// <summary>
        /// Resolves the parser from the ids and locale, then delegates to the private overload that
        /// does the filtering.
        /// </summary>
        public List<DeviceParameterMenuDto> GetMenusByDeviceMatchingToParameterEEs(string vendorId, string deviceId, string productId, string locale, List<DeviceParameterEditEntryDto> editEntries)
        {
            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));
            return GetMenusByDeviceMatchingToParameterEEs(ioddParser, editEntries);
        }

        /// <summary>
        /// Returns a filtered copy of the parser's menu tree in which only menus whose conditions
        /// match the given entries' values remain.
        /// </summary>
        private List<DeviceParameterMenuDto> GetMenusByDeviceMatchingToParameterEEs(IoddParser ioddParser, List<DeviceParameterEditEntryDto> editEntries)
        {
            List<DeviceParameterMenuDto> menuList = ioddParser.getMenus();
            return FilterParameterMenusByEditEntries(menuList, editEntries, ioddParser);
        }

        /// <summary>
        /// Resolves the parser and runs the three-step pipeline of the overload below.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetParameterEditEntriesByDeviceAndParameters(
            string vendorId, string deviceId, string productId, string locale, List<DeviceParameterDto> parameters, bool patchWithDefaults)
        {
            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));
            return GetParameterEditEntriesByDeviceAndParameters(ioddParser, parameters, patchWithDefaults);
        }

        /// <summary>
        /// The order of the steps matters. The menu filter compares conditions against the values
        /// in the fresh entries, and the final step only walks menus that survived that filter.
        /// Running the final step on the unfiltered menus would also pull in parameters from menus
        /// whose conditions fail.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetParameterEditEntriesByDeviceAndParameters(IoddParser ioddParser, List<DeviceParameterDto> parameters, bool patchWithDefaults)
        {
            List<DeviceParameterEditEntryDto> editEntries = GetParameterEditEntriesByParameters(parameters, false, ioddParser.getMenus(), ioddParser);
            List<DeviceParameterMenuDto> filteredMenuList = GetMenusByDeviceMatchingToParameterEEs(ioddParser, editEntries);
            return FilterParametersUsedInMenu(filteredMenuList, editEntries, ioddParser, patchWithDefaults);
        }

        /// <summary>
        /// Collects, in menu order, the entries that the qualifying menus reference. For each rule,
        /// buttons come from the menu's own button list. Non-button rules use the supplied entries
        /// first, then fall back to the parser's parameters. Entries from submenus are appended
        /// after the menu's own, skipping any that Contains already finds in the list.
        /// </summary>
        private List<DeviceParameterEditEntryDto> FilterParametersUsedInMenu(List<DeviceParameterMenuDto> menuList, List<DeviceParameterEditEntryDto> parameterEEList, IoddParser ioddParser, bool patchWithDefaults)
        {
            List<DeviceParameterEditEntryDto> allEditEntries = new List<DeviceParameterEditEntryDto>();
            List<DeviceParameterDto> allParameters = new List<DeviceParameterDto>();
            // Flattens the entries to their parameters, because the condition test below works on
            // parameter objects.
            parameterEEList.ForEach(ee => allParameters.Add(ee.DeviceParameter));

            foreach (DeviceParameterMenuDto menu in menuList)
            {
                if (isMenuAppropriateToParameterConditions(allParameters, menu))
                {
                    // Counts how many shown buttons are still to be handed out for consecutive
                    // button rules. With two button rules for the same variable and two shown
                    // buttons B0 and B1, the first rule sets the count to 2 and takes index 2-2=0
                    // (B0), leaving 1. The second rule takes index 2-1=1 (B1), leaving 0.
                    int moreThanOneButton = 0;
                    foreach (DeviceParameterConversationRuleDto parameterReference in menu.ParameterConversationRules)
                    {
                        if (parameterReference.Button)
                        {
                            // The filter also requires the rule itself to be Shown, so a hidden
                            // button rule produces an empty list and is skipped.
                            List<DeviceParameterEditEntryDto> shownButtons = menu.MenuButtons.FindAll(item => item.ConversationRule.VariableId.Equals(parameterReference.VariableId) && parameterReference.Shown);
                            if (shownButtons.Count == 0)
                            {
                                continue;
                            }
                            // The counter is only reset after it drops below 1, so a new run of
                            // buttons starts only once the previous one has been used up.
                            if (moreThanOneButton < 1)
                            {
                                moreThanOneButton = shownButtons.Count;
                            }
                            DeviceParameterEditEntryDto lastParameterReferenceEditEntry = shownButtons[shownButtons.Count - moreThanOneButton];
                            moreThanOneButton--;
                            allEditEntries.Add(lastParameterReferenceEditEntry);
                        }
                        else
                        {
                            // Matches on DataId, so every subindex entry of the referenced
                            // variable is gathered here.
                            List<DeviceParameterEditEntryDto> parameterReferenceEditEntries = parameterEEList.FindAll(item => item.DeviceParameter.DataId.Equals(parameterReference.VariableId));
                            // Nothing was supplied for this variable, so entries are built from
                            // the parser's own parameters with that DataId. The helper returns
                            // null, and so adds nothing, when the menu has no rule for a given
                            // parameter.
                            if (parameterReferenceEditEntries.Count == 0)
                            {
                                List<DeviceParameterDto> defaultParameters = ioddParser.getParameters().FindAll(item => item.DataId.Equals(parameterReference.VariableId));
                                foreach (DeviceParameterDto defaultParameter in defaultParameters)
                                {
                                    DeviceParameterEditEntryDto defaultParameterEditEntry = CreateEditEntryFromDefaultParameter(menu, defaultParameter, ioddParser, patchWithDefaults);
                                    if (defaultParameterEditEntry != null)
                                    {
                                        parameterReferenceEditEntries.Add(defaultParameterEditEntry);
                                    }
                                }
                            }
                            // A rule that names a subindex must contribute only that element. If
                            // neither the supplied entries nor the fallback list holds it, the
                            // exact DataId and SubIndex pair is looked up in the parser and built
                            // on its own. If that also fails, nothing is added.
                            if (parameterReference.SubIndex.HasValue)
                            {
                                DeviceParameterEditEntryDto specificParam = parameterReferenceEditEntries.Find(item => item.DeviceParameter.ParamSubIndex.Equals(parameterReference.SubIndex));
                                if (specificParam == null)
                                {
                                    DeviceParameterDto defaultSpecificParameter = ioddParser.getParameters().Find(item => item.DataId.Equals(parameterReference.VariableId) && item.ParamSubIndex == parameterReference.SubIndex);
                                    if (defaultSpecificParameter != null)
                                    {
                                        specificParam = CreateEditEntryFromDefaultParameter(menu, defaultSpecificParameter, ioddParser, patchWithDefaults);
                                    }
                                }
                                if (specificParam != null)
                                {
                                    allEditEntries.Add(specificParam);
                                }
                            }
                            else
                            {
                                // A rule without a subindex adds every entry found for the
                                // variable, which may be several subindex elements.
                                foreach (DeviceParameterEditEntryDto parameterReferenceEditEntry in parameterReferenceEditEntries)
                                {
                                    allEditEntries.Add(parameterReferenceEditEntry);
                                }
                            }
                        }
                    }
                    // Submenus receive the full supplied list, not only the entries matched so
                    // far, so their conditions and rules see the same data as this menu.
                    List<DeviceParameterEditEntryDto> referencedEditEntries = FilterParametersUsedInMenu(menu.MenuReferences, parameterEEList, ioddParser, patchWithDefaults);
                    foreach (DeviceParameterEditEntryDto entry in referencedEditEntries)
                    {
                        if (!allEditEntries.Contains(entry))
                        {
                            allEditEntries.Add(entry);
                        }
                    }
                }
            }
            return allEditEntries;
        }

        /// <summary>
        /// Returns null when the menu has no rule for the parameter. When patching is requested, or
        /// the parameter is read-only or write-only, it copies DefaultValue into Value and builds a
        /// normal entry. Otherwise it clears both values, sets the error code string shown, and
        /// builds an error entry. The given parameter object is changed in place in both cases.
        /// </summary>
        private DeviceParameterEditEntryDto CreateEditEntryFromDefaultParameter(DeviceParameterMenuDto menu, DeviceParameterDto match, IoddParser ioddParser, bool patchWithDefaults)
        {
            DeviceParameterConversationRuleDto targetConversationRule = menu.getConversationRuleForParameter(match);
            if (targetConversationRule == null)
            {
                return null;
            }
            else if (patchWithDefaults || match.isReadOnly() || match.isWriteOnly())
            {
                match.Value = match.DefaultValue;
                return ioddParser.getEditEntry(match, targetConversationRule);
            }
            match.Value = null;
            match.DefaultValue = null;
            match.ErrorCode = "128|32";
            return ioddParser.createErrorEntryForParameter(match, targetConversationRule);
        }

        /// <summary>
        /// Wraps the hex string and index into a single exchange item and gathers every parser
        /// parameter with that index, for example all subindex elements of one record. It then
        /// hands both to the converter, which sets the values on those parameter objects before
        /// they are returned.
        /// </summary>
        public List<DeviceParameterDto> GetParameterByRawValue(int index, string hexValue, string vendorId, string deviceId, string productId)
        {
            List<DeviceParameterExchangeDto> exchangeList = new List<DeviceParameterExchangeDto>();
            exchangeList.Add(new DeviceParameterExchangeDto(hexValue, index, null));

            // The culture argument is null here because only values are needed, not localized
            // texts.
            IoddParser iop = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, null);
            List<DeviceParameterDto> allParameters = new List<DeviceParameterDto>();
            foreach (DeviceParameterDto parameter in iop.getParameters())
            {
                if (parameter.ParamIndex == index)
                {
                    allParameters.Add(parameter);
                }
            }
            // Passing false for onlyErrors means a non-error item is decoded as hex instead of
            // being skipped.
            convertExchangeItemsToParameters(exchangeList, allParameters, false, vendorId, deviceId);

            return allParameters;
        }

        /// <summary>
        /// Works in two passes. The first builds an error entry or a normal entry for each
        /// parameter whose rule is not a button. Menus are then filtered against those entries so
        /// that button lookups only see menus whose conditions currently hold. The second pass
        /// adds, for each write-only parameter whose rule is a button, the first button entry with
        /// the same index and value.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetEditEntriesByParameters(List<DeviceParameterDto> parameters, string vendorId, string deviceId, string productId, string locale)
        {
            List<DeviceParameterEditEntryDto> editEntries = new List<DeviceParameterEditEntryDto>();

            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));
            List<DeviceParameterMenuDto> menus = ioddParser.getMenus();

            foreach (DeviceParameterDto parameter in parameters)
            {
                DeviceParameterConversationRuleDto targetConversationRule = DeviceParameterConversationRuleDto.GetExactConversationRuleForParameter(parameter, menus, parameters, false);

                if (targetConversationRule != null && !targetConversationRule.Button)
                {
                    if (parameter.isError())
                    {
                        editEntries.Add(ioddParser.createErrorEntryForParameter(parameter, targetConversationRule));
                    }
                    else if (!targetConversationRule.Button)
                    {
                        editEntries.Add(ioddParser.getEditEntry(parameter, targetConversationRule));
                    }
                }
            }

            // The filter has to run after the first pass because menu conditions are compared
            // against the values in the entries built there.
            menus = FilterParameterMenusByEditEntries(menus, editEntries, ioddParser);
            List<DeviceParameterEditEntryDto> menuButtons = GetMenuButtonsFromMenu(menus);

            // Only write-only parameters are checked here, since button rules were skipped in the
            // first pass.
            foreach (DeviceParameterDto parameter in parameters.FindAll(p => p.isWriteOnly()))
            {
                DeviceParameterConversationRuleDto targetConversationRule = DeviceParameterConversationRuleDto.GetExactConversationRuleForParameter(parameter, menus, parameters, false);
                if (targetConversationRule != null && targetConversationRule.Button)
                {
                    DeviceParameterEditEntryDto entry = menuButtons.Find(item => item.DeviceParameter.ParamIndex == parameter.ParamIndex
                        && item.DeviceParameter.Value == parameter.Value);

                    if (entry != null)
                    {
                        editEntries.Add(entry);
                    }
                }
            }
            return editEntries;
        }

        /// <summary>
        /// Depth first, with each submenu's buttons placed before the buttons of the menu that
        /// references it.
        /// </summary>
        private List<DeviceParameterEditEntryDto> GetMenuButtonsFromMenu(List<DeviceParameterMenuDto> menuList)
        {
            List<DeviceParameterEditEntryDto> buttons = new List<DeviceParameterEditEntryDto>();
            foreach (DeviceParameterMenuDto menu in menuList)
            {
                List<DeviceParameterEditEntryDto> subMenuButtons = GetMenuButtonsFromMenu(menu.MenuReferences);
                buttons.AddRange(subMenuButtons);
                buttons.AddRange(menu.MenuButtons);
            }
            return buttons;
        }

        /// <summary>
        /// Asks the parser to turn an edit entry back into its parameter object.
        /// </summary>
        public DeviceParameterDto GetParameterByParameterEditEntry(DeviceParameterEditEntryDto editEntry, string vendorId, string deviceId, string productId)
        {
            return IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo("")).getBean(editEntry);
        }

        /// <summary>
        /// Produces at most one exchange item per parameter index, through the converter further
        /// down.
        /// </summary>
        public List<DeviceParameterExchangeDto> GetRawDataForParameters(List<DeviceParameterDto> parameters, string vendorId, string deviceId, string productId)
        {
            return convertParameterListToExchangeItems(parameters, vendorId, deviceId, productId);
        }

        /// <summary>
        /// Builds an exporter from the device info and entries and returns its file bytes.
        /// </summary>
        public byte[] CreateParameterFileExport(IoddDeviceInfoDto deviceInfo, List<DeviceParameterEditEntryDto> editEntries)
        {
            ParameterFileExporter fileExporter = new ParameterFileExporter(deviceInfo, editEntries);
            return fileExporter.CreateParameterFile();
        }

        /// <summary>
        /// The extended export is built from one device object, which is its only input.
        /// </summary>
        public byte[] CreateParameterFileExportExtended(DeviceSearchExtendedDto oDevice)
        {
            ParameterFileExporter fileExporter = new ParameterFileExporter(oDevice);

            return fileExporter.CreateParameterFileExtended();

        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and parses them as XML. Any failure, including a null array,
        /// is rethrown as the import-format error, and the original exception is discarded. The
        /// parsed document is then read with the requested culture.
        /// </summary>
        public ParameterFileInfoDto GetParametersAndDeviceInfoByParameterFile(byte[] file, string locale)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(Encoding.UTF8.GetString(file));
            }
            catch
            {
                throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
            }

            ParameterFileImporter fileImporter = new ParameterFileImporter(xmlDocument);
            return fileImporter.getFileContent(generateCultureInfo(locale));
        }

        /// <summary>
        /// Uses the same decode and parse step as above, but reads the file through the importer's
        /// extended, hierarchical content method.
        /// </summary>
        public HierarchicalParameterFileInfoDto GetParametersAndDeviceInfoByParameterFileForMultipleDevices(byte[] file, string locale)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(Encoding.UTF8.GetString(file));
            }
            catch
            {
                throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
            }

            ParameterFileImporter fileImporter = new ParameterFileImporter(xmlDocument);

            return fileImporter.getExtendedFileContent(generateCultureInfo(locale));
        }

        /// <summary>
        /// Uses the same parse step, but passes the device ids to the importer along with the
        /// culture.
        /// </summary>
        public ParameterFileInfoDto GetParametersByParameterFileForDevice(byte[] file, string vendorId, string deviceId, string productId, string locale)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(Encoding.UTF8.GetString(file));
            }
            catch
            {
                throw new ZennetraDefaultException(BackendErrorCode.IoddParameterImportFileInvalidFormat);
            }

            ParameterFileImporter fileImporter = new ParameterFileImporter(xmlDocument);
            return fileImporter.getFileContent(vendorId, deviceId, productId, generateCultureInfo(locale));
        }

        /// <summary>
        /// Passes a null product id, so only vendor and device select the parser.
        /// </summary>
        public string GetVendorUrl(string vendorId, string deviceId, string locale)
        {
            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, generateCultureInfo(locale));
            return ioddParser.GetVendorUrl();
        }

        /// <summary>
        /// Merges a new parameter set into an earlier one. With no old parameters it is just the
        /// normal pipeline on the new ones. Otherwise it first runs the pipeline on the new set,
        /// which can add menu-required parameters. Each resulting parameter is matched to old ones
        /// by index and subindex, then merged. The merged list goes through the pipeline again, so
        /// menu filtering reflects the merged values.
        /// </summary>
        public List<DeviceParameterEditEntryDto> GetEditEntryUpdateByParameters(List<DeviceParameterDto> oldParameterDtos, List<DeviceParameterDto> newParameterDtos, string vendorId, string deviceId, string productId, string locale, bool patchWithDefaults)
        {
            IoddParser ioddParser = IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(productId, deviceId, vendorId, generateCultureInfo(locale));

            List<DeviceParameterDto> mergedParameterDtos = new List<DeviceParameterDto>();
            if (oldParameterDtos.Count == 0)
            {
                return GetParameterEditEntriesByDeviceAndParameters(ioddParser, newParameterDtos, patchWithDefaults);
            }

            GetParameterEditEntriesByDeviceAndParameters(ioddParser, newParameterDtos, patchWithDefaults).ForEach(newEditEntry =>
            {
                DeviceParameterDto newParameter = newEditEntry.DeviceParameter;
                List<DeviceParameterDto> oldMatchingParameters = oldParameterDtos.FindAll(item => item.ParamIndex.Equals(newParameter.ParamIndex) && item.ParamSubIndex.Equals(newParameter.ParamSubIndex));
                // Several old matches are accepted only for write-only parameters. Any other kind
                // throws a plain Exception.
                if (oldMatchingParameters.Count > 1)
                {
                    if (newParameter.AccessRights == "wo")
                    {
                        mergedParameterDtos.Add(newParameter);
                    }
                    else
                    {
                        throw new System.Exception("This should not be reached, check oldParameter for duplicates!");
                    }
                }
                else if (oldMatchingParameters.Count == 1)
                {
                    // The old value becomes the reference default, for example an old value of "5"
                    // gives a DefaultValue of "5".
                    newParameter.DefaultValue = oldMatchingParameters[0].Value;
                    // The parameter was not in the caller's new list, so it was added by the
                    // pipeline. In that case the old value is carried over as the current value.
                    if (newParameterDtos.Find(item => item.ParamIndex.Equals(newParameter.ParamIndex) && item.ParamSubIndex.Equals(newParameter.ParamSubIndex)) == null)
                    {
                        newParameter.Value = oldMatchingParameters[0].Value;
                    }
                    else if (!oldMatchingParameters[0].isError())
                    {
                        newParameter.resetErrorCode();
                    }
                    mergedParameterDtos.Add(newParameter);
                }
                else
                {
                    mergedParameterDtos.Add(newParameter);
                }
            });

            return GetParameterEditEntriesByDeviceAndParameters(ioddParser, mergedParameterDtos, patchWithDefaults);
        }

        /// <summary>
        /// Uses the default English culture and no product id, so results depend only on vendor and
        /// device.
        /// </summary>
        public List<DeviceParameterDto> GetParameters(string vendorId, string deviceId)
        {
            return IoddFilesManager.GetInstance().GetIoddParserInstanceThreadSafe(null, deviceId, vendorId, getDefaultCulture()).getParameters();
        }

        /// <summary>
        /// Returns one placeholder exchange item per distinct index, in the order each index first
        /// appears. Each item has a null hex value and the "0" argument shown.
        /// </summary>
        public List<DeviceParameterExchangeDto> GetRawData(string vendorId, string deviceId)
        {
            List<DeviceParameterExchangeDto> dtos = new List<DeviceParameterExchangeDto>();
            foreach (DeviceParameterDto parameter in GetParameters(vendorId, deviceId))
            {
                if (!dtos.Exists(x => x.ParamIndex == parameter.ParamIndex))
                {
                    dtos.Add(new DeviceParameterExchangeDto(null, parameter.ParamIndex, "0"));
                }
            }
            return dtos;
        }

        /// <summary>
        /// Skips entries whose key converts to 0, and a null key also converts to 0.
        /// Convert.ToInt16 throws on keys that are not numeric or fall outside the Int16 range.
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public Dictionary<string, string> GetBlobObjectIDs(string vendorId, string deviceId, string locale)
        {
            Dictionary<string, string> blobObjectIDs = new Dictionary<string, string>();

            List<ComboboxStringEntryDto> edGetBlobObjectIdComboBoxEntries = IoddFilesManager.GetInstance()
                .GetIoddParserInstanceThreadSafe(null, deviceId,
                vendorId, generateCultureInfo(locale)).GetBlobObjectIDs();

            foreach (ComboboxStringEntryDto comboBoxItemDto in edGetBlobObjectIdComboBoxEntries)
            {
                if (Convert.ToInt16(comboBoxItemDto.Key) != 0)
                {
                    blobObjectIDs.Add(comboBoxItemDto.Key, comboBoxItemDto.Value);
                }
            }

            return blobObjectIDs;
        }

        /// <summary>
        /// Maps each distinct parameter index to the bit length the parser computes for its record,
        /// leaving out indexes where the result is null. The process-data lengths are optionally
        /// stored under the parser's reserved index constants. The indexer is used there, so those
        /// entries overwrite any existing value with the same key.
        /// </summary>
        public Dictionary<int, int> GetParameterIndexLengths(string vendorId, string deviceId, bool includeProcessData)
        {
            Dictionary<int, int> indexBitlengthMap = new Dictionary<int, int>();

            // Gets the parser through IoddParser.GetInstance directly, with no product id and the
            // default culture.
            IoddParser ioddParser = IoddParser.GetInstance(null, deviceId, vendorId, getDefaultCulture());

            HashSet<int> indexes = new HashSet<int>(GetParameters(vendorId, deviceId).Select(p => p.ParamIndex));

            foreach (int index in indexes)
            {
                int? calculatedByteLength = ioddParser.getRecordBitlengthForParameterIndex(index);
                if (calculatedByteLength.HasValue)
                {
                    indexBitlengthMap.Add(index, calculatedByteLength.Value);
                }
            }

            if (includeProcessData)
            {
                int? processDataInBitlength = IoddServiceFactory.GetInstance().GetIoddServiceProcessItems().GetProcessDataInBitlength(vendorId, deviceId);
                if (processDataInBitlength.HasValue)
                {
                    indexBitlengthMap[IoddParser.PARAMETER_INDEX_PROCESS_DATA_IN] = processDataInBitlength.Value;
                }
                int? processDataOutByteLength = IoddServiceFactory.GetInstance().GetIoddServiceProcessItems().GetProcessDataOutBitlength(vendorId, deviceId);
                if (processDataOutByteLength.HasValue)
                {
                    indexBitlengthMap[IoddParser.PARAMETER_INDEX_PROCESS_DATA_OUT] = processDataOutByteLength.Value;
                }

            }


            return indexBitlengthMap;
        }

        /// <summary>
        /// Builds one IoddParameterIndex per distinct index in the input, in order of first
        /// appearance. Edit entries are made for the given parameters, and any subindex elements of
        /// the same index that are missing are added through GetEditEntriesByParameters. Each index
        /// gets its total bit length, including the process-data keys. Each entry becomes an
        /// IoddParameter with limits, layout, type, value and select-box items.
        /// </summary>
        public List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntries.IoddParameterIndex> ConvertParameterDtoToIoddParameter(string vendorId, string deviceId, List<DeviceParameterDto> parameterDtos)
        {
            IoddParser ioddParser = IoddParser.GetInstance(null, deviceId, vendorId, getDefaultCulture());
            List<DeviceParameterEditEntryDto> editEntries = GetParameterEditEntriesByParameters(parameterDtos, false, ioddParser.getMenus(), ioddParser);
            

            Dictionary<int, int> dictBitlengthForIndex = GetParameterIndexLengths(vendorId, deviceId, true);
            List<DeviceParameterDto> allDeviceParameters = GetParameters(vendorId, deviceId);

            foreach (DeviceParameterDto selectedParameter in parameterDtos)
            {
                List<DeviceParameterEditEntryDto> selectedEditEntries = editEntries.Where(x => x.DeviceParameter.ParamIndex == selectedParameter.ParamIndex).ToList();
                // Compares against every device parameter sharing the index, so sibling subindices
                // that the caller did not pass still get entries and the record is described
                // completely.
                foreach (DeviceParameterDto parameterHidden in allDeviceParameters.Where(x => x.ParamIndex == selectedParameter.ParamIndex).ToList())
                {
                    if (!selectedEditEntries.Exists(x => x.DeviceParameter.ParamSubIndex == parameterHidden.ParamSubIndex))
                    {
                        // Uses English and no product id. The call may add no entries, or more
                        // than one when write-only button matches are found.
                        editEntries.AddRange(GetEditEntriesByParameters(new List<DeviceParameterDto>() { parameterHidden }, vendorId, deviceId, null, "en"));
                    }
                }
            }
            
            HashSet<IoddParameterIndex> allParameters = new HashSet<IoddParameterIndex>();
            foreach (DeviceParameterDto parameter in parameterDtos)
            {
                // Stops a second parameter with an index already handled from producing another
                // index object.
                if (!allParameters.Any(x => x.Index == parameter.ParamIndex))
                {
                    List<DeviceParameterEditEntryDto> selectedEditEntries = editEntries.FindAll(ee => ee.DeviceParameter.ParamIndex == parameter.ParamIndex);
                    // The index is named after the entry whose subindex matches the first
                    // parameter seen for that index, and the name stays null if there is none.
                    DeviceParameterEditEntryDto selectedEditEntry = selectedEditEntries.Find(ee => ee.DeviceParameter.ParamSubIndex == parameter.ParamSubIndex);

                    IoddParameterIndex ioddParameterIndex = new IoddParameterIndex()
                    {
                        Index = parameter.ParamIndex,
                        Parameters = new List<IoddParameter>(),
                        BitLengthComplete = (uint)dictBitlengthForIndex[parameter.ParamIndex],
                        Name = selectedEditEntry?.Name
                    };

                    foreach (DeviceParameterEditEntryDto selectedEditEntriesMatch in selectedEditEntries)
                    {
                        // A failed parse leaves 0. The parse uses the current thread culture.
                        double.TryParse(ioddParser.getLowerValue(selectedEditEntriesMatch.DeviceParameter), out double tempMin);
                        double.TryParse(ioddParser.getUpperValue(selectedEditEntriesMatch.DeviceParameter), out double tempMax);

                        // For string types the parser's limits are replaced by the entry's
                        // MaxValue when it has one.
                        if (selectedEditEntriesMatch.DeviceParameter.IsKindOfDatatypeString())
                        {
                            if (selectedEditEntriesMatch.MaxValue != null)
                            {
                                tempMax = (double)selectedEditEntriesMatch.MaxValue;
                            }
                        }

                        // Missing bit length or offset become 0, and the current value is stored
                        // as the DefaultValue.
                        IoddParameter ioddParameter = new IoddParameter()
                        {
                            Min = tempMin,
                            Max = tempMax,
                            BitLength = selectedEditEntriesMatch.DeviceParameter.BitLength ?? 0,
                            BitOffset = selectedEditEntriesMatch.DeviceParameter.BitOffset ?? 0,
                            DataType = selectedEditEntriesMatch.DeviceParameter.DataType,
                            DefaultValue = selectedEditEntriesMatch.DeviceParameter.Value,
                            IsReadOnly = selectedEditEntriesMatch.DeviceParameter.isReadOnly(),
                            Name = selectedEditEntriesMatch.Name,
                            Subindex = selectedEditEntriesMatch.DeviceParameter.ParamSubIndex,
                            SelectBoxItems = CreateSelectBoxItems(selectedEditEntriesMatch.Combo)

                        };
                        ioddParameterIndex.Parameters.Add(ioddParameter);
                    }
                    allParameters.Add(ioddParameterIndex);
                }
            }
            return allParameters.ToList();
        }

        /// <summary>
        /// Copies combo entries key by key, and a repeated key throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, string> CreateSelectBoxItems(ComboboxStringListDto combobox)
        {
            Dictionary<string, string> selectBoxItems = new Dictionary<string, string>();
            foreach (ComboboxStringEntryDto comboBoxItemDto in combobox.ComboboxStringEntryList)
            {
                selectBoxItems.Add(comboBoxItemDto.Key, comboBoxItemDto.Value);
            }
            return selectBoxItems;
        }

        /// <summary>
        /// A new CultureInfo is created on each call.
        /// </summary>
        public static CultureInfo getDefaultCulture()
        {
            return new CultureInfo("en"); // default fallback is english
        }

        /// <summary>
        /// Turns underscore locales into culture names, so "de_DE" becomes "de-DE". An unknown name
        /// throws CultureNotFoundException and a null locale throws on Replace. Both are caught and
        /// fall back to English.
        /// </summary>
        public static CultureInfo generateCultureInfo(string locale)
        {
            try
            {
                return CultureInfo.GetCultureInfo(locale.Replace('_', '-'));
            }
            catch
            {
                return getDefaultCulture(); // default fallback is english
            }
        }

        /// <summary>
        /// Error items have their raw value stored on the matching parameters. Other items are
        /// decoded from hex into the parameters unless onlyErrors is set. The parser is obtained
        /// with no product id and no culture.
        /// </summary>
        static void convertExchangeItemsToParameters(List<DeviceParameterExchangeDto> exchangeList, List<DeviceParameterDto> parameters, bool onlyErrors, string vendorId, string deviceId)
        {
            IoddParser iop = IoddParser.GetInstance(null, deviceId, vendorId, null);

            foreach (DeviceParameterExchangeDto exchange in exchangeList)
            {
                if (exchange.isError())
                {
                    IoddConversationHelper.setRawValue(exchange, parameters);
                }
                else if (!onlyErrors)
                {
                    IoddConversationHelper.setHexValue(iop, exchange, parameters, true);
                }
            }
        }

        /// <summary>
        /// Emits at most one exchange item per index. GetHexValue gets the whole list so it can
        /// combine all subindex values of that index, so [64/1, 64/2, 65/1] gives at most two
        /// items. When the hex is null the index is not recorded, and a later parameter with the
        /// same index tries again.
        /// </summary>
        private static List<DeviceParameterExchangeDto> convertParameterListToExchangeItems(List<DeviceParameterDto> parameterList, string vendor, string device, string productid)
        {
            List<DeviceParameterExchangeDto> exchangeList = new List<DeviceParameterExchangeDto>();
            List<int> dataIds = new List<int>();

            foreach (DeviceParameterDto parameter in parameterList)
            {
                if (!dataIds.Contains(parameter.ParamIndex))
                {
                    string hexValue = IoddConversationHelper.GetHexValue(parameter.ParamIndex, parameterList, productid, device, vendor, getDefaultCulture());
                    if (hexValue != null)
                    {
                        DeviceParameterExchangeDto exchangeItem = new DeviceParameterExchangeDto(hexValue, parameter.ParamIndex);

                        exchangeList.Add(exchangeItem);
                        dataIds.Add(parameter.ParamIndex);
                    }
                }
            }
            return exchangeList;
        }

        /// <summary>
        /// An error parameter always gets an error entry, even when its rule is null. A parameter
        /// without an error needs a rule and onlyErrors off, and is otherwise dropped.
        /// </summary>
        private List<DeviceParameterEditEntryDto> GetParameterEditEntriesByParameters(List<DeviceParameterDto> parameters, bool onlyErrors, List<DeviceParameterMenuDto> menus, IoddParser ioddParser)
        {
            List<DeviceParameterEditEntryDto> editEntries = new List<DeviceParameterEditEntryDto>();
            foreach (DeviceParameterDto parameter in parameters)
            {
                DeviceParameterConversationRuleDto targetConversationRule = DeviceParameterConversationRuleDto.GetExactConversationRuleForParameter(parameter, menus, parameters, false);
                if (parameter.isError())
                {
                    editEntries.Add(ioddParser.createErrorEntryForParameter(parameter, targetConversationRule));
                }
                else if (!onlyErrors && targetConversationRule != null)
                {
                    editEntries.Add(ioddParser.getEditEntry(parameter, targetConversationRule));
                }
            }
            return editEntries;
        }

        /// <summary>
        /// Returns the ParentMenuId of the first rule found depth first whose VariableId equals the
        /// parameter's DataId, or null when none matches anywhere in the tree.
        /// </summary>
        private static string getMenuIdForParameter(DeviceParameterDto targetParameter, List<DeviceParameterMenuDto> menus)
        {
            foreach (DeviceParameterMenuDto menu in menus)
            {
                foreach (DeviceParameterConversationRuleDto convRule in menu.ParameterConversationRules)
                {
                    if (convRule.VariableId.Equals(targetParameter.DataId))
                    {
                        return convRule.ParentMenuId;
                    }
                }
                string foundDataId = getMenuIdForParameter(targetParameter, menu.MenuReferences);
                if (foundDataId != null)
                {
                    return foundDataId;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats conditions as alternatives. A menu with no conditions always qualifies; otherwise
        /// one parameter satisfying one condition is enough. An empty parameter list fails any menu
        /// that has conditions.
        /// </summary>
        private static bool isMenuAppropriateToParameterConditions(List<DeviceParameterDto> allParameters, DeviceParameterMenuDto menu)
        {
            if (menu.MenuConditions.Count == 0)
            {
                return true;
            }
            foreach (DeviceParameterDto parameter in allParameters)
            {
                foreach (DeviceParameterMenuConditionDto condition in menu.MenuConditions)
                {
                    if (condition.isAppropiate(parameter))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new filtered tree and leaves the input tree unchanged. Menus whose conditions
        /// fail are dropped along with their submenus, leaf menus are reused as they are, and menus
        /// with submenus are copied with their references filtered recursively.
        /// </summary>
        private List<DeviceParameterMenuDto> FilterParameterMenusByEditEntries(List<DeviceParameterMenuDto> menuList, List<DeviceParameterEditEntryDto> parameterList, IoddParser ioddParser)
        {
            List<DeviceParameterMenuDto> parameterMenuList = new List<DeviceParameterMenuDto>();
            List<DeviceParameterDto> allDeviceParameters = ioddParser.getParameters();

            foreach (DeviceParameterMenuDto currentMenu in menuList)
            {
                // A menu with no conditions counts as fulfilled from the start.
                bool isMenuConditionFulfilled = currentMenu.MenuConditions.Count > 0 ? false : true;

                foreach (DeviceParameterMenuConditionDto condition in currentMenu.MenuConditions)
                {
                    // Looks first for a supplied entry with the same DataId and subindex. If there
                    // is none, it wraps the parser's first parameter with that DataId, of any
                    // subindex, so its value can be compared.
                    DeviceParameterEditEntryDto editEntry = parameterList.Find(item => item.DeviceParameter.DataId.Equals(condition.DataId) && item.DeviceParameter.ParamSubIndex == condition.SubIndex);
                    if (editEntry == null)
                    {
                        editEntry = new DeviceParameterEditEntryDto();
                        editEntry.DeviceParameter = allDeviceParameters.Find(item => item.DataId.Equals(condition.DataId));
                    }
                    // One matching condition is enough, so the loop stops at the first match.
                    if (editEntry.DeviceParameter.Value == condition.Value)
                    {
                        isMenuConditionFulfilled = true;
                        break;
                    }
                }

                if (isMenuConditionFulfilled)
                {
                    if (currentMenu.MenuReferences.Count == 0)
                    {
                        parameterMenuList.Add(currentMenu);
                    }
                    else
                    {
                        // Copies the menu so that replacing MenuReferences below does not change
                        // the input menu. The other lists are shared with the original.
                        DeviceParameterMenuDto menu = currentMenu.GetMenuShallowCopy();
                        menu.ParameterConversationRules = currentMenu.ParameterConversationRules;
                        menu.MenuConditions = currentMenu.MenuConditions;
                        menu.MenuButtons = currentMenu.MenuButtons;
                        menu.MenuReferences = FilterParameterMenusByEditEntries(currentMenu.MenuReferences, parameterList, ioddParser);
                        parameterMenuList.Add(menu);
                    }
                }
            }
            return parameterMenuList;
        }
    }
}
