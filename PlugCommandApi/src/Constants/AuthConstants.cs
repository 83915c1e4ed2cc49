/*
 * Holds process-wide settable credentials and a flag saying whether a password is required.
 */
namespace PlugCommandApi.Constants
{
    public class AuthConstants
    {
        public static bool IsPasswordRequired { get; set; }

        public static string Password { get; set; }

        public static string Username { get; set; }
    }
}
