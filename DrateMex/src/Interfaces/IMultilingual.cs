/*
 * Two language contracts. ILocalize reads and sets the current culture. IMultilingual also exposes
 * the device culture, the full and neutral culture lists, lookup by name, and the available
 * languages.
 */
using DrateMex.Models;
using System.Collections.Generic;
using System.Globalization;

namespace DrateMex.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }

    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
        CultureInfo DeviceCultureInfo { get; }
        CultureInfo[] CultureInfoList { get; }
        CultureInfo[] NeutralCultureInfoList { get; }
        CultureInfo GetCultureInfo(string name);
        IEnumerable<Localization> GetAvailableLanguages();
    }
}
