/*
 * Defines the StringT data type, whose fixed length sets the top of the valid range. The encoding,
 * US-ASCII or UTF-8, is chosen at construction, and the matching Encoding is kept so callers can
 * measure how many bytes a value takes.
 */
using System;
using System.Reflection;
using System.Text;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeStringT : IDataType {

        private const String DATATYPE_NAME = "StringT";
        private const String ATTRIBUTE_ENCODING_USASCII = "US-ASCII";
        public const String ATTRIBUTE_ENCODING_UTF8 = "UTF-8";
        public const ushort DEFAULT_BITLENGTH_PER_CHARACTER = 8;

        private int fixedLengthAttribute;
        private String encodingTypeAttribute;
        private Encoding encoder;

        public DataTypeStringT(String fixedLengthAttribute, String encodingTypeAttribute) {
            this.fixedLengthAttribute = Int32.Parse(fixedLengthAttribute);
            this.encodingTypeAttribute = encodingTypeAttribute;
            SetEncoding(encodingTypeAttribute);
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "utf-8" is rejected. Any unsupported name
        /// throws ArgumentException, so every constructed instance has an encoder.
        /// </summary>
        private void SetEncoding(String encodingTypeAttribute) {
            if (ATTRIBUTE_ENCODING_USASCII.Equals(encodingTypeAttribute)) {
                this.encoder = Encoding.ASCII;
            } else if (ATTRIBUTE_ENCODING_UTF8.Equals(encodingTypeAttribute)) {
                this.encoder = Encoding.UTF8;
            } else {
                throw new ArgumentException(GetType().Name + ", " + MethodBase.GetCurrentMethod().Name + ": Parameter '" + encodingTypeAttribute + "' is not supported!");
            }
        }

        #region additional functions

        /// <summary>
        /// The result depends on the encoding: "é" counts as one byte under US-ASCII, where it is
        /// replaced by '?', and as two bytes under UTF-8. Null or empty input returns 0 without
        /// calling the encoder.
        /// </summary>
        public int GetByteCountOfValue(String value) {
            if (String.IsNullOrEmpty(value)) {
                return 0;
            }
            return encoder.GetByteCount(value);
        }

        #endregion

        public override String GetDataTypeName() {
            return DATATYPE_NAME;
        }

        public override double? GetMinValidValue() {
            return 0;
        }

        /// <summary>
        /// Returns the fixed length attribute unchanged. When the IDataType factory builds this
        /// type, it passes the bit length here.
        /// </summary>
        public override double? GetMaxValidValue() {
            return fixedLengthAttribute;
        }

        public override bool SupportPdOut() {
            return true;
        }

    }

}
