/*
 * Defines two exceptions built on ZennetraDefaultException. One wraps a failed parameter
 * validation, mapping the ParameterValidation value to an error code and building a message from
 * the edited entry and port. The other reports a device with no IODD, identified by vendor, device
 * and an optional product id.
 */
using System;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    internal class DeviceParameterValidationException : ZennetraDefaultException
    {
        private const string SEPARATOR_PORT = "#";

        public ParameterValidation Validation { get; private set; }
        public DeviceParameterEditEntryDto EditEntry { get; private set; }

        /// <summary>
        /// The code and the message come from static helpers because they must be ready before the
        /// base constructor runs.
        /// </summary>
        internal DeviceParameterValidationException(ParameterValidation val, DeviceParameterEditEntryDto ee, string port) : base(getErrorCodeForValidation(val), CreateMessage(ee, port))
        {
            Validation = val;
            EditEntry = ee;
        }

        /// <summary>
        /// Each listed error value maps to its matching IoddInvalidParameter code; any value not
        /// listed yields NoError.
        /// </summary>
        private static BackendErrorCode getErrorCodeForValidation(ParameterValidation val)
        {
            switch (val)
            {
                case ParameterValidation.ERROR_EMPTY:
                    return BackendErrorCode.IoddInvalidParameterIsEmpty;
                case ParameterValidation.ERROR_INVALIDCHOICE:
                    return BackendErrorCode.IoddInvalidParameterInvalidChoice;
                case ParameterValidation.ERROR_NONUMBER:
                    return BackendErrorCode.IoddInvalidParameterNoNumber;
                case ParameterValidation.ERROR_TOOHIGH:
                    return BackendErrorCode.IoddInvalidParameterTooHigh;
                case ParameterValidation.ERROR_TOOLONG:
                    return BackendErrorCode.IoddInvalidParameterTooLong;
                case ParameterValidation.ERROR_TOOLOW:
                    return BackendErrorCode.IoddInvalidParameterTooLow;
                case ParameterValidation.ERROR_FORMAT:
                    return BackendErrorCode.IoddInvalidParameterFormat;
                default:
                    return BackendErrorCode.NoError;
            }
        }

        private static string CreateMessage(DeviceParameterEditEntryDto ee, string port)
        {
            // Prefers the entry's Name and falls back to the parameter's DataId when Name is null
            // or empty.
            string message = !string.IsNullOrEmpty(ee.Name) ? ee.Name : ee.DeviceParameter.DataId;
            // Example: Name empty, DataId "V_A" and port "2" give "V_A#2"; a null or empty port
            // adds nothing.
            if (!string.IsNullOrEmpty(port))
            {
                message += SEPARATOR_PORT + port;
            }

            return message;
        }
    }

    /// <summary>
    ///     Exception for the case, that there is no IODD existing for a given device
    /// </summary>
    public class DeviceUnknownException : ZennetraDefaultException{
        public DeviceUnknownException(string vendorId, string deviceId, string productId) : base(BackendErrorCode.IoddUnknownDevice, createDeviceInfoString(vendorId, deviceId, productId)){

        }

        private static string createDeviceInfoString(string vendorId, string deviceId, string productId){
            // Example: vendor "5", device "7" and product "P1" give Missing IODD for: "5;7;P1";
            // without a product id the text ends at "5;7".
            string sIdentification = vendorId + ";" + deviceId;
            if (!string.IsNullOrEmpty(productId)){
                sIdentification += ";" + productId;
            }
            return "Missing IODD for: \"" + sIdentification + "\"";
        }
    }
}
