/*
 * Defines the TimeSpanT data type: a fixed signed 32-bit range, and process data output not
 * allowed.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeTimeSpanT : IDataType {

        private const String DATATYPE_NAME = "TimeSpanT";

        /// <summary>
        /// The range is -2^31 to 2^31 - 1, that is -2147483648 to 2147483647, stored as doubles to
        /// match the range getters.
        /// </summary>
        private static readonly double VALUE_RANGE_MIN = -Math.Pow(2, 31);
        private static readonly double VALUE_RANGE_MAX = Math.Pow(2, 31) - 1;

        public DataTypeTimeSpanT() {
        }

        public override string GetDataTypeName() {
            return DATATYPE_NAME;
        }

        public override double? GetMinValidValue() {
            return VALUE_RANGE_MIN;
        }

        public override double? GetMaxValidValue() {
            return VALUE_RANGE_MAX;
        }

        public override Boolean SupportPdOut() {
            return false;
        }

    }

}
