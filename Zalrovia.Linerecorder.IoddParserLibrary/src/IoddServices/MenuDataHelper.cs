using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;
using System.Collections.Generic;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    // Class to hold the device menus per locale.
    [Serializable]
    internal class MenuDataHelper
    {
        // The menus per locale, keyed by menu id.
        private Dictionary<string, Dictionary<string, DeviceParameterMenuDto>> mMenu;

        // The constructor of MenuDataHelper.
        public MenuDataHelper()
        {
            mMenu = new Dictionary<string, Dictionary<string, DeviceParameterMenuDto>>();
        }

        // Add the menus of a locale to the helper.
        public void AddMenu(string locale, Dictionary<string, DeviceParameterMenuDto> menu)
        {
            mMenu.Add(locale, menu);
        }

        // Get a menu item from the helper.
        public DeviceParameterMenuDto GetMenu(string locale, string menuId)
        {
            try
            {
                return mMenu[locale][menuId];
            }
            catch
            {
                return null;
            }
        }

        // Check if the helper contains the menus of a specific locale.
        public bool ContainsMenu(string locale)
        {

            return mMenu.ContainsKey(locale);
        }

        // Check if a specific variable is referenced in the device's menu.
        public bool IsVariableIdReferencedInMenu(string variableId, int? subindex)
        {

            if (mMenu.Count == 0)
            {
                return false;
            }

            foreach (var menuDictMap in mMenu.Values)
            {
                foreach (var menu in menuDictMap.Values)
                {
                    if (menu.IsParameterReferenced(variableId, subindex))
                    {
                        return true;
                    }
                }

            }

            return false;
        }
    }
}
