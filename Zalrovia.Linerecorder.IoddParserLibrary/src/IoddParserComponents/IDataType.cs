/*
 * Serves as the base of the IODD data type classes. Each subclass supplies its type name, its
 * valid numeric range and whether it may be used as process data output. A static factory turns a
 * data type name and an optional bit length into a new instance. Two types count as equal when
 * their names match, not when their classes do.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {
    /// <summary>
    /// Representation of Datatypes used in Deviceparamter-Section of a IODD File.
    /// </summary>
    abstract class IDataType {

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively, so "booleant" does not match
        /// "BooleanT".
        /// </summary>
        public bool IsDataType(string dataType) {
            return GetDataTypeName().Equals(dataType);
        }

        public bool IsDataType(IDataType dataType) {
            return GetDataTypeName().Equals(dataType.GetDataTypeName());
        }

        public abstract string GetDataTypeName();

        public abstract double? GetMinValidValue();

        public abstract double? GetMaxValidValue();

        public abstract Boolean SupportPdOut();

        /// <summary>
        /// The default returns the hex text unchanged. IntegerT and UIntegerT override it to pad
        /// the text to a standard width.
        /// </summary>
        public virtual string FitPaddingBits(string hexValue) {
            return hexValue;
        }

        public static IDataType GetDataTypeForName(DeviceParameterDto p) {
            return GetDataTypeForName(p.DataType, p.BitLength);
        }

        public static IDataType GetDataTypeForName(DeviceProcessItemDto p) {
            return GetDataTypeForName(p.DataType, p.BitLength);
        }

        /// <summary>
        /// Returns null for unknown names, and for IntegerT, UIntegerT, StringT and OctetStringT
        /// when bitlength is null, so callers must check the result. StringT is always built as
        /// UTF-8, with the bit length as its fixed length. For example, ("IntegerT", 16) gives a
        /// range of -32768 to 32767.
        /// </summary>
        public static IDataType GetDataTypeForName(String datatype, int? bitlength) {
            switch (datatype) {
                case "Float32T":
                    return new DataTypeFloat32T();
                case "IntegerT":
                    return bitlength != null ? new DataTypeIntegerT(bitlength.Value) : null;
                case "UIntegerT":
                    return bitlength != null ? new DataTypeUIntegerT(bitlength.Value) : null;
                case "BooleanT":
                    return new DataTypeBooleanT();
                case "StringT":
                    return bitlength != null ? new DataTypeStringT(bitlength.Value.ToString(), DataTypeStringT.ATTRIBUTE_ENCODING_UTF8) : null;
                case "OctetStringT":
                    return bitlength != null ? new DataTypeOctetStringT(bitlength.Value.ToString()) : null;
                case "TimeT":
                    return new DataTypeTimeT();
                case "TimeSpanT":
                    return new DataTypeTimeSpanT();
                default:
                    return null;
            }
        }

    }

}
