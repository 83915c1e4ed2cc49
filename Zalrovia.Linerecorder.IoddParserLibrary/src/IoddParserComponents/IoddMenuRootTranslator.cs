using System.Collections.Generic;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents
{
    /// <summary>
    /// Display names of the four root menus of an IODD role menu set (German or English).
    /// </summary>
    internal class IoddMenuRootTranslator
    {
        private static readonly IoddMenuRootTranslator mInstance = new IoddMenuRootTranslator();

        private readonly Dictionary<string, string[]> mNames = new Dictionary<string, string[]>
        {
            { IoddMenu.IdentificationMenu.ToString(), new[] { "Identification", "Identifikation" } },
            { IoddMenu.ParameterMenu.ToString(), new[] { "Parameter", "Parameter" } },
            { IoddMenu.ObservationMenu.ToString(), new[] { "Observation", "Beobachtung" } },
            { IoddMenu.DiagnosisMenu.ToString(), new[] { "Diagnosis", "Diagnose" } },
        };

        public static IoddMenuRootTranslator Get()
        {
            return mInstance;
        }

        public string GetIoddRootMenuName(string rootMenuId, CultureInfo cultureInfo)
        {
            if (rootMenuId == null || !mNames.ContainsKey(rootMenuId))
            {
                return rootMenuId;
            }
            bool german = cultureInfo != null && cultureInfo.TwoLetterISOLanguageName == "de";
            return mNames[rootMenuId][german ? 1 : 0];
        }
    }
}
