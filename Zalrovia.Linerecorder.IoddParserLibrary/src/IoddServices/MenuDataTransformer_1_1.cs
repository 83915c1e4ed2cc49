/*
 * Turns MenuT menu definitions into DeviceParameterMenuDto objects keyed by menu id. getMenuItem
 * walks each menu in the array, creating its DTO through AddMenuItemToDictionary and passing each
 * of its items to AddMenuContent. AddMenuContent records a conversation rule for each variable or
 * record-item reference, builds button entries through getButtonEntry and SearchParameterButton,
 * and follows menu references recursively into sub-menus. The shared menu map decides whether a
 * menu's content is expanded: only the call that first adds a menu walks its items, so repeated or
 * cyclic references are not expanded twice. The instance-wide menuElementOrderNumber counter gives
 * each handled item a running order number.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal class MenuDataTransformer_1_1
    {
        #region Members

        private Microsoft.Extensions.Logging.ILogger<MenuDataTransformer_1_1> _logger;
        /// <summary>
        /// Device DTO used for localized texts, direct parameter overlays, variable lookup and
        /// registering condition variables; set once in the constructor.
        /// </summary>
        private IoddDeviceDto_1_1 mIoddDeviceDto = null;
        /// <summary>
        /// Incremented once per item handled by AddMenuContent, including menu references and
        /// nested items, and never reset, so a second getMenuItem call on the same instance
        /// continues numbering where the first stopped.
        /// </summary>
        private UInt16 menuElementOrderNumber = 0;

        #endregion

        #region Constructor

        public MenuDataTransformer_1_1(IoddDeviceDto_1_1 pIoddDeviceDto)
        {
            _logger = IoddServiceFactory.GetLogger<MenuDataTransformer_1_1>();
            mIoddDeviceDto = pIoddDeviceDto;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the DTO already stored for menuT.id, or creates and stores one, so each menu id
        /// maps to a single DTO object shared by every reference to it. The name is the trimmed
        /// localized text for the menu's Name text id; without a Name element, the menu id is used
        /// as the name.
        /// </summary>
        private DeviceParameterMenuDto AddMenuItemToDictionary(Dictionary<string, DeviceParameterMenuDto> menuMap, MenuT menuT, string languageKey)
        {
            if (menuMap.ContainsKey(menuT.id))
            {
                return menuMap[menuT.id];
            }                

            string name = null;
            if (menuT.Name != null)
            {
                name = menuT.Name.textId;
                // When this lookup yields null, the name stays null; the id fallback below applies
                // only when the Name element is missing.
                name = mIoddDeviceDto.getLocalizedText(languageKey, name);
                if (name != null)
                {
                    name = name.Trim();
                }
            }
            else
            {
                name = menuT.id;
            }
            DeviceParameterMenuDto newMenuDto = new DeviceParameterMenuDto(menuT.id, name, false, null);
            menuMap.Add(menuT.id, newMenuDto);
            return newMenuDto;
        }

        /// <summary>
        /// Handles one item of menuT and attaches the result to sbean, the DTO of the menu that
        /// holds the item. Record-item and variable references each add one conversation rule
        /// tagged with menuT.id and the current order number, plus a button entry when the item is
        /// a button. Menu references link the sub-menu and, when it is first seen, expand it by
        /// recursing over its items. Items of any other type only consume an order number.
        /// </summary>
        private void AddMenuContent(object item, MenuT menuT, DeviceParameterMenuDto sbean, Dictionary<String, StdVariableRefT> pRefVariablen, Dictionary<String, VariableCollectionTVariable> pVariablen, String languageKey, MenuT[] pCollection, Dictionary<string, DeviceParameterMenuDto> menuMap)
        {
            // Incremented before the type check, so every item, nested ones included, takes a
            // number in walk order: items A (variable), M (reference to a new menu with two
            // variables) and B give A=1, M=2, the nested variables 3 and 4, and B=5.
            menuElementOrderNumber++;
            if (item is UIRecordItemRefT)
            {                
                UIRecordItemRefT variablenRef = (UIRecordItemRefT)item;
                String parameterId = variablenRef.variableId;
                String displayFormat = variablenRef.displayFormat;
                String gradient = null;
                if (variablenRef.gradientSpecified)
                {
                    // Convert.ToString follows the current culture; replacing the comma keeps a
                    // decimal point, so a gradient of 0.5 becomes "0.5" even where the culture
                    // would write "0,5".
                    gradient = Convert.ToString(variablenRef.gradient);
                    gradient = gradient.Replace(",", ".");
                }
                String offset = null;
                if (variablenRef.offsetSpecified)
                {
                    offset = Convert.ToString(variablenRef.offset);
                    offset = offset.Replace(",", ".");
                }
                String unitCode = variablenRef.unitCode;
                // Record items carry a subindex, so the rule is tied to one element of the record;
                // plain variable references pass none.
                String subindex = Convert.ToString(variablenRef.subindex);

                ButtonT buttonDisplayFormat = variablenRef.Button;
                String description = null;
                if (buttonDisplayFormat != null && buttonDisplayFormat.Description != null)
                {
                    description = buttonDisplayFormat.Description.textId;
                }
                
                String accessRightRestriction = null;
                if (variablenRef.accessRightRestrictionSpecified)
                {
                    accessRightRestriction = variablenRef.accessRightRestriction.ToString();
                }

                DeviceParameterConversationRuleDto conversationRule = new DeviceParameterConversationRuleDto(parameterId, gradient, 
                    offset,
                    unitCode, displayFormat, subindex, menuT.id, accessRightRestriction, menuElementOrderNumber);
                // There are three button cases. A variable with a direct parameter overlay and a
                // Button element keeps its original display format, and it is flagged as a button
                // only after getButtonEntry has received the rule. Any other Button element forces
                // display format "Button". With no Button element, a display format of "button" in
                // any letter case makes a button whose value is the literal "button".
                if (mIoddDeviceDto.getDirectParameterOverlay(variablenRef.variableId) != null && buttonDisplayFormat != null)
                {
                    String buttononValue = buttonDisplayFormat.buttonValue;
                    DeviceParameterEditEntryDto button = getButtonEntry(buttononValue,
                        parameterId, pVariablen, pRefVariablen,
                        conversationRule, languageKey, description);
                    if (button != null)
                    {
                        sbean.MenuButtons.Add(button);
                    }
                    conversationRule.Button = true;
                }
                else if (buttonDisplayFormat != null)
                {
                    String buttononValue = buttonDisplayFormat.buttonValue;
                    conversationRule.DisplayFormat = "Button";
                    conversationRule.Button = true;
                    DeviceParameterEditEntryDto button = getButtonEntry(buttononValue,
                            parameterId, pVariablen, pRefVariablen,
                            conversationRule, languageKey, description);
                    if (button != null)
                    {
                        sbean.MenuButtons.Add(button);
                    }
                }
                else if (displayFormat != null && displayFormat.ToLower(CultureInfo.InvariantCulture).Equals("button"))
                {
                    String buttononValue = "button";
                    conversationRule.DisplayFormat = "Button";
                    conversationRule.Button = true;
                    DeviceParameterEditEntryDto button = getButtonEntry(buttononValue,
                                parameterId, pVariablen, pRefVariablen,
                                conversationRule, languageKey, description);
                    if (button != null)
                    {
                        sbean.MenuButtons.Add(button);
                    }
                }

                // The rule is added in every case, button or not, so each record-item reference
                // leaves exactly one rule on the menu.
                sbean.ParameterConversationRules.Add(conversationRule);
            }
            else if (item is UIVariableRefT)
            {
                UIVariableRefT variablenRef = (UIVariableRefT)item;
                String parameterId = variablenRef.variableId;
                String displayFormat = variablenRef.displayFormat;
                String gradient = null;
                if (variablenRef.gradientSpecified)
                {
                    gradient = Convert.ToString(variablenRef.gradient);
                    gradient = gradient.Replace(",", ".");
                }
                String offset = null;
                if (variablenRef.offsetSpecified)
                {
                    offset = Convert.ToString(variablenRef.offset);
                    offset = offset.Replace(",", ".");
                }
                String unitCode = variablenRef.unitCode;
                String subindex = null;
                ButtonT buttonDisplayFormat = variablenRef.Button;
                String description = null;
                if (buttonDisplayFormat != null && buttonDisplayFormat.Description != null)
                {
                    description = buttonDisplayFormat.Description.textId;
                }

                String accessRightRestriction = null;
                if (variablenRef.accessRightRestrictionSpecified)
                {
                    accessRightRestriction = variablenRef.accessRightRestriction.ToString();
                }
                DeviceParameterConversationRuleDto conversationRule = new DeviceParameterConversationRuleDto(
                        parameterId, gradient,
                        offset,
                        unitCode, displayFormat, subindex, menuT.id, accessRightRestriction, menuElementOrderNumber);

                // Unlike record items, a variable's Button element always forces display format
                // "Button", whether or not a direct parameter overlay exists.
                if (buttonDisplayFormat != null)
                {
                    String buttononValue = buttonDisplayFormat.buttonValue;
                    conversationRule.DisplayFormat = "Button";                    
                    conversationRule.Button = true;
                    DeviceParameterEditEntryDto button = getButtonEntry(buttononValue,
                                parameterId, pVariablen, pRefVariablen,
                                conversationRule, languageKey, description);
                    if (button != null)
                    {
                        button.DeviceParameter.Value = button.DefaultValue;
                        sbean.MenuButtons.Add(button);
                    }
                }
                else if (displayFormat != null && displayFormat.ToLower(CultureInfo.InvariantCulture).Equals("button"))
                {
                    String buttononValue = "button";
                    conversationRule.DisplayFormat = "Button";
                    conversationRule.Button = true;
                    DeviceParameterEditEntryDto button = getButtonEntry(buttononValue,
                                parameterId, pVariablen, pRefVariablen,
                                conversationRule, languageKey, description);
                    if (button != null)
                    {
                        sbean.MenuButtons.Add(button);
                    }
                }
                sbean.ParameterConversationRules.Add(conversationRule);
                return;
            }
            else if (item is UIMenuRefT)
            {
                UIMenuRefT menuRef = (UIMenuRefT)item;
                // First() throws InvalidOperationException when the referenced menu id is not
                // present in pCollection.
                MenuT nextMenu = (from x in pCollection where x.id.Equals(menuRef.menuId) select x).First();
                bool menuAleadtyExists = false;
                DeviceParameterMenuDto subMenuOfMenuT;
                // A menu already in the map, whether it was added at top level or through another
                // reference, is reused and marked as existing so its items are not walked again.
                // This also ends the recursion for menus that reference each other.
                if (!menuMap.TryGetValue(menuRef.menuId, out subMenuOfMenuT))
                {
                    subMenuOfMenuT = AddMenuItemToDictionary(menuMap, nextMenu, languageKey);
                }
                else
                {
                    menuAleadtyExists = true;
                }

                // A sub-menu is listed at most once in the parent's MenuReferences, even when the
                // parent references it several times.
                DeviceParameterMenuDto subMenuOfMenuRef = (from x in sbean.MenuReferences where x.MenuId.Equals(menuRef.menuId) select x).FirstOrDefault();
                if (subMenuOfMenuRef == null)
                {
                    subMenuOfMenuRef = subMenuOfMenuT;
                    sbean.MenuReferences.Add(subMenuOfMenuRef);
                }

                // Conditions are attached to the sub-menu DTO itself, which is shared through the
                // map, so conditions from every reference to that sub-menu accumulate on one
                // object.
                if (menuRef.Condition != null)
                {
                    DeviceParameterMenuConditionDto cond = new DeviceParameterMenuConditionDto(menuRef.Condition.variableId,
                        Convert.ToString(menuRef.Condition.value), Convert.ToString(menuRef.Condition.subindex), subMenuOfMenuRef.MenuId);
                    // The constructor received the subindex as a string even when none was
                    // specified; SubIndex is then overwritten with the parsed number, or with null
                    // when no subindex was specified.
                    if (menuRef.Condition.subindexSpecified)
                    {
                        string subidx = Convert.ToString(menuRef.Condition.subindex);
                        cond.SubIndex = Int32.Parse(subidx);
                    }
                    else
                    {
                        cond.SubIndex = null;
                    }

                    // The variable that a condition tests is registered on the device DTO, once
                    // for each conditional reference.
                    mIoddDeviceDto.AddConditionVariable(menuRef.Condition.variableId);
                    subMenuOfMenuRef.MenuConditions.Add(cond);
                }

                // Only the call that added the sub-menu to the map walks its items. Those items
                // are added to the sub-menu DTO, and their rules are tagged with the sub-menu's
                // id.
                if (!menuAleadtyExists)
                {
                    foreach (object MenuT in nextMenu.Items)
                    {
                        AddMenuContent(MenuT, nextMenu, subMenuOfMenuRef, pRefVariablen, pVariablen, languageKey, pCollection, menuMap);
                    }
                }                
            }
        }

        /// <summary>
        /// Builds the menu dictionary, keyed by menu id, from the given menu collection.
        /// </summary>
        public Dictionary<string, DeviceParameterMenuDto> getMenuItem(MenuT[] pCollection,
            Dictionary<String, VariableCollectionTVariable> pVariablen,
            Dictionary<String, StdVariableRefT> pRefVariablen,
            IoddStandardObjects_1_1.IODDStandardDefinitionsT pStandardDefinition,
            String languageKey)
        {
            // A null collection returns null rather than an empty map; an empty array gives an
            // empty map.
            if (pCollection == null)
            {
                return null;
            }
            Dictionary<string, DeviceParameterMenuDto> menuMap = new Dictionary<string, DeviceParameterMenuDto>();

            // Menus are visited in array order. A menu already added through a reference from an
            // earlier menu was expanded at that point and is skipped here, so each menu's items
            // are processed once.
            foreach (MenuT menuT in pCollection)
            {
                //add new Menu if necessary
                if (menuMap.ContainsKey(menuT.id))
                    continue;
                DeviceParameterMenuDto sbean = AddMenuItemToDictionary(menuMap, menuT, languageKey);

                foreach (object item in menuT.Items)
                {
                    AddMenuContent(item, menuT, sbean, pRefVariablen, pVariablen, languageKey, pCollection, menuMap);
                }
            }
            // Holds one entry per distinct menu id in pCollection, covering top-level menus and
            // referenced sub-menus alike.
            return menuMap;
        }

        /// <summary>
        /// Builds the edit entry for a button with value buttonValue on the variable parameterId,
        /// or returns null. V_SystemCommand and V_DirectParameters_1 are built directly from their
        /// standard variable reference. Other ids are looked up first in pVariablen, then as direct
        /// parameter overlays, and are resolved through SearchParameterButton.
        /// </summary>
        private DeviceParameterEditEntryDto getButtonEntry( 
            String buttonValue,
            String parameterId,
            Dictionary<String, VariableCollectionTVariable> pVariablen,
            Dictionary<String, StdVariableRefT> pRefVariablen,
            DeviceParameterConversationRuleDto conversationRule,
            String languageKey, String descriptionId)
        {
            string descriptionTranslated = null;
            // The description is translated only when a text id is given; otherwise the entry gets
            // a null description.
            if (!string.IsNullOrEmpty(descriptionId))
            {
                descriptionTranslated = mIoddDeviceDto.getLocalizedText(languageKey, descriptionId);
            }
            if ("V_SystemCommand".Equals(parameterId) || "V_DirectParameters_1".Equals(parameterId))
            {
                // Without a reference entry for the standard id, a warning is logged and the
                // method returns null.
                if (pRefVariablen.ContainsKey(parameterId))
                {
                    StdVariableRefT variableRef = pRefVariablen[parameterId];
                    var variable = mIoddDeviceDto.getVariablePerId(parameterId);
                    ButtonValueDto buttonValueDto = null;
                    // The button's display data comes from the first source that yields it. First,
                    // the reference's Items are each offered to getSystemValueButtonObject until
                    // one returns non-null. Next comes the record item that matches the rule's
                    // subindex. Last, a single value built from buttonValue alone is used.
                    if (variableRef.Items != null)
                    {
                        foreach (object item in variableRef.Items)
                        {
                            buttonValueDto = variable.getSystemValueButtonObject(buttonValue, item, languageKey);
                            if (buttonValueDto != null)
                                break;
                        }
                    }
                    else if (variableRef.StdRecordItemRef != null)
                    {
                        foreach (StdRecordItemRefT recordItemRef in variableRef.StdRecordItemRef)
                        {
                            //check first if subindex exist and if yes then the subindex must match the conversation rule
                            if (recordItemRef.subindex == conversationRule.SubIndex.GetValueOrDefault() && conversationRule.SubIndex.HasValue)
                            {
                                if (recordItemRef.Items != null)
                                {
                                    foreach (object item in recordItemRef.Items)
                                    {
                                        if (item is StdDataItemRefTSingleValue)
                                        {
                                            StdDataItemRefTSingleValue singleValue = (StdDataItemRefTSingleValue)item;
                                            if (singleValue.value.Equals(buttonValue))
                                            {
                                                buttonValueDto = new ButtonValueDto();
                                                buttonValueDto.buttonValue = buttonValue;
                                                buttonValueDto.diplayFormat = "Button";
                                                if (singleValue.Name != null)
                                                {
                                                    buttonValueDto.name = mIoddDeviceDto.getLocalizedText(languageKey, singleValue.Name.textId);
                                                }
                                                else
                                                {
                                                    buttonValueDto.name = buttonValue;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The loop stops at the first record item with the matching
                                // subindex, whether or not one of its single values equalled
                                // buttonValue.
                                break;
                            }
                        }
                    }
                    else
                    {
                        StdSingleValueRefT singleValue = new StdSingleValueRefT();
                        singleValue.value = buttonValue;
                        buttonValueDto = variable.getSystemValueButtonObject(buttonValue, singleValue, languageKey);
                    }

                    // Fallback: a button named after its raw value, with no display format set.
                    if (buttonValueDto == null)
                    {
                        buttonValueDto = new ButtonValueDto();
                        buttonValueDto.buttonValue = buttonValue;
                        buttonValueDto.name = buttonValue;
                    }

                    // The index comes from the standard parameter id when one is known for it;
                    // otherwise the system command index is used.
                    int? idx = AbstractVariableDto.GetIndexForStandardParameterId(parameterId);

                    if (!idx.HasValue) {
                        idx = DeviceSystemCommandDto.PARAM_SYSTEMCOMMAND_INDEX;
                    }

                    // Both standard ids share the fixed text id, type, bit length and access
                    // arguments here; only parameterId and the index differ between them.
                    DeviceParameterDto p = new DeviceParameterDto(parameterId,
                        "STD_TN_SystemCommand",
                        buttonValue,
                        "UIntegerT", 
                        null, 
                        DeviceSystemCommandDto.PARAM_SYSTEMCOMMAND_BITLENGTH,
                        idx.Value,
                        null,
                        "wo", "0", null);

                    var translated = mIoddDeviceDto.getLocalizedText(languageKey, p.Parameter);

                    DeviceParameterEditEntryDto ps =
                          new DeviceParameterEditEntryDto(p, translated,
                              buttonValueDto.name, "", false, p.isReadOnly(), conversationRule, buttonValueDto.diplayFormat,
                              descriptionTranslated, null, null, null, null, p.Value, false);
                    // The parameter holds the entry's default value when it is returned.
                    ps.DeviceParameter.Value = ps.DefaultValue;
                    return ps;
                }
                _logger.LogWarning("VariableRef id=" + parameterId + " not present in variable.");
            }
            else if (pVariablen.ContainsKey(parameterId))
            {
                VariableCollectionTVariable variableRef = pVariablen[parameterId];
                var variableDto = new VariableDto_1_1(mIoddDeviceDto, variableRef);
                return SearchParameterButton(variableDto, buttonValue, conversationRule, languageKey, descriptionTranslated);
            }else
            {
                // As a last resort, a direct parameter overlay is used. It must be a
                // VariableDto_1_1, or the cast throws InvalidCastException.
                var overlay = mIoddDeviceDto.getDirectParameterOverlay(parameterId);
                if (overlay != null)
                {
                    VariableDto_1_1 vdto = (VariableDto_1_1)overlay;
                    return SearchParameterButton(vdto, buttonValue, conversationRule, languageKey, descriptionTranslated);
                }
            }

            // Null when the id matches no standard reference, variable or overlay.
            return null;
        }

        /// <summary>
        /// Returns the edit entry for the first device parameter of variableDto that fits the rule,
        /// or null. When the rule has a SubIndex, only a parameter with that subindex fits, and
        /// buttonValue is not checked. Without a SubIndex, a parameter fits when its default equals
        /// buttonValue or one of its enum entries has buttonValue as its key. Example: with no
        /// SubIndex, buttonValue "3", default "0" and enum keys "1" and "3", the parameter fits
        /// through its enum.
        /// </summary>
        private DeviceParameterEditEntryDto SearchParameterButton(VariableDto_1_1 variableDto, string buttonValue,
            DeviceParameterConversationRuleDto conversationRule, string languageKey, string descriptionTranslated)
        {
            foreach (DeviceParameterDto p in variableDto.getDeviceParameter())
            {
                if ((conversationRule.SubIndex.HasValue &&
                     p.ParamSubIndex != conversationRule.SubIndex) ||
                    (!conversationRule.SubIndex.HasValue &&
                     (p.DefaultValue == null || !p.DefaultValue.Equals(buttonValue)) &&
                     variableDto.getEnums(p.ParamSubIndex).Find(cb => cb.Key == buttonValue) == null))
                {
                    continue;
                }

                DeviceParameterEditEntryDto ps = variableDto.getEditEntry(p, conversationRule, languageKey, buttonValue, descriptionTranslated);
                // The returned entry's parameter value is set to its default.
                ps.DeviceParameter.Value = ps.DefaultValue;
                return ps;
            }

            return null;
        }
        #endregion
    }
}
