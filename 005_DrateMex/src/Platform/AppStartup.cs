/*
 * The app's own start code that its Android head held (MainActivity before LoadApplication): it
 * registers the platform services App reads while its type initialises and initialises the logger.
 * A host calls Init once, after the Xamarin.Forms platform is up and before it creates App.
 */
using DrateMex.Interfaces;
using Plugin.CrossLogger;
using Xamarin.Forms;

namespace DrateMex.Platform
{
    public static class AppStartup
    {
        public const string LogFileName = "DrateMex";

        public static void Init()
        {
            DependencyService.Register<ISqlite, SqliteService>();
            DependencyService.Register<IDirectoryBrowser, DirectoryBrowser>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<ILocationService, LocationService>();

            CrossLogger.Current.Init(null, LogFileName);
        }
    }
}
