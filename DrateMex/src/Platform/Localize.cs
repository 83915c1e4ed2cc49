using System.Globalization;
using System.Threading;
using DrateMex.Interfaces;

namespace DrateMex.Platform
{
    /// <summary>
    /// The culture of the running app: read from the UI culture, set on the calling thread.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
