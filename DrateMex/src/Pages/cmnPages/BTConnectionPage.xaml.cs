/*
 * Shows a progress bar while the page model reports that Bluetooth scanning is running, driven by
 * "BluetoothScanning" messages from BTConnectionPageModel. A true message starts a timed animation
 * of the bar if none is running, and a false message aborts it. Both the end of the animation and
 * an abort reset the bar through one shared method, which also clears the running flag. The back
 * button broadcasts a message and then returns to the root page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

using DrateMex.PageModels.cmnPageModels;
using DrateMex.Controls;
using DrateMex.Classes.Messages;
using DrateMex.Classes;
using System.Collections.Concurrent;

namespace DrateMex.Pages.cmnPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BTConnectionPage : ContentPage
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Set while the scanning animation runs, so a repeated true message does not restart it.
        /// </summary>
        bool _isProgressBarBeingUpdated;
        #endregion

        #region CONSTRUCTORS

        public BTConnectionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

            // Removes any earlier subscription by this page first, so the handler is registered
            // only once.
            MessagingCenter.Unsubscribe<BTConnectionPageModel, bool>(this, "BluetoothScanning");
            MessagingCenter.Subscribe<BTConnectionPageModel, bool>(this, "BluetoothScanning", BluetoothScanningInitiated);
        }
        #endregion

        #region PRIVATE METHODS

        void BluetoothScanningInitiated(BTConnectionPageModel sender, bool shouldInitiateScanning)
        {
            try
            {
                // The bar is a UI element, so every change to it is marshalled onto the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!shouldInitiateScanning)
                    {
                        ProgressBarScanning.AbortAnimation("Scanning");
                        ResetScanningVariables();
                    }
                    else
                    {
                        if (!_isProgressBarBeingUpdated)
                        {
                            _isProgressBarBeingUpdated = true;
                            ProgressBarScanning.IsVisible = true;

                            // Progress moves linearly from 0 to 1 over 9600 ms, updating every 480
                            // ms, which gives 20 steps.
                            ProgressBarScanning.Animate("Scanning",
                                                            (arg) => ProgressBarScanning.Progress = arg,
                                                            480,
                                                            9600,
                                                            Easing.Linear, (arg1, arg2) => ScanningFinished(arg1, arg2));
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors are only logged and not rethrown.
                ex.WriteExceptionToConsole(false, nameof(BluetoothScanningInitiated));
            }
        }

        /// <summary>
        /// Both arguments are ignored, and the bar is reset however the animation ended.
        /// </summary>
        void ScanningFinished(double arg1, bool arg2)
        {
            ResetScanningVariables();
        }

        void ResetScanningVariables()
        {
            try
            {
                this.ProgressBarScanning.Progress = 0;
                this.ProgressBarScanning.IsVisible = false;
                _isProgressBarBeingUpdated = false;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(ResetScanningVariables));
            }
        }

        #endregion

        #region EVENT HANDLERS

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            // Sent before navigating, so listeners are notified while this page is still on the
            // stack.
            MessagingCenter.Send(new BluetoothListPageBackPressedMessage(), "BluetoothListPageBackPressedMessage");
            await Application.Current.MainPage.Navigation.PopToRootAsync();
        }
        #endregion
    }
}
