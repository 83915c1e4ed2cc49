/*
 * Converts parameter and process values between the hex strings exchanged with a device and the
 * text shown for them, choosing the encoding from the DataType name (StringT, OctetStringT,
 * Float32T, TimeT, TimeSpanT, BooleanT, and integer types). In the read direction, setHexValue
 * gives the same hex to every DeviceParameterDto that shares a parameter index; each one cuts out
 * its own slice by BitOffset and BitLength, measured from the right end of the hex, and then
 * decodes it. In the write direction, GetHexValue encodes each value, shifts it left by its
 * BitOffset and sums the parts into one BigInteger, then pads or trims the result with
 * FixHexStringLength. For TimeSpanT, the layout depends on whether the IoddParser reports IODD
 * version 1.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using System.Xml;
using Zalrovia.Linerecorder.IoddParserLibrary.SpecialDevices;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;
using System.Numerics;
using Microsoft.Extensions.Logging;

namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    /// <summary>
    /// Has no fields, so it holds no state between calls; every method works only on the DTOs and
    /// strings passed in.
    /// </summary>
    public class IoddConversationHelper
    {
        /// <summary>
        /// The leading "0" makes AllowHexSpecifier read the digits as a non-negative number;
        /// without it "FF" would parse as -1, while "0FF" gives 255. An empty input becomes "0" and
        /// so gives 0.
        /// </summary>
        private static BigInteger ParseHexToBigIntPositive(string hex)
        {
            return BigInteger.Parse("0" + hex, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Decodes one exchange result into every parameter with the same ParamIndex. The order of
        /// the type checks matters: the string, octet, float and time types are matched first, then
        /// array elements, then TimeSpanT, and anything else is treated as an integer or boolean
        /// bit field. ErrorCode is copied to each parameter, and the special-device step may
        /// replace the decoded Value afterwards.
        /// </summary>
        internal static void setHexValue(IoddParser ioddParser, DeviceParameterExchangeDto sebean, List<DeviceParameterDto> parameters, bool preserveNull = false)
        {
            try
            {
                bool isSpecialDevice = false;

                // Vendor and device are fixed for the whole call, so this lookup is done once
                // rather than for each parameter.
                isSpecialDevice = SpecialDevicesHandling.isZennetraPi2OrPn2Device(ioddParser.m_sVendorId, ioddParser.m_sDeviceId);

                // Every matching parameter receives the complete hex value; a record member cuts
                // out its own part inside the converters.
                foreach (DeviceParameterDto var in getAllForParameterIndex(sebean.ParamIndex, parameters))
                {
                    if (string.IsNullOrEmpty(sebean.HexValue))
                    {
                        // With no hex to decode, preserveNull decides whether the parameter
                        // becomes null or an empty string.
                        var.Value = preserveNull ? null : "";
                    }
                    else if (var.DataType.Equals("StringT"))
                    {
                        doStringConvert(var, sebean.HexValue);
                    }
                    else if (var.DataType.Equals("OctetStringT"))
                    {
                        doOctetStringConvert(var, sebean.HexValue);
                    }
                    else if (var.DataType.Equals("Float32T"))
                    {
                        doFloatConvert(var, sebean.HexValue);
                    }
                    else if (var.DataType.Equals("TimeT"))
                    {
                        doTimeConvert(var, sebean.HexValue);
                    }
                    else if (var.PartOfArray)
                    {
                        // An array element that none of the four type checks above caught is read
                        // as a bit field. Because this check comes before the TimeSpanT check, a
                        // TimeSpanT element inside an array is also decoded this way.
                        BigInteger value = ParseHexToBigIntPositive(sebean.HexValue);
                        SetShiftedUnsignedValue(var, value);
                    }
                    else if (var.DataType.Equals("TimeSpanT"))
                    {
                        // IODD 1.0 uses whole seconds plus a binary fraction; later versions store
                        // a 64-bit double. Both layouts are 16 hex digits long.
                        if (ioddParser.isIoddVersion1_0())
                        {
                            doTimespanConvert_1_0(var, sebean.HexValue);
                        }
                        else
                        {
                            doTimespanConvert_1_1(var, sebean.HexValue);
                        }
                    }
                    else
                    {
                        BigInteger value = 0;
                        try
                        {
                            // Types whose name does not start with 'U' are parsed as non-negative
                            // here; the sign is applied later by SetShiftedUnsignedValue.
                            if (!isUnsigned(var))
                            {
                                value = ParseHexToBigIntPositive(sebean.HexValue);
                            }
                            else
                            {
                                // Convert.ToUInt64 throws on more than 16 hex digits or on invalid
                                // text. The catch then falls back to the BigInteger parse, which
                                // has no size limit.
                                value = new BigInteger(Convert.ToUInt64(sebean.HexValue, 16));
                            }
                        }
                        catch
                        {
                            value = ParseHexToBigIntPositive(sebean.HexValue);
                        }
                        SetShiftedUnsignedValue(var, value);
                    }

                    // The error code is copied whatever the conversion result, including for an
                    // empty hex value.
                    var.ErrorCode = sebean.ErrorCode;

                    // The second check narrows the special handling to the one variable (by
                    // DataId) that needs it on those devices.
                    if (isSpecialDevice && SpecialDevicesHandling.isZennetraPi2OrPn2DeviceAndApplicationSpecNameVariable(ioddParser.m_sVendorId, ioddParser.m_sDeviceId, var.DataId))
                    {
                        try
                        {
                            // The special handler returns an object whose Value overrides the
                            // value decoded above; the not-necessary exception below leaves the
                            // decoded value in place.
                            var.Value = SpecialDevicesHandling.manipulateDeviceParameterApplicationSpecNameForZennetraPi2OrPn2Device(var).Value;
                        }
                        catch (SpecialDevicesHandlingNotNecessaryException)
                        {
                            // everything fine....do nothing and keep value.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only the first character is checked, so any type name starting with 'U' counts as
        /// unsigned and all other names as signed. An empty string throws IndexOutOfRangeException.
        /// </summary>
        private static bool isUnsigned(string dataType)
        {
            return dataType[0] == 'U';
        }

        public static bool isUnsigned(DeviceParameterDto parameter)
        {
            return isUnsigned(parameter.DataType);
        }

        public static bool isUnsigned(DeviceProcessItemDto processItem)
        {
            return isUnsigned(processItem.DataType);
        }

        /// <summary>
        /// Stores the hex text unconverted in every parameter of the index, together with the error
        /// code.
        /// </summary>
        public static void setRawValue(DeviceParameterExchangeDto sebean, List<DeviceParameterDto> parameters)
        {
            foreach (DeviceParameterDto var in getAllForParameterIndex(sebean.ParamIndex, parameters))
            {
                var.Value = sebean.HexValue;
                var.ErrorCode = sebean.ErrorCode;
            }
        }

        private static void SetShiftedUnsignedValue(DeviceParameterDto var, BigInteger value)
        {
            var.Value = SetShiftedUnsignedValue(var.BitOffset, var.BitLength, var.DataType,
                                                           value);
        }

        public static void SetShiftedUnsignedValue(DeviceProcessItemDto var, BigInteger value)
        {
            var.Value = SetShiftedUnsignedValue(var.BitOffset, var.BitLength, var.DataType,
                                                value);
        }

        /// <summary>
        /// Takes the field out of a raw value: shift right by the offset, keep the low bitLength
        /// bits (1 for BooleanT), and for signed types apply two's complement. Example: 0xF3A with
        /// offset 4 and length 8 gives 0xF3 = 243; the top bit (128) is set, so the result is 243 -
        /// 256 = "-13". A null bitLength on a non-boolean type throws on the cast.
        /// </summary>
        private static string SetShiftedUnsignedValue(int? bitOffset, int? bitLength,
                                         string dataType, BigInteger value)
        {
            try
            {
                if (bitOffset.HasValue)
                {
                    value = value >> bitOffset.Value;
                }
                bool isBoolean = "BooleanT".Equals(dataType);
                int length = (isBoolean ? 1 : (int)bitLength);
                BigInteger mask = 1;
                mask = mask << length;
                // The value is non-negative at this point, so the modulo simply keeps the low
                // bits, just as a bitwise AND with mask-1 would.
                value = value % mask;
                if (isBoolean)
                {
                    if (value == 0)
                    {
                        return "0";
                    }
                    else
                    {
                        return "1";
                    }
                }
                if (!isUnsigned(dataType))
                {
                    // mask >> 1 is the sign bit of the field, for example 128 for an 8-bit field.
                    var maxVal = mask >> 1;
                    if ((value & maxVal) != 0)
                    {
                        value -= mask;
                    }
                }
                return value.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a new list of the matches in their original order; an empty list means no
        /// parameter has that index.
        /// </summary>
        private static List<DeviceParameterDto> getAllForParameterIndex(int parameterIndex,
                                                   List<DeviceParameterDto> parameters)
        {
            List<DeviceParameterDto> result = new List<DeviceParameterDto>();
            foreach (DeviceParameterDto var in parameters)
            {
                if (var.ParamIndex == parameterIndex)
                {
                    result.Add(var);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the UTF-8 bytes of text as uppercase hex pairs, then appends "00" until the byte
        /// count reaches bitlength, so bitlength is used as a byte count here. Example: "AB" with
        /// bitlength 4 gives "41420000". Text longer than bitlength is not truncated.
        /// </summary>
        public static string convertFromStringToHex(string text, int bitlength)
        {
            byte[] DataIn = System.Text.Encoding.UTF8.GetBytes(text);
            StringBuilder sb = new StringBuilder();
            foreach (byte B in DataIn)
            {
                sb.AppendFormat("{0:X2}", B);
            }

            for (int i = sb.Length / 2; i < bitlength; i++)
            {
                sb.Append(   String.Format("{0:x2}", (byte)0)    );
            }

            return sb.ToString();
        }

        /// <summary>
        /// Expects comma-separated items such as "0x1A, 0x2b". Each item is trimmed and lowercased
        /// and must be exactly "0x" plus two digits, otherwise an exception is thrown. The result
        /// is the digits joined together, for example "1a2b". Blank input returns an empty string.
        /// </summary>
        public static string convertFromOctetStringToHex(string pText)
        {
            if (string.IsNullOrWhiteSpace(pText))
            {
                return string.Empty;
            }

            string[] octedStringValues = pText.Split(',');
            StringBuilder result = new StringBuilder();
            foreach (String s in octedStringValues)
            {
                string tmpvalue = s.ToLowerInvariant().Trim();
                if (!tmpvalue.ToLower(CultureInfo.InvariantCulture).StartsWith("0x"))
                {
                    throw new Exception("Octet: " + s + " is not a valid OctedString from GUI.");
                }
                if (tmpvalue.Length != 4)
                {
                    throw new Exception("Octet: " + s + " is not a valid OctedString from GUI.");
                }
                result.Append(tmpvalue.Substring(2));
            }
            return result.ToString();
        }

        /// <summary>
        /// Reinterprets the IEEE single-precision bits of the parsed value as an unsigned integer:
        /// "1.0" gives "3F800000". No leading zeros are added. Text that does not parse returns an
        /// empty string, which ParseHexToBigIntPositive in GetHexValue then reads as 0.
        /// </summary>
        public static string convertFromFloatToHex(string floatValue)
        {
            float result;

            if (!float.TryParse(floatValue, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result))
            {
                return string.Empty;
            }
            return BitConverter.ToUInt32(BitConverter.GetBytes(result), 0).ToString("X");
        }

        /// <summary>
        /// Builds the 64-bit time layout from text in the format yyyy-MM-ddTHH:mm:ss.fff: the first
        /// 8 hex digits hold the whole seconds since the base time from DataTypeTimeT, and the last
        /// 8 hold the fraction in units of 2^-32 s. Example: 1.5 s after the base gives "00000001"
        /// + "80000000". Text that does not match the format returns an empty string.
        /// </summary>
        public static string convertFromTimeToHex(string dateValue)
        {
            DateTime dateTime;

            if (!DateTime.TryParseExact(dateValue, "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return string.Empty;
            }

            DateTime baseTime = DataTypeTimeT.GetBaseTime(dateTime);
            dateTime = DataTypeTimeT.GetTargetTime(dateTime);

            double maxUInt32 = Math.Pow(2, 32);
            double precision = 1 / maxUInt32;

            TimeSpan timeSpan = dateTime - baseTime;

            double secondsBeforePoint = Math.Floor(timeSpan.TotalSeconds);
            // Scales the fractional second to a count of 2^-32 units: 0.5 s / 2^-32 = 2147483648 =
            // 0x80000000.
            double secondsAfterPoint = Math.Round(timeSpan.TotalSeconds % 1 / precision, 0, MidpointRounding.AwayFromZero);
            string valueBeforePointHex = DoubleToHex(secondsBeforePoint, 8);
            string valueAfterPointHex = DoubleToHex(secondsAfterPoint, 8);

            StringBuilder result = new StringBuilder();
            result.Append(valueBeforePointHex.ToUpper());
            result.Append(valueAfterPointHex.ToUpper());

            return result.ToString();
        }

        /// <summary>
        /// IODD 1.0 timespan layout. XmlConvert reads an xs:duration such as "PT1.5S". Whole
        /// seconds are written as a signed 32-bit value ("X8" gives two's complement for
        /// negatives), and only the millisecond part is scaled to 2^-32 units. Example: "PT1.5S"
        /// gives "00000001" + 500*2^32/1000 = "80000000".
        /// </summary>
        public static string convertFromTimespan_1_0_ToHex(string dateValue)
        {
            double maxUInt32 = Math.Pow(2, 32);
            double precision = 1000 / maxUInt32;

            TimeSpan timeSpan = System.Xml.XmlConvert.ToTimeSpan(dateValue);
            string valueBeforePointHex = ((int)timeSpan.TotalSeconds).ToString("X8");
            string valueAfterPointHex = ((uint)((Math.Abs((double)timeSpan.Milliseconds)) / precision)).ToString("X8");

            return valueBeforePointHex + valueAfterPointHex;
        }

        /// <summary>
        /// Writes the IEEE 754 bits of the total seconds as 16 hex digits: "PT1S" gives 1.0, which
        /// is "3FF0000000000000".
        /// </summary>
        public static string convertFromTimespan_1_1_ToHex(string dateValue)
        {
            double TotalSeconds = System.Xml.XmlConvert.ToTimeSpan(dateValue).TotalSeconds;
            return System.BitConverter.DoubleToInt64Bits(TotalSeconds).ToString("X16");
        }

        public static void doStringConvert(DeviceProcessItemDto var, string hexValue)
        {
            // Only record members with subindex, offset and length take a slice; otherwise the
            // whole hex value is decoded.
            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }
            var.Value = doStringConvert(hexValue);
        }

        public static void doStringConvert(DeviceParameterDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }
            var.Value = doStringConvert(hexValue);
        }

        /// <summary>
        /// Pairs of hex digits become bytes; an odd-length input makes the last Substring throw.
        /// After UTF-8 decoding, the text is cut at the first NUL, blank text becomes "", and
        /// characters not allowed in XML are removed. Example: "41420000" gives "AB".
        /// </summary>
        private static string doStringConvert(string hexValue)
        {
            byte[] bytes = Enumerable.Range(0, hexValue.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hexValue.Substring(x, 2), 16)).ToArray();
            string string8 = System.Text.Encoding.UTF8.GetString(bytes);

            // Remove eventually existing end of String Termination.
            string8 = getStringWithoutTerminationEnd(string8);
            if (string.IsNullOrWhiteSpace(string8))
            {
                string8 = "";
            }
            string8 = getVerifiedStringForXML(string8);
            return string8;
        }

        public static void doOctetStringConvert(DeviceProcessItemDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }
            var.Value = doOctetStringConvert(hexValue);
        }

        public static void doOctetStringConvert(DeviceParameterDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }
            var.Value = doOctetStringConvert(hexValue);
        }
        /// <summary>
        /// Splits even-length hex into byte pairs and writes each as "0x" plus the pair, joined
        /// with commas, keeping the original letter case: "1A2B" gives "0x1A,0x2B". Odd-length
        /// input throws. This is the inverse of convertFromOctetStringToHex, except that the letter
        /// case may differ.
        /// </summary>
        public static string doOctetStringConvert(string hexValue)
        {
            if (hexValue.Length % 2 != 0)
            {
                throw new Exception("hexValue:" + hexValue + " is not a valid string.");
            }

            StringBuilder hexOctetStringWithSpace = new StringBuilder();
            for (int i = 0; i < hexValue.Length; i += 2)
            {
                if (i > 0)
                {
                    hexOctetStringWithSpace.Append(" ");
                }
                hexOctetStringWithSpace.Append(hexValue.Substring(i, 2));
            }

            string[] hexOctetString = hexOctetStringWithSpace.ToString().Split(' ');
            StringBuilder result = new StringBuilder();
            foreach (string hex in hexOctetString)
            {
                if (result.Length > 0)
                {
                    result.Append(",");
                }
                result.Append("0x" + hex);
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Inverse of convertFromTimeToHex. After the optional slice, exactly 16 hex digits are
        /// required: the first 8 are whole seconds added to a base time that DataTypeTimeT picks
        /// from the hex itself, and the last 8 are a fraction of 2^32, rounded to milliseconds.
        /// Example: "0000000180000000" gives the base time plus 1.500 s.
        /// </summary>
        public static void doTimeConvert(DeviceParameterDto var, string hexValue)
        {
            if (hexValue == null)
            {
                throw new ArgumentNullException("null value for converting Time Object not allowed.");
            }

            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }

            if (hexValue.Length != 16)
            {
                throw new Exception("Time Object, hexValue must be a length of 64 bit.");
            }

            DateTime baseTime = DataTypeTimeT.GetBaseTime(hexValue);

            string timeValueBeforePointHex = hexValue.Substring(0, 8);
            string timeValueAfterPointHex = hexValue.Substring(8);

            uint timeValueBeforePoint = Convert.ToUInt32(timeValueBeforePointHex, 16);
            uint timeValueAfterPoint = Convert.ToUInt32(timeValueAfterPointHex, 16);

            double maxUInt32 = Math.Pow(2, 32);
            double precision = 1 / maxUInt32;
            double itemsAfterPoint = Math.Round((timeValueAfterPoint * precision), 3, MidpointRounding.AwayFromZero);

            DateTime baseTimeWithValueBeforePoint = baseTime.AddSeconds(timeValueBeforePoint);
            DateTime result = baseTimeWithValueBeforePoint.AddSeconds(itemsAfterPoint);
            var.Value = result.ToString("yyyy-MM-ddTHH:mm:ss.fff");
        }

        /// <summary>
        /// Inverse of convertFromTimespan_1_0_ToHex. Convert.ToInt32 with base 16 reads the first 8
        /// digits as a signed value, so "FFFFFFFF" is -1 and yields a leading "-". The last 8
        /// digits are scaled to milliseconds. Example: "0000000180000000" gives "PT1.500S".
        /// </summary>
        public static void doTimespanConvert_1_0(DeviceParameterDto var, string hexValue)
        {
            if (hexValue == null)
            {
                throw new ArgumentNullException("null value for converting Time Object not allowed.");
            }

            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }

            if (hexValue.Length != 16)
            {
                throw new Exception("Time Object, hexValue must be a length of 16 Bytes.");
            }

            string timeValueBeforePointHex = hexValue.Substring(0, 8);
            string timeValueAfterPointHex = hexValue.Substring(8);

            int timeValueBeforePoint = Convert.ToInt32(timeValueBeforePointHex, 16);
            ulong timeValueAfterPoint = Convert.ToUInt64(timeValueAfterPointHex, 16);

            double maxUInt32 = Math.Pow(2, 32);
            double precision = 1000 / maxUInt32;
            // The rounded double is then cast, which truncates any decimals. A fraction of
            // FFFFFFFF gives 999.99999977, which rounds to 1000 and is handled by the carry below.
            uint itemsAfterPoint = (uint)Math.Round((timeValueAfterPoint * precision), 3);

            string mPostfix = string.Empty;
            if (timeValueBeforePoint < 0)
            {
                mPostfix = "-";
                timeValueBeforePoint = Math.Abs(timeValueBeforePoint);
            }

            // The carry keeps the millisecond part within three digits: the 1000 example above
            // becomes one more second and ".000".
            if (itemsAfterPoint >= 1000)
            {
                itemsAfterPoint -= 1000;
                timeValueBeforePoint++;
            }

            var.Value = string.Format("{0}PT{1}.{2:D3}S", mPostfix, timeValueBeforePoint, itemsAfterPoint);
        }

        /// <summary>
        /// Inverse of convertFromTimespan_1_1_ToHex: the 16 digits are reinterpreted as a double.
        /// "3FF8000000000000" gives 1.5, written as "PT1.5S" with an invariant-culture number and a
        /// leading "-" for negative values.
        /// </summary>
        public static void doTimespanConvert_1_1(DeviceParameterDto var, string hexValue)
        {
            if (hexValue == null)
            {
                throw new ArgumentNullException("null value for converting Time Object not allowed.");
            }

            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }

            if (hexValue.Length != 16)
            {
                throw new Exception("Time Object, hexValue must be a length of 16 Bytes.");
            }

            double totalSeconds = System.BitConverter.Int64BitsToDouble(System.Convert.ToInt64(hexValue, 16));

            string mPostfix = string.Empty;
            if (totalSeconds < 0)
            {
                mPostfix = "-";
                totalSeconds = Math.Abs(totalSeconds);
            }

            var.Value = mPostfix + "PT" + totalSeconds.ToString(CultureInfo.InvariantCulture) + "S";
        }

        /// <summary>
        /// Parses at most 8 hex digits as a uint (more digits overflow) and reinterprets them as a
        /// float: "3F800000" gives "1". The text is written with the invariant culture.
        /// </summary>
        private static void doFloatConvert(DeviceParameterDto var, string hexValue)
        {
            if (needsOnlyPartOfHexValue(var))
            {
                hexValue = extractNecessaryPartOfHexValue(var, hexValue);
            }

            float result = BitConverter.ToSingle(BitConverter.GetBytes(uint.Parse(hexValue, System.Globalization.NumberStyles.AllowHexSpecifier)), 0);
            var.Value = result.ToString(CultureInfo.InvariantCulture);
        }

        private static string extractNecessaryPartOfHexValue(DeviceParameterDto var, string hexValue)
        {
            return extractNecessaryPartOfHexValue(var.BitLength, var.BitOffset, hexValue, var.DataId, var.ParamSubIndex, var.DataType);
        }

        private static string extractNecessaryPartOfHexValue(DeviceProcessItemDto var, string hexValue)
        {
            return extractNecessaryPartOfHexValue(var.BitLength, var.BitOffset, hexValue, var.DataId, var.Subindex, var.DataType);
        }

        /// <summary>
        /// Returns the hex digits of one field, counting from the right end of the value. Other
        /// types take 4 bits per hex digit; string-kind types are treated as bytes (2 digits per
        /// unit of bitlength). Example: "12345678" with length 8 and offset 8 gives 2 digits, a
        /// start of 8-2-2=4, and the result "56". Offsets are divided by 4 as integers. An
        /// out-of-range slice is logged and returns "".
        /// </summary>
        private static string extractNecessaryPartOfHexValue(int? bitlength, int? bitOffset, string hexValue, string dataId, int? subindex, string datatype)
        {
            var doubleValueForDatatype = 4D;
            if (DeviceParameterDto.IsKindOfDatatypeString(datatype))
            {
                doubleValueForDatatype = 0.5;
            }
            var length = (int)(bitlength.Value / doubleValueForDatatype);
            var offset = bitOffset.Value / 4;

            var posFirstNeededItemInHex = hexValue.Length - length - offset;

            try
            {
                return hexValue.Substring(posFirstNeededItemInHex, length);
            }
            catch (Exception ex)
            {
                IoddServiceFactory.GetLogger<IoddConversationHelper>().LogError(ex, "IoddConversationHelper: Hex=" + hexValue + ", Parameter=" + dataId + ", Subindex=" + subindex);
                return "";
            }
        }

        /// <summary>
        /// Only a member of a record, with subindex, offset and length all set, takes a slice.
        /// </summary>
        private static bool needsOnlyPartOfHexValue(DeviceParameterDto var)
        {
            if (var.BitLength != null &&
                var.BitOffset != null &&
                var.ParamSubIndex != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For process items, the offset and subindex are enough to trigger slicing; BitLength is
        /// not checked here.
        /// </summary>
        private static bool needsOnlyPartOfHexValue(DeviceProcessItemDto var)
        {
            if(var.BitOffset != null &&
                var.Subindex != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverse of setHexValue. Returns null when no parameter has the index or none has a
        /// non-null Value. Each value is encoded, shifted left by its BitOffset and added to final;
        /// for fields that do not overlap, the sum equals a bitwise OR. Example: two 8-bit unsigned
        /// fields, 0x12 at offset 8 and 0x34 at offset 0, in a 16-bit record give "1234".
        /// </summary>
        public static string GetHexValue(int parameterIndex, List<DeviceParameterDto> parameters,
                                  string productid, string device, string vendor, CultureInfo locale)
        {
            IoddParser parser = IoddParser.GetInstance(productid, device, vendor, locale);

            List<DeviceParameterDto> allForParameterIndex = getAllForParameterIndex(
            parameterIndex, parameters);
            if (allForParameterIndex.Count == 0)
            {
                return null;
            }
            bool okay = false;
            BigInteger final = 0;
            int bitLength = 0;
            if (allForParameterIndex.Count == 1)
            {
                if (allForParameterIndex[0].BitLength != null)
                {
                    bitLength = (int)allForParameterIndex[0].BitLength;
                }
            }
            // Several members, or a single member addressed by subindex, take the record's total
            // bit length from the parser. Value throws if the parser has none.
            if (allForParameterIndex.Count > 1 || allForParameterIndex[0].ParamSubIndex != null)
            {
                // Buildup bytes.
                bitLength = parser.getRecordBitlengthForParameterIndex(parameterIndex).Value;
            }
            foreach (DeviceParameterDto var in allForParameterIndex)
            {
                if (var.Value != null)
                {
                    okay = true;
                    if (var.DataType.Equals("StringT"))
                    {
                        string hexCharArray = convertFromStringToHex(var.Value, (int)var.BitLength);
                        if (allForParameterIndex.Count == 1)
                        {
                            // A single string, timespan or octet parameter is returned at once,
                            // without the length fixing at the end; Float32T and TimeT always
                            // continue on to the padding below.
                            return hexCharArray;
                        }
                        BigInteger partFinal = ParseHexToBigIntPositive(hexCharArray);
                        if (var.BitOffset != null)
                        {
                            partFinal = partFinal << (int)var.BitOffset;
                        }
                        final += partFinal;
                    }
                    else if (var.DataType.Equals("Float32T"))
                    {
                        BigInteger partFinal = ParseHexToBigIntPositive(convertFromFloatToHex(var.Value));
                        if (var.BitOffset != null)
                        {
                            partFinal = partFinal << (int)var.BitOffset;
                        }
                        final += partFinal;
                    }
                    else if (var.DataType.Equals("TimeT"))
                    {
                        BigInteger partFinal = ParseHexToBigIntPositive(convertFromTimeToHex(var.Value));
                        if (var.BitOffset != null)
                        {
                            partFinal = partFinal << (int)var.BitOffset;
                        }
                        final += partFinal;
                    }
                    else if (var.DataType.Equals("TimeSpanT"))
                    {
                        string hexCharArray;
                        if (parser.isIoddVersion1_0())
                        {
                            hexCharArray = convertFromTimespan_1_0_ToHex(var.Value);
                        }
                        else
                        {
                            hexCharArray = convertFromTimespan_1_1_ToHex(var.Value);
                        }
                        if (allForParameterIndex.Count == 1)
                        {
                            return hexCharArray;
                        }
                        BigInteger partFinal = ParseHexToBigIntPositive(hexCharArray);
                        if (var.BitOffset != null)
                        {
                            partFinal = partFinal << (int)var.BitOffset;
                        }
                        final += partFinal;
                    }
                    else if (var.DataType.Equals("OctetStringT"))
                    {
                        string hexCharArray = convertFromOctetStringToHex(var.Value);
                        if (allForParameterIndex.Count == 1)
                        {
                            return hexCharArray;
                        }
                        BigInteger partFinal = ParseHexToBigIntPositive(hexCharArray);
                        if (var.BitOffset != null)
                        {
                            partFinal = partFinal << (int)var.BitOffset;
                        }
                        final += partFinal;
                    }
                    else
                    {
                        // Integer and boolean fields are masked, made non-negative and shifted.
                        // For a single parameter, the target length grows to offset plus length
                        // when that is larger.
                        final += getShiftedUnsignedValue(var);
                        if (allForParameterIndex.Count <= 1)
                        {
                            int bitSize = getBitSize(var);
                            if (bitSize > bitLength)
                            {
                                bitLength = bitSize;
                            }
                        }
                    }
                }
            }
            if (!okay)
            {
                return null;
            }
            // BigInteger hex output may start with an extra "0" for values whose top digit is 8 or
            // higher (255 becomes "0FF"); FixHexStringLength removes it.
            string result = final.ToString("X");
            if (allForParameterIndex.Count < 2)
            {
                result = FixHexStringLength(allForParameterIndex[0].DataType, result,
                                            bitLength);
            }
            else
            {
                result = FixHexStringLength("RecordT", result,
                                            bitLength);
            }
            return result;
        }

        /// <summary>
        /// Fits hex to the expected width: 2 digits per unit for string-kind types, one digit per 4
        /// bits for the others. Leading zeros are removed only while the value is too long (a
        /// non-zero digit stops this), and zeros are added on the left while it is too short.
        /// Example: "0FF" with bitlength 8 becomes "FF"; with bitlength 10 (2.5 digits) it stays
        /// "0FF". Records skip FitPaddingBits.
        /// </summary>
        private static string FixHexStringLength(string parameterDataType, string hexValue, int bitlength)
        {
            double mFactorHexToBitlength = DeviceParameterDto.IsKindOfDatatypeString(parameterDataType) ? 2.0 : 0.25;
            while (bitlength * mFactorHexToBitlength < hexValue.Length && bitlength > 0)
            {
                if (!string.IsNullOrEmpty(hexValue) && hexValue[0] == '0')
                {
                    hexValue = hexValue.Substring(1);
                }
                else
                {
                    break;
                }
            }
            while (bitlength * mFactorHexToBitlength > hexValue.Length)
            {
                hexValue = "0" + hexValue;
            }
            // Ensures at least one full byte of text, including for bitlength 0, where the loops
            // above do nothing.
            if (hexValue.Length < 2)
            {
                hexValue = "0" + hexValue;
            }
            if (parameterDataType != "RecordT")
            {
                hexValue = IDataType.GetDataTypeForName(parameterDataType, bitlength).FitPaddingBits(hexValue);
            }
            return hexValue;
        }

        /// <summary>
        /// Encodes a text value as a raw field already shifted into position. For BooleanT, "true",
        /// "false" and numeric text are accepted, and any positive number becomes VALUE_TRUE_HEX; a
        /// boolean without a BitOffset is returned unmasked. Null or empty Value gives 0, and other
        /// non-numeric text throws from BigInteger.Parse.
        /// </summary>
        private static BigInteger getShiftedUnsignedValue(DeviceParameterDto var)
        {
            BigInteger value = 0;
            if (!string.IsNullOrEmpty(var.Value))
            {
                if (var.DataType.Equals("BooleanT"))
                {
                    if (var.Value.Equals("true"))
                    {
                        value = DataTypeBooleanT.VALUE_TRUE_HEX;
                    } else if(var.Value.Equals("false"))
                    {
                        value = 0;
                    }
                    else
                    {
                        value = BigInteger.Parse(var.Value);
                        if(value > 0)
                        {
                            value = DataTypeBooleanT.VALUE_TRUE_HEX;
                        }
                    }
                    if (var.BitOffset == null)
                    {
                        return value;
                    }
                }
                else
                {
                    value = BigInteger.Parse(var.Value);
                }
            }
            int length = var.DataType.Equals("BooleanT") ? 1 : (int)var.BitLength;
            BigInteger mask = 1;
            mask = mask << length;
            // BigInteger's modulo keeps the sign of the dividend, so a negative value stays
            // negative; adding mask gives its two's complement. Example: -13 in 8 bits: -13 % 256
            // = -13, plus 256 = 243 (0xF3).
            value = value % mask;
            if (value < 0)
            {
                value += mask;
            }
            if (var.BitOffset != null)
            {
                value = value << (int)var.BitOffset;
            }
            return value;
        }

        /// <summary>
        /// Number of bits from bit 0 to the top of the field: offset 4 and length 8 give 12.
        /// </summary>
        private static int getBitSize(DeviceParameterDto var)
        {
            int length = var.DataType.Equals("BooleanT") ? 1 : (int)var.BitLength;
            if (var.BitOffset != null)
            {
                length += (int)var.BitOffset;
            }
            return length;
        }

        /// <summary>
        /// Cuts text at the first NUL character. If NUL is the first character, the result is
        /// empty; with no NUL, the text is unchanged. Null or empty input returns null rather than
        /// "", and doStringConvert then turns that into "".
        /// </summary>
        public static string getStringWithoutTerminationEnd(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                char terminationEnd = Convert.ToChar(0x0);
                int index = text.IndexOf(terminationEnd);
                if (index > 0)
                {
                    return text.Substring(0, index);
                }
                else if (index == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return text;
                }

            }
            return null;
        }

        /// <summary>
        /// Writes the magnitude of a double in hexadecimal and pads it on the left with zeros up to
        /// stringLength; longer output is not truncated. For whole numbers, such as the floored and
        /// rounded values from convertFromTimeToHex, the result is plain hex digits: 2147483648
        /// gives "80000000". Zero gives all zeros; NaN and infinity give their decimal text.
        /// </summary>
        private static string DoubleToHex(double value, int stringLength)
        {
            if (double.IsInfinity(value) || double.IsNaN(value))
                return value.ToString();

            StringBuilder sb = new StringBuilder();

            if (value == 0)
            {
                while (sb.Length < stringLength)
                {
                    sb.Insert(0, "0");
                }
                return sb.ToString();
            }

            Int64 bits = BitConverter.ToInt64(BitConverter.GetBytes(value), 0);

            bool isNegative = bits < 0;
            // Clears the sign bit after recording it, so the shift below reads only the exponent
            // field.
            bits &= 0x7FFFFFFFFFFFFFFF;

            // Removes the exponent bias of 1023: 1.0 gives 0 and 2^31 gives 31.
            int mathExponent = ((int)(bits >> 52) & 2047) - 1023;
            // Keeps the 52 fraction bits and sets the implicit leading bit 52, giving the 53-bit
            // significand. For 1.0 this is 0x10000000000000, a 1 followed by 13 hex zeros.
            bits = bits & 0xfffffffffffff | 0x10000000000000;

            // Conversion logic
            if (mathExponent < 0)
            {
                mathExponent = -mathExponent - 1;

                sb.Append("0.").Append('0', mathExponent / 4);
                bits <<= (3 - mathExponent % 4);

                sb.Append(bits.ToString("x").TrimEnd('0'));
            }
            else
            {
                // Moves the significand left so that the binary point falls on a hex-digit
                // boundary. The exponent is then rounded down to a multiple of 4, so it counts
                // whole hex digits.
                bits <<= (mathExponent % 4);
                mathExponent &= ~3;

                sb.Append(bits.ToString("x"));

                if (mathExponent >= 52)
                {
                    sb.Append('0', (mathExponent - 52) / 4);
                }
                else
                {
                    // The first digit stands for 2^mathExponent, so the point goes after
                    // mathExponent/4+1 digits. For 1.0 this gives "1.0000000000000", which
                    // trimming reduces to "1".
                    sb.Insert(mathExponent / 4 + 1, '.');
                    sb = new StringBuilder(sb.ToString().TrimEnd('0').TrimEnd('.'));
                }
            }

            if (isNegative)
            {
                sb.Insert(0, '-');
            }

            while (sb.Length < stringLength)
                sb.Insert(0, "0");

            return sb.ToString();
        }

        /// <summary>
        /// If the whole string passes the XML character check it is returned as it is. Otherwise
        /// each UTF-16 character is checked on its own, and only those that pass are kept. Null and
        /// empty strings are returned unchanged.
        /// </summary>
        public static string getVerifiedStringForXML(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
            {
                return pValue;
            }

            try
            {
                System.Xml.XmlConvert.VerifyXmlChars(pValue);
                return pValue;
            }
            catch (Exception)
            {
                StringBuilder overhead = new StringBuilder();
                for (int i = 0; i < pValue.ToCharArray().Length; i++)
                {
                    try
                    {
                        string test = pValue.ToCharArray()[i].ToString();
                        overhead.Append(System.Xml.XmlConvert.VerifyXmlChars(test));
                    }
                    catch (Exception) { }
                }

                return overhead.ToString();
            }
        }

        /// <summary>
        /// Decodes hexValue for one parameter without changing parameterSource: the conversions
        /// write into a new DeviceParameterDto built from it, and the new Value is returned.
        /// Returns null when the source, its DataType or its Value is null. Unlike setHexValue, it
        /// has no array branch, no empty-hex rule, no special-device step and no error code.
        /// </summary>
        public static string ConvertHexValueToUnformattedParameterValue(DeviceParameterDto parameterSource, string hexValue, string vendorId, string deviceId)
        {
            if (parameterSource == null || parameterSource.DataType == null || parameterSource.Value == null)
            {
                return null;
            }

            DeviceParameterDto var = new DeviceParameterDto(parameterSource);

            if (var.DataType.Equals("StringT"))
            {
                doStringConvert(var, hexValue);
            }
            else if (var.DataType.Equals("OctetStringT"))
            {
                doOctetStringConvert(var, hexValue);
            }
            else if (var.DataType.Equals("Float32T"))
            {
                doFloatConvert(var, hexValue);
            }
            else if (var.DataType.Equals("TimeT"))
            {
                doTimeConvert(var, hexValue);
            }
            else if (var.DataType.Equals("TimeSpanT"))
            {
                // The parser is looked up with only device and vendor, as only the IODD version is
                // needed here.
                if (IoddParser.GetInstance(null, deviceId, vendorId, null).isIoddVersion1_0())
                {
                    doTimespanConvert_1_0(var, hexValue);
                }
                else
                {
                    doTimespanConvert_1_1(var, hexValue);
                }
            }
            else
            {
                // An empty hexValue gives 0 through either branch: both the signed path and the
                // catch below parse it as "0".
                BigInteger value = 0;
                try
                {
                    if (!isUnsigned(var))
                    {
                        value = ParseHexToBigIntPositive(hexValue);
                    }
                    else
                    {
                        value = new BigInteger(Convert.ToUInt64(hexValue, 16));
                    }
                }
                catch
                {
                    value = ParseHexToBigIntPositive(hexValue);
                }
                SetShiftedUnsignedValue(var, value);
            }

            return var.Value;
        }
    }
}
