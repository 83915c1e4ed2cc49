/*
 * Runs a modal wait overlay whose spinner image is turned by a timer and whose status label is
 * exposed through a public field. On its first appearance the page loads the themed spinner image
 * and starts a 200 ms timer. Each tick posts a 90-degree turn to the main thread, and disappearing
 * stops and drops the timer. Background taps leave it open, and the back button only raises
 * BackButtonPressedRaised. Close pops every popup on the shared popup stack, not just this page.
 */
using DrateMex.Classes;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupWaitPage : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Current spinner angle in degrees, changed only on the main thread and stepping 0, 90,
        /// 180, 270 and back to 0.
        /// </summary>
        private int _angle;
        /// <summary>
        /// Timer interval in milliseconds, so one full turn takes four ticks, or 800 ms.
        /// </summary>
        private const int _spinnerSectionTime = 200;
        public ImageSource image;
        public Label processingStatus;
        private bool _isAppeared;
        public zennetraPopupWaitPage()
        {
            InitializeComponent();
        }

        private void Init()
        {
            processingStatus = ProcessingText;
            Device.BeginInvokeOnMainThread(() =>
            {
                SpinnerImage.Source = ImageSource.FromResource($"{App.ThemedIconPath}.spinner.png", (System.Reflection.Assembly)null);
                // Centre anchors make the rotation spin the image in place.
                SpinnerImage.AnchorX = 0.5;
                SpinnerImage.AnchorY = 0.5;
                SpinnerImage.Rotation = 0;
            });
            // System.Timers.Timer raises Elapsed on a pool thread, which is why the tick handler
            // posts its work back to the main thread.
            loadingImageTimer = new System.Timers.Timer(_spinnerSectionTime);
            loadingImageTimer.Elapsed += _loadingImageTimer_Elapsed;
            loadingImageTimer.Enabled = true;
        }

        private void _loadingImageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _angle = _angle + 90;
                if (_angle == 360)
                {
                    _angle = 0;
                }
                SpinnerImage.Rotation = Convert.ToDouble(_angle);
            });
        }

        internal EventHandler BackButtonPressedRaised;
        private Timer loadingImageTimer;

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the overlay open when the background is tapped.
            return false;
        }

        public async void Close()
        {
            try
            {
                var popupCount = PopupNavigation.Instance.PopupStack.Count;
                ExtensionMethodHelper.WriteCustomLogsToConsole($"PopupCount {popupCount}", "Close");
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    ExtensionMethodHelper.WriteCustomLogsToConsole($"Popup close handled", "Close");
                    // Pops all popups on the stack, including ones opened before this page.
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(methodName: nameof(Close));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Subscribers get this page as the sender and null event args.
            BackButtonPressedRaised?.Invoke(this, null);
            return false;
        }

        private void ZennetraPopupWaitPageAppearing(object sender, EventArgs e)
        {
            try
            {
                // Init runs only on the first appearance, so a later appearance of the same
                // instance starts no new timer.
                if (_isAppeared)
                {
                    return;
                }
                _isAppeared = true;
                Init();
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(methodName: nameof(ZennetraPopupWaitPageAppearing));
            }
        }

        private void ZennetraPopupWaitPageDisappearing(object sender, EventArgs e)
        {
            try
            {
                // The null check makes a second Disappearing harmless.
                if (loadingImageTimer != null)
                {
                    loadingImageTimer.Stop();
                    loadingImageTimer.Enabled = false;
                    loadingImageTimer = null;
                }
            }
            catch (Exception exception)
            {
                exception.WriteExceptionToConsole(methodName: nameof(ZennetraPopupWaitPageDisappearing));
            }
        }
    }
}
