/*
 * Describes how a device parameter's value is converted and placed in a menu: a gradient, an
 * offset, a unit, a display format, visibility, button style, parent menu, access right and order.
 * The constructor parses the numeric fields from strings, and the getters turn them back into
 * strings. Matching against a DeviceParameterDto uses the variable id and, where both sides have
 * one, the subindex. The static lookup walks a menu tree three levels deep and collects the rules
 * that match. It then narrows them to one rule, falling back to a rule built from the parameter's
 * own menu. CompareObject reports field-by-field differences into an ObjectCompareDto.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {

    /// <summary>
    /// A rule is tied to one variable id and, optionally, one subindex. isAppropiateForParameter
    /// decides which parameters it applies to.
    /// </summary>
    public class DeviceParameterConversationRuleDto {

        public string VariableId { get; set; }

        public int? SubIndex { get; set; }

        public double? Gradient { get; set; }

        public double? Offset { get; set; }

        public string UnitCode { get; set; }

        public string DisplayFormat { get; set; }

        public bool Shown { get; set; }

        public string ruleType { get; set; }

        public string ParentMenuId { get; set; }

        public bool Button { get; set; }

        public string AccessRight { get; set; }

        public ushort OrderNumber { get; set; }

        /// <summary>
        /// The parsing constructor chains to this one, so every instance starts with Shown true and
        /// Button false unless a caller changes them.
        /// </summary>
        public DeviceParameterConversationRuleDto() {
            Shown = true;
            Button = false;
        }

        /// <summary>
        /// Gradient, Offset and SubIndex are set only when their string is non-empty and parses.
        /// Otherwise they stay null instead of throwing, and callers must treat null as "no value
        /// given". Every other argument is stored exactly as passed.
        /// </summary>
        public DeviceParameterConversationRuleDto(string variableId, string gradient, string offset,
            string unitCode, string displayFormat, string subIndex, string parentMenuId, string accessRight, ushort orderNumber) : this() {
            VariableId = variableId;
            UnitCode = unitCode;
            DisplayFormat = displayFormat;
            ParentMenuId = parentMenuId;
            AccessRight = accessRight;
            OrderNumber = orderNumber;
            // The invariant culture makes the decimal separator a dot on every machine, so "0.1"
            // gives 0.1. NumberStyles.Float does not allow group separators, so "1,5" fails to
            // parse and leaves Gradient null.
            if (!string.IsNullOrEmpty(gradient) && double.TryParse(gradient, NumberStyles.Float, CultureInfo.InvariantCulture, out double gradientValue)) {
                Gradient = gradientValue;
            }
            if (!string.IsNullOrEmpty(offset) && double.TryParse(offset, NumberStyles.Float, CultureInfo.InvariantCulture, out double offsetValue)) {
                Offset = offsetValue;
            }
            if (!string.IsNullOrEmpty(subIndex) && int.TryParse(subIndex, out int subIndexValue)) {
                SubIndex = subIndexValue;
            }
        }

        /// <summary>
        /// Returns the invariant text form, so a value parsed from "0.1" gives back "0.1". Returns
        /// null when no gradient was set.
        /// </summary>
        public string getGradientAsString() {
            if (Gradient.HasValue) {
                return Gradient.Value.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Same scheme as the gradient getter: invariant text, or null when no offset was set.
        /// </summary>
        public string getOffsetAsString() {
            if (Offset.HasValue) {
                return Offset.Value.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Returns the decimal text of the subindex, or null when there is none.
        /// </summary>
        public string getSubIndexAsString() {
            if (SubIndex.HasValue) {
                return SubIndex.Value.ToString();
            }
            return null;
        }

        /// <summary>
        /// When both the rule and the parameter have a subindex, or both lack one, the parameter
        /// must match exactly through isEqual on the data id and subindex. When only one side has a
        /// subindex, the check falls back to the data id alone. So a rule for "V_A" with no
        /// subindex matches a parameter "V_A" with subindex 2 by way of belongsTo.
        /// </summary>
        public bool isAppropiateForParameter(DeviceParameterDto parameter) {
            if ((SubIndex.HasValue && parameter.ParamSubIndex.HasValue) ||
                (!SubIndex.HasValue && !parameter.ParamSubIndex.HasValue)) {
                return parameter.isEqual(VariableId, SubIndex);
            }
            // else, if the main element is target to the rule, but the subelement doen't fit
            return isSameMainVariable(parameter);
        }

        /// <summary>
        /// Compares only the data id and ignores any subindex on either side.
        /// </summary>
        public bool isSameMainVariable(DeviceParameterDto parameter) {
            return parameter.belongsTo(VariableId);
        }

        /// <summary>
        /// Compares object with another of same class
        /// </summary>
        /// <param name="pObjectCompareDto"></param>
        /// <param name="pCompareDto"></param>
        internal void CompareObject(ObjectCompareDto pObjectCompareDto,
            DeviceParameterConversationRuleDto pCompareDto) {
            // compareEqual is set to true before any field is checked. A null comparand sets it to
            // false and reports every listed field against null.
            pObjectCompareDto.compareEqual = true;

            if (pCompareDto == null) {
                pObjectCompareDto.compareEqual = false;

                pObjectCompareDto.checkElement(
                    "VariableId",
                    VariableId,
                    null
                );
                pObjectCompareDto.checkElement(
                    "SubIndex",
                    SubIndex,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Gradient",
                    Gradient,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Offset",
                    Offset,
                    null
                );
                pObjectCompareDto.checkElement(
                    "UnitCode",
                    UnitCode,
                    null
                );
                pObjectCompareDto.checkElement(
                    "DisplayFormat",
                    DisplayFormat,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Shown",
                    Shown,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ruleType",
                    ruleType,
                    null
                );
                pObjectCompareDto.checkElement(
                    "ParentMenuId",
                    ParentMenuId,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Button",
                    Button,
                    null
                );
                return;
            }
            // Checks the fields in a fixed order, each current value against the matching value of
            // the comparand.
            pObjectCompareDto.checkElement(
                "VariableId",
                VariableId,
                pCompareDto.VariableId
            );
            pObjectCompareDto.checkElement(
                "SubIndex",
                SubIndex,
                pCompareDto.SubIndex
            );
            pObjectCompareDto.checkElement(
                "Gradient",
                Gradient,
                pCompareDto.Gradient
            );
            pObjectCompareDto.checkElement(
                "Offset",
                Offset,
                pCompareDto.Offset
            );
            pObjectCompareDto.checkElement(
                "UnitCode",
                UnitCode,
                pCompareDto.UnitCode
            );
            pObjectCompareDto.checkElement(
                "DisplayFormat",
                DisplayFormat,
                pCompareDto.DisplayFormat
            );
            pObjectCompareDto.checkElement(
                "Shown",
                Shown,
                pCompareDto.Shown
            );
            pObjectCompareDto.checkElement(
                "ruleType",
                ruleType,
                pCompareDto.ruleType
            );
            pObjectCompareDto.checkElement(
                "ParentMenuId",
                ParentMenuId,
                pCompareDto.ParentMenuId
            );
            pObjectCompareDto.checkElement(
                "Button",
                Button,
                pCompareDto.Button
            );
        }

        /// <summary>
        /// Helper method to search for conversation rule to search for 
        /// </summary>
        /// <param name="targetParameter"></param>
        /// <param name="allMenus"></param>
        /// <param name="allParameters"></param>
        /// <param name="returnFirstMatch"></param>
        /// <param name="ignoreMenuCondition"></param>
        /// <param name="isParameterShown"></param>
        /// <returns></returns>
        public static List<DeviceParameterConversationRuleDto>
            GetConversationRulesForParameter(DeviceParameterDto targetParameter,
                List<DeviceParameterMenuDto> allMenus, List<DeviceParameterDto> allParameters,
                bool returnFirstMatch, bool ignoreMenuCondition, out bool isParameterShown) {
            // Each top-level menu is always examined. Its submenus, and their own submenus, are
            // examined only if ignoreMenuCondition is true or the menu's conditions are met
            // against allParameters. A third-level menu is reached only through a second-level
            // menu that passed. Matching rules are added in visit order, so result[0] is the first
            // match found.
            isParameterShown = false;
            List<DeviceParameterConversationRuleDto> result = new List<DeviceParameterConversationRuleDto>();
            foreach (DeviceParameterMenuDto menu in allMenus) {
                DeviceParameterConversationRuleDto conversationRule
                    = menu.getConversationRuleForParameter(targetParameter);
                // The non-short-circuit | makes isParameterShown run for every visited menu. The
                // out flag ends up true if any examined menu shows the parameter.
                isParameterShown = isParameterShown | menu.isParameterShown(targetParameter);
                if (conversationRule != null) {
                    result.Add(conversationRule);
                    if (returnFirstMatch) {
                        // With returnFirstMatch set, the method returns as soon as a rule is
                        // found, so menus after it are never examined. isParameterShown then
                        // reflects only the menus seen up to that point.
                        return new List<DeviceParameterConversationRuleDto>() { conversationRule };
                    }
                }
                foreach (DeviceParameterMenuDto submenu in menu.MenuReferences) {
                    if (ignoreMenuCondition ||
                        DeviceParameterMenuDto.isMenuAppropiateToParameterConditions(allParameters,
                        submenu)) {
                        conversationRule = submenu.getConversationRuleForParameter(targetParameter);
                        isParameterShown = isParameterShown | submenu.isParameterShown(targetParameter);
                        if (conversationRule != null) {
                            result.Add(conversationRule);
                            if (returnFirstMatch) {
                                return new List<DeviceParameterConversationRuleDto>() { conversationRule };
                            }
                        }
                        foreach (DeviceParameterMenuDto subSubMenu in submenu.MenuReferences) {
                            if (ignoreMenuCondition ||
                                DeviceParameterMenuDto.isMenuAppropiateToParameterConditions(allParameters,
                                subSubMenu)) {
                                conversationRule =
                                    subSubMenu.getConversationRuleForParameter(targetParameter);
                                if (conversationRule != null) {
                                    result.Add(conversationRule);
                                    if (returnFirstMatch) {
                                        return new List<DeviceParameterConversationRuleDto>() { conversationRule };
                                    }
                                }
                                // At this level the shown flag is ORed after the match check. A
                                // return from the line above therefore happens before this menu's
                                // flag is added.
                                isParameterShown = isParameterShown | subSubMenu.isParameterShown(targetParameter);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets exact  conversation role for parameter.
        /// </summary>
        /// <param name="targetParameter">Target parameter.</param>
        /// <param name="allMenus">All menus.</param>
        /// <param name="allParameters">All parameters.</param>
        /// <param name="returnFirstMatch">Stop at the first matching rule.</param>
        /// <returns>the matching DeviceParameterConversationRuleDto, or null if no menu holds the parameter</returns>
        public static DeviceParameterConversationRuleDto GetExactConversationRuleForParameter(DeviceParameterDto targetParameter,
                    List<DeviceParameterMenuDto> allMenus, List<DeviceParameterDto> allParameters, bool returnFirstMatch) {
            // First pass respects menu conditions. Exactly one match is returned as is. Several
            // matches go to GetBestAccessibleConversationRule, which can only happen when
            // returnFirstMatch is false.
            bool isParameterShown = false;
            List<DeviceParameterConversationRuleDto> conversationRules =
                GetConversationRulesForParameter(targetParameter, allMenus, allParameters, returnFirstMatch,
                false, out isParameterShown);
            if (conversationRules.Count == 1) {
                return conversationRules[0];
            } else if (conversationRules.Count > 0) {
                return GetBestAccessibleConversationRule(conversationRules);
            }
            // Second pass ignores menu conditions and takes the first match in visit order. Its
            // out value replaces the first pass's, so the shown flag used below also counts menus
            // whose conditions are not met.
            conversationRules =
                GetConversationRulesForParameter(targetParameter, allMenus, allParameters, returnFirstMatch,
                true, out isParameterShown);
            if (conversationRules.Count > 0) {
                return conversationRules[0];
            }
            // A null menu id means no menu holds the parameter, and the method returns null as its
            // contract states.
            string menuId = DeviceParameterMenuDto.getMenuIdForParameter(targetParameter, allMenus);
            if (menuId == null) {
                return null;
            }
            // The fallback rule has no gradient, offset, unit or display format, and Button stays
            // false through the default constructor. It keeps only the parent menu, the visibility
            // from the second pass, and the parameter's own id and subindex.
            return new DeviceParameterConversationRuleDto() {
                ParentMenuId = menuId,
                Shown = isParameterShown,
                VariableId = targetParameter.DataId,
                SubIndex = targetParameter.ParamSubIndex
            };
        }

        /// <summary>
        /// Returns the first rule whose AccessRight is null or exactly "rw", a case-sensitive
        /// comparison. If none qualifies, it returns the first rule, and an empty list gives null.
        /// For example, rules with rights "ro" then "rw" yield the second, while "ro" then "wo"
        /// yield the first.
        /// </summary>
        private static DeviceParameterConversationRuleDto GetBestAccessibleConversationRule(
            List<DeviceParameterConversationRuleDto> rules) {
            foreach (DeviceParameterConversationRuleDto rule in rules) {
                if (rule.AccessRight == null || "rw".Equals(rule.AccessRight)) {
                    return rule;
                }
            }

            if (rules.Count > 0) {
                return rules[0];
            }
            return null;
        }
    }
}
