/*
 * Base exception carrying a BackendErrorCode and a WriteToLog flag; every constructor sets the
 * flag to true except the one that takes it explicitly.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    /// <summary>
    ///     Default exception class for the product system.
    /// </summary>
    public class ZennetraDefaultException : Exception{
        public BackendErrorCode Code { get; set; }
        public bool WriteToLog { get; set; }

        /// <summary>
        /// Code is left at the enum's zero value here.
        /// </summary>
        public ZennetraDefaultException() { WriteToLog = true; }

        public ZennetraDefaultException(BackendErrorCode eCode) { Code = eCode; WriteToLog = true; }

        public ZennetraDefaultException(BackendErrorCode eCode, bool writeToLog){
            Code = eCode;
            WriteToLog = writeToLog;
        }

        public ZennetraDefaultException(BackendErrorCode eCode, string sMessage) : base(sMessage) { Code = eCode; WriteToLog = true; }

        public ZennetraDefaultException(BackendErrorCode eCode, string sMessage, Exception oInnerException) : base(sMessage, oInnerException){
            Code = eCode;
            WriteToLog = true;
        }

        /// <summary>
        /// Prefixes the numeric value of Code, as in "ErrorCode=&lt;number&gt;,", before the
        /// standard exception text.
        /// </summary>
        public override string ToString()
        {
            return "ErrorCode=" + (int) Code + "," + base.ToString();
        }
    }
}
