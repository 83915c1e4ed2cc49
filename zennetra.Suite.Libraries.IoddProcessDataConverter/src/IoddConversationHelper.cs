/*
 * Static helpers that turn a raw hex process-data frame into the string Value of one process item.
 * Float, integer and boolean items work on the frame already parsed into a BigInteger and select
 * their bits by shifting. String and octet-string items work on the hex text. When such an item
 * has both a bit offset and a subindex, they first cut out their own slice of digits. Each public
 * method writes its result into the item's Value instead of returning it.
 */
using zennetra.Suite.Libraries.IoddProcessDataConverter.DataEntries;
using System;
using System.Linq;
using static System.Console;
using System.Xml;
using System.Text;
using static System.BitConverter;
using System.Numerics;
using System.Globalization;


namespace zennetra.Suite.Libraries.IoddProcessDataConverter
{
    internal class IoddConversationHelper
    {
        private static bool needsOnlyPartOfHexValue(DeviceProcessItemDto var)
        {
            // An item that lacks a subindex or a bit offset is treated as owning the whole frame.
            return var.BitOffset != null && var.Subindex != null;
        }

        private static string extractNecessaryPartOfHexValue(DeviceProcessItemDto var, string hexValue)
        {
            return extractNecessaryPartOfHexValue(
                var.BitLength, var.BitOffset, hexValue, var.DataId, var.Subindex, var.DataType);
        }

        private static string extractNecessaryPartOfHexValue(
            Nullable<Int32> bitlength, Nullable<Int32> bitOffset, string hexValue, String dataId, Nullable<Int32> subindex, string datatype)
        {
            // Numeric types count four bits per hex digit. For string types the length is divided
            // by 0.5, that is doubled, so BitLength 4 yields 8 hex digits.
            double digitsPerHexValue = 4;
            if (IoddDataTypes.IsKindOfDatatypeString(datatype))
            {
                digitsPerHexValue = 0.5;
            }
            Int32 neccesaryHexLength = (Int32)(bitlength.Value / digitsPerHexValue);
            Int32 hexOffset = bitOffset.Value / 4;
            // The offset counts from the right end of the string. With hex "AABBCCDD", BitLength
            // 16 and BitOffset 8, the length is 4, the offset 2 and the start 8-4-2=2, giving
            // "BBCC".
            Int32 startIndex = hexValue.Length - neccesaryHexLength - hexOffset;
            try {
                return hexValue.Substring(startIndex, neccesaryHexLength);
            }
            catch(Exception e) {
                WriteLine("IoddConversationHelper: Hex=" + hexValue + ", Parameter=" + dataId + ", Subindex=" + subindex + ", Exception=" + e.Message);
                return "";
            }
        }

        public static void doStringConvert(DeviceProcessItemDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            var.Value = doStringConvert(hexValue);
        }

        private static String doStringConvert(string hexValue)
        {
            // Each pair of hex digits becomes one byte, so the input needs an even length: "4142"
            // gives 0x41 0x42, which decodes to "AB".
            byte[] data =  Enumerable.Range(0, hexValue.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hexValue.Substring(x, 2), 16))
                .ToArray();

            string text = Encoding.UTF8.GetString(data);

            // filter everything after a \0-terminator
            text = getStringWithoutTerminationEnd(text);

            // filter all non xml valid values
            if (String.IsNullOrWhiteSpace(text))
            {
                // Null, which comes back when the decoded text was empty, and whitespace-only text
                // both become "".
                text = "";
            }
            text = getVerifiedStringForXML(text);
            return text;
        }

        private static String getStringWithoutTerminationEnd(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                char nullChar = '\0';
                // Only the first NUL counts: "AB\0CD" becomes "AB", and a leading NUL gives an
                // empty string.
                int terminationCharOccurence = text.IndexOf(nullChar);
                if (terminationCharOccurence > 0)
                    return text.Substring(0, terminationCharOccurence);
                else if (terminationCharOccurence == 0)
                    return String.Empty;
                else
                    return text;
            }
            return null;
        }

        private static string getVerifiedStringForXML(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
            {
                return pValue;
            }
            else
            {
                try
                {
                    // VerifyXmlChars throws on a character not allowed in XML. When none is found,
                    // the text comes back unchanged.
                    XmlConvert.VerifyXmlChars(pValue);
                    return pValue;
                }
                catch (Exception)
                {
                    // there are illegal characters included -> go through the string character by character and remove these characters from the string
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < pValue.ToCharArray().Length; i++)
                    {
                        try {
                            string oneCharString = pValue.ToCharArray()[i].ToString();
                            sb.Append(XmlConvert.VerifyXmlChars(oneCharString));
                        } catch(Exception) {
                            // this character was illegal
                        }
                    }
                    return sb.ToString();
                }
            }
        }

        public static void doOctetStringConvert(DeviceProcessItemDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            var.Value = doOctetStringConvert(hexValue);
        }

        private static String doOctetStringConvert(string hexValue)
        {
            // Odd-length hex cannot form whole bytes; this exception is not caught here or in the
            // converter.
            if (hexValue.Length % 2 != 0)
            {
                throw new Exception("hexValue:" + hexValue + " is not a valid string.");
            }

            // first we split hexadecimal string by same length 2 each block
            StringBuilder sb = new StringBuilder();
            // Two passes: the first joins digit pairs with spaces, and the second splits on the
            // spaces and rejoins the pairs with ", " and a 0x prefix. "0A1B" becomes "0x0A, 0x1B",
            // with the digit case kept.
            for (int i = 0; i < hexValue.Length; i = i + 2)
            {
                if (i > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(hexValue.Substring(i, 2));
            }

            // and then we split the result after every space
            String[] parts = sb.ToString().Split(' ');

            // third every value will be prefixed by 0x
            sb = new StringBuilder();
            foreach (string part in parts)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append("0x" + part);
            }
            return sb.ToString().TrimEnd();
        }

        public static void SetShiftedUnsignedValue(DeviceProcessItemDto var, BigInteger value)
        {
            var.Value = SetShiftedUnsignedValue(var.BitOffset, var.BitLength, var.DataType, value);
        }

        private static String SetShiftedUnsignedValue(Nullable<Int32> bitOffset, Nullable<Int32> bitLength, string dataType, BigInteger value)
        {
            try
            {
                // Shifts out the bits below the item's field, so the field starts at bit 0.
                if (bitOffset != null)
                {
                    value >>= bitOffset.Value;
                }

                bool isBooleanType = IoddDataTypes.DATATYPE_BOOLEAN.Equals(dataType);
                // Booleans use one bit whatever BitLength says. Every other type needs BitLength
                // set, because casting a null length throws.
                int valueLength = isBooleanType ? 1 : (int)bitLength;

                BigInteger maskit = 1;
                maskit <<= valueLength;
                // For the non-negative frame value the converter passes in, the remainder by
                // 2^length keeps the low length bits: length 8 on 0x1F0 leaves 0xF0 (240).
                value %= maskit;


                if (isBooleanType)
                {
                    if (value == 0)
                        return "false";
                    else
                        return "true";
                }


                // Types not starting with 'U' are read as two's complement: 240 in 8 bits has bit
                // 7 set, so it becomes 240-256 = -16.
                if (!isUnsigned(dataType))
                {
                    BigInteger x = maskit >> 1;
                    if ((value & x) != 0)
                    {
                        value -= maskit;
                    }
                }

                return value.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private static bool isUnsigned(string dataType)
        {
            // Only the first character decides: "UIntegerT" is unsigned, while "IntegerT" and any
            // other name are signed.
            return dataType.ToCharArray()[0] == 'U';
        }

        public static void setFloatValue(DeviceProcessItemDto var, BigInteger value)
        {
            if (var.BitOffset != null)
            {
                value >>= var.BitOffset.Value;
            }
            // ToByteArray is little-endian and may be shorter than four bytes, so padding lets
            // ToSingle read the lowest 32 bits. For 0x3F800000 the bytes are 00 00 80 3F and the
            // result is "1".
            byte[] bytes = value.ToByteArray();

            if (bytes.Length < 4)
            {
                Array.Resize<byte>(ref bytes, 4);
            }

            float floatValue = BitConverter.ToSingle(bytes, 0);
            var.Value = floatValue.ToString(CultureInfo.InvariantCulture);
        }


    }
}
