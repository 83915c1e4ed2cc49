/*
 * Base for variable descriptors that keeps name and description text ids plus a list of
 * SingleValueDto entries, each an enumerated value or a value range tagged with a subindex. The
 * query methods filter that list by subindex and entry type. isValidValueRange splits ranges into
 * plain limits and named ranges: a range counts as a limit when it is the only range in the list
 * or has no name. Only limits supply lower and upper values, while named ranges supply replacement
 * text for values falling inside them. Helpers also localize dotted text ids, compute bit lengths
 * and array offsets, and map three standard parameter ids to fixed indices.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal abstract class AbstractVariableDto
    {
        /// <summary>
        /// Obtained from IoddServiceFactory in the constructor and used by localize to log failed
        /// lookups.
        /// </summary>
        public ILogger<AbstractVariableDto> _logger;

        public const string PARAMETER_ID_SYSTEMCOMMAND = "V_SystemCommand";
        public const string PARAMETER_ID_DIRECT_PARAMETER_1 = "V_DirectParameters_1";
        public const string PARAMETER_ID_DIRECT_PARAMETER_2 = "V_DirectParameters_2";

        public const string DISPLAYFORMAT_DEC = "Dec";
        public const string DISPLAYFORMAT_DECIMAL_FIXED = "Dec.";
        public const string DISPLAYFORMAT_BUTTON = "Button";

        protected string nameId;
        protected string descriptionId;

        /// <summary>
        /// Source for every subindex query below; it starts empty, so those queries return false,
        /// null or an empty list until a subclass fills it.
        /// </summary>
        protected List<SingleValueDto> listSingleValue = new List<SingleValueDto>();

        public AbstractVariableDto()
        {
            _logger = IoddServiceFactory.GetLogger<AbstractVariableDto>();
        }

        public string getNameId()
        {
            return nameId;
        }

        public string getDescriptionId()
        {
            return descriptionId;
        }

        /// <summary>
        /// Splits key on "." and localizes each segment, joining the results with ". ", so "A.B"
        /// becomes text(A) + ". " + text(B). A segment whose lookup throws is logged and inserted
        /// as its raw id.
        /// </summary>
        protected string localize(IoddDeviceInterface pIoddDeviceInterface, String pLanguageKey, String key)
        {
            string[] textIds = key.Split(new string[] { "." },
                    StringSplitOptions.None);

            string txt = "";
            for (int i = 0; i < textIds.Length; i++)
            {
                // The separator is added only once text has accumulated, so an empty localized
                // first segment also drops the separator before the next one.
                if (!txt.Equals(""))
                {
                    txt += ". ";
                }

                try
                {
                    txt += pIoddDeviceInterface.getLocalizedText(
                            pLanguageKey, textIds[i]);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Unexpected error localize");
                    txt += textIds[i];
                }
            }
            return txt;
        }

        /// <summary>
        /// Localizes only the trimmed last segment, so "Rec.TI_A" looks up "TI_A". A key without a
        /// dot is looked up untrimmed, and unlike localize, lookup exceptions propagate to the
        /// caller.
        /// </summary>
        protected string localizeLastElement(IoddDeviceInterface pIoddDeviceInterface, String pLanguageKey, String key)
        {
            if (key.Contains("."))
            {
                string[] textIds = key.Split(new string[] { "." },
                        StringSplitOptions.None);

                return pIoddDeviceInterface.getLocalizedText(pLanguageKey,
                        textIds[textIds.Length - 1].Trim());
            }
            else
            {
                return pIoddDeviceInterface.getLocalizedText(pLanguageKey, key);
            }
        }

        /// <summary>
        /// Matching uses lifted equality on int?, so a null subindex matches only entries whose
        /// subIndex is also null.
        /// </summary>
        public bool isValueRange(int? subindex)
        {
            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.ValueRange)
                {
                    if (subindex == singleValue.subIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool containsEnums(int? subindex)
        {
            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.Value)
                {
                    if (subindex == singleValue.subIndex)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first range at this subindex that counts as a limit under isValidValueRange,
        /// or null when there is none; getUpperValue mirrors it.
        /// </summary>
        public string getLowerValue(int? subindex)
        {
            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.ValueRange && isValidValueRange(singleValue, listSingleValue))
                {
                    if (subindex == singleValue.subIndex)
                    {
                        return singleValue.valueLower;
                    }
                }
            }
            return null;
        }

        public string getUpperValue(int? subindex)
        {
            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.ValueRange && isValidValueRange(singleValue, listSingleValue))
                {
                    if (subindex == singleValue.subIndex)
                    {
                        return singleValue.valueUpper;
                    }
                }
            }
            return null;
        }

        private bool isValidValueRange(SingleValueDto valueDto, List<SingleValueDto> valueList)
        {
            // With one range, that range counts as a limit whatever its name. With several, only
            // unnamed ones do, so named ranges are left to
            // GetReplacementTextLocalizedForValueRange.
            return ContainsOnlyOneValueRange(valueList) || (string.IsNullOrEmpty(valueDto.name));
        }

        private bool ContainsOnlyOneValueRange(List<SingleValueDto> valueList)
        {
            // Counts ranges across the whole list regardless of subindex, so ranges at other
            // subindices affect the decision.
            return valueList.Count(x => x.valueType == SingleValueDto.ValueType.ValueRange) == 1;
        }

        /// <summary>
        /// Returns the localized name of the first named range at this subindex that contains
        /// value. An empty or unparsable value, or no containing range, gives null; for example,
        /// "3.5" inside a range 0..10 named "A" yields the localized "A".
        /// </summary>
        protected string GetReplacementTextLocalizedForValueRange(string value, int? subindex, IoddDeviceInterface pIoddDeviceInterface, string pLanguageKey)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            double doubleValue = double.NaN;

            try
            {
                doubleValue = double.Parse(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }

            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.ValueRange && !isValidValueRange(singleValue, listSingleValue))
                {
                    if (subindex == singleValue.subIndex)
                    {
                        if (IsInValueRange(doubleValue, singleValue))
                        {
                            return localize(pIoddDeviceInterface, pLanguageKey, singleValue.name);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replacement text is allowed only for read-only parameters.
        /// </summary>
        protected bool MayReplaceValueText(DeviceParameterDto parameter)
        {
            return parameter.isReadOnly();
        }

        private bool IsInValueRange(double value, SingleValueDto valueRange)
        {
            try
            {
                // Bounds are inclusive; a bound that double.Parse cannot read, including null,
                // makes the check return false.
                double lowerValue = double.Parse(valueRange.valueLower, CultureInfo.InvariantCulture);
                double upperValue = double.Parse(valueRange.valueUpper, CultureInfo.InvariantCulture);
                return value >= lowerValue && value <= upperValue;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a new list on each call, in the order of listSingleValue, holding only enumerated
        /// values at this subindex.
        /// </summary>
        public List<ComboboxStringEntryDto> getEnums(int? subindex)
        {
            var pStringEntry = new List<ComboboxStringEntryDto>();

            foreach (SingleValueDto singleValue in listSingleValue)
            {
                if (singleValue.valueType == SingleValueDto.ValueType.Value)
                {
                    if (subindex == singleValue.subIndex)
                    {
                        var stringEntry = new ComboboxStringEntryDto(singleValue.value, singleValue.name);
                        pStringEntry.Add(stringEntry);
                    }
                }
            }
            return pStringEntry;
        }

        /// <summary>
        /// A missing or zero bit length counts as 1. For StringT and OctetStringT the length is
        /// multiplied by 8, so a length of 4 gives 32, while a UIntegerT with 16 stays 16.
        /// </summary>
        protected int CalcBitLength(DeviceParameterDto pData)
        {
            int length = 0;
            if (!pData.BitLength.HasValue || pData.BitLength.Value == 0)
            {
                length = 1;
            }
            else
            {
                length = pData.BitLength.Value;
            }

            if ("OctetStringT".Equals(pData.DataType) || "StringT".Equals(pData.DataType))
            {
                // in octett & string each character has byte
                return length = length * 8;
            }
            else
            {
                return length;
            }
        }

        /// <summary>
        /// Offset is (arrayCount - arraySubIndex) * element bits, so with 4 elements of 8 bits,
        /// subindex 1 gives 24 and subindex 4 gives 0. A missing count or subindex gives 0.
        /// </summary>
        protected int CalcBitOffsetForArrayT(int? arrayCount, int? arraySubIndex, int? elementBitlength, String dataType)
        {
            if (!elementBitlength.HasValue || elementBitlength.Value == 0)
            {
                elementBitlength = 1;
            }

            if ("OctetStringT".Equals(dataType) || "StringT".Equals(dataType))
            {
                // in octett & string each character has byte
                elementBitlength = elementBitlength * 8;
            }

            if (!arrayCount.HasValue || !arraySubIndex.HasValue)
            {
                return 0;
            }
            else
            {
                return (arrayCount.Value - arraySubIndex.Value) * elementBitlength.Value;
            }
        }

        /// <summary>
        /// Case-sensitive comparison mapping the three standard ids to 2, 0 and 1; any other id
        /// gives null, and a null parameterId throws.
        /// </summary>
        public static int? GetIndexForStandardParameterId(String parameterId)
        {
            if (parameterId.Equals(PARAMETER_ID_SYSTEMCOMMAND))
            {
                return 2;
            }
            else if (parameterId.Equals(PARAMETER_ID_DIRECT_PARAMETER_1))
            {
                return 0;
            }
            else if (parameterId.Equals(PARAMETER_ID_DIRECT_PARAMETER_2))
            {
                return 1;
            }

            return null;
        }
    }
}
