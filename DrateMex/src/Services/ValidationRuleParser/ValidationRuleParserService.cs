using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using DrateMex.Classes.GenericParameterization.Models;
using DrateMex.Classes.GenericParameterization.Models.JSONTemplate;

namespace DrateMex.Services.ValidationRuleParser
{
    public class ValidationRuleParserService : IValidationRuleParserService
    {
        private readonly Regex _mathFunctionRegex = new Regex(@"([a-z]{3})\{(.*?)\}");
        private readonly Regex _mathFunctionTypeRegex = new Regex(@"([a-z]{3})");
        private readonly Regex _groupRegex = new Regex(@"\((.*?)\)");
        private readonly Regex _parameterRegex = new Regex(@"\[((ref#)(.*?))\]");
        private readonly Regex _currentParameterRegex = new Regex(@"\[((ref#)(Current|current))\]");
        private readonly List<ValidationRule> _violatedRules = new List<ValidationRule>();

        public ValueTuple<bool, List<ValidationRule>> IsValueValid(string newValue, List<ValidationRule> validationRules,
            List<ParameterDto> parameterDtos)
        {
            _violatedRules.Clear();

            if (validationRules != null && validationRules.Count > 0)
            {
                foreach (ValidationRule rule in validationRules)
                {
                    string tempRule = rule.Rule;

                    PerformGroupMatching(ref tempRule, newValue, parameterDtos);
                    PerformMathFunctionMatching(ref tempRule);

                    using DataTable table = new DataTable();
                    rule.IsValid = (bool)table.Compute(tempRule, null);

                    if (rule.InvertResult)
                        rule.IsValid = !rule.IsValid;

                    if (!rule.IsValid)
                        _violatedRules.Add(rule);
                }

                if (_violatedRules.Count > 0)
                    return new ValueTuple<bool, List<ValidationRule>>(false, _violatedRules);
                else
                    return new ValueTuple<bool, List<ValidationRule>>(true, null);
            }
            return new ValueTuple<bool, List<ValidationRule>>(true, null);
        }

        private void PerformGroupMatching(ref string rule, string newValue, List<ParameterDto> parameterDtos)
        {
            MatchCollection matches = _groupRegex.Matches(rule);

            if (matches.Count > 0)
                foreach (Match math in matches)
                    PerformParameterMatching(ref rule, newValue, parameterDtos);
            else
                PerformParameterMatching(ref rule, newValue, parameterDtos);
        }
        
        private void PerformParameterMatching(ref string rule, string newValue, List<ParameterDto> parameterDtos)
        {
            MatchCollection matches = _parameterRegex.Matches(rule);

            if (matches.Count > 0)
            {
                foreach (Match parameterMatch in matches)
                {
                    if (_currentParameterRegex.IsMatch(parameterMatch.Value))
                    {
                        if (string.IsNullOrEmpty(newValue))
                            throw new Exception("The value of " + parameterMatch.Value + " is null or empty."); 

                        rule = rule.Replace(parameterMatch.Value, newValue);
                        continue;
                    }

                    ParameterDto parameterDto = parameterDtos.Find(x => x.Id?.Equals(parameterMatch.Groups[1].Value) == true);

                    if (parameterDto != null)
                    {
                        string value = string.IsNullOrEmpty(parameterDto.ReferencedDataModel.NewValue) ? parameterDto.ReferencedDataModel.CurrentValue : parameterDto.ReferencedDataModel.NewValue;

      
                        if (string.IsNullOrEmpty(value))
                        {
                            Console.WriteLine("The value of " + parameterMatch.Value + " is null or empty.");
                            value = string.Empty;
                        }

                        rule = rule.Replace(parameterMatch.Value, value);
                    }
                }
            }
        }

        private void PerformMathFunctionMatching(ref string rule)
        {
            if (!string.IsNullOrEmpty(rule))
            {
                MatchCollection matches = _mathFunctionRegex.Matches(rule);

                if (matches.Count > 0)
                {
                    foreach (Match match in matches)
                    {
                        PerformMathFunctionTypeMatching(ref rule, match);
                    }
                }
            }
        }

        private void PerformMathFunctionTypeMatching(ref string rule, Match mathFunctionMatch)
        {
            Match mathFunctionTypeMatch = _mathFunctionTypeRegex.Match(mathFunctionMatch.Value);

            //Different kind of functions can be added here
            if (mathFunctionTypeMatch != null && mathFunctionTypeMatch.Value == "mod")
            {
                using DataTable table = new DataTable();
                int result = Math.Abs((int)table.Compute(mathFunctionMatch.Groups[2].Value, null)); //second value is the value inside of {}
                rule = rule.Replace(mathFunctionMatch.Value, result.ToString());
            }
        }
    }
}
