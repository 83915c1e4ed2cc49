/*
 * Shows a short message popup that closes on its own. The constructor reads the dialog and text
 * colors and the icon style from application resources, picks the icon, styles and sizes the
 * caption panel, then starts a one-shot two-second timer. When the timer fires it pops the popup
 * stack, unless a background tap has already set the shared flag. The XAML lets that tap close the
 * page itself. The back button is ignored while the popup shows.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupToastPage : PopupPage
    {
        private readonly Color _dialogColor;
        private readonly Color _defaultTextColor;

        /// <summary>
        /// Milliseconds; it fills the millisecond field of the TimeSpan, so 2000 gives a two-second
        /// delay.
        /// </summary>
        private const int DisplayTime = 2000;
        /// <summary>
        /// Set by a background tap and read by the timer callback, so the timer skips its own pop
        /// after the user closes the popup.
        /// </summary>
        private bool isBackGroundClicked;

        public zennetraPopupToastPage(string caption, ToastPopupIcon icon = ToastPopupIcon.Ok)
        {
            InitializeComponent();
            _dialogColor = (Color)Application.Current.Resources["PopupDialogBackgroundColor"];
            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];

            ToastIcon.Style =(Style)Application.Current.Resources["ToastIconStyle"];
            SetIcon(icon);

            Init(caption);

            isBackGroundClicked = false;
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, DisplayTime), TimerElapsed);
        }

        private bool TimerElapsed()
        {
            // The Contains check avoids removing a page that is no longer shown. Only this popup is
            // removed.
            if (PopupNavigation.Instance.PopupStack.Contains(this) && !isBackGroundClicked)
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
            // Returning false stops the timer after this single tick.
            return false;
        }

        private void Init(string caption)
        {
            DialogStack.BackgroundColor = _dialogColor;

            CaptionControl.FontSize = 14;
            CaptionControl.TextColor = _defaultTextColor;
            CaptionControl.Text = caption;

            // Tablets stretch the panel; phones center it at half the main page width, so a
            // 400-wide page gives a 200-wide panel.
            if (Device.Idiom.Equals(TargetIdiom.Tablet))
            {
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;

                var screenWidth = Application.Current.MainPage.Width;

                DialogStack.WidthRequest = screenWidth * 0.5;
            }
        }

        private void SetIcon(ToastPopupIcon icon)
        {
            // Any value other than Ok or Warning falls through to the error icon.
            if (ToastPopupIcon.Ok.Equals(icon))
            {
                ToastIcon.Source = ImageSource.FromResource($"{App.ThemedIconPath}.checkmark.png");
            }
            else if (ToastPopupIcon.Warning.Equals(icon))
            {
                ToastIcon.Source = ImageSource.FromResource($"{App.ThemedIconPath}.warning.png");
            }
            else
            {
                ToastIcon.Source = ImageSource.FromResource($"{App.ThemedIconPath}.error.png");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackgroundClicked()
        {
            // Set before the base call so the pending timer sees it.
            isBackGroundClicked = true;
            return base.OnBackgroundClicked();
        }

        protected virtual Task OnAppearingAnimationEnd()
        {
            return Content.FadeTo(0.5, 250);
        }

        protected virtual Task OnDisappearingAnimationBegin()
        {
            return Content.FadeTo(1, 250);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// close the popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
}
}
