/*
 * The app's own start code that its Android head held (MainActivity before LoadApplication): it
 * registers the platform services App reads while its type initialises, initialises the logger,
 * hands the Bluetooth layer the app's adapter settings and readies the command API. A host calls
 * Init once, after the Xamarin.Forms platform is up and before it creates App.
 */
using System.Linq;
using DrateMex.Classes;
using DrateMex.Interfaces;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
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

            // The adapters speak the serial port profile; a scan lists only the app's inline and multi adapters.
            CrossBluetooth.Current.Init(new BluetoothConfig
            {
                SPP_ProfileUUID = Constants.PlugUUID_SPP,
                FilterScannedDeviceBy = new[] { Constants.InlinePlugPrefix }.Concat(Constants.SupportedMultiPlugPrefixes).ToArray()
            });
            // No fixed backend: the command API follows CrossBluetooth.UseMock at each command.
            PlugCommandApi.PlugCommandApi.GetInstance().InitCommandApi(null, RuntimePlatform.Android, DeviceType.InlinePlug);
        }
    }
}
