/*
 * Extension helpers that build log text for a message or an exception, prefixed with the local
 * time and, for messages, the calling member's name, which the compiler supplies through
 * CallerMemberName. Each method catches its own exceptions, so a call never throws.
 */
using System;
using System.Runtime.CompilerServices;

namespace Plugin.CrossBluetooth.Shared.Classes
{
    public static class LoggerHelper
    {

        public static void WriteCustomLogsToConsole(this string message, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(message))
                {
                    // For example, message "Connected" from member Scan becomes the time, then
                    // "Scan - Connected"; a blank name drops the "Scan - " part, and blank
                    // messages stay unchanged.
                    message = String.IsNullOrWhiteSpace(methodName) ? $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt")} {message}" : $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss fff tt")} {methodName} - {message}";
                }
            }
            catch (Exception ex)
            {
                WriteExceptionToConsole(ex, false, "WriteCustomLogsToConsole");
            }
        }

        public static void WriteExceptionToConsole(this Exception exception, bool writeStackTrace = false, [CallerMemberName] string methodName = null)
        {
            try
            {
                if (exception != null)
                {
                    // The short form is used unless a stack trace is requested and present; an
                    // exception that was created but never thrown has no stack trace.
                    if (!writeStackTrace || String.IsNullOrWhiteSpace(exception.StackTrace))
                    {
                        _ = $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt")} Exception Message : {exception.Message}";
                    }
                    else
                    {
                        _ = $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss tt")} Exception Message : {exception.Message}{Environment.NewLine}Stack Trace : {exception.StackTrace}";
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
