/*
 * Defines the OctetStringT data type, whose fixed length attribute, parsed at construction, is the
 * maximum valid value. Helpers count the octets in comma-separated "0x" byte text such as "0x1A,
 * 0xFF" and check that text's format.
 */
using System;
using System.Text;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeOctetStringT : IDataType {

        private const Byte OCTET_LENGTH = 4;

        private int fixedLengthAttribute;

        public DataTypeOctetStringT(String fixedLengthAttribute) {
            // Int32.Parse throws for null or non-numeric text, so construction fails instead of
            // leaving the length at 0.
            this.fixedLengthAttribute = Int32.Parse(fixedLengthAttribute);
        }

        public override string GetDataTypeName() {
            return "OctetStringT";
        }

        #region additional functions

        public override double? GetMaxValidValue() {
            int? octetCount = fixedLengthAttribute;
            return octetCount;
        }

        public override double? GetMinValidValue() {
            return 0;
        }

        /// <summary>
        /// Removes spaces and commas, then counts four characters per octet ("0x" plus two hex
        /// digits): "0x1A, 0xFF" becomes "0x1A0xFF", 8 characters, so the result is 2. Null or
        /// empty input gives 0.
        /// </summary>
        public int GetOctetCount(String value) {
            if (!String.IsNullOrEmpty(value)) {
                value = value.Replace(" ", "");
                value = value.Replace(",", "");
                return value.Length / OCTET_LENGTH;
            }
            return 0;
        }

        /// <summary>
        /// Each comma-separated entry, trimmed and lowercased, must start with "0x", be exactly
        /// four characters long and parse as a hex byte. The first entry that fails returns false.
        /// An empty string splits into one empty entry and fails.
        /// </summary>
        public static Boolean IsValidFormat(String value) {
            String[] rawFormat = value.Split(',');
            StringBuilder retVal = new StringBuilder();
            foreach (String rawVal in rawFormat) {
                String valToEval = rawVal.ToLowerInvariant().Trim();
                if (!valToEval.StartsWith("0x")) {
                    return false;
                }
                if (valToEval.Length != OCTET_LENGTH) {
                    return false;
                }
                try {
                    Byte.Parse(valToEval.Substring(2), System.Globalization.NumberStyles.HexNumber);
                } catch {
                    return false;
                }
            }
            return true;
        }

        #endregion

        public override bool SupportPdOut() {
            return true;
        }

    }

}
