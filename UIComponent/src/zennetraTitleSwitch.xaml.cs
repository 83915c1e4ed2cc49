/*
 * Shows a title, subtitle and switch and keeps the switch in step with a two-way string value. Any
 * property change copies the current title, subtitle and value onto the named controls. The user's
 * toggles are written back as "1" or "0", so a binding can store them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraTitleSwitch : ContentView
    {
        public static readonly BindableProperty zennetraTitleProperty =
            BindableProperty.Create("zennetraTitle", typeof(string), typeof(zennetraTitleSwitch), null, BindingMode.OneWay, null);

        public static readonly BindableProperty zennetraSubTitleProperty =
            BindableProperty.Create("zennetraSubTitle", typeof(string), typeof(zennetraTitleSwitch), null, BindingMode.OneWay, null);

        public static readonly BindableProperty zennetraSwitchValueProperty =
            BindableProperty.Create("zennetraSwitchValue", typeof(string), typeof(zennetraTitleSwitch), null, BindingMode.TwoWay, null);

        public zennetraTitleSwitch()
        {
            InitializeComponent();
        }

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

        public string zennetraSwitchValue
        {
            get { return (string)GetValue(zennetraSwitchValueProperty); }
            set { SetValue(zennetraSwitchValueProperty, value); }
        }

        /// <summary>
        /// Runs on every property change, not just these three, and reapplies all of them each
        /// time; the null checks cover changes that arrive before InitializeComponent has assigned
        /// the controls.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            SetLabelText(TitleLabel, zennetraTitle);

            SetLabelText(SubTitleLable, zennetraSubTitle);

            // A null or empty value leaves the switch as it is. Any other value except "0" turns
            // it on, so "yes" toggles it on, and the Toggled handler then writes back "1".
            if (DataStorageSwitch!= null && !string.IsNullOrEmpty(zennetraSwitchValue))
            {
                DataStorageSwitch.IsToggled = zennetraSwitchValue.Equals("0") ? false : true;
            }
        }

        void SetLabelText(Label control, string text)
        {
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

        void DataStorageSwitch_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // The property is declared TwoWay, so this normalised text also flows back to the
            // bound source.
            zennetraSwitchValue = DataStorageSwitch.IsToggled ? "1" : "0";
        }
    }
}
