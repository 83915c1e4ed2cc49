using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.PageModels.cmnPageModels
{
    /// <summary>
    /// Binding context of the splash page: the app name shown under the logo.
    /// </summary>
    public class SplashPageModel
    {
        public string AppName => pvrResource.CmnAppName;
    }
}
