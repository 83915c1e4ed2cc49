/*
 * Builds the device menus of a version 1.0.1 device description for one language, as a map of
 * DeviceParameterMenuDto keyed by menu id. getMenuItem walks the menu collection,
 * AddMenuItemToDictionary creates or reuses each menu object, and AddMenuContent sorts every menu
 * item into a record-item reference, a variable reference or a sub-menu reference. Sub-menus are
 * processed recursively the first time they are met, sharing one menuMap that also serves as the
 * visited set. Button items are resolved by getButtonEntry, either through the standard variable
 * references for system commands and direct parameters 1, or through ordinary variables via
 * SearchParameterButton. A per-instance counter gives every menu item a running order number
 * across all menus.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    // Class to transform the menu data for the 1_0_1 IODD
    internal class MenuDataTransformer_1_0_1
    {
        // Logger to log the data from this class.
        private readonly ILogger<MenuDataTransformer_1_0_1> _logger;

        // Data transfer object for the IODD device.
        private IoddDeviceDto_1_0_1 mIoddDeviceDto;

        /// <summary>
        /// Running order number stamped on each conversation rule; it is incremented once per menu
        /// item of any kind and never reset, so numbering continues across later getMenuItem calls
        /// on the same instance.
        /// </summary>
        private ushort menuElementOrderNumber;

        /// <summary>
        /// The device object supplies localized texts and standard direct parameter references, and
        /// it collects the variable ids used in menu conditions.
        /// </summary>
        public MenuDataTransformer_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto)
        {
            _logger = IoddServiceFactory.GetLogger<MenuDataTransformer_1_0_1>();
            mIoddDeviceDto = pIoddDeviceDto;
        }

        // Add a menu item to the menu map.
        private DeviceParameterMenuDto AddMenuItemToDictionary(Dictionary<string, DeviceParameterMenuDto> menuMap, IoddObjects_1_0_1.MenuT menuT, string languageKey)
        {
            // Returning the existing object makes the call idempotent, so the top-level loop and
            // the sub-menu path can both call it without creating duplicates.
            if (menuMap.ContainsKey(menuT.id))
            {
                return menuMap[menuT.id];
            }

            // Evaluate the name of the menu item.
            string menuName;
            // Without a Name element the menu id becomes the display name; with a Name whose text
            // is not found, menuName stays null and is passed on as null.
            if (menuT.Name != null)
            {
                var textId = menuT.Name.textId;
                menuName = mIoddDeviceDto.getLocalizedText(languageKey, textId);
                if (menuName != null)
                {
                    menuName = menuName.Trim();
                }
            }
            else
            {
                menuName = menuT.id;
            }

            // Create the menu item.
            var menuDto = new DeviceParameterMenuDto(
                menuT.id,
                menuName,
                false,
                null);

            // Add the menu item to the menu map.
            menuMap.Add(menuT.id, menuDto);

            // The new object is already in menuMap here, so later lookups by this id return the
            // same instance.
            return menuDto;

        }

        // Add the content of a menu item to the menu map.       
        private void AddMenuContent(Object item, IoddObjects_1_0_1.MenuT menuT, DeviceParameterMenuDto sbean, Dictionary<string, IoddObjects_1_0_1.StdVariableRefT> pRefVariablen, Dictionary<string, IoddObjects_1_0_1.VariableT> pVariablen, string languageKey, IoddObjects_1_0_1.MenuT[] pCollection, Dictionary<string, DeviceParameterMenuDto> menuMap)
        {
            // Incremented before the item type is checked, so sub-menu references also use a
            // number; items [A, sub-menu with X, B] get A=1, the reference 2, X=3, B=4, because
            // recursion runs in between.
            menuElementOrderNumber++;
            if (item is IoddObjects_1_0_1.UIRecordItemRefT)
            {
                IoddObjects_1_0_1.UIRecordItemRefT record = (IoddObjects_1_0_1.UIRecordItemRefT)item;

                string variableId = record.variableId;

                string displayFormat = null;
                if (record.displayFormatSpecified)
                {
                    displayFormat = record.displayFormat.ToString();
                }

                string gradient = null;
                if (record.gradientSpecified)
                {
                    gradient = Convert.ToString(record.gradient);
                    // Convert.ToString follows the current culture, so a value written as "0,5" is
                    // normalised to "0.5".
                    gradient = gradient.Replace(",", ".");
                }

                string offset = null;
                if (record.offsetSpecified)
                {
                    offset = Convert.ToString(record.offset);
                    offset = offset.Replace(",", ".");
                }

                string unitCode = record.unitCode;
                // Unlike the optional fields above, the subindex is converted even when it was not
                // specified.
                string subindex = Convert.ToString(record.subindex);

                string buttonValue = record.buttonValue;

                string accessRightRestriction = null;
                if (record.accessRightRestrictionSpecified)
                {
                    accessRightRestriction = record.accessRightRestriction.ToString();
                }

                var conversationRule = new DeviceParameterConversationRuleDto(variableId, gradient, offset, unitCode, displayFormat, subindex, menuT.id, accessRightRestriction, menuElementOrderNumber);

                // Three button cases: a standard direct parameter with a button value leaves the
                // display format as it is; any other button value forces the "Button" format; a
                // "button" display format without a value uses the placeholder value "button".
                if (mIoddDeviceDto.getStdDirectParameterRef(record.variableId) != null && buttonValue != null)
                {
                    var bValue = buttonValue;

                    var buttonEntry = this.getButtonEntry(bValue, variableId, pVariablen, pRefVariablen, conversationRule, languageKey);
                    if (buttonEntry != null)
                    {
                        sbean.MenuButtons.Add(buttonEntry);
                    }

                    conversationRule.Button = true;
                }
                else if (buttonValue != null)
                {
                    var bvalue = buttonValue;
                    // Set before getButtonEntry so the button entry is built from a rule already
                    // marked as a button.
                    conversationRule.DisplayFormat = "Button";
                    conversationRule.Button = true;

                    var buttonEntry = this.getButtonEntry(bvalue, variableId, pVariablen, pRefVariablen, conversationRule, languageKey);
                    if (buttonEntry != null)
                    {
                        sbean.MenuButtons.Add(buttonEntry);
                    }

                }
                else if (displayFormat != null && displayFormat.ToLower(CultureInfo.InvariantCulture).Equals("button"))
                {
                    // Simulate button value, only the name is dynamically set.
                    var buttonValueInfo = "button";
                    conversationRule.DisplayFormat = "Button";
                    conversationRule.Button = true;

                    // Set the button value info.
                    DeviceParameterEditEntryDto value = this.getButtonEntry(buttonValueInfo, variableId, pVariablen, pRefVariablen, conversationRule, languageKey);
                    if (value != null)
                    {
                        sbean.MenuButtons.Add(value);
                    }

                }
                // The rule is added whether or not a button entry could be resolved.
                sbean.ParameterConversationRules.Add(conversationRule);
            }
            else if (item is IoddObjects_1_0_1.UIVariableRefT)
            {
                IoddObjects_1_0_1.UIVariableRefT varRef = (IoddObjects_1_0_1.UIVariableRefT)item;
                string variableId = varRef.variableId;

                string displayFormat = null;
                if (varRef.displayFormatSpecified)
                {
                    displayFormat = varRef.displayFormat.ToString();
                }

                string gradient = null;
                if (varRef.gradientSpecified)
                {
                    gradient = Convert.ToString(varRef.gradient);
                    gradient = gradient.Replace(",", ".");
                }

                string offset = null;
                if (varRef.offsetSpecified)
                {
                    offset = Convert.ToString(varRef.offset);
                    offset = offset.Replace(",", ".");
                }

                string unitCode = varRef.unitCode;
                // Variable references carry no subindex, so SearchParameterButton later matches
                // parameters by default value or enum key rather than by subindex.
                string subindex = null;

                string buttonValue = varRef.buttonValue;


                string accessRightRestriction = null;
                if (varRef.accessRightRestrictionSpecified)
                {
                    accessRightRestriction = varRef.accessRightRestriction.ToString();
                }

                var conversationRule = new DeviceParameterConversationRuleDto(variableId, gradient, offset, unitCode, displayFormat, subindex, menuT.id, accessRightRestriction, menuElementOrderNumber);

                if (buttonValue != null)
                {
                    var bValue = buttonValue;
                    var buttonEntry = this.getButtonEntry(bValue, variableId, pVariablen, pRefVariablen, conversationRule, languageKey);
                    if (buttonEntry != null)
                    {
                        sbean.MenuButtons.Add(buttonEntry);
                    }
                    // Flag is set after the entry is built, and the display format stays as given,
                    // unlike the record-item branch.
                    conversationRule.Button = true;
                }
                else if (displayFormat != null && displayFormat.ToLower(CultureInfo.InvariantCulture).Equals("button"))
                {
                    // Simulate button value, only the name is dynamically set.
                    var buttonValueInfo = "button";
                    var buttonEntry = this.getButtonEntry(buttonValueInfo, variableId, pVariablen, pRefVariablen, conversationRule, languageKey);
                    if (buttonEntry != null)
                    {
                        sbean.MenuButtons.Add(buttonEntry);
                    }
                    conversationRule.Button = true;

                }
                sbean.ParameterConversationRules.Add(conversationRule);
            }
            else if (item is IoddObjects_1_0_1.UIMenuRefT)
            {
                IoddObjects_1_0_1.UIMenuRefT menuRef = (IoddObjects_1_0_1.UIMenuRefT)item;

                // Search menu of menu ref.
                IoddObjects_1_0_1.MenuT menu = pCollection.First(x => x.id.Equals(menuRef.menuId));

                // Add menu to current device parameter menu, but first look into the dictionary whether the menu already exists.
                bool menuAlreadyAdded = false;
                // An entry in menuMap means the menu was already built or is being built higher up
                // the call chain, so its contents are not visited again; this stops endless
                // recursion on circular references.
                if (!menuMap.TryGetValue(menuRef.menuId, out DeviceParameterMenuDto newSubMenu))
                {
                    newSubMenu = AddMenuItemToDictionary(menuMap, menu, languageKey);
                }
                else
                {
                    // The menu already exists so skip further processing of this menu to avoid 
                    // recursion errors for circual menu references.
                    menuAlreadyAdded = true;
                }

                // Only add the menu once to the menu references.
                DeviceParameterMenuDto existingMenuRef = sbean.MenuReferences.FirstOrDefault(x => x.MenuId.Equals(menuRef.menuId));
                // All menu objects come from menuMap, so the reference stored here is the same
                // instance that other parents referencing this menu hold.
                if (existingMenuRef == null)
                {
                    existingMenuRef = newSubMenu;
                    sbean.MenuReferences.Add(existingMenuRef);
                }

                // Create the menu item condition if existend.
                if (menuRef.Condition != null)
                {
                    // The subindex passed here is converted even when unspecified, and the
                    // SubIndex property is set again just below from the specified flag.
                    var menuCondition = new DeviceParameterMenuConditionDto(
                        menuRef.Condition.variableId,
                        System.Convert.ToString(menuRef.Condition.value),
                        System.Convert.ToString(menuRef.Condition.subindex),
                        existingMenuRef.MenuId);

                    // Add the subindex if specified.
                    if (menuRef.Condition.subindexSpecified)
                    {
                        var subindex = System.Convert.ToString(menuRef.Condition.subindex);
                        // Round-trips through a string to set the nullable int; an unspecified
                        // subindex leaves SubIndex null instead of the default value.
                        menuCondition.SubIndex = int.Parse(subindex);
                    }
                    else
                    {
                        menuCondition.SubIndex = null;
                    }

                    // Store this variable id to condition variables 
                    mIoddDeviceDto.AddConditionVariable(menuRef.Condition.variableId);

                    // Conditions accumulate on the shared menu object, one per referencing item
                    // that has a condition, so they show wherever that menu is referenced.
                    existingMenuRef.MenuConditions.Add(menuCondition);
                }

                // If the menu has not already been added, add the localization and do recursion.
                if (!menuAlreadyAdded)
                {
                    // Next add menu and it's content to temporary sub menu.
                    foreach (Object subItem in menu.Items)
                    {
                        // Recursion fills the sub-menu object with the same collections and map,
                        // so its items receive order numbers before the parent's next item.
                        this.AddMenuContent(subItem, menu, existingMenuRef, pRefVariablen, pVariablen, languageKey, pCollection, menuMap);
                    }
                }
            }
        }

        // Get all menu items of the device.
        public Dictionary<string, DeviceParameterMenuDto> getMenuItem(IoddObjects_1_0_1.MenuT[] pCollection, Dictionary<string, IoddObjects_1_0_1.VariableT> pVariablen, Dictionary<string, IoddObjects_1_0_1.StdVariableRefT> pRefVariablen, IoddStandardObjects_1_0_1.IODDStandardDefinitionsT pStandardDefinition, string languageKey)
        {
            // A null collection yields null rather than an empty map, so callers must check for
            // it.
            if (pCollection == null)
            {
                return null;
            }

            var menuMap = new Dictionary<string, DeviceParameterMenuDto>();

            foreach (var menu in pCollection)
            {
                // Menus already built as sub-menus of an earlier entry are skipped; every menu in
                // pCollection still ends up in the map exactly once.
                if (!menuMap.ContainsKey(menu.id))
                {
                    // Add menu to device menu and menu to menu map.
                    var menuDto = AddMenuItemToDictionary(menuMap, menu, languageKey);

                    // Now build content of the menu.
                    foreach (var item in menu.Items)
                    {
                        this.AddMenuContent(item, menu, menuDto, pRefVariablen, pVariablen, languageKey, pCollection, menuMap);
                    }
                }
            }

            // The map holds top-level and nested menus alike, keyed by menu id.
            return menuMap;

        }

        // Get button entry with the value info (eg. Delete current device data or Reset device) 
        // generated with SystemCommand or DirectParameters 1 references.
        private DeviceParameterEditEntryDto getButtonEntry(string buttonValue, string parameterId, Dictionary<string, IoddObjects_1_0_1.VariableT> pVariablen, Dictionary<string, IoddObjects_1_0_1.StdVariableRefT> pRefVariablen, DeviceParameterConversationRuleDto conversationRule, string languageKey)
        {
            // Check for standard definition.
            if ("V_SystemCommand".Equals(parameterId) || "V_DirectParameters_1".Equals(parameterId))
            {

                // Search the variableRef to find the correct value.
                // The default value is at least set as name.
                if (pRefVariablen.ContainsKey(parameterId))
                {
                    // Only these two standard ids use the standard variable references; if the id
                    // is missing from pRefVariablen a warning is logged and null is returned.
                    IoddObjects_1_0_1.StdVariableRefT stdVariable = pRefVariablen[parameterId];

                    var variableDto = mIoddDeviceDto.getVariablePerId(parameterId);

                    // Get the value of button value as string info (name of the button)
                    // A value info is only set if for "V_SystemCommand" if the value info references the ID 
                    // or the value of SystemCommand directly.
                    // For "V_DirectParameters_1" the uint-Value must be determined first.
                    ButtonValueDto buttonValueDto = null;

                    // Evaluate the value info info of the system value object.
                    if (stdVariable.Items != null)
                    {
                        foreach (var objectVal in stdVariable.Items)
                        {
                            // The first item for which the variable object produces a button value
                            // wins; later items are not checked.
                            buttonValueDto = variableDto.getSystemValueButtonObject(buttonValue, objectVal, languageKey);
                            if (buttonValueDto != null)
                            {
                                break;
                            }
                        }
                    }
                    else if (stdVariable.StdRecordItemRef != null)
                    {
                        // DirectParameters_1
                        foreach (var record in stdVariable.StdRecordItemRef)
                        {
                            // GetValueOrDefault turns a null subindex into 0, but the null check
                            // on the right then fails, so a rule without a subindex never matches
                            // a record and no value is found here.
                            if (record.subindex == conversationRule.SubIndex.GetValueOrDefault() && conversationRule.SubIndex != null)
                            {
                                // Found subindex.
                                if (record.Items == null)
                                {
                                    // The search stops at the first record with a matching
                                    // subindex, whether or not it has items or a matching value.
                                    break;
                                }

                                foreach (var recordItem in record.Items)
                                {
                                    if (recordItem is IoddObjects_1_0_1.StdDataItemRefTSingleValue)
                                    {

                                        IoddObjects_1_0_1.StdDataItemRefTSingleValue single = (IoddObjects_1_0_1.StdDataItemRefTSingleValue)recordItem;
                                        // Values are compared as strings; e.g. button value "1"
                                        // matches a single value "1" under the rule's subindex,
                                        // and its localized name, or the value itself, becomes the
                                        // button name.
                                        if (single.value.Equals(buttonValue))
                                        {
                                            buttonValueDto = new ButtonValueDto();
                                            buttonValueDto.buttonValue = buttonValue;
                                            buttonValueDto.diplayFormat = "Button";
                                            if (single.Name != null)
                                            {
                                                buttonValueDto.name = mIoddDeviceDto.getLocalizedText(languageKey, single.Name.textId);
                                            }
                                            else
                                            {
                                                buttonValueDto.name = buttonValue;
                                            }

                                            break;
                                        }
                                    }
                                }

                                break;
                            }
                        }

                    }
                    else
                    {
                        // Idendity
                        IoddObjects_1_0_1.StdSingleValueRefT stdSingleValue = new IoddObjects_1_0_1.StdSingleValueRefT();
                        // With neither value list nor record items, a single value equal to the
                        // button value is created so the variable object can still resolve a name.
                        stdSingleValue.value = buttonValue;
                        buttonValueDto = variableDto.getSystemValueButtonObject(buttonValue, stdSingleValue, languageKey);
                    }


                    // Fallback shows the raw value as the button name and leaves the display
                    // format unset.
                    if (buttonValueDto == null)
                    {
                        // If no value info found, set buttonvalue as button value info.
                        buttonValueDto = new ButtonValueDto();
                        buttonValueDto.buttonValue = buttonValue;
                        buttonValueDto.name = buttonValue;
                    }

                    // Get the store index for the memory variableId
                    int? index = AbstractVariableDto.GetIndexForStandardParameterId(parameterId);
                    // Ids without a known standard index fall back to the system command index.
                    if (!index.HasValue)
                    {
                        index = DeviceSystemCommandDto.PARAM_SYSTEMCOMMAND_INDEX;
                    }

                    // Set SystemCommand as parameter fr this button.
                    var deviceParameter = new DeviceParameterDto(
                            parameterId,
                            "STD_TI_SystemCommand",
                            buttonValue,
                            "UIntegerT",
                            null,
                            DeviceSystemCommandDto.PARAM_SYSTEMCOMMAND_BITLENGTH,
                            index.Value,
                            null,
                            "wo",
                            "0",
                            null
                           );

                    // Get localized text for parameter.
                    var localizedText = mIoddDeviceDto.getLocalizedText(languageKey, deviceParameter.Parameter);

                    // Return button entry with name found.
                    var buttonEntry = new DeviceParameterEditEntryDto(
                        deviceParameter,
                        localizedText,
                        buttonValueDto.name,
                        "",
                        false,
                        deviceParameter.isReadOnly(),
                        conversationRule,
                        buttonValueDto.diplayFormat,
                        null,
                        null,
                        null,
                        null,
                        null,
                        deviceParameter.Value,
                        false);

                    // Copies the entry's default, which was given the parameter's value, back into
                    // the parameter, as SearchParameterButton also does.
                    buttonEntry.DeviceParameter
                        .Value = buttonEntry.DefaultValue;
                    return buttonEntry;
                }
                else
                {
                    // No entry is built; execution falls through to the final null return.
                    _logger.LogWarning("VariableRef id=" + parameterId + " not present in variable.");
                }

            }
            else
            {
                // Search in variables and std direct parameter refs.
                // First search normal variable without specific parameter id.
                if (pVariablen.ContainsKey(parameterId))
                {
                    IoddObjects_1_0_1.VariableT variable = pVariablen[parameterId];
                    // A new wrapper is created on every call for an ordinary variable.
                    VariableDto_1_0_1 variableDto = new VariableDto_1_0_1(mIoddDeviceDto, variable);

                    // Return only parameter with corresponding value.
                    return this.SearchParameterButton(variableDto, buttonValue, conversationRule, languageKey);
                }
                else
                {
                    // Search in standard parameters
                    var stdVariable = mIoddDeviceDto.getStdDirectParameterRef(parameterId);
                    if (stdVariable != null)
                    {
                        // The cast throws if the stored standard reference is of another type.
                        VariableDto_1_0_1 variableDto = (VariableDto_1_0_1)stdVariable;
                        return this.SearchParameterButton(variableDto, buttonValue, conversationRule, languageKey);
                    }
                }
            }

            // Null means no button could be resolved; callers then add the conversation rule
            // without a button entry.
            return null;
        }

        // Search the parameter to display the value of the button
        private DeviceParameterEditEntryDto SearchParameterButton(VariableDto_1_0_1 variableDto, string buttonValue, DeviceParameterConversationRuleDto conversationRule, string languageKey)
        {

            // Return only parameter with corresponding value.
            foreach (DeviceParameterDto parameter in variableDto.getDeviceParameter())
            {
                // With a subindex on the rule only the parameter with that subindex is taken, and
                // it is returned without comparing its value to the button value.
                if (conversationRule.SubIndex != null && parameter.ParamSubIndex != conversationRule.SubIndex)
                {
                    continue;
                }
                // Without a subindex a parameter qualifies if its default equals the button value
                // or its enum list has that key; e.g. button "130", default "0", enum keys 128 and
                // 130 qualifies through the enum.
                if (conversationRule.SubIndex == null && (parameter.DefaultValue == null || !parameter.DefaultValue.Equals(buttonValue)))
                {
                    if (variableDto.getEnums(parameter.ParamSubIndex).Find(cb => cb.Key == buttonValue) == null)
                    {
                        continue;
                    }
                }

                // The first qualifying parameter is returned, built with the button value and with
                // its value set to the entry's default.
                var entry = variableDto.getEditEntry(parameter, conversationRule, languageKey, buttonValue);
                entry.DeviceParameter.Value = entry.DefaultValue;
                return entry;
            }

            // Null when no parameter of the variable qualifies.
            return null;
        }

    }
}
