/*
 * Parameters a menu shows only while the condition parameter (menuCondition, a variable id) holds
 * one of the listed values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models.JSONTemplate
{
    public class MenuConditionParameterValue
    {
        [JsonProperty("menuCondition")]
        public string MenuCondition { get; set; }

        [JsonProperty("menuConditionValues")]
        public List<MenuConditionValueDto> MenuConditionValues { get; set; }
    }
}
