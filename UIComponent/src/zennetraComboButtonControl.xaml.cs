/*
 * Shows a tappable row with a title, a current value and a unit, and opens a zennetraButtonPopup
 * when the row is tapped. The hosting view sets the bindable properties, and OnPropertyChanged
 * copies the title, value and unit into the XAML labels as they change. Each tap builds a new
 * popup from the current title, value, unit and description. It also subscribes to the popup's
 * ActionButtonClicked event, which runs ActionCommand with zennetraButtonCommandParameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraComboButtonControl : ContentView
    {
        //---------------------------------------------------------
        //------ Set these properties from the parent view --------
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(nameof(zennetraTitle),
            typeof(string), typeof(zennetraComboButtonControl), "Set Value", BindingMode.TwoWay);
        /// <summary>
        /// Defaults to "Set Value", so the title label shows that text until the host binds or sets
        /// a title.
        /// </summary>
        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }
        /// <summary>
        /// Defaults to null, so the unit label stays empty until a unit is set.
        /// </summary>
        public static readonly BindableProperty zennetraUnitProperty = BindableProperty.Create(nameof(zennetraUnit),
            typeof(string), typeof(zennetraComboButtonControl), null, BindingMode.TwoWay);
        public string zennetraUnit
        {
            get { return (string)GetValue(zennetraUnitProperty); }
            set { SetValue(zennetraUnitProperty, value); }
        }
        /// <summary>
        /// The bound source's value flows in; the value label shows it.
        /// </summary>
        public static readonly BindableProperty zennetraEntryTextProperty = BindableProperty.Create(nameof(zennetraEntryText),
            typeof(string), typeof(zennetraComboButtonControl), null, BindingMode.OneWay);
        public string zennetraEntryText
        {
            get { return (string)GetValue(zennetraEntryTextProperty); }
            set { SetValue(zennetraEntryTextProperty, value); }
        }
        public static readonly BindableProperty zennetraDescriptionLabelTextProperty = BindableProperty.Create(nameof(zennetraDescriptionLabelText),
            typeof(string), typeof(zennetraComboButtonControl), null, BindingMode.TwoWay);
        public string zennetraDescriptionLabelText
        {
            get { return (string)GetValue(zennetraDescriptionLabelTextProperty); }
            set { SetValue(zennetraDescriptionLabelTextProperty, value); }
        }
        /// <summary>
        /// Supplied by the hosting screen; the popup's action button runs it, and when it is left
        /// null the button does nothing.
        /// </summary>
        public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create(nameof(ActionCommand),
            typeof(ICommand), typeof(zennetraComboButtonControl), null, BindingMode.TwoWay);
        public ICommand ActionCommand
        {
            get { return (ICommand)GetValue(ActionCommandProperty); }
            set { SetValue(ActionCommandProperty, value); }
        }
        /// <summary>
        /// Passed to ActionCommand.Execute; it can be any object, including null.
        /// </summary>
        public static readonly BindableProperty zennetraButtonCommandParameterProperty = BindableProperty.Create(nameof(zennetraButtonCommandParameter),
            typeof(object), typeof(zennetraComboButtonControl), null, BindingMode.TwoWay);
        public object zennetraButtonCommandParameter
        {
            get { return GetValue(zennetraButtonCommandParameterProperty); }
            set { SetValue(zennetraButtonCommandParameterProperty, value); }
        }
        //------ Set these properties from the parent view --------
        //---------------------------------------------------------

        public zennetraComboButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs for every property change on the control, including inherited ones, so the title is
        /// reapplied on each change rather than only when zennetraTitle itself changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Skips the update while the named label is still null, and leaves the previous text
            // when the title is null.
            if (TitleLabel != null && zennetraTitle != null)
            {
                TitleLabel.Text = zennetraTitle;
            }

            // The value and unit labels are refreshed only when their own property changes.
            if (propertyName == zennetraComboButtonControl.zennetraEntryTextProperty.PropertyName)
            {
                CurrentValueLable.Text = zennetraEntryText;
            }

            if (propertyName == zennetraComboButtonControl.zennetraUnitProperty.PropertyName)
            {
                CurrentUnitLable.Text = zennetraUnit;
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ShowButtonPopUp();
        }

        private void ShowButtonPopUp()
        {
            // The subtitle joins value and unit with a space, so "42" and "km" give "42 km", and
            // two nulls give a single space.
            var zennetraButtonPopupObj = new zennetraButtonPopup
            {
                zennetraTitle = this.zennetraTitle,
                zennetraSubTitle = this.zennetraEntryText + " " + this.zennetraUnit,
                zennetraValueLabelText = this.zennetraDescriptionLabelText,
                zennetraOKButtonText = "CANCEL",
            };
            // The handler is attached to this popup instance only, so each tap wires a fresh
            // subscription.
            zennetraButtonPopupObj.ActionButtonClicked += ActionButtonClicked;
            zennetraButtonPopupObj.ShowPopUp();
        }
        private void ActionButtonClicked(object sender, EventArgs e)
        {
            // The command runs only if one is bound and its CanExecute, called with the parameter,
            // returns true.
            if (ActionCommand != null && ActionCommand.CanExecute(zennetraButtonCommandParameter))
            {
                ActionCommand.Execute(zennetraButtonCommandParameter);
            }
        }
    }
}
