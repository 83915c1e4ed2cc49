/*
 * Defines the unsigned UIntegerT data type. Its range runs from 0 to 2^bitLength - 1 for the bit
 * length given at construction, and hex padding reuses the IntegerT rule.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class DataTypeUIntegerT : IDataType {

        private const String DATATYPE_NAME = "UIntegerT";

        private int bitLength;

        public DataTypeUIntegerT(int bitLength) {
            this.bitLength = bitLength;
        }

        public override String GetDataTypeName() {
            return DATATYPE_NAME;
        }

        public override double? GetMinValidValue() {
            return 0;
        }

        /// <summary>
        /// For bitLength 8 this gives 255, for 16 it gives 65535, and for 0 it gives 0.
        /// </summary>
        public override double? GetMaxValidValue() {
            return Math.Pow(2, bitLength) - 1;
        }

        public override Boolean SupportPdOut() {
            return true;
        }

        #region additional functions

        public override string FitPaddingBits(string hexValue) {
            return DataTypeIntegerT.EnsurePaddingBits(hexValue);
        }

        #endregion

    }

}
