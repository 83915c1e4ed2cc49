/*
 * Defines the signed IntegerT data type, whose valid range comes from the bit length given at
 * construction. It also pads hex text to one of the standard widths, a rule the unsigned type
 * reuses.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    /// <summary>
    /// IntegerT Datatype used on MemoryLocation and Record Definition.
    /// ISDU Documentation 7.2.5.18.2:
    /// TYPE IntegerT = INTEGER(-2¹⁵ ... 2¹⁵–1) 16
    /// </summary>
    class DataTypeIntegerT : IDataType {

        private const String DATATYPE_NAME = "IntegerT";

        private int bitLength;

        public DataTypeIntegerT(int bitLength) {
            this.bitLength = bitLength;
        }

        public override String GetDataTypeName() {
            return DATATYPE_NAME;
        }

        /// <summary>
        /// Two's complement bounds: for bitLength 16 this gives -2^15 = -32768, and the maximum
        /// gives 2^15 - 1 = 32767. Both are computed as doubles, so 64 bits gives about -9.22E+18
        /// without integer overflow.
        /// </summary>
        public override double? GetMinValidValue() {
            return -Math.Pow(2, (bitLength - 1));
        }

        public override double? GetMaxValidValue() {
            return Math.Pow(2, (bitLength - 1)) - 1;
        }

        public override Boolean SupportPdOut() {
            return true;
        }

        #region additional functions

        public override string FitPaddingBits(string hexValue) {
            return EnsurePaddingBits(hexValue);
        }

        /// <summary>
        /// Left-pads with '0' until the length is 2, 4, 8 or 16: "ABC" becomes "0ABC", "12345"
        /// becomes "00012345" and "" becomes "00". Text of 16 or more characters comes back
        /// unchanged. A null argument throws when Length is read.
        /// </summary>
        public static string EnsurePaddingBits(string hexValue) {
            while (hexValue.Length != 2 && hexValue.Length != 4 && hexValue.Length != 8 && hexValue.Length != 16) {
                if (hexValue.Length >= 16) {
                    break;
                }
                hexValue = "0" + hexValue;
            }
            return hexValue;
        }

        #endregion

    }

}
