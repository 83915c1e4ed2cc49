/*
 * Checks a new value against validation rules, with other parameters available, and returns a
 * validity flag plus a list of rules.
 */
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;
using DrateMex.Classes.GenericParameterization.Models;
using System.Collections.Generic;

namespace DrateMex.Services.ValidationRuleParser
{
    public interface IValidationRuleParserService
    {
        (bool, List<ValidationRule>) IsValueValid(string newValue,
            List<ValidationRule> validationRules, List<ParameterDto> parameterDtos);
    }
}
