/*
 * Converts strings and hex text into the byte layouts the adapter takes, and picks command ids for
 * requests. Both string encoders return null on blank input or on any exception, so callers must
 * check for null rather than catch. GetCommandId draws ids from one shared Random. It retries
 * whenever an id appears in Constants.ReservedCommunicationIds, so random ids stay apart from the
 * fixed subscription ids.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using PlugCommandApi.Interfaces;
using PlugCommandApi.Classes.Models.IoTCore.Response;

namespace PlugCommandApi.Classes
{
    public static class Util
    {

        /// <summary>
        /// Shared by every GetCommandId call, including its recursive retries.
        /// </summary>
        private static Random randomizer = new Random();

        /// <summary>
        /// Converts hex string to byte array
        /// </summary>
        /// <param name="sHexString"></param>
        /// <returns>byte[] array</returns>
        internal static byte[] ToByteArray(string sHexString)
        {
            // Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}. The input must have an
            // even length and contain only hex digits, or Substring or byte.Parse throws.
            var numberChars = sHexString.Length;
            var bytes = new byte[numberChars / 2];
            var byteIndex = 0;
            for (var i = 0; i < numberChars; i += 2)
            {
                var stringSector = sHexString.Substring(i, 2);
                bytes[byteIndex] = byte.Parse(stringSector, System.Globalization.NumberStyles.AllowHexSpecifier);
                byteIndex++;
            }
            return bytes;
        }

        /// <summary>
        /// Converts a strinfg to a plug compatible byte array
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns>Array of byte</returns>
        internal static byte[] ConvertStringToPlugCompatibleByteArray(this string inputString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inputString))
                {
                    return null;
                }

                // The frame is 4 length bytes, 1 type byte, then the text, and the length written
                // counts the header too: "abc" gives 3 + 5 = 8.
                var totalLength = (uint)inputString.Length;
                totalLength = totalLength + 5;

                // The text is encoded in ISO-8859-1, one byte per character, which is why the
                // character count is also the number of bytes copied after the header. The +=
                // writes work as plain assignment because a new array starts zeroed.
                var byteArray = new byte[totalLength];

                //this is the total length of the object and the size
                //putting total length into the byte array.
                byteArray[0] += (byte)(((totalLength) & 0xFF000000) >> 24);
                // Each mask and shift moves one byte of the 32-bit length into place, most
                // significant first, so a length of 8 becomes 00 00 00 08.
                byteArray[1] += (byte)(((totalLength) & 0x00FF0000) >> 16);
                byteArray[2] += (byte)(((totalLength) & 0x0000FF00) >> 8);
                byteArray[3] += (byte)(((totalLength) & 0x000000FF) >> 0);

                //we are using a string so this is going to be 1. 1 is a string.
                byteArray[4] += 0x01;

                //a string...
                Array.Copy(Encoding.GetEncoding("iso-8859-1").GetBytes(inputString), 0, byteArray, 5, inputString.Length);

                return byteArray;

            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Converts a strinfg to a plug compatible byte array
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns>Array of byte</returns>
        internal static byte[] ConvertStringToPlugCompatibleByteArrayUsingIoTHeader(this string inputString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inputString))
                {
                    return null;
                }

                // The ISO-8859-1 encoding; it encodes both the size text and the payload.
                var encoding = Encoding.GetEncoding("iso-8859-1");

                // The header is two version bytes, then two type bytes, then the size field, and
                // the payload follows with no terminator.
                var headerVersion = new byte[] { 0x01, 0x01 };
                var headerType = new byte[] { 0x31, 0x30 };

                //Convert Int32 to Byte Array in Reverse Order
                var convertedSize = BitConverter.GetBytes(inputString.Length);
                convertedSize.Reverse();
                // Builds the size field as hex text. BitConverter gives the Int32's bytes in
                // machine order and ToString joins them as pairs like "05-00-00-00". The loop then
                // takes the pairs last to first, so on a little-endian machine a length of 5
                // becomes "00000005".
                var convertedSizeString = BitConverter.ToString(convertedSize);
                string finalSize = "";
                for(int i = convertedSizeString.Split('-').Count() - 1; i>= 0; i--)
                {
                    finalSize += convertedSizeString.Split('-')[i];
                }
                // Each of the eight hex characters is sent as one text byte, so headerSize is
                // always 8 bytes and the full header 12.
                var headerSize = encoding.GetBytes(finalSize.Replace("-", "").ToArray());

                // Sized by character count, which matches the encoded byte count under ISO-8859-1:
                // "hello" gives 12 + 5 = 17 bytes.
                var tempHeaderArray = new byte[inputString.Length+headerVersion.Length + headerType.Length + headerSize.Length];
                Buffer.BlockCopy(headerVersion, 0, tempHeaderArray, 0, headerVersion.Length);
                Buffer.BlockCopy(headerType, 0, tempHeaderArray, headerVersion.Length, headerType.Length);
                Buffer.BlockCopy(headerSize, 0, tempHeaderArray, headerVersion.Length + headerType.Length, headerSize.Length);

                var result = encoding.GetBytes(inputString);
                Buffer.BlockCopy(result, 0, tempHeaderArray, headerVersion.Length + headerType.Length + headerSize.Length, result.Length);


                return tempHeaderArray;

            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Gets the command id. IoT Core Commands have ids reserved at this level, so make sure to 
        /// get a command id which is not reserved
        /// </summary>
        /// <returns>The command identifier.</returns>
        public static int GetCommandId()
        {

            // The sum ranges from 1 + 0 + 0 = 1 to 19999 + 999 + 8 = 21006, so it can land on the
            // reserved ids 1 to 18. Those draws recurse and draw again until a free id comes out.
            var cid = randomizer.Next(1, 20000) + DateTime.Now.Millisecond + randomizer.Next(0, 9);

            if (Constants.ReservedCommunicationIds.Any(x => x == cid))
                return GetCommandId();

            return cid;
        }
    }
}
