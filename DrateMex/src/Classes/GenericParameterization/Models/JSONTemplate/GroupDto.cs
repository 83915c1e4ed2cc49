/*
 * Groups template parameters into one custom control: the parent parameter carries the group and
 * the control type, and its members share the group id.
 */
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models.JSONTemplate
{
    public class GroupDto
    {
        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("isParent")]
        public bool IsParent { get; set; }

        [JsonProperty("typeOfControl")]
        public string ControlType { get; set; }
    }
}
