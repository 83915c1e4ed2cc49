/*
 * Shows the app's license text in a web view, choosing an embedded HTML resource by the stored UI
 * theme. The constructor first sets a blank placeholder page coloured for the theme, then starts
 * GetLicence without awaiting it. GetLicence shows a popup wait page on Android and iOS 13+, reads
 * the resource, adjusts the wording on Android, sets it as the web view's HTML and hides the
 * popup. The wait page lives in a static field, so all instances share one popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using DrateMex.PageModels.cmnPageModels.cmnInfoPageModels;
using DrateMex.Controls;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Models;

namespace DrateMex.Pages.cmnPages.cmnInfoPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoPage : ContentPage
    {
        /// <summary>
        /// Static, so shared by every instance; null means this class has no wait popup pushed.
        /// </summary>
        private static zennetraPopupWaitPage _wait = null;

        HtmlWebViewSource htmlSource;
        AppSettings _appSettings;
        public LicenseInfoPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            this.On<iOS>().SetUseSafeArea(true);
            _appSettings = App.Database.GetAppSettings();
            htmlSource = new HtmlWebViewSource();
            string HTMLData = "";
            // A LastUITheme of 1 gives a dimgray placeholder and any other value a white one, so
            // the background matches before the license text loads.
            if(_appSettings.LastUITheme == 1)
            {
                HTMLData = "<html><body style=\"background-color:dimgray\"></body></html>";
            }else
            {
                HTMLData = "<html><body style=\"background-color:white\"></body></html>";
            }
            htmlSource.Html = HTMLData;
            webView.Source = htmlSource;

            // Not awaited: the constructor returns at once, and the placeholder stays until
            // GetLicence replaces the Html.
            GetLicence();
        }
        
        public async void GetLicence()
        {
            try
            {
                // The wait popup is used only on iOS 13 or later and on Android; other platforms
                // load without it.
                if (Device.RuntimePlatform == "iOS" && Xamarin.Essentials.DeviceInfo.Version.Major >= 13)
                {
                    await ShowWaitCursor();
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    await ShowWaitCursor();
                }

                    System.Reflection.Assembly assembly = typeof(LicenseInfoPage).GetTypeInfo().Assembly;
                System.IO.Stream stream = null;
                // 0 selects the light-theme file; any other value selects the dark one.
                if (_appSettings.LastUITheme == 0)
                {
                    stream = assembly.GetManifestResourceStream("DrateMex.Resources.LicenseData.LicenseTextLightTheme.html");
                }
                else
                {
                    stream = assembly.GetManifestResourceStream("DrateMex.Resources.LicenseData.LicenseTextDarkTheme.html");
                }
                string HTMLData;
                // If the resource name is not found, the stream is null, StreamReader throws, the
                // catch below logs it, and the placeholder remains.
                using (var reader = new System.IO.StreamReader(stream))
                {
                    HTMLData = reader.ReadToEnd();
                }
                if (Device.RuntimePlatform == "Android")
                {
                    // The embedded text names iOS; on Android every exact, case-sensitive match of
                    // this phrase is swapped.
                    HTMLData = HTMLData.Replace("the iOS application", "the Android application");
                }
                htmlSource.Html = HTMLData;
                webView.Source = htmlSource;

                if (Device.RuntimePlatform == "iOS" && Xamarin.Essentials.DeviceInfo.Version.Major >= 13)
                {
                    await HideWaitCursor();
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    await HideWaitCursor();
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is logged, tagged with the method name.
                ex.Message.WriteCustomLogsToConsole("GetLicence");
            }
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // The constructor hides the navigation bar's back button; this pops the page instead.
            await this.Navigation.PopAsync();
        }

        private async Task ShowWaitCursor()
        {
            try
            {
                // Stops a second popup being pushed while one is already shown.
                if (_wait == null)
                {
                    _wait = new zennetraPopupWaitPage();
                    await PopupNavigation.Instance.PushAsync(_wait, true);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "ShowWaitCursor");
            }
        }
        private async Task HideWaitCursor()
        {
            try
            {
                if (_wait != null)
                {
                    // The pop is queued on the main thread, so the returned Task completes once
                    // the callback is queued, before the popup is gone.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            // PopAllAsync removes every popup on the stack, not only the wait
                            // page.
                            await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        // Clearing the field lets the next ShowWaitCursor push a new popup.
                        _wait = null; 
                    });
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, "HideWaitCursor");
            }
        }
    }
}
