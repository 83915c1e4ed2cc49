/*
 * Drives a modal progress popup. The constructor reads three colors from the application resources
 * and stores the caller's texts. It decides which optional parts to show from whether the action
 * text and recording message are empty, and Init then applies colors, sizing and visibility.
 * Callers can retitle the dialog through ProgressBarTitle. A tap on the action area runs
 * OnActionButtonClicked and then Close, which empties the whole popup stack, not just this page.
 */
using DrateMex.Classes;
using DrateMex.Controls;
using Rg.Plugins.Popup.Pages;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupProgressPage : PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Cast from Application.Current.Resources at construction, so a missing key or a non-Color
        /// value throws before the dialog is shown.
        /// </summary>
        private readonly Color _dialogColor,
            _defaultTextColor,
            _focusedTextColor;

        private string _loadingText;
        private readonly bool _isActionButtonVisible;
        private readonly string _actionButtonText;
        private readonly bool _isRecordingMessageVisible;
        private readonly string _recordingMessageText;
        public EventHandler OnActionButtonClicked;

        public zennetraPopupProgressPage(string title, string loadingText, string actionButtonText = "", string recordingMessage = "", string initialSubTitle = "")
        {
            // Must run first, because DlgText, DlgTitle and the other named elements stay null
            // until the XAML is loaded.
            InitializeComponent();

            _dialogColor = (Color)Application.Current.Resources["DialogBackgroundColor"];
            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            _focusedTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];

            _loadingText = loadingText;
            // initialSubTitle wins only when it has visible characters; "" or "  " falls back to
            // loadingText.
            DlgText.Text = string.IsNullOrWhiteSpace(initialSubTitle) ? _loadingText : initialSubTitle;
            DlgTitle.Text = title;
            DlgProgressBar.Progress = 0;

            _isActionButtonVisible = !string.IsNullOrWhiteSpace(actionButtonText);
            _actionButtonText = actionButtonText;

            // This uses IsNullOrEmpty while the action test uses IsNullOrWhiteSpace, so a
            // recording message of " " still shows its label.
            _isRecordingMessageVisible = !string.IsNullOrEmpty(recordingMessage);
            _recordingMessageText = recordingMessage;

            Init();
        }


        private void Init()
        {

            DialogStack.BackgroundColor = _dialogColor;
            DlgTitle.FontSize = 16;
            DlgText.FontSize = 16;
            DlgRecordingMessage.FontSize = 16;

            DlgTitle.TextColor = _defaultTextColor;
            DlgText.TextColor = _defaultTextColor;
            DlgRecordingMessage.TextColor = _defaultTextColor;

            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                // phone idiom is being used (landscape or portrait)
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                // tablet idiom is being used (landscape or portrait)
                DialogStack.HorizontalOptions = LayoutOptions.Center;
                // Read once here, so the tablet width does not follow later rotation; a 1024-wide
                // page gives a 512-wide dialog.
                var width = Application.Current.MainPage.Width;
                DialogStack.WidthRequest = width * 0.5;
            }

            if (_isActionButtonVisible)
            {
                this.ActionTextParentContainerStack.IsVisible = true;
                this.LblAction.Text = _actionButtonText.ToUpper();
            }
            else
            {
                // Without action text only the separator is hidden; the tap handler still ignores
                // taps because _isActionButtonVisible is false.
                this.BoxViewSeprator.IsVisible = false;
            }

            if (_isRecordingMessageVisible)
            {
                this.DlgRecordingMessage.IsVisible = true;
                this.DlgRecordingMessage.Text = _recordingMessageText;
            }
        }

        public string ProgressBarTitle
        {
            get { return DlgTitle.Text; }
            set
            {
                // An unchanged title returns early, so no PropertyChanged is raised for a repeated
                // value.
                if (Equals(ProgressBarTitle, value))
                    return;
                DlgTitle.Text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Moves the bar to the given percentage; when the item counts are given (not -1) the text
        /// line names the item being worked on, e.g. "Loading 3/10".
        /// </summary>
        public void SetProgress(int progress, double currentItem = -1, double totalItems = -1)
        {
            DlgProgressBar.Progress = progress / 100.0;
            if (currentItem >= 0 && totalItems > 0)
            {
                DlgText.Text = $"{_loadingText} {currentItem}/{totalItems}";
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it; failures are only logged. The Any check skips
        /// PopAllAsync when no popup is open, and PopAllAsync also closes popups beneath this one.
        /// </summary>
        public async void Close()
        {
            try
            {
                var popupCount = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count;
                ExtensionMethodHelper.WriteCustomLogsToConsole($"PopupCount {popupCount}", nameof(Close));

                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    ExtensionMethodHelper.WriteCustomLogsToConsole("Popup close handled", nameof(Close));
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                ExtensionMethodHelper.WriteExceptionToConsole(ex, false, nameof(Close));
            }
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the dialog open when the dimmed background is tapped.
            return false;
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
            // Fades the content to half opacity using FadeTo's default duration.
            return Content.FadeTo(0.5);
        }

        protected virtual Task OnDisappearingAnimationBegin()
        {
            return Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // dismiss the dialog.
            return true;
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // The handler runs before Close. With no subscriber the tap does nothing and the
            // dialog stays open.
            if (_isActionButtonVisible && this.OnActionButtonClicked != null)
            {
                this.OnActionButtonClicked(sender, e);
                Close();
            }
        }
    }
}
