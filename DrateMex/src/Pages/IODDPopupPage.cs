/*
 * Builds a modal confirmation popup whose labels, entry and button commands bind to the dialog
 * object it is given. The constructor reads four colours from the app's resources, sets that
 * object as the binding context, then runs Init, which sets fonts, colours, visibility and width
 * from the device type and the object's flags. The checkbox saves its state as JSON in application
 * properties, whether the box itself or its label is tapped. The back button cannot close the
 * page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DrateMex.Classes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IODDPopupPage : PopupPage, INotifyPropertyChanged
    {
        private readonly Color _dialogColor;
        private readonly Color _defaultTextColor;
        private readonly Color _defaultFadedTextColor;
        private readonly Color _focusedTextColor;

        private readonly zennetraDialogObject _dialogObject;

        public IODDPopupPage(zennetraDialogObject data)
        {
            InitializeComponent();

            // These casts throw if a resource key is missing or does not hold a Color. They must
            // run before Init, which reads these fields.
            _dialogColor = (Color)Application.Current.Resources["PopupDialogBackgroundColor"];
            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            _defaultFadedTextColor = (Color)Application.Current.Resources["PopupDialogFadedTextColor"];
            _focusedTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];

            _dialogObject = data;
            BindingContext = _dialogObject;
            Init();
        }

        private void Init()
        {
            DialogStack.BackgroundColor = _dialogColor;

            // Tablets get smaller fonts than phones: 14 for the buttons and caption and 16 for the
            // title, against 18 for everything on a phone.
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

            // The default action is drawn in the focused colour and the other action in the normal
            // text colour.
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

            // The caption is shown in both branches, so this flag only decides whether the text
            // entry appears.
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

            // The title label is already bound to Title, so a non-empty title is also copied to
            // the page's own Title.
            if (string.IsNullOrEmpty(_dialogObject.Title))
            {
                TitleControl.IsVisible = false;
            }
            else
            {
                Title = _dialogObject.Title;
            }



            DialogStack.MinimumWidthRequest = 250d;

            // On a phone the dialog asks for half the main page's width. For example, a 400-wide
            // page gives a request of 200, while the minimum width request set above is 250.
            if (Device.Idiom.Equals(TargetIdiom.Tablet))
            {
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;
                double width = Application.Current.MainPage.Width;
                DialogStack.WidthRequest = width * 0.5;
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
            return Content.FadeTo(0.5, 250);
        }
        protected virtual Task OnDisappearingAnimationBegin()
        {
            return Content.FadeTo(1, 250);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async void onCheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The bool is serialized to the string "true" or "false" before it is stored under
            // this key.
            await ExtensionMethodHelper.AddValueToApplicationProperties("CheckBoxKey",JsonConvert.SerializeObject(e.Value));
        }

        private void OnLabelClicked(object sender, EventArgs e)
        {
            // Changing IsChecked here raises CheckedChanged, so the checkbox handler above saves
            // the new value.
            if (IODDDownloadCheckbox.IsChecked)
            {
                IODDDownloadCheckbox.IsChecked = false;
            }
            else
            {
                IODDDownloadCheckbox.IsChecked = true;
            }
        }
    }
}
