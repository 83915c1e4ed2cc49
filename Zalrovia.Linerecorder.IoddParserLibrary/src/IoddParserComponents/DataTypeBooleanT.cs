/*
 * Defines the BooleanT data type for parameter checks. It reports a numeric range of 0 to 1 and
 * allows process data output. Two static helpers recognize the accepted boolean spellings and swap
 * between the word form and the digit form.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeBooleanT : IDataType {

        public const string VALUE_FALSE = "false";
        public const string VALUE_FALSE_NUMERIC = "0";
        public const string VALUE_TRUE = "true";
        public const string VALUE_TRUE_NUMERIC = "1";
        public const byte VALUE_TRUE_HEX = 0xFF;

        public override string GetDataTypeName() {
            return "BooleanT";
        }

        public override double? GetMaxValidValue() {
            return 1;
        }

        public override double? GetMinValidValue() {
            return 0;
        }

        public override bool SupportPdOut() {
            return true;
        }

        /// <summary>
        /// Lowercases with the invariant culture before comparing, so "TRUE", "False", "1" and "0"
        /// all pass. Null or empty input returns false instead of throwing.
        /// </summary>
        public static Boolean IsPossibleBooleanValue(String value) {
            if (!String.IsNullOrEmpty(value)) {
                value = value.ToLowerInvariant();
                return VALUE_FALSE.Equals(value)
                        || VALUE_FALSE_NUMERIC.Equals(value)
                        || VALUE_TRUE.Equals(value)
                        || VALUE_TRUE_NUMERIC.Equals(value);
            }
            return false;
        }

        /// <summary>
        /// Toggles rather than normalizes: "True" becomes "1", but "1" becomes "true", so two calls
        /// give back the lowercased input. Unrecognized text is returned lowercased, and null or
        /// empty input is returned unchanged.
        /// </summary>
        public static String ConvertValue(String value) {
            if (!String.IsNullOrEmpty(value)) {
                value = value.ToLowerInvariant();
                switch (value) {
                    case VALUE_FALSE:
                        return VALUE_FALSE_NUMERIC;
                    case VALUE_FALSE_NUMERIC:
                        return VALUE_FALSE;
                    case VALUE_TRUE:
                        return VALUE_TRUE_NUMERIC;
                    case VALUE_TRUE_NUMERIC:
                        return VALUE_TRUE;
                    default:
                        return value;
                }
            }
            return value;
        }

    }

}
