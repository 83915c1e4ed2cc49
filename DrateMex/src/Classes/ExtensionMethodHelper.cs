using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using PlugCommandApi.Enums;
using Plugin.CrossLogger;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DrateMex.Classes
{
    public static class ExtensionMethodHelper
    {
        #region Fields

        private static List<string> _storedMessage = new List<string>();

        #endregion

        #region Resources

        /// <summary>
        /// Return value from applicaiton resources.
        /// If the value is not found, return default value for the type.
        /// </summary>
        /// <typeparam name="T">Type of the value to search.</typeparam>
        /// <param name="keyName">Name of the key as string.</param>
        /// <returns>Return value stored in the respective key.</returns>
        public static T GetValueFromApplicationResource<T>(this string keyName)
        {
            if (CheckWhetherKeyIsPresentInApplicationResources(keyName))
            {
                var itemFound = Application.Current.Resources[keyName];
                if (itemFound is T)
                {
                    return (T)itemFound;
                }
            }

            return default;
        }

        /// <summary>
        /// Check whether the key is present in the application resources.
        /// </summary>
        /// <param name="keyName">Name of the key as string.</param>
        /// <returns>Return true , if the key is present.</returns>
        public static bool CheckWhetherKeyIsPresentInApplicationResources(this string keyName)
        {
            //Check whether the key name is null or empty
            if (string.IsNullOrWhiteSpace(keyName))
            {
                return false;
            }

            //Check whether the key name is present in application resources.
            return Application.Current.Resources.ContainsKey(keyName);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Return value from applicaiton proeprties.
        /// If the value is not found, return default value for the type.
        /// </summary>
        /// <typeparam name="T">Type of the value to search.</typeparam>
        /// <param name="keyName">Name of the key as string.</param>
        /// <returns>Return value stored in the respective key.</returns>
        public static T GetValueFromApplicationProperties<T>(this string keyName)
        {
            if (CheckWhetherKeyIsPresentInApplicationProperties(keyName))
            {
                var itemFound = Application.Current.Properties[keyName];
                if (itemFound is T)
                {
                    return (T)itemFound;
                }
            }

            return default;
        }

        /// <summary>
        /// Check whether the key is present in the application properties.
        /// </summary>
        /// <param name="keyName">Name of the key as string.</param>
        /// <returns>Return true , if the key is present.</returns>
        public static bool CheckWhetherKeyIsPresentInApplicationProperties(this string keyName)
        {
            //Check whether the key name is null or empty
            if (string.IsNullOrWhiteSpace(keyName))
            {
                return false;
            }

            //Check whether the key name is present in application properties.
            return Application.Current.Properties.ContainsKey(keyName);
        }

        /// <summary>
        /// Add a value to application properties along with the corresponding key value
        /// </summary>
        /// <param name="keyName">Name of the key as string.</param>
        /// <param name="resourceValue">Object to be saved against the key.</param>
        /// <returns>Task</returns>
        public static async Task<bool> AddValueToApplicationProperties(this string keyName, object resourceValue)
        {
            try
            {
                //Check whether the key name is null or white space
                if (string.IsNullOrWhiteSpace(keyName))
                {
                    return false;
                }

                //Check whether key is already present in the application properties
                if (CheckWhetherKeyIsPresentInApplicationProperties(keyName))
                {
                    //Replace the value if the key is present in the application properties
                    Application.Current.Properties[keyName] = resourceValue;
                }
                else
                {
                    //Add the key and value into the dictionary
                    Application.Current.Properties.Add(keyName, resourceValue);
                }

                //Save the application properties.
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Remove the keyValue stored in the application properties.
        /// </summary>
        /// <param name="keyName">Key name as string.</param>
        /// <returns>Return true/false.</returns>
        public static bool RemoveKeyFromApplicationProperties(this string keyName)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(keyName))
                {
                    if (!CheckWhetherKeyIsPresentInApplicationProperties(keyName))
                    {
                        //Key not found in application properties.
                        return false;
                    }

                    //Remove key from application properties
                    return Application.Current.Properties.Remove(keyName);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(RemoveKeyFromApplicationProperties));
            }

            return false;
        }

        #endregion

        #region Json parsing helpers

        /// <summary>
        /// Deserialize the provided JSON string into the requested type.
        /// </summary>
        /// <typeparam name="T">Type of the object that is to be parsed.</typeparam>
        /// <param name="inputString">The API response as json string.</param>
        /// <returns>An object of type T.</returns>
        public static T DeserializeRequestedJson<T>(this string inputString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(inputString);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return default;
        }
        #endregion

        #region File Operations

        /// <summary>
        /// Get the file name from the file data.
        /// </summary>
        /// <param name="fileData">File data as from Picker file selector.</param>
        /// <returns>File name as string.</returns>
        internal static string GetFileNameFromFileData(this FileData fileData)
        {
            string fileName = string.Empty;
            try
            {
                if (fileData != null)
                {
                    fileName = fileData.FilePath.Split('/').LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(GetFileNameFromFileData));
            }

            return fileName;
        }
        #endregion

        #region Bluetooth write Helpers

        /// <summary>
        /// Convert the given string into a plug compatible byte array
        /// </summary>
        /// <param name="inputString">Input string as string.</param>
        /// <returns>byte array corresponding to the string or null.</returns>
        public static byte[] ConvertStringToPlugCompatibleByteArray(this string inputString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inputString))
                {
                    return null;
                }

                var packetLength = Convert.ToUInt32(inputString.Length);
                packetLength += 5; //1 byte for the command type, 4 bytes for the header.
                byte[] intBytes = new byte[packetLength];
                intBytes[0] = (byte)((packetLength) >> 24);
                intBytes[1] = (byte)((packetLength) >> 16);
                intBytes[2] = (byte)((packetLength) >> 8);
                intBytes[3] = (byte)(packetLength);
                intBytes[4] = 1;

                var bytesArray = Encoding.GetEncoding("iso-8859-1").GetBytes(inputString);
                System.Array.Copy(bytesArray, 0, intBytes, 5, inputString.Length);
                return intBytes;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Convert the string into a byte array that can be used to write to bluetooth.
        /// </summary>
        /// <param name="inputString">String to be written to plug.</param>
        /// <returns>Byte array of the string or null.</returns>
        public static byte[] ConvertStringToByteArray(this string inputString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inputString))
                {
                    return null;
                }

                var bytesCount = inputString.Length;
                var bytesArray = Encoding.GetEncoding("iso-8859-1").GetBytes(inputString);
                byte[] intBytes = new byte[bytesCount];
                System.Array.Copy(bytesArray, intBytes, inputString.Length);
                return intBytes;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Convert an int to a byte array.
        /// </summary>
        /// <param name="inputInt">Input int to convert.</param>
        /// <returns>Byte array of the int.</returns>
        public static byte[] ConvertIntToByteArray(this int inputInt)
        {
            try
            {
                return BitConverter.GetBytes(inputInt);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Split the input byte array with respect to the split size.
        /// </summary>
        /// <param name="inputByteArray">Input byte array.</param>
        /// <param name="splitSize">Size to be slit on.</param>
        /// <returns>Split byte arrays as List or null.</returns>
        public static List<byte[]> SplitArray(this byte[] inputByteArray, int splitSize)
        {
            try
            {
                if (inputByteArray is null)
                {
                    return null;
                }

                //Split size should always be greater than zero.
                if (splitSize <= 0)
                {
                    return null;
                }

                //If the split size is larger than the array size , return the same array
                if (splitSize >= inputByteArray.Length)
                {
                    return new List<byte[]>()
                    {
                        inputByteArray
                    };
                }

                //Find the number of arrays needed
                int numberOfArrays = inputByteArray.Length / splitSize;
                if (inputByteArray.Length % splitSize > 0)
                {
                    numberOfArrays++;
                }

                var outputList = new List<byte[]>();

                for (int i = 0; i < numberOfArrays; i++)
                {
                    foreach (var value in inputByteArray)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return null;
        }
        #endregion

        #region HexString Helpers

        /// <summary>
        /// Converts the given byte array into corresponding hex string.
        /// </summary>
        /// <param name="inputByteArray">Byte array as input.</param>
        /// <returns>HexString as string.</returns>
        public static string ConvertByteArrayToHexString(this byte[] inputByteArray)
        {
            try
            {
                var hex = new StringBuilder(inputByteArray.Length * 2);
                foreach (var value in inputByteArray)
                {
                    hex.AppendFormat("{0:X2}", value);
                }

                return hex.ToString();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertByteArrayToHexString));
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets hex string corresponding to the command
        /// </summary>
        /// <param name="inputCommand">Command as string.</param>
        /// <returns></returns>
        public static string GetHexStringOfCommand(string inputCommand)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(inputCommand))
                {
                    var hexString = ConvertStringToHexString(inputCommand);
                    var headerLength = 5;

                    //8 bit length
                    var length = Convert.ToString(inputCommand.Length + headerLength, 16).PadLeft(8, '0');

                    //8 bit vlaue and rest to be 0
                    var commandTypeString = "01"; // 1 corresresponds to standard ASCII String Command

                    return length + commandTypeString + hexString;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts the given string into hex string.
        /// </summary>
        /// <param name="inputString">String as input.</param>
        /// <returns>Hex string as string.</returns>
        public static string ConvertStringToHexString(this string inputString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    StringBuilder sb = new StringBuilder();

                    char[] values = inputString.ToCharArray();

                    foreach (char letter in values)
                    {
                        // Get the ASCII integer for this character
                        int value = Convert.ToInt32(letter);

                        // Append the hex version
                        sb.Append(string.Format("{0:X2}", value));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return string.Empty;
        }

        /// <summary>
        /// Extract the response from hex string.
        /// </summary>
        /// <param name="hexString">Input hex string.</param>
        /// <returns>Response as string.</returns>
        public static string ExtractCommandResponseFromHexString(string hexString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hexString))
                {
                    return ConvertHexStringToAsciiString(hexString.Substring(10, hexString.Length - 10));
                }
            }
            catch (Exception ex)
            {

            }

            return string.Empty;

        }

        /// <summary>
        /// Converts the given hex string into ascii string.
        /// </summary>
        /// <param name="hexString">Input hex string.</param>
        /// <returns>ASCII String.</returns>
        public static string ConvertHexStringToAsciiString(this string hexString)
        {
            try
            {
                //Remove all the unnecessary spaces and <> characters
                hexString = RemoveBlankSpacesAndSpecialCharacters(hexString);

                //Return empty string if the hex string is empty.
                if (string.IsNullOrWhiteSpace(hexString))
                {
                    return string.Empty;
                }

                string ascii = string.Empty;
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    string str = string.Empty;
                    char x = Convert.ToChar(Convert.ToInt64(hexString.Substring(i, 2), 16));
                    ascii += x;
                }
                return ascii;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts the hex string to ASCII string. 
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static string ConvertHexToAsciiString(this string hexString)
        {
            try
            {
                //Remove all the unnecessary spaces and <> characters
                hexString = RemoveBlankSpacesAndSpecialCharacters(hexString);

                //Replace the x with zero so that it will be compatible
                hexString = hexString.Replace("x", "0");

                //Return empty string if the hex string is empty.
                if (string.IsNullOrWhiteSpace(hexString))
                {
                    return string.Empty;
                }

                string ascii = string.Empty;
                foreach (var item in hexString.Split(','))
                {
                    string str = string.Empty;
                    char x = Convert.ToChar(Convert.ToInt64(item.Substring(2, 2), 16));
                    ascii += x;
                }
                return ascii;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the given little endian hex string into ascii string.
        /// </summary>
        /// <param name="hexString">Input hex string.</param>
        /// <returns>ASCII String.</returns>
        public static string ConvertLittleEndianHexStringToAsciiString(this string hexString)
        {
            try
            {
                //Remove all the unnecessary spaces and <> characters
                hexString = RemoveBlankSpacesAndSpecialCharacters(hexString);

                //Return empty string if the hex string is empty.
                if (string.IsNullOrWhiteSpace(hexString))
                {
                    return string.Empty;
                }

                string ascii = string.Empty;
                for (int i = hexString.Length - 2; i > -1; i -= 2)
                {
                    ascii += hexString.Substring(i, 2);
                }
                return ascii;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Remove blank spaces and special characters.
        /// </summary>
        /// <param name="inputString">Input string.</param>
        /// <returns>String after removig blank spaces and special characters.</returns>
        public static string RemoveBlankSpacesAndSpecialCharacters(this string inputString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    inputString = inputString.Replace(" ", "");
                    inputString = inputString.Replace("<", "");
                    inputString = inputString.Replace(">", "");
                    return inputString;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(RemoveBlankSpacesAndSpecialCharacters));
            }

            return string.Empty;
        }
        #endregion

        #region Logging

        /// <summary>
        /// Log the given exception.
        /// </summary>
        /// <param name="exception">Exception to log.</param>
        /// <param name="writeStackTrace">Include the stack trace in the message.</param>
        /// <param name="methodName">Name of the calling method.</param>
        public static void WriteExceptionToConsole(this Exception exception, bool writeStackTrace = false, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (exception != null)
                {
                    CrossLogger.Current.Log(exception);

                    string message;
                    if (!writeStackTrace || string.IsNullOrWhiteSpace(exception.StackTrace))
                    {
                        message = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt") + " Exception Message : " + exception.Message;
                    }
                    else
                    {
                        message = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt") + " Exception Message : " + exception.Message + Environment.NewLine + "Stack Trace : " + exception.StackTrace;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Store a custom log message along with the time stamp.
        /// </summary>
        /// <param name="message">Message as string.</param>
        /// <param name="methodName">Name of the calling method.</param>
        public static void WriteCustomLogsToConsole(this string message, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    message = string.IsNullOrWhiteSpace(methodName)
                        ? DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt") + " " + message
                        : DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt") + " " + methodName + " - " + message;
                    _storedMessage.Add(message);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(WriteCustomLogsToConsole));
            }
        }

        /// <summary>
        /// Go through all the stored log messages.
        /// </summary>
        public static void WriteAllLogs()
        {
            try
            {
                if (_storedMessage != null)
                {
                    foreach (var message in _storedMessage)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(WriteAllLogs));
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Check whether a page of the given type exists in the navigation stack.
        /// </summary>
        /// <typeparam name="T">Type of the page.</typeparam>
        /// <param name="navigation">Navigation as input.</param>
        /// <returns>Return true if the page is present.</returns>
        public static bool CheckWhetherCurrentPageExistsInNavigationStack<T>(this INavigation navigation)
        {
            try
            {
                return navigation != null && navigation.NavigationStack.Any(x => x is T);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CheckWhetherCurrentPageExistsInNavigationStack));
            }

            return false;
        }

        /// <summary>
        /// Check whether a popup of the given type exists in the modal stack.
        /// </summary>
        /// <typeparam name="T">Type of the popup.</typeparam>
        /// <param name="navigation">Navigation as input.</param>
        /// <returns>Return true if the popup is present.</returns>
        public static bool CheckWhetherCurrentPopupExistsInModalStack<T>(this INavigation navigation)
        {
            try
            {
                return navigation != null && navigation.ModalStack.Any(x => x is T);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CheckWhetherCurrentPopupExistsInModalStack));
            }

            return false;
        }

        /// <summary>
        /// Remove the page whose binding context is of the given type from the navigation stack.
        /// </summary>
        /// <typeparam name="T">Type of the binding context.</typeparam>
        /// <param name="navigation">Navigation as input.</param>
        public static void CheckAndRemovePageExistsInNavigationStack<T>(this INavigation navigation)
        {
            try
            {
                if (navigation != null)
                {
                    var pageToRemove = navigation.NavigationStack.Where(x => x.BindingContext is T).FirstOrDefault();
                    Application.Current.MainPage.Navigation.RemovePage(pageToRemove);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CheckAndRemovePageExistsInNavigationStack));
            }
        }
        #endregion

        #region Header Helpers

        /// <summary>
        /// Extract the length from the header of the hex string.
        /// </summary>
        /// <param name="hexString">Hex string as input.</param>
        /// <param name="currentCommand">Command that is being processed.</param>
        /// <returns>Length as int.</returns>
        public static int ExtractLengthFromHeader(this string hexString, BtPlugCommandEnum currentCommand)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(hexString))
                {
                    return 0;
                }

                hexString = RemoveBlankSpacesAndSpecialCharacters(hexString);
                if (hexString.Length >= 8)
                {
                    var headerBytes = BitConverter.GetBytes(uint.Parse(hexString.Substring(0, 8), NumberStyles.AllowHexSpecifier));
                    Array.Reverse(headerBytes, 0, headerBytes.Length);

                    int length = 0;
                    string headerString = string.Empty;
                    foreach (var headerByte in headerBytes)
                    {
                        headerString += (char)headerByte;
                    }

                    if (currentCommand != BtPlugCommandEnum.GetProcessData)
                    {
                        length = (headerString[0] << 24) + (headerString[1] << 16) + (headerString[2] << 8) + headerString[3];
                    }
                    else
                    {
                        length = (headerString[2] << 8) + headerString[3];
                    }

                    return length;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ExtractLengthFromHeader));
            }

            return 0;
        }

        /// <summary>
        /// Extract the length from the first four bytes of the command.
        /// </summary>
        /// <param name="inputArray">Byte array as input.</param>
        /// <returns>Length as int.</returns>
        public static int ExtractLengthFromHeaderOfCommand(this byte[] inputArray)
        {
            try
            {
                if (inputArray != null && inputArray.Length >= 4)
                {
                    string headerString = string.Empty;
                    for (int i = 0; i < 4; i++)
                    {
                        headerString += (char)inputArray[i];
                    }

                    return (headerString[0] << 24) + (headerString[1] << 16) + (headerString[2] << 8) + headerString[3];
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ExtractLengthFromHeaderOfCommand));
            }

            return 0;
        }
        #endregion

        #region Value Conversion Helpers

        /// <summary>
        /// Converts the given hex string to integer display.
        /// </summary>
        /// <param name="hexString">Hex string as input.</param>
        /// <returns>Integer as a string.</returns>
        public static short ConvertHexStringToInt(this string hexString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hexString))
                {
                    short value = 0;
                    Int16.TryParse(hexString, NumberStyles.HexNumber, null, out value);
                    return value;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertHexStringToInt));
            }

            return 0;
        }

        /// <summary>
        /// Converts the given hex string to integer display.
        /// </summary>
        /// <param name="hexString">Hex string as input.</param>
        /// <returns>Integer as a string.</returns>
        public static int ConvertHexStringToInteger(this string hexString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hexString))
                {
                    int value = 0;
                    Int32.TryParse(hexString, NumberStyles.HexNumber, null, out value);
                    return value;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertHexStringToInteger));
            }

            return 0;
        }

        /// <summary>
        /// Converts the given hex string to unsigned int.
        /// </summary>
        /// <param name="hexString">Unsigned int Hexlie string.</param>
        /// <returns>Unsigned int value.</returns>
        public static uint ConvertHexStringToUInt(string hexString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(hexString))
                {
                    //Convert string of hex to uint which is an unsigned 32-bit integer
                    return (Convert.ToUInt32(hexString, 16));
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertHexStringToUInt));
            }
            return 0;
        }

        /// <summary>
        /// Converts the readable string to hex string
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static string ConvertReadableStringToHexString(string hexString)
        {
            var stringBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(hexString))
            {
                foreach (char character in hexString)
                {
                    // Get the ASCII integer for this character
                    int value = Convert.ToInt32(character);

                    // Append the hex version
                    stringBuilder.Append(value.ToString("X"));
                }
            }
            else
            {
                stringBuilder.Append("2A2A2A");
            }


            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts the given string Hex to readable string.
        /// </summary>
        /// <param name="textString">Text string as input.</param>
        /// <returns>ASCII readable string.</returns>
        public static string ConvertStringHexToReadableString(string textString)
        {
            if (textString == null || (textString.Length & 1) == 1)
            {
                return string.Empty;
            }

            var outputStringBuilder = new StringBuilder();
            for (var i = 0; i < textString.Length; i += 2)
            {
                var hexChar = textString.Substring(i, 2);
                outputStringBuilder.Append((char)Convert.ToByte(hexChar, 16));
            }

            return outputStringBuilder.ToString();
        }

        /// <summary>
        /// Converts hex string output from device to user readable string.
        /// </summary>
        /// <param name="hexString">Input hex string.</param>
        /// <param name="deviceParameterEditEntryDto">Device parameter edit entry as input.</param>
        /// <returns>User readable string.</returns>
        public static string ConvertHexStringToValue(string hexString, DeviceParameterEditEntryDto deviceParameterEditEntryDto)
        {
            try
            {
                int value;
                if (deviceParameterEditEntryDto.DeviceParameter?.BitLength == 32)
                {
                    int.TryParse(hexString, NumberStyles.HexNumber, null, out value);
                }
                else
                {
                    short.TryParse(hexString, NumberStyles.HexNumber, null, out var shortValue);
                    value = shortValue;
                }
                if (deviceParameterEditEntryDto.ConversationRule.Gradient != null)
                {
                    var floatValue = (value * deviceParameterEditEntryDto.ConversationRule.Gradient) + deviceParameterEditEntryDto.ConversationRule.Offset;

                    if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.1")
                    {
                        return floatValue.Value.ToString("0.0");
                    }
                    else if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.2")
                    {
                        return floatValue.Value.ToString("0.00");
                    }
                    else
                    {
                        return floatValue?.ToString();
                    }
                }

                if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.1")
                {
                    return (value / 10.0).ToString("0.0");
                }
                else if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.2")
                {
                    return (value / 100.0).ToString("0.00");
                }
                else
                {
                    return value.ToString();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertHexStringToValue));
            }

            return "Error";
        }

        /// <summary>
        /// Converts string to device readable hex value.
        /// </summary>
        /// <param name="value">Value as string.</param>
        /// <param name="deviceParameterEditEntryDto"></param>
        /// <returns></returns>
        public static string ConvertStringToHexValue(string value, DeviceParameterEditEntryDto deviceParameterEditEntryDto)
        {
            try
            {
                if (deviceParameterEditEntryDto.DeviceParameter.DataType.Equals("StringT"))
                {
                    return ConvertReadableStringToHexString(value);
                }

                short hexValue = 0;

                var outputFloatString = double.Parse(value);

                var bitWise = HexTypeWithRespectToBitLength(deviceParameterEditEntryDto.DeviceParameter.BitLength.Value);

                if (deviceParameterEditEntryDto.ConversationRule.Gradient != null)
                {
                    if (!ErroneousValues().Contains(outputFloatString))
                    {
                        outputFloatString = ((outputFloatString - deviceParameterEditEntryDto.ConversationRule.Offset) / deviceParameterEditEntryDto.ConversationRule.Gradient).Value;
                    }

                    hexValue = Convert.ToInt16(outputFloatString);

                    return hexValue.ToString(bitWise);
                }

                if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.1")
                {
                    hexValue = Convert.ToInt16(outputFloatString * 10);
                    return hexValue.ToString(bitWise);
                }
                else if (deviceParameterEditEntryDto.ConversationRule.DisplayFormat == "Dec.2")
                {
                    hexValue = Convert.ToInt16(outputFloatString * 100);
                    return hexValue.ToString(bitWise);
                }
                else
                {
                    if (deviceParameterEditEntryDto.DeviceParameter.BitLength == 32)
                    {
                        return Convert.ToInt32(outputFloatString).ToString(bitWise);
                    }

                    hexValue = Convert.ToInt16(outputFloatString);
                    return hexValue.ToString(bitWise);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertStringToHexValue));
            }

            return "Error";
        }

        /// <summary>
        /// Erroneous values that are passed on without conversion.
        /// </summary>
        /// <returns>List of decimal values.</returns>
        public static List<double> ErroneousValues()
        {
            return new List<double>()
            {
                -32760,
                32762,
                32760,
                -32762,
                32764
            };
        }

        /// <summary>
        /// Checks bitwise the hex type required
        /// </summary>
        /// <param name="bitLength">Bit length as int.</param>
        /// <returns>Hex format as string.</returns>
        private static string HexTypeWithRespectToBitLength(int bitLength)
        {
            switch (bitLength)
            {
                case 8:
                    return "X2";
                case 16:
                    return "X4";
                case 32:
                    return "X8";
                default:
                    return "X2";
            }
        }

        #endregion

        #region Colors

        /// <summary>
        /// Retrieve the color from the application resources.
        /// </summary>
        /// <param name="colorKeyName">String Key name.</param>
        /// <returns>Color stored.</returns>
        public static Color GetColorFromApplicationResources(this string colorKeyName)
        {
            try
            {
                return GetValueFromApplicationResource<Color>(colorKeyName);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(GetColorFromApplicationResources));

            }

            return Color.Transparent;
        }
        #endregion

        #region File Data
        /// <summary>
        /// Get the application length for the provided filepath.
        /// </summary>
        /// <param name="filePath">File path as string</param>
        /// <returns>File size as long.</returns>
        public static long GetSizeOfTheFile(this string filePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    return new FileInfo(filePath).Length;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(GetSizeOfTheFile));
            }

            return 0;
        }

        /// <summary>
        /// Convert the given long value into string with respect to B, KB and MB
        /// </summary>
        /// <param name="inputBytes">Number of bytes as long.</param>
        /// <returns>Result as string.</returns>
        public static string ConvertBytesToHumanReadableFormat(this long inputBytes)
        {
            try
            {
                if (inputBytes >= 1024)
                {
                    var kiloBytes = (double)inputBytes / 1024;
                    if (kiloBytes >= 1024)
                    {
                        var megaBytes = kiloBytes / 1024;
                        return string.Format("{0:0.00}", megaBytes) + " MB";
                    }
                    return string.Format("{0:0.00}", kiloBytes) + " KB";
                }
                else
                {
                    return string.Format("{0} B", inputBytes);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ConvertBytesToHumanReadableFormat));
            }

            return "0 B";
        }

        /// <summary>
        /// Write to a file in path.
        /// </summary>
        /// <param name="textToWrite">Text to write as string.</param>
        public static void WriteToFile(string textToWrite)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(textToWrite))
                {
                    File.AppendAllText(Path.Combine(App.IODDCataloguePath, "logs.txt"), Environment.NewLine + Environment.NewLine + textToWrite);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(WriteToFile));
            }
        }
        #endregion

        #region Dictionary

        /// <summary>
        /// Get the value of the given key from the dictionary.
        /// </summary>
        /// <typeparam name="T">Type of the input key object.</typeparam>
        /// <param name="inputDictionary">Dictionary with string and object as inputs.</param>
        /// <param name="inputKey">Key as input string.</param>
        /// <returns>Object type cast to the type required.</returns>
        public static T GetValueOfKey<T>(this Dictionary<string, object> inputDictionary, string inputKey)
        {
            try
            {
                if (CheckIfKeyExistsInDictionary(inputDictionary, inputKey))
                {
                    return (T)inputDictionary[inputKey];
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(GetValueOfKey));
            }

            return default;
        }

        /// <summary>
        /// Check if the key exists in the dictionary.
        /// </summary>
        /// <param name="inputDictionary">Dictionary object.</param>
        /// <param name="inputKey">Key as string.</param>
        /// <returns>Return true if the key is present.</returns>
        public static bool CheckIfKeyExistsInDictionary(this Dictionary<string, object> inputDictionary, string inputKey)
        {
            try
            {
                if (inputDictionary != null && !string.IsNullOrWhiteSpace(inputKey))
                {
                    if (inputDictionary.ContainsKey(inputKey))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CheckIfKeyExistsInDictionary));
            }

            return false;
        }
        #endregion

        #region Date Time

        /// <summary>
        /// Create a standard file name from the given date time.
        /// </summary>
        /// <param name="dateTime">Date time as input.</param>
        /// <returns>File name as string.</returns>
        public static string CreateStandardFileNameFromDatetime(this DateTime dateTime)
        {
            try
            {
                return dateTime.ToString("dd_MM_yyyy_hh_mm_ss_tt");
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(CreateStandardFileNameFromDatetime));
            }

            return string.Empty;
        }
        #endregion
    }
}
