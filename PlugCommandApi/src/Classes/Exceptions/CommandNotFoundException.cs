/*
 * Carries a fixed ErrorMessage for an unknown command. The base Exception message is left at its
 * default.
 */
using System;
namespace PlugCommandApi.Classes.Exceptions
{
    internal class CommandNotFoundException : Exception
    {
        public string ErrorMessage { get; set; }

        public CommandNotFoundException()
                {
            ErrorMessage = "Given Command Not Found";
                }
    }
}
