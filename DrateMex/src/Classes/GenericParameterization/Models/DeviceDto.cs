/*
 * Maps a device description from JSON: its identifiers, info parameters, menus, overview tiles, an
 * optional simulation menu and a process value parameter. It also holds the parameters and values
 * that control menu conditions. A static Locale shared by all instances sits alongside these
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DrateMex.Classes.GenericParameterization.Models;

namespace DrateMex.Classes.GenericParameterization.Models
{
    public class DeviceDto
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }


        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("vendorId")]
        public string VendorId { get; set; }

        [JsonProperty("deviceInfoParameters")]
        public List<ParameterDto> DeviceInfoParameters { get; set; }

        [JsonProperty("parameterMenus")]
        public List<ParameterMenuDto> ParametersMenuDtos { get; set; }

        [JsonProperty("referencedParameters")]
        public List<ParameterDto> ReferencedParameters { get; set; }

        [JsonProperty("overviewMenu")]
        public List<ParameterMenuDto> OverviewTiles { get; set; }

        [JsonProperty("simulationMenu")]
        public ParameterMenuDto SimulationMenu { get; set; }

        [JsonProperty("processValueParameter")]
        public ParameterDto ProcessValueParameter { get; set; }

        /// <summary>
        /// True only when the JSON supplied a simulationMenu object; a missing or null entry yields
        /// false.
        /// </summary>
        public bool HasSimulationMode
        {
            get
            {
                if (SimulationMenu == null)
                {
                    return false;
                }

                return true;
            }

        }

        /// <summary>
        /// Static, so one value serves every DeviceDto. It defaults to "en" until it is set.
        /// </summary>
        static string _locale = "en";
        public static string Locale { get => _locale; set => _locale = value; }

        /// <summary>
        /// The JSON key is spelled "menuCondtionParameters", and input must use that spelling to
        /// populate this list.
        /// </summary>
        [JsonProperty("menuCondtionParameters")]
        public List<string> MenuCondtionParameters { get; set; }

        [JsonProperty("menuConditionParameterValues")]
        public List<JSONTemplate.MenuConditionParameterValue> MenuConditionParameterValues { get; set; }
    }
}
