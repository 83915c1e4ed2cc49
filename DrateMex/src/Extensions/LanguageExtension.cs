/*
 * Code looks up a text of the app's resources by key; a key with no text gives the key back.
 */
using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.Extensions
{
    public static class LanguageExtension
    {
        public static string Localize(string key)
        {
            return pvrResource.ResourceManager.GetString(key, pvrResource.Culture) ?? key;
        }
    }
}
