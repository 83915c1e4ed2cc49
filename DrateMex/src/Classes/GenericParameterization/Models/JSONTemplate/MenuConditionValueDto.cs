/*
 * One value of a menu condition and the parameters shown while the condition parameter holds it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models.JSONTemplate
{
    public class MenuConditionValueDto
    {
        [JsonProperty("menuConditionValue")]
        public string MenuConditionValue { get; set; }

        [JsonProperty("parameters")]
        public List<ParameterDto> ParameterDtos { get; set; }
    }
}
