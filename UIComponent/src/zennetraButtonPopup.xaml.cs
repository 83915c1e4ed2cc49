/*
 * Shows a bottom popup by pushing itself onto the Rg popup stack and closes by popping the top
 * popup. The bindable text properties are copied into the XAML labels whenever any page property
 * changes. Tapping the action button or its grid raises ActionButtonClicked. Tapping the OK label
 * raises OKClicked and then runs OKCommand when it can execute. Both paths close the popup
 * afterwards.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraButtonPopup : PopupPage
    {
        /// <summary>
        /// The title defaults to "Set Value" and the OK text to "OK", while the subtitle and
        /// description default to null, so their labels stay blank until set.
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(nameof(zennetraTitle), typeof(string), typeof(zennetraButtonPopup), "Set Value", BindingMode.TwoWay);
        public static readonly BindableProperty zennetraSubTitleProperty = BindableProperty.Create(nameof(zennetraSubTitle), typeof(string), typeof(zennetraButtonPopup), null, BindingMode.TwoWay);
        public static readonly BindableProperty zennetraValueLabelTextProperty = BindableProperty.Create(nameof(zennetraValueLabelText), typeof(string), typeof(zennetraButtonPopup), null, BindingMode.TwoWay);
        public static readonly BindableProperty zennetraOKButtonTextProperty = BindableProperty.Create(nameof(zennetraOKButtonText), typeof(string), typeof(zennetraButtonPopup), "OK", BindingMode.TwoWay);
        public static readonly BindableProperty OKCommandProperty = BindableProperty.Create(nameof(OKCommand), typeof(ICommand), typeof(zennetraButtonPopup), null, BindingMode.TwoWay);

        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public string zennetraSubTitle
        {
            get { return (string)GetValue(zennetraSubTitleProperty); }
            set { SetValue(zennetraSubTitleProperty, value); }
        }

        public string zennetraValueLabelText
        {
            get { return (string)GetValue(zennetraValueLabelTextProperty); }
            set { SetValue(zennetraValueLabelTextProperty, value); }
        }

        public string zennetraOKButtonText
        {
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set { SetValue(zennetraOKButtonTextProperty, value); }
        }

        public ICommand OKCommand
        {
            get { return (ICommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }

        public zennetraButtonPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is a public delegate field rather than an event, so assigning with = replaces every
        /// earlier handler, and null means no listener.
        /// </summary>
        public EventHandler OKClicked;

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (this.OKClicked != null)
                OKClicked(this, e);

            // When CanExecute returns false the command is skipped, but the popup still closes
            // below.
            if (OKCommand != null && OKCommand.CanExecute(null))
            {
                OKCommand.Execute(null);
            }
            HidePopUp();
        }

        /// <summary>
        /// Every property change reapplies all four texts, whichever property changed. Changes
        /// raised before InitializeComponent reach here while the label fields are still null,
        /// which SetLabelText tolerates.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            SetLabelText(TitleLabel, zennetraTitle);
            SetLabelText(SubTitleLable, zennetraSubTitle);
            SetLabelText(DescriptionLabel, zennetraValueLabelText);
            SetLabelText(NegLabelControl, zennetraOKButtonText);
        }

        /// <summary>
        /// Null or empty text leaves the label unchanged, so setting a property back to null does
        /// not blank a label already shown.
        /// </summary>
        void SetLabelText(Label control, string text)
        {
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

        public void ShowPopUp()
        {
            try
            {
                // The push task is not awaited, so this returns before the popup appears. The
                // catch sees only exceptions thrown while the push starts.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void HidePopUp()
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        public EventHandler ActionButtonClicked;

        /// <summary>
        /// Wired to the gradient button's Clicked event. It behaves the same as the grid tap
        /// handler below.
        /// </summary>
        void zennetraGradientButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (this.ActionButtonClicked != null)
                ActionButtonClicked(this, e);
            HidePopUp();
        }

        /// <summary>
        /// Wired to the tap recognizer on the grid around the action button and image.
        /// </summary>
        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            if (this.ActionButtonClicked != null)
                ActionButtonClicked(this, e);
            HidePopUp();
        }
    }
}
