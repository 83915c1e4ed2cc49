/*
 * Menus of the parameterization pages built from a device's IODD or JSON template: the
 * parameterization entry lists an overview and then one page per parameter menu.
 */
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Controls.HamburgerSlideMenu.Models;
using DrateMex.Resources.Localization.cmnLocalization;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace DrateMex.Controls.HamburgerSlideMenu
{
    public partial class HamburgerSlideMenu
    {
        public List<Menu> GetMenuSource(List<ParameterMenuDto> parameterMenus, bool hasSimulationMode, bool isBlobSupported)
        {
            return GetParameterizationMenuSource(parameterMenus.Select(x => x.Name), hasSimulationMode, isBlobSupported);
        }

        public List<Menu> GetMenuSource(List<DeviceParameterMenuDto> parameterMenus)
        {
            return GetParameterizationMenuSource(parameterMenus.Select(x => x.Name), false, false);
        }

        private List<Menu> GetParameterizationMenuSource(IEnumerable<string> pageTitles, bool hasSimulationMode, bool isBlobSupported)
        {
            var menus = GetMenuSource("other", 5);
            menus.First(x => x.Id == Parameterization).SubMenus =
                CreateSubMenus(new[] { pvrResource.TxtParameterizationOverview }.Concat(pageTitles));
            if (!isBlobSupported)
            {
                menus.RemoveAll(x => x.Id == Blob);
            }
            if (hasSimulationMode)
            {
                menus.Insert(menus.FindIndex(x => x.Id == Parameterization) + 1, CreateMenu(Simulation));
            }
            return menus;
        }
    }
}
