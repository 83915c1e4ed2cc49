/*
 * Shows a modal confirmation dialog whose title, caption, entry text and button commands all bind
 * to the dialog data object passed to the constructor. The constructor reads the dialog colors
 * from application resources, then calls Init to apply them and to set font sizes, visibility and
 * width by device idiom. The back button is swallowed, so the dialog stays open until the data's
 * commands act. A checkbox, which tapping its label also toggles, writes its state to the
 * application properties on every change.
 */
using DrateMex.Classes;
using DrateMex.Controls;
using DrateMex.Extensions;
using DrateMex.Services;
using DrateMex.ViewModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdatePopup : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The Background Color of the whole Dialog Component
        /// </summary>
        private readonly Color _dialogColor;
        /// <summary>
        /// Special Color used for Button and Caption Lables
        /// </summary>
        private readonly Color _defaultTextColor;
        /// <summary>
        /// The Color used for the Title Label
        /// </summary>
        private readonly Color _defaultFadedTextColor;
        /// <summary>
        /// The Focused Color used for the default Button Label
        /// </summary>
        private readonly Color _focusedTextColor;
        /// <summary>
        /// The Data for Dialog root elements
        /// </summary>
        private readonly zennetraDialogObject _dialogObject;
        public FirmwareUpdatePopup(zennetraDialogObject data)
        {
            // The named controls used by Init exist only after InitializeComponent, so this call
            // must come first.
            this.InitializeComponent();
            // Each key must exist in the application resources and hold a Color, or the lookup or
            // the cast throws before the dialog is built.
            this._dialogColor = (Color)Xamarin.Forms.Application.Current.Resources["PopupDialogBackgroundColor"];
            this._defaultTextColor = (Color)Xamarin.Forms.Application.Current.Resources["PopupDialogTextColor"];
            this._defaultFadedTextColor = (Color)Xamarin.Forms.Application.Current.Resources["PopupDialogFadedTextColor"];
            this._focusedTextColor = (Color)Xamarin.Forms.Application.Current.Resources["PopupDialogFocusedTextColor"];
            this._dialogObject = data;
            // XAML bindings such as Title, Caption, TextResult, PosCommand and NegCommand resolve
            // against this object, not the page.
            this.BindingContext = this._dialogObject;
            this.Init();
        }
        private void Init()
        {
            this.DialogStack.BackgroundColor = this._dialogColor;
            // Set Dynamic Fontsize
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                // Phones get 14 for buttons and caption and 16 for the title; other idioms use 18
                // throughout.
                this.PosLabelControl.FontSize = 14;
                this.NegLabelControl.FontSize = 14;
                this.TitleControl.FontSize = 16;
                this.CaptionControl.FontSize = 14;
            }
            else
            {
                this.PosLabelControl.FontSize = 18;
                this.NegLabelControl.FontSize = 18;
                this.TitleControl.FontSize = 18;
                this.CaptionControl.FontSize = 18;
            }
            this.TitleControl.TextColor = this._defaultFadedTextColor;
            this.CaptionControl.TextColor = this._defaultTextColor;
            // The default action's label gets the focused color and the other label the plain text
            // color.
            if (this._dialogObject.IsPosButtonIsDefault)
            {
                this.PosLabelControl.TextColor = this._focusedTextColor;
                this.NegLabelControl.TextColor = this._defaultTextColor;
            }
            else
            {
                this.PosLabelControl.TextColor = this._defaultTextColor;
                this.NegLabelControl.TextColor = this._focusedTextColor;
            }
            if (this._dialogObject.IsCancelAvailable)
            {
                this.NegLabelControl.IsVisible = true;
            }
            else
            {
                this.NegLabelControl.IsVisible = false;
            }
            // The caption shows in both branches; only the text entry depends on this flag.
            if (this._dialogObject.IsEntryAffordable)
            {
                this.CaptionControl.IsVisible = true;
                this.DlgEntryControl.IsVisible = true;
            }
            else
            {
                this.CaptionControl.IsVisible = true; 
                this.DlgEntryControl.IsVisible = false;
            }
            // A null or empty title hides the label; otherwise the label keeps its binding to the
            // data's Title and the page Title is set too.
            if (string.IsNullOrEmpty(this._dialogObject.Title))
            {
                this.TitleControl.IsVisible = false;
            }
            else
            {
                this.Title = this._dialogObject.Title;
            }
            this.DialogStack.MinimumWidthRequest = 250;
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                this.DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                this.DialogStack.HorizontalOptions = LayoutOptions.Center;
                // On tablets and desktops the dialog takes half the main page width, e.g. 1024
                // gives a width request of 512.
                var width = Xamarin.Forms.Application.Current.MainPage.Width;
                this.DialogStack.WidthRequest = width * 0.5;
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
        protected virtual Task OnAppearingAnimationEnd()
        {
            // Returns a task that fades the content to half opacity over 250 ms.
            return base.Content.FadeTo(0.5, 250U, null);
        }
        protected virtual Task OnDisappearingAnimationBegin()
        {
            return base.Content.FadeTo(1.0, 250U, null);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so back cannot close the dialog.
            return true;
        }

        private async void OnCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The bool is stored as its JSON text, true or false, under this key, and this runs
            // for both user taps and programmatic changes.
            await ExtensionMethodHelper.AddValueToApplicationProperties("FirmwareUpdateCheckBoxkey", JsonConvert.SerializeObject(e.Value));
        }

        private void OnLabelClicked(object sender, EventArgs e)
        {
            // Flipping IsChecked raises CheckedChanged, so a label tap also stores the new state
            // through the handler above.
            if (this.IODDDownloadCheckbox.IsChecked) 
            {
                this.IODDDownloadCheckbox.IsChecked = false;
                return;
            }

            this.IODDDownloadCheckbox.IsChecked = true;
        }
    }
}
