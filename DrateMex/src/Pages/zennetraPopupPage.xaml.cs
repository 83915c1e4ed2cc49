/*
 * Shows a modal popup whose title, caption, text entry and two tap actions bind to the dialog
 * object passed to the constructor. The constructor first reads four colours from application
 * resources, then sets that object as the binding context, then calls Init. Init styles the
 * controls and shows or hides them from the object's flags, Title and the device idiom. The device
 * back button is consumed, so only the bound commands or a background tap (when
 * IsBackgroundClickable allows it) can end the dialog.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupPage : PopupPage
    {
        /// <summary>
        /// Each colour is read once by key from Application.Current.Resources, and the cast throws
        /// if the key is missing or its value is not a Color.
        /// </summary>
        readonly Color _dialogColor;
        readonly Color _defaultTextColor;
        readonly Color _defaultFadedTextColor;
        readonly Color _focusedTextColor;
        readonly zennetraDialogObject _dialogObject;

        public zennetraPopupPage(zennetraDialogObject data)
        {
            InitializeComponent();

            _dialogColor = (Color)Application.Current.Resources["PopupDialogBackgroundColor"];

            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            _defaultFadedTextColor = (Color)Application.Current.Resources["PopupDialogFadedTextColor"];
            _focusedTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];
            _dialogObject = data;

            // The binding context must be set before Init so that the XAML bindings for text,
            // commands and CloseWhenBackgroundIsClicked resolve against the dialog object.
            BindingContext = _dialogObject;

            Init();
        }

        void Init()
        {
            DialogStack.BackgroundColor = _dialogColor;
            if (Device.Idiom.Equals(TargetIdiom.Tablet))
            {
                PosLabelControl.FontSize = 14;
                NegLabelControl.FontSize = 14;
                TitleControl.FontSize = 16;
                CaptionControl.FontSize = 14;
            }
            else
            {
                PosLabelControl.FontSize = 18;
                NegLabelControl.FontSize = 18;
                TitleControl.FontSize = 18;
                CaptionControl.FontSize = 18;
            }
            TitleControl.TextColor = _defaultFadedTextColor;
            CaptionControl.TextColor = _defaultTextColor;
            // The default action gets the focused colour and the other action the plain text
            // colour, so exactly one of the two labels is highlighted.
            if (_dialogObject.IsPosButtonIsDefault)
            {
                PosLabelControl.TextColor = _focusedTextColor;
                NegLabelControl.TextColor = _defaultTextColor;
            }
            else
            {
                PosLabelControl.TextColor = _defaultTextColor;
                NegLabelControl.TextColor = _focusedTextColor;
            }
            if (_dialogObject.IsCancelAvailable)
            {
                NegLabelControl.IsVisible = true;
            }
            else
            {
                NegLabelControl.IsVisible = false;
            }

            if (_dialogObject.IsEntryAffordable)
            {
                CaptionControl.IsVisible = true;
                DlgEntryControl.IsVisible = true;
            }
            else
            {
                this.CaptionControl.IsVisible = true;
                DlgEntryControl.IsVisible = false;

            }

            // A null or empty title hides the title label; otherwise the value is also copied to
            // the page's own Title.
            if (string.IsNullOrEmpty(_dialogObject.Title))
            {
                TitleControl.IsVisible = false;
            }
            else
            {
                this.Title = _dialogObject.Title;
            }

            DialogStack.MinimumWidthRequest = 250;
            if (Device.Idiom.Equals(TargetIdiom.Tablet))
            {
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;
                // On phones the width follows the main page, so a 600-unit-wide main page gives a
                // WidthRequest of 300.
                double windowWidth = Application.Current.MainPage.Width;
                DialogStack.WidthRequest = windowWidth * 0.5;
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

        /// <summary>
        /// Fades the page content to half opacity over 250 ms and returns the task, so a caller can
        /// await the end of the fade.
        /// </summary>
        protected virtual Task OnAppearingAnimationEnd()
        {
            return Content.FadeTo(0.5, 250);
        }

        protected virtual Task OnDisappearingAnimationBegin()
        {
            return Content.FadeTo(1, 250);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the device back button never closes
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
