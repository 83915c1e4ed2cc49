/*
 * Shows a read-only pop-up whose four bindable strings are copied into the labels named in the
 * XAML, and whose button tap notifies listeners, runs an optional command and then closes the
 * page. The properties hold all state, and OnPropertyChanged re-applies every string to its label
 * after any change. Callers set the properties, attach OKClicked or OKCommand, then call
 * ShowPopUp; the tap handler calls HidePopUp itself.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraReadOnlyPopUp : PopupPage{
        public static readonly BindableProperty zennetraTitleProperty =
            BindableProperty.Create("zennetraTitle", typeof(string), typeof(zennetraReadOnlyPopUp), "Set Value",
            BindingMode.TwoWay);

        public static readonly BindableProperty zennetraSubTitleProperty =
            BindableProperty.Create("zennetraSubTitle", typeof(string), typeof(zennetraReadOnlyPopUp), null,
            BindingMode.TwoWay);

        public static readonly BindableProperty zennetraDescriptionLabelTextProperty =
            BindableProperty.Create("zennetraDescriptionLabelText", typeof(string), typeof(zennetraReadOnlyPopUp), null,
            BindingMode.TwoWay);

        public static readonly BindableProperty zennetraOKButtonTextProperty =
            BindableProperty.Create("zennetraOKButtonText", typeof(string), typeof(zennetraReadOnlyPopUp), "OK",
            BindingMode.TwoWay);

        public static readonly BindableProperty OKCommandProperty =
            BindableProperty.Create("OKCommand", typeof(ICommand), typeof(zennetraReadOnlyPopUp), null, BindingMode.TwoWay);

        /// <summary>
        /// A public delegate field rather than an event, so callers can assign or clear it
        /// directly; it runs before the command and before the pop-up closes.
        /// </summary>
        public EventHandler OKClicked;
        public zennetraReadOnlyPopUp(){
            InitializeComponent();
        }

        #region properties
        public string zennetraTitle{
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public string zennetraSubTitle{
            get { return (string)GetValue(zennetraSubTitleProperty); }
            set { SetValue(zennetraSubTitleProperty, value); }
        }

        public string zennetraDescriptionLabelText{
            get { return (string)GetValue(zennetraDescriptionLabelTextProperty); }
            set { SetValue(zennetraDescriptionLabelTextProperty, value); }
        }

        public string zennetraOKButtonText{
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set { SetValue(zennetraOKButtonTextProperty, value); }
        }

        public ICommand OKCommand{
            get { return (ICommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }
        #endregion
        /// <summary>
        /// Runs in a fixed order: listeners first, then the command with a null parameter only if
        /// CanExecute(null) allows it, then the pop-up closes whether or not the command ran.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            OKClicked?.Invoke(this, e);
            if (OKCommand != null && OKCommand.CanExecute(null))
            {
                OKCommand.Execute(null);
            }
            HidePopUp();
        }

        /// <summary>
        /// Any property change, including inherited page properties, re-applies all four strings,
        /// so the labels stay in step no matter which property changed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null){
            base.OnPropertyChanged(propertyName);
            SetLabelText(TitleLabel, zennetraTitle);
            SetLabelText(SubTitleLable, zennetraSubTitle);
            SetLabelText(DescriptionLabel, zennetraDescriptionLabelText);
            SetLabelText(NegLabelControl, zennetraOKButtonText);
        }

        /// <summary>
        /// Null or empty text leaves the label unchanged; for example a subtitle set to "A" and
        /// then to "" still shows "A". The control check skips labels not yet created.
        /// </summary>
        private void SetLabelText(Label control, string text) {
            if (!String.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

        /// <summary>
        /// Pushes this instance onto the Rg.Plugins.Popup stack without awaiting the returned task,
        /// so the method returns at once.
        /// </summary>
        public void ShowPopUp() {
            try{
                PopupNavigation.Instance.PushAsync(this);
            } catch (Exception exception){
                System.Console.WriteLine(exception.Message);
            }

        }

        /// <summary>
        /// PopAsync removes the topmost pop-up on the popup navigation stack.
        /// </summary>
        public void HidePopUp()
        {
            PopupNavigation.Instance.PopAsync();
        }
    
    }
}
