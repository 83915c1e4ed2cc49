/*
 * Carries a fixed ErrorMessage for use of the command API before initialization. The base Message
 * keeps its default.
 */
using System;
namespace PlugCommandApi.Classes.Exceptions
{
    internal class CommandInitializationException : Exception
    {
        public string ErrorMessage { get; set; }

        public CommandInitializationException()
                {
            ErrorMessage = "Command Api is not initialized";
                }
    }
}
