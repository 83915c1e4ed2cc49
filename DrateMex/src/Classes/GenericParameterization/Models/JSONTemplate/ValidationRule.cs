/*
 * One validation rule of a template parameter: an expression over [ref#Current] and [ref#...]
 * parameters that ValidationRuleParserService evaluates, optionally inverted, with the message
 * shown when it fails (looked up in DeviceDto.Locale).
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models.JSONTemplate
{
    public class ValidationRule
    {
        [JsonProperty("rule")]
        public string Rule { get; set; }

        [JsonProperty("invertResult")]
        public bool InvertResult { get; set; }

        [JsonProperty("errorMessage")]
        public Dictionary<string, string> ErrorMessageLocaleMap { get; set; }

        public string ErrorMessage
        {
            get
            {
                string message = "";
                ErrorMessageLocaleMap?.TryGetValue(DeviceDto.Locale, out message);
                return message;
            }
        }

        [JsonIgnore]
        public bool IsValid { get; set; }
    }
}
