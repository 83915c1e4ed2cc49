/*
 * At startup the constructor subscribes to settings and tab messages, loads the stored settings
 * from the SQLite store, picks the UI language and theme, builds the navigation container rooted
 * at the home page model, and then shows the splash page. Static members hold app-wide state that
 * other pages share: service handles, storage paths, connection state, the theme number and the
 * toolbar icon names. Settings pass through Database. GetLanguage creates and saves defaults when
 * none are stored, and then SetUILanguage and SetUITheme each read the stored record, change one
 * field and write it back. Later theme, language and tab-switch requests arrive through
 * MessagingCenter and reuse these same methods.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using DrateMex.Classes.Sqlite;
using DrateMex.Interfaces;
using DrateMex.Models;
using DrateMex.PageModels.cmnPageModels;
using DrateMex.Pages.cmnPages;
using DrateMex.Resources.Localization.cmnLocalization;
using DrateMex.Resources.Themes.cmnThemes;
using PlugCommandApi;
using Plugin.CrossBluetooth;
using Plugin.CrossLogger;
using UIComponent;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex
{
    public partial class App : Application
    {
        public static ILocationService LocationService { get; } = DependencyService.Get<ILocationService>();
        public static int BouncePreventionTime = 1500;
        public static CommonStates CommonStates = new CommonStates();
        public static int Theme;
        public static string ThemedIconPath;
        /// <summary>
        /// Static initializers run in textual order, so this must stay above the path fields below,
        /// which call it while the type initializes. If it were null, the App type initializer
        /// would throw.
        /// </summary>
        public static IDirectoryBrowser DirectoryService { get; } = DependencyService.Get<IDirectoryBrowser>();
        public static bool EnableDianostics = false;
        public static bool ShowMockApiSettings = false;
        public static string SqLiteDbName = "zennetraLocApp";
        public static Sqlite Database = new Sqlite();
        public static bool IsDemo
        {
            get; set;
        }
        public static bool IsBluetoothEnabled { get; set; }
        public static bool IsPhoneConnectedToAdapter { get; set; }
        public static string zennetraDeviceJSONPath = DirectoryService.zennetraDeviceJSONPath();
        public static string zipLocationPath = DirectoryService.zipLocationPath();
        public static string IODDCataloguePath = DirectoryService.IODDCataloguePath();
        public static string downloadsPath = DirectoryService.downLoadsDirectoryPath();
        public static string requestHeaderUserName = "X-API-KEY";
        public static string requestHeaderKey = "YOUR_API_KEY";
        public static bool isCatalogueDownloadDialoguePushed = false;
        private AppSettings _appSettings;
        private CancellationTokenSource _downloadCancellation;
        public static int?   SelectedPortNumber= 0;
        /// <summary>
        /// Yields null when CommonStates or its SelectedConnection is null. It does not throw.
        /// </summary>
        public static string SelectedConnectionDeviceID { get => CommonStates?.SelectedConnection?.DeviceID; }

        /// <summary>
        /// Both theme cases in SetUITheme assign identical file names here, and only ThemedIconPath
        /// differs between them. Until SetUITheme runs with 0 or 1, every field stays null.
        /// </summary>
        public static class ToolbarIcons
        {
            public static string SaveIcon;
            public static string ArchiveIcon;
            public static string ExportIcon;
            public static string InfoIcon;
            public static string DeleteIcon;

            public static string SaveIcon_inactive;
            public static string ArchiveIcon_inactive;
            public static string ExportIcon_inactive;
            public static string InfoIcon_inactive;
            public static string DeleteIcon_inactive;                       
        }

        /// <summary>
        /// SetupNavigation creates this. It is null before that, which is why the tab-switch
        /// methods check it before use.
        /// </summary>
        internal static FreshNavigationContainer MainNavigationContainer;

        public App()
        {
            try
            {
                // The mock client is initialized only when UseMock is true. It runs on the thread
                // pool, so the constructor is not blocked, and the IsClientInitialized check avoids
                // a second initialization.
                if (CrossBluetooth.UseMock)
                {
                    Task.Run(() =>
                    {
                        if(MockApiClientLib.MockApiClient.Instance.IsClientInitialized == false)
                            MockApiClientLib.MockApiClient.Instance.Initialize();
                    });
                }

                // Loads App.xaml, which merges cmnBaseTheme into Resources before any stored
                // settings are applied.
                InitializeComponent();
                ExtensionMethodHelper.WriteCustomLogsToConsole("LogMessage: Starting InitialiseAppSettings ......", ".ctor");
                InitialiseAppSettings();
                ExtensionMethodHelper.WriteCustomLogsToConsole("LogMessage: creating splash page object ......", ".ctor");
                MainPage = new SplashPage();
            }
            catch(Exception ex)
            {
                var message = ex.Message;
            }
        }


        /// <summary>
        /// The order of steps matters here. The language collection must be filled before
        /// GetLanguage, and navigation must exist before SetUITheme. Exceptions are logged, and the
        /// method returns false on every path.
        /// </summary>
        private bool InitialiseAppSettings()
        {
            try
            {
                SubscribeMessagingCenter();

                // GetLanguage matches the device language against this collection, so the
                // collection has to be filled first.
                FillAvailableLanguagesCollection();
                // This can return null when no settings are stored yet. GetLanguage then builds
                // and saves a default record.
                _appSettings = Database.GetAppSettings();
                SetUILanguage(GetLanguage());

                FillAvailableThemesCollection();
                // App.xaml already merges the base theme, so this adds it only when no merged
                // dictionary is present.
                if (Current.Resources.MergedDictionaries.Count == 0)
                {
                    Current.Resources.MergedDictionaries.Add(new cmnBaseTheme());
                }

                CommonStates.Security = SecurityLevel.iec;
                
                ExtensionMethodHelper.WriteCustomLogsToConsole("LogMessage: Inside initialiseAppSettings before setting navigation ......", "InitialiseAppSettings");
                // Must run before SetUITheme, because UpdateGUITheme uses
                // MainNavigationContainer. If the container were null, that use would throw after
                // Resources and the icons were set but before the theme number was stored.
                SetupNavigation();
                CrossLogger.Current.Info("LogMessage: Navigation is set ......");
                SetUITheme(_appSettings.LastUITheme);
                ExtensionMethodHelper.WriteCustomLogsToConsole("LogMessage: UI Theme is set ......", "InitialiseAppSettings");
                
                StaticMembersHelper.AddTabBarItems();
                ExtensionMethodHelper.WriteCustomLogsToConsole("LogMessage: MainPage is set to tab ......", "InitialiseAppSettings");
                // This runs after SetUILanguage, so zennetraCultureInfo picks up the culture that was
                // just chosen.
                zennetraResourcesManager.zennetraResourceId = "DrateMex.Resources.Localization.cmnLocalization.pvrResource";
                zennetraResourcesManager.zennetraCultureInfo = pvrResource.Culture;
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "InitialiseAppSettings");
            }

            return false;
        }

        /// <summary>
        /// The collection is cleared first, so repeated calls leave exactly keys 0 and 1. These are
        /// the only theme numbers SetUITheme has cases for.
        /// </summary>
        private void FillAvailableThemesCollection()
        {
            try
            {
                GlobalSettings.UIThemeCollection.Clear();

                GlobalSettings.UIThemeCollection.Add(0, pvrResource.CmnLightScheme);
                GlobalSettings.UIThemeCollection.Add(1, pvrResource.CmnDarkScheme);
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "FillAvailableThemesCollection");
            }
        }

        /// <summary>
        /// Returns the stored language. When nothing is stored, it derives a language from the
        /// device, saves a full default record and returns that language. It returns an empty
        /// string only after an exception.
        /// </summary>
        private string GetLanguage()
        {
            try
            {
                if (_appSettings == null)
                {
                    var deviceLanguage = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName;
                    var usedLanguage = "en-US";
                    foreach (var language in GlobalSettings.UILanguageCollection)
                    {
                        // This compares the two-letter device code with the first two letters of
                        // each key. For example, a device reporting "de" matches "de-DE" and
                        // returns it, while "fr" matches nothing and keeps "en-US". If several
                        // keys match, the last one wins.
                        if (deviceLanguage == language.Key.Substring(0, 2))
                        {
                            usedLanguage = language.Key;
                        }
                    }

                    // LastUITheme 1 selects the dark case in SetUITheme, so a first start uses the
                    // dark theme.
                    _appSettings = new AppSettings
                    {
                        LastUILanguage = usedLanguage,
                        LastUITheme = 1,
                        LastIp = "192.168.178.18",
                        LastPort = 30000,
                        LastConnectedDevice = 1,
                        LastNodeId = 65,
                        LastBaudrate = 1000,
                        LastIODDUpdateDate = "01.01.2018",
                    };
                    
                    // The record is saved here so that the later GetAppSettings calls in
                    // SetUILanguage and SetUITheme find it.
                    var defaultSettings = _appSettings;
                    Task.Run(() => Database.SetAppSettings(defaultSettings)).GetAwaiter().GetResult();
                    return usedLanguage;
                }

                return _appSettings.LastUILanguage;
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "GetLanguage");
            }
            return string.Empty;
        }

        /// <summary>
        /// Each Unsubscribe comes before its Subscribe, so a repeated call leaves one handler per
        /// message instead of running each handler several times.
        /// </summary>
        private void SubscribeMessagingCenter()
        {
            try
            {
                MessagingCenter.Unsubscribe<SettingsPageModel, int>(this, "ChangeTheme");
                MessagingCenter.Subscribe<SettingsPageModel, int>(this, "ChangeTheme", (sender, arg) =>
                {
                    SetUITheme(arg);
                });

                MessagingCenter.Unsubscribe<SettingsPageModel, string>(this, "ChangeLanguage");
                MessagingCenter.Subscribe<SettingsPageModel, string>(this, "ChangeLanguage", (sender, arg) =>
                {
                    SetUILanguage(arg);
                });

                MessagingCenter.Unsubscribe<FilesTabBackPressedMessage>(this, "FilesTabBackPressedMessage");
                MessagingCenter.Subscribe<FilesTabBackPressedMessage>(this, "FilesTabBackPressedMessage", FilesTabBackPressedMessageReceived);

                MessagingCenter.Unsubscribe<SettingsTabBackPressedMessage>(this, "SettingsTabBackPressedMessage");
                MessagingCenter.Subscribe<SettingsTabBackPressedMessage>(this, "SettingsTabBackPressedMessage", SettingsTabBackPressedMessageReceived);

                MessagingCenter.Unsubscribe<InfoTabBackPressedMessage>(this, "InfoTabBackPressedMessage");
                MessagingCenter.Subscribe<InfoTabBackPressedMessage>(this, "InfoTabBackPressedMessage", InfoTabBackPressedMessageReceived);

                MessagingCenter.Unsubscribe<SwitchToFilesTabMessage>(this, "SwitchToFilesTab");
                MessagingCenter.Subscribe<SwitchToFilesTabMessage>(this, "SwitchToFilesTab", SwitchToFilesTabMessageReceived);

                // The IODD catalogue download the pages ask for where they do not run it themselves.
                MessagingCenter.Unsubscribe<StartDownloadingTaskMessage>(this, Constants.MessagingkeyStartDownloadingTaskMessage);
                MessagingCenter.Subscribe<StartDownloadingTaskMessage>(this, Constants.MessagingkeyStartDownloadingTaskMessage, async message =>
                {
                    _downloadCancellation = new CancellationTokenSource();
                    await new Classes.IODDDownload.IODDCatalogueDownloadHelper().DownloadIODDs(_downloadCancellation.Token, message.iODDCatalogueUpdater);
                });

                MessagingCenter.Unsubscribe<StopDownloadingTaskMessage>(this, Constants.MessagingKeyStopDownloadingTaskMessage);
                MessagingCenter.Subscribe<StopDownloadingTaskMessage>(this, Constants.MessagingKeyStopDownloadingTaskMessage, message => _downloadCancellation?.Cancel());
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "SubscribeMessagingCenter");
            }
        }

        /// <summary>
        /// These handlers ignore the message payload. A files-tab request opens the files tab, and
        /// every back-pressed message returns to the home tab.
        /// </summary>
        private void SwitchToFilesTabMessageReceived(SwitchToFilesTabMessage obj)
        {
            SwitchToFilesTab();
        }

        private void FilesTabBackPressedMessageReceived(FilesTabBackPressedMessage sender)
        {
            SwitchToHomeTab();
        }

        private void SettingsTabBackPressedMessageReceived(SettingsTabBackPressedMessage obj)
        {
            SwitchToHomeTab();
        }
        private void InfoTabBackPressedMessageReceived(InfoTabBackPressedMessage obj)
        {
            SwitchToHomeTab();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its errors, so exceptions
        /// are caught here. Switching happens only on Android, and on other platforms the
        /// back-pressed messages have no effect.
        /// </summary>
        private async void SwitchToHomeTab()
        {
            try
            {
                if (Device.RuntimePlatform == "Android" && MainNavigationContainer != null)
                {
                    await MainNavigationContainer.SwitchSelectedRootPageModel<HomePageModel>();
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "SwitchToHomeTab");
            }
        }

        /// <summary>
        /// Unlike SwitchToHomeTab, this switch is not limited to Android.
        /// </summary>
        private async void SwitchToFilesTab()
        {
            try
            {
                if (MainNavigationContainer != null)
                {
                    await MainNavigationContainer.SwitchSelectedRootPageModel<FilesPageModel>();
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "SwitchToFilesTab");
            }
        }

        /// <summary>
        /// FreshPageModelResolver builds HomePageModel together with its page, and the container
        /// takes that page as its root. MainPage remains the splash page, and the container is kept
        /// in the static field for later use.
        /// </summary>
        private void SetupNavigation()
        {
            MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<HomePageModel>());
        }

        /// <summary>
        /// For example, 1 loads the dark dictionary, merges the base theme and points
        /// ThemedIconPath at the dark icons. A number other than 0 or 1 matches no case: Resources
        /// and the icons stay unchanged, but the colours are still reapplied and the number is
        /// still stored and saved.
        /// </summary>
        public async void SetUITheme(int styleNumber)
        {
            try
            {
                var appdata = Database.GetAppSettings();

                switch (styleNumber)
                {
                    case 0:
                        // Assigning Resources replaces the whole dictionary, including the one
                        // merged by App.xaml, so the base theme is merged again on the next line.
                        Resources = new cmnLightTheme();
                        Current.Resources.MergedDictionaries.Add(new cmnBaseTheme());

                        ThemedIconPath = "DrateMex.Resources.Icons.LightTheme";

                        ToolbarIcons.DeleteIcon = "delete.png";
                        ToolbarIcons.ExportIcon = "export.png";
                        ToolbarIcons.ArchiveIcon = "archive.png";
                        ToolbarIcons.InfoIcon = "info.png";
                        ToolbarIcons.SaveIcon = "save.png";

                        ToolbarIcons.DeleteIcon_inactive = "delete_inactive.png";
                        ToolbarIcons.ExportIcon_inactive = "export_inactive.png";
                        ToolbarIcons.ArchiveIcon_inactive = "archive_inactive.png";
                        ToolbarIcons.InfoIcon_inactive = "info_inactive.png";
                        ToolbarIcons.SaveIcon_inactive = "save_inactive.png";
                        break;
                    case 1:
                        Resources = new cmnDarkTheme();
                        Current.Resources.MergedDictionaries.Add(new cmnBaseTheme());

                        ThemedIconPath = "DrateMex.Resources.Icons.DarkTheme";

                        ToolbarIcons.DeleteIcon = "delete.png";
                        ToolbarIcons.ExportIcon = "export.png";
                        ToolbarIcons.ArchiveIcon = "archive.png";
                        ToolbarIcons.InfoIcon = "info.png";
                        ToolbarIcons.SaveIcon = "save.png";

                        ToolbarIcons.DeleteIcon_inactive = "delete_inactive.png";
                        ToolbarIcons.ExportIcon_inactive = "export_inactive.png";
                        ToolbarIcons.ArchiveIcon_inactive = "archive_inactive.png";
                        ToolbarIcons.InfoIcon_inactive = "info_inactive.png";
                        ToolbarIcons.SaveIcon_inactive = "save_inactive.png";
                        break;
                }

                // Reads the colours from the resources just assigned, so it must follow the
                // switch.
                UpdateGUITheme();
                GlobalSettings.CurrentTheme = styleNumber;
                appdata.LastUITheme = styleNumber;

                // Persisted so that the next start restores this theme through
                // _appSettings.LastUITheme.
                await Database.SetAppSettings(appdata);
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "SetUITheme");
            }

        }

        /// <summary>
        /// Resource strings follow uiCode, while the platform locale and the default thread culture
        /// are set to en-US. For example, "de-DE" gives German text with en-US formatting.
        /// </summary>
        private async void SetUILanguage(string uiCode)
        {
            try
            {
                ExtensionMethodHelper.WriteCustomLogsToConsole("Change language message received", "SetUILanguage");
                pvrResource.Culture = new CultureInfo(uiCode);
                DependencyService.Get<ILocalize>().SetLocale(new CultureInfo("en-US"));

                // The settings are read again before writing, so fields saved elsewhere, such as
                // the theme from SetUITheme, are kept rather than overwritten with stale values.
                _appSettings = Database.GetAppSettings();
                _appSettings.LastUILanguage = uiCode;

                await Database.SetAppSettings(_appSettings);

                ExtensionMethodHelper.WriteCustomLogsToConsole("Change language done", "SetUILanguage");

                SetCultureToUSEnglish();
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, methodName: "SetUILanguage");
            }

        }

        private void SetCultureToUSEnglish()
        {
            // Applies only to threads that have not set their own culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");           
        }

        /// <summary>
        /// The keys are culture names. GetLanguage compares their first two letters with the
        /// device's ISO language code.
        /// </summary>
        private void FillAvailableLanguagesCollection()
        {
            try
            {
                GlobalSettings.UILanguageCollection.Add("de-DE", pvrResource.LangGerman);
                GlobalSettings.UILanguageCollection.Add("en-US", pvrResource.LangEnglish);
            }
            catch(Exception ex)
            {
                var message = ex.Message;
            }

        }

        /// <summary>
        /// FreshNavigationContainer derives from NavigationPage, so its bar colours can be set once
        /// the container exists. Each key must exist in the active theme dictionary, or the indexer
        /// throws, and SetUITheme catches that exception.
        /// </summary>
        private void UpdateGUITheme()
        {
            MainNavigationContainer.BarBackgroundColor = (Color)Current.Resources["ActionBarBackgroundColor"];
            MainNavigationContainer.BarTextColor = (Color)Current.Resources["ActionBarTextColor"];
            MainNavigationContainer.BackgroundColor = (Color)Current.Resources["ActionBarDialogBackgroundColor"];         
        }       

        /// <summary>
        /// These lifecycle hooks are empty, and all startup work happens in the constructor.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
