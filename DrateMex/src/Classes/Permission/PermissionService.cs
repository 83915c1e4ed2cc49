/*
 * Checks Android location and storage permissions, asking the user for any that are missing and
 * showing a localized popup on refusal. The location check also requires the GPS location service
 * to be switched on. Both checks return true at once on any platform other than Android.
 * ShowMessage is the shared popup helper for the refusal paths.
 */
using System;
using System.Threading.Tasks;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrateMex.Classes.Permission
{
    public class PermissionService
    {
        public async Task<bool> CheckforLocationPermission()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                PermissionStatus LocationPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                // The system request runs only when the current status is not granted.
                if (LocationPermissionStatus != PermissionStatus.Granted)
                {
                    var permissionStatus = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    // A non-granted result is ignored, so the status stays at its first value and
                    // the check below still fails.
                    if (permissionStatus == PermissionStatus.Granted)
                        LocationPermissionStatus = permissionStatus;
                }

                // Reached whether or not a request was made; a message is shown and false returned
                // for any status other than granted.
                if (LocationPermissionStatus != PermissionStatus.Granted)
                {
                    await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.TxtLocationIsRequired);
                    return false;
                }

                // App requires gps location service to be activated, if not it will ask the user to activate it.
                if (!(await this.EnableLocationProvider()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Public, so it can also be called without the permission check; the result is true when
        /// the location service is on or not needed.
        /// </summary>
        public async Task<bool> EnableLocationProvider()
        {
            // Only major version 10 or above goes through the app's GPS enabling call; lower
            // versions return true without asking.
            if (DeviceInfo.Version.Major >= 10)
            {
                var result = await App.LocationService.EnableGPSLocation();
                // On failure a denial popup is shown before false is returned.
                if (!result)
                {
                    var dialogObject = new zennetraDialogObject { Caption = cmnLocalization.pvrResource.MsgLocationDenied, PosButtonText = cmnLocalization.pvrResource.CmnDlgOK };
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject));

                    return false;
                }
                else
                    return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Same check, request and message flow as the location check, but with no follow-up
        /// service step.
        /// </summary>
        public async Task<bool> CheckforStoragePermission()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                PermissionStatus StoragePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                if (StoragePermissionStatus != PermissionStatus.Granted)
                {
                    var permissionStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    if (permissionStatus == PermissionStatus.Granted)
                        StoragePermissionStatus = permissionStatus;
                }

                if (StoragePermissionStatus != PermissionStatus.Granted)
                {
                    await ShowMessage(cmnLocalization.pvrResource.CmnAppName, cmnLocalization.pvrResource.DlgStorageAccessDeniedForIODDDownload);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Pushes a popup with the given title and optional text.
        /// </summary>
        private async Task ShowMessage(string title, string text = "")
        {
            try
            {
                // A blank title shows nothing.
                if (!(string.IsNullOrWhiteSpace(title)))
                {
                    // A blank text picks the title-only dialog constructor.
                    var dialogObject = string.IsNullOrWhiteSpace(text) ? new zennetraDialogObject(title) : new zennetraDialogObject(title, text);
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new zennetraPopupPage(dialogObject));
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the console and not rethrown, so callers still return
                // their result.
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, "ShowMessage");
            }
        }
    }
}
