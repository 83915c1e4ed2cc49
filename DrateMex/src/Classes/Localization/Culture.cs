using DrateMex.Interfaces;
using DrateMex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace DrateMex.Classes.Localization
{
    /// <summary>
    /// Class Culture.Implements the <see cref="DrateMex.Interfaces.IMultilingual" />
    /// </summary>
    /// <seealso cref="DrateMex.Interfaces.IMultilingual" />
    public class Culture : IMultilingual
    {
        private CultureInfo _currentCultureInfo = CultureInfo.InstalledUICulture;

        /// <summary>
        /// Gets or sets the current culture information.
        /// </summary>
        /// <value>The current culture information.</value>
        public CultureInfo CurrentCultureInfo
        {
            get => _currentCultureInfo;
            set
            {
                _currentCultureInfo = value;
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }

        /// <summary>
        /// Gets the device culture information.
        /// </summary>
        /// <value>The device culture information.</value>
        public CultureInfo DeviceCultureInfo => CultureInfo.InstalledUICulture;

        /// <summary>
        /// Gets the culture information list.
        /// </summary>
        /// <value>The culture information list.</value>
        public CultureInfo[] CultureInfoList => CultureInfo.GetCultures(CultureTypes.AllCultures);

        /// <summary>
        /// Gets the neutral culture information list.
        /// </summary>
        /// <value>The neutral culture information list.</value>
        public CultureInfo[] NeutralCultureInfoList => CultureInfo.GetCultures(CultureTypes.NeutralCultures);

        /// <summary>
        /// Gets the culture information.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>CultureInfo.</returns>
        public CultureInfo GetCultureInfo(string name)
        {
            return CultureInfo.GetCultureInfo(name);
        }

        public IEnumerable<Models.Localization> GetAvailableLanguages()
        {
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("DrateMex.Resources.Localization.Localization.json"))
            using (StreamReader sr = new StreamReader(stream))
            {
                string json = sr.ReadToEnd();
                JObject root = JObject.Parse(json);
                var localizations = root["localizations"];
                return JsonConvert.DeserializeObject<List<Models.Localization>>(JsonConvert.SerializeObject(localizations));
            }
        }
    }
}
