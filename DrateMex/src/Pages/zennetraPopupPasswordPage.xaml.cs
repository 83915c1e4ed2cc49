/*
 * Shows a popup dialog holding a password entry, styled from the dialog data object passed in. The
 * constructor reads four colors from the application resources and makes the data object the
 * binding context. It then calls Init, which sets colors, font sizes, visibility and width from
 * that object and the device idiom. The colors must be read before Init runs, since Init uses
 * them. Once shown, showpassword_tapped switches the entry between masked and visible text and
 * swaps the eye icon to match.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupPasswordPage : PopupPage, INotifyPropertyChanged
    {
        private readonly Color _dialogColor;
        private readonly Color _defaultTextColor;
        private readonly Color _defaultFadedTextColor;
        private readonly Color _focusedTextColor;
        private readonly zennetraDialogObject _dialogObject;

        public zennetraPopupPasswordPage(zennetraDialogObject data)
        {
            InitializeComponent();

            // Each lookup throws if the key is missing from the application resources or its value
            // is not a Color.
            _dialogColor = (Color)Application.Current.Resources["PopupDialogBackgroundColor"];
            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            _defaultFadedTextColor = (Color)Application.Current.Resources["PopupDialogFadedTextColor"];
            _focusedTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];

            _dialogObject = data;
            // XAML bindings on this page resolve against the dialog data object.
            BindingContext = _dialogObject;

            Init();
        }

        private void Init()
        {
            DialogStack.BackgroundColor = _dialogColor;

            PasswordEntry.IsPassword = false;
            preview_hide.Source = "preview.png";

            // The entry ends up masked with hide.png, which is the state showpassword_tapped
            // expects when it takes its first branch.
            PasswordEntry.IsPassword = true;
            preview_hide.Source = "hide.png";

            // Phones get 14-point buttons and caption with a 16-point title; every other idiom
            // uses 18 for all four.
            if(Device.Idiom.Equals(TargetIdiom.Phone))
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

            // Whichever button is the default gets the focused color, and the other gets the
            // default text color.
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
                NegLabelControl.IsVisible = true;
            else
                NegLabelControl.IsVisible = false;

            if (_dialogObject.IsEntryAffordable)
            {
                CaptionControl.IsVisible = true;
                DlgEntryControl.IsVisible = true;
            }
            else
            {
                CaptionControl.IsVisible = true;
                DlgEntryControl.IsVisible = false;
            }                

            // A null or empty title hides the title label.
            if (string.IsNullOrEmpty(_dialogObject.Title))
                TitleControl.IsVisible = false;
            else
                Title = _dialogObject.Title;

            DialogStack.MinimumWidthRequest = 250;

            if (Device.Idiom.Equals(TargetIdiom.Phone))
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;
                // On non-phone idioms the dialog asks for half the main page's current width, so
                // 1024 gives 512, alongside the 250 minimum width request.
                var width = Application.Current.MainPage.Width;
                DialogStack.WidthRequest = width * 0.5;
            }

        }

        /// <summary>
        /// The first tap shows the text and sets preview.png; the next tap masks it again and sets
        /// hide.png.
        /// </summary>
        public void showpassword_tapped(object sender, EventArgs e)
        {
            if (PasswordEntry.IsPassword)
            {
                PasswordEntry.IsPassword = false;
                preview_hide.Source = "preview.png";
            }
            else
            {
                PasswordEntry.IsPassword = true;
                preview_hide.Source = "hide.png";
            }
        }
    }
}
