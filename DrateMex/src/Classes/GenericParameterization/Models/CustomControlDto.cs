/*
 * Holds a custom UI control deserialized from JSON: a control type string and the parameters it
 * uses. Constants list the recognized type strings for comparison against ControlType.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models
{
    public class CustomControlDto
    {
        [JsonProperty("typeOfControl")]
        public string ControlType { get; set; }

        [JsonProperty("parameters")]
        public List<ParameterDto> ParameterDtos { get; set; }

        /// <summary>
        /// Candidate values of ControlType. They are compared as exact strings, so each must match
        /// the JSON value as written.
        /// </summary>
        public const string OutputGraph = "outputGraph";
        public const string OffsetGraph = "offsetGraph";
        public const string OutputGraphOverview = "outputGraphOverview";
        public const string OffsetGraphOverview = "offsetGraphOverview";
        public const string Cakeview = "cakeView";
        public const string PhysicalNeedsGraph = "physicalneedsgraph";
        public const string TCCOutputGraph = "tccOutputGraph";
        public const string TCCOverviewOutputGraph = "tccOverviewOutputGraph";
        public const string TwoButtons = "twoButtons";
        public const string MVQDonutView = "mvqDonutView";
        public const string LabelWithButton = "labelWithButton";
        /// <summary>
        /// The constant name differs from its value. The JSON value "multipleCommandButton" selects
        /// this control.
        /// </summary>
        public const string BlinkControl = "multipleCommandButton";
    }
}
