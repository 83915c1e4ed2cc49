using System.Collections.Generic;
using System.Globalization;

namespace DrateMex.Models
{
    /// <summary>
    /// All of these setting are STATIC and SHARED gloablly through the application
    /// this will be the core settings state for the application
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// User configurable current UI CultureInfo
        /// </summary>
        public static CultureInfo CurrentCulture;

        /// <summary>
        /// User configurable current UI Theme
        /// </summary>
        public static int CurrentTheme;

        /// <summary>
        /// Session state that determines whether we are showing the instruction overlay on every screen or not
        /// </summary>
        public static bool ShowInstructions;

        public static Dictionary<int, string> UIThemeCollection = new Dictionary<int, string>();

        public static Dictionary<string, string> UILanguageCollection = new Dictionary<string, string>();

        public static string CurrentCommuncationChannel;
    }
}
