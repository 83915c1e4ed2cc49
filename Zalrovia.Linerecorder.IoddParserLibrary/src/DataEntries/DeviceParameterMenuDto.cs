/*
 * Models one node of a menu tree. Each menu owns child menus, conversation rules that tie
 * parameters to it, display conditions and edit entries. The search methods walk this tree
 * depth-first: IsParameterReferenced and getMenuIdForParameter descend into MenuReferences, while
 * getConversationRuleForParameter and isParameterShown look only at this menu's own rules.
 * CompareObject reports each scalar field to an ObjectCompareDto. The parameterless constructor
 * leaves all four lists null, so the search methods need the four-argument constructor or lists
 * assigned before they are called.
 */
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{

    public class DeviceParameterMenuDto
    {
        public string MenuId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Child menus. The searches recurse here without a depth limit, so these references must
        /// form a tree with no cycles.
        /// </summary>
        public List<DeviceParameterMenuDto> MenuReferences { get; set; }

        /// <summary>
        /// An empty list makes containsParameterConversations return false, and no parameter can
        /// match at this level.
        /// </summary>
        public List<DeviceParameterConversationRuleDto> ParameterConversationRules { get; set; }

        /// <summary>
        /// An empty list makes isMenuAppropiateToParameterConditions accept the menu
        /// unconditionally.
        /// </summary>
        public List<DeviceParameterMenuConditionDto> MenuConditions { get; set; }

        public List<DeviceParameterEditEntryDto> MenuButtons { get; set; }

        public bool RootMenu { get; set; }

        public string RootMenuId { get; set; }

        /// <summary>
        /// Neither constructor sets Level, so it stays 0 until assigned; CompareObject is its only
        /// reader here.
        /// </summary>
        public int Level { get; set; }

        public DeviceParameterMenuDto(string menuId, string name, bool isRootMenu, string rootMenuId)
        {
            MenuId = menuId;
            Name = name;

            // The lists start empty rather than null so the foreach loops and Count checks below
            // can run without null checks.
            MenuReferences = new List<DeviceParameterMenuDto>();
            ParameterConversationRules = new List<DeviceParameterConversationRuleDto>();
            MenuConditions = new List<DeviceParameterMenuConditionDto>();
            MenuButtons = new List<DeviceParameterEditEntryDto>();

            RootMenu = isRootMenu;
            RootMenuId = rootMenuId;
        }

        /// <summary>
        /// für Test
        /// </summary>
        public DeviceParameterMenuDto()
        {
        }

        /// <summary>
        /// returns a one element less deep clone of the object, called shallowClone
        /// </summary>
        /// <returns></returns>
        public DeviceParameterMenuDto GetMenuShallowCopy()
        {
            // MemberwiseClone copies the list references, not the lists. The copy shares child
            // menus, rules, conditions and buttons with the original, so adding to a list on one
            // shows on both.
            return (DeviceParameterMenuDto)this.MemberwiseClone();
        }

        public bool containsParameterConversations()
        {
            return this.ParameterConversationRules.Count>0;
        }

        /// <summary>
        /// Diese Prüfung nur am File2! Im File1 ist alles enthalten!
        /// </summary>
        /// <param name="variableId"></param>
        /// <param name="subindex"></param>
        /// <returns></returns>
        public bool IsParameterReferenced ( string variableId, int? subindex )
        {
            // Builds a throwaway parameter carrying only DataId and ParamSubIndex so the private
            // overload can be reused; a null subindex is passed through unchanged.
            DeviceParameterDto par = new DeviceParameterDto ();
            par.DataId = variableId;
            par.ParamSubIndex = subindex;

            return this.IsParameterReferenced ( par );
        }

        /// <summary>
        /// Diese Prüfung nur am File2! Im File1 ist alles enthalten!
        /// </summary>
        /// <param name="parameterDto"></param>
        /// <returns></returns>
        private bool IsParameterReferenced ( DeviceParameterDto parameterDto )
        {
            // Checks this menu's own rules first, then each child menu in list order, and returns
            // true on the first match without visiting the rest.
            foreach (DeviceParameterConversationRuleDto item in ParameterConversationRules)
            {
                if (item.isAppropiateForParameter ( parameterDto ))
                {
                    return true;
                }
            }

            foreach (DeviceParameterMenuDto item in MenuReferences)
            {
                if (item.IsParameterReferenced ( parameterDto ))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Diese Prüfung nur am File2! Im File1 ist alles enthalten!
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public DeviceParameterConversationRuleDto getConversationRuleForParameter ( DeviceParameterDto parameter )
        {
            // Returns the first matching rule in list order. Child menus are not searched, and
            // null means no rule of this menu applies.
            foreach (DeviceParameterConversationRuleDto item in this.ParameterConversationRules)
            {
                if (item.isAppropiateForParameter ( parameter ))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Diese Prüfung nur am File2! Im File1 ist alles enthalten!
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool isParameterShown ( DeviceParameterDto parameter )
        {
            // Uses isSameMainVariable rather than isAppropiateForParameter, so it can answer
            // differently from getConversationRuleForParameter; child menus are not searched.
            foreach (DeviceParameterConversationRuleDto item in this.ParameterConversationRules)
            {
                if (item.isSameMainVariable ( parameter ))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// vergleicht ein DeviceParameterMenuDto mit diesem Objekt
        /// </summary>
        /// <param name="pObjectCompareDto"></param>
        /// <param name="pCompareDto"></param>
        internal void CompareObject ( ObjectCompareDto pObjectCompareDto, DeviceParameterMenuDto pCompareDto )
        {
            // With no counterpart, each of the five fields is checked against null.
            if (pCompareDto == null)
            {
                pObjectCompareDto.checkElement ( "MenuId", this.MenuId, null );
                pObjectCompareDto.checkElement ( "Name", this.Name, null );
                pObjectCompareDto.checkElement ( "RootMenu", this.RootMenu, null );
                pObjectCompareDto.checkElement ( "RootMenuId", this.RootMenuId, null );
                pObjectCompareDto.checkElement ( "Level", this.Level, null );

                return;
            }

            pObjectCompareDto.checkElement ( "MenuId", this.MenuId, pCompareDto.MenuId );
            // Name is trimmed only on this side, and it must be non-null because Trim is called on
            // it; the counterpart's Name is passed as it is.
            pObjectCompareDto.checkElement ( "Name", this.Name.Trim (), pCompareDto.Name );
            pObjectCompareDto.checkElement ( "RootMenu", this.RootMenu, pCompareDto.RootMenu );
            pObjectCompareDto.checkElement ( "RootMenuId", this.RootMenuId, pCompareDto.RootMenuId );
            pObjectCompareDto.checkElement ( "Level", this.Level, pCompareDto.Level );
        }

        public static string getMenuIdForParameter ( DeviceParameterDto targetParameter, List<DeviceParameterMenuDto> menus )
        {
            foreach (DeviceParameterMenuDto item in menus)
            {
                foreach (DeviceParameterConversationRuleDto conversion in item.ParameterConversationRules)
                {
                    // Matches on DataId alone, ignoring any subindex, and returns the rule's
                    // ParentMenuId rather than the enclosing menu's MenuId.
                    if (conversion.VariableId.Equals ( targetParameter.DataId ))
                    {
                        return conversion.ParentMenuId;
                    }
                }

                // A menu's children are searched before its next sibling, so the result is the
                // first hit in preorder. For menus [A, B], where A's child C has a match and B has
                // a direct match, C's rule wins.
                String res = getMenuIdForParameter ( targetParameter, item.MenuReferences );

                if (res != null)
                {
                    return res;
                }
            }

            return null;
        }

        public static bool isMenuAppropiateToParameterConditions ( List<DeviceParameterDto> allParameters, DeviceParameterMenuDto menu )
        {
            // A menu without conditions is always appropriate.
            if (menu.MenuConditions.Count == 0)
            {
                return true;
            }

            // One (parameter, condition) pair that satisfies isAppropiate is enough to accept the
            // menu. With conditions present but an empty allParameters list, the result is false.
            foreach (DeviceParameterDto parameterItem in allParameters)
            {
                foreach (DeviceParameterMenuConditionDto menuCondition in menu.MenuConditions)
                {
                    if (menuCondition.isAppropiate ( parameterItem ))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
