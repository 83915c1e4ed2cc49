/*
 * Holds one device setting read from a JSON template and gets its label and name by looking up
 * DeviceDto.Locale in per-language maps. Copies are shallow; GetClone gives the copy cloned
 * reference data.
 */
using System.Collections.Generic;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using Newtonsoft.Json;
using System;

namespace DrateMex.Classes.GenericParameterization.Models
{
    public class ParameterDto : ICloneable
    {
        [JsonProperty("referenceParameter")]
        public string ReferenceParameter { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("bindingProperties")]
        public List<string> BindingProperties { get; set; }

        [JsonProperty("referencedProperties")]
        public ReferencedDataModel ReferencedDataModel { get; set; }

        public string Label
        {
            get
            {
                string label = "";
                // A null map gives the empty string, but a map without the locale makes
                // TryGetValue set label to null.
                LabelLocalMap?.TryGetValue(DeviceDto.Locale, out label);
                return label;
            }
        }

        [JsonProperty("label")]
        public Dictionary<string, string> LabelLocalMap { get; set; }

        [JsonProperty("name")]
        public Dictionary<string, string> NameLocaleMap { get; set; }

        public string Name
        {
            get
            {
                string name = "";
                // Same lookup as Label: empty without a map, null when the locale is missing.
                NameLocaleMap?.TryGetValue(DeviceDto.Locale, out name);
                return name;
            }
        }

        [JsonProperty("group")]
        public GroupDto Group { get; set; }

        [JsonIgnore]
        public bool IsLabel => !string.IsNullOrEmpty(Label);

        public const string DeviceInfoDeviceIdKey = "V_DeviceId";
        public const string DeviceInfoProductNameKey = "V_ProductName";
        public const string DEVICEInfoSerialNameKey = "V_SerialNumber";

        public const int ProductNameIndex = 19;

        public const int SerialNumberIndex = 21;

        public const string ProcessValueParameterId = "ref#ProcessValue";

        public object Clone()
        {
            // Shallow copy: lists, locale maps, Group and ReferencedDataModel stay shared with the
            // source.
            return MemberwiseClone();
        }

        public ParameterDto GetClone(ReferencedDataModel referencedDataModel)
        {
            // Set on the returned copy only, so the source keeps its own reference data.
            var clone = (ParameterDto)Clone();
            clone.ReferencedDataModel = (ReferencedDataModel)referencedDataModel.Clone();
            return clone;
        }
    }
}
