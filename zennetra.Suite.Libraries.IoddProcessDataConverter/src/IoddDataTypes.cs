/*
 * Names of the data types as they appear in process item DataType; the converter compares them by
 * exact, case-sensitive equality.
 */
namespace zennetra.Suite.Libraries.IoddProcessDataConverter
{
    internal class IoddDataTypes
    {
        public const string DATATYPE_BOOLEAN = "BooleanT";

        public const string DATATYPE_FLOAT = "Float32T";

        public const string DATATYPE_INT = "IntegerT";

        public const string DATATYPE_UINT = "UIntegerT";

        public const string DATATYPE_STRING = "StringT";

        public const string DATATYPE_OCTETSTRING = "OctetStringT";

        /// <summary>
        /// Both text types share the slicing rule that doubles BitLength into hex digits.
        /// </summary>
        public static bool IsKindOfDatatypeString(string dataType)
        {
            return DATATYPE_OCTETSTRING.Equals(dataType) || DATATYPE_STRING.Equals(dataType);
        }
    }
}
