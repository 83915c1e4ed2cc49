/*
 * Defines the Float32T data type: a fixed 32-bit width, process data output allowed, and a valid
 * range of about plus or minus 3.4E+38.
 */
using System;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeFloat32T : IDataType {

        private const String DATATYPE_NAME = "Float32T";
        private const int BITLENGTH = 32;

        public DataTypeFloat32T() {
        }

        public override string GetDataTypeName() {
            return DATATYPE_NAME;
        }

        /// <summary>
        /// Parsing with the invariant culture reads the exponent text the same way whatever the
        /// current culture's number format is; the maximum is parsed the same way.
        /// </summary>
        public override double? GetMinValidValue() {
            return Double.Parse("-3.4E+038", CultureInfo.InvariantCulture);
        }

        public override double? GetMaxValidValue() {
            return Double.Parse("3.4E+038", CultureInfo.InvariantCulture);
        }

        public static int GetBitLength() {
            return BITLENGTH;
        }

        public override Boolean SupportPdOut() {
            return true;
        }

    }

}
