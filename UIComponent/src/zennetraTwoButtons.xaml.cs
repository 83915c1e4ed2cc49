/*
 * Shows two side-by-side buttons whose labels, commands, command parameters and active choice are
 * set through bindable properties. Each `SetValue` call reaches the `OnPropertyChanged` override,
 * which copies a changed label onto the matching inner button and then reapplies the enabled
 * states from `zennetraActiveButton`. The inner buttons' `Clicked` events lead to two handlers.
 * Each handler checks the active index again, raises its public handler field, and then runs its
 * bound command with that button's parameter.
 */
using System;
using System.Windows.Input;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraTwoButtons : ContentView
    {
        /// <summary>
        /// Holds the left label. It has no default value, so it stays null until set, and
        /// `OnPropertyChanged` copies it onto `LeftButton.Text`.
        /// </summary>
        public static readonly BindableProperty zennetraLeftButtonTextProperty =
            BindableProperty.Create(propertyName: "zennetraLeftButtonText",
                                    returnType: typeof(string),
                                    declaringType: typeof(zennetraTwoButtons));

        public string zennetraLeftButtonText
        {
            get { return (string)GetValue(zennetraLeftButtonTextProperty); }
            set
            {
                SetValue(zennetraLeftButtonTextProperty, value);
            }
        }

        public static readonly BindableProperty zennetraLeftButtonCommandProperty =
         BindableProperty.Create(propertyName: "zennetraLeftButtonCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(zennetraTwoButtons));

        /// <summary>
        /// Invoked with this control as sender, only while the left button is active and before the
        /// left command runs.
        /// </summary>
        public EventHandler LeftButtonClicked;
        public ICommand zennetraLeftButtonCommand
        {
            get { return (ICommand)GetValue(zennetraLeftButtonCommandProperty); }
            set
            {
                SetValue(zennetraLeftButtonCommandProperty, value);
            }
        }
        /// <summary>
        /// Passed to `Execute` on the left command. It can be any object, and null is allowed.
        /// </summary>
        public static readonly BindableProperty zennetraLeftButtonCommandParameterProperty =
         BindableProperty.Create(propertyName: "zennetraLeftButtonCommandParameter",
                                    returnType: typeof(object),
                                    declaringType: typeof(zennetraTwoButtons));

        public object zennetraLeftButtonCommandParameter
        {
            get { return GetValue(zennetraLeftButtonCommandParameterProperty); }
            set
            {
                SetValue(zennetraLeftButtonCommandParameterProperty, value);
            }
        }

        public static readonly BindableProperty zennetraRightButtonTextProperty =
            BindableProperty.Create(propertyName: "zennetraRightButtonText",
                                    returnType: typeof(string),
                                    declaringType: typeof(zennetraTwoButtons));

        public string zennetraRightButtonText
        {
            get { return (string)GetValue(zennetraRightButtonTextProperty); }
            set
            {
                SetValue(zennetraRightButtonTextProperty, value);
            }
        }

        /// <summary>
        /// Optional command for the right button. When it is null, a tap still raises
        /// `RightButtonClicked`.
        /// </summary>
        public static readonly BindableProperty zennetraRightButtonCommandProperty =
         BindableProperty.Create(propertyName: "zennetraRightButtonCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(zennetraTwoButtons));

        public EventHandler RightButtonClicked;
        public ICommand zennetraRightButtonCommand
        {
            get { return (ICommand)GetValue(zennetraRightButtonCommandProperty); }
            set
            {
                SetValue(zennetraRightButtonCommandProperty, value);
            }
        }
        public static readonly BindableProperty zennetraRightButtonCommandParameterProperty =
         BindableProperty.Create(propertyName: "zennetraRightButtonCommandParameter",
                                    returnType: typeof(object),
                                    declaringType: typeof(zennetraTwoButtons));

        public object zennetraRightButtonCommandParameter
        {
            get { return GetValue(zennetraRightButtonCommandParameterProperty); }
            set
            {
                SetValue(zennetraRightButtonCommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Chooses the enabled button: 0 is the left one and 1 is the right one. The default is 0,
        /// so the left button starts active. Any other value matches neither branch in
        /// `OnPropertyChanged`, so the enabled states stay as they were and both click handlers
        /// ignore taps.
        /// </summary>
        public static readonly BindableProperty zennetraActiveButtonProperty =
            BindableProperty.Create(propertyName: "zennetraActiveButton",
                                    returnType: typeof(int),
                                    declaringType: typeof(zennetraTwoButtons),
                                    defaultValue: 0);

        public int zennetraActiveButton
        {
            get { return (int)GetValue(zennetraActiveButtonProperty); }
            set
            {
                SetValue(zennetraActiveButtonProperty, value);
            }
        }

        /// <summary>
        /// `InitializeComponent` builds `LeftButton` and `RightButton` from the XAML and attaches
        /// their `Clicked` handlers. Until it runs, both fields are null.
        /// </summary>
        public zennetraTwoButtons()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The base class calls this with the property name whenever a bindable value changes,
        /// including inherited ones. For example, setting `zennetraActiveButton` to 1 passes
        /// "zennetraActiveButton". Neither label branch matches, and the second enabled branch
        /// disables `LeftButton` and enables `RightButton`.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == zennetraLeftButtonTextProperty.PropertyName)
            {
                LeftButton.Text = zennetraLeftButtonText;
            }
            if (propertyName == zennetraRightButtonTextProperty.PropertyName)
            {
                RightButton.Text = zennetraRightButtonText;
            }
            // This block runs on every property change, whatever the name, so the enabled states
            // are reapplied after any update. The null checks skip it while the named buttons do
            // not exist yet.
            if (zennetraActiveButton == 0 && LeftButton != null && RightButton != null)
            {
                RightButton.IsEnabled = false;
                LeftButton.IsEnabled = true;
            }
            if (zennetraActiveButton == 1 && LeftButton != null && RightButton != null)
            {
                LeftButton.IsEnabled = false;
                RightButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The handler checks the active index again, so a tap is ignored when the index is not 0,
        /// even if the inner button was enabled some other way.
        /// </summary>
        private void LeftButtonClickedEvent(object sender, EventArgs e)
        {
            if (zennetraActiveButton == 0)
            {
                LeftButtonClicked?.Invoke(this, e);
                // The command is optional, and a null command is skipped. If `CanExecute` returns
                // false, the click event has still been raised.
                if (zennetraLeftButtonCommand != null && zennetraLeftButtonCommand.CanExecute(zennetraLeftButtonCommandParameter))
                {
                    zennetraLeftButtonCommand.Execute(zennetraLeftButtonCommandParameter);
                }
            }
        }

        private void RightButtonClickedEvent(object sender, EventArgs e)
        {
            // Mirrors the left handler but uses index 1 and the right-side event, command and
            // parameter.
            if (zennetraActiveButton == 1)
            {
                RightButtonClicked?.Invoke(this, e);
                if (zennetraRightButtonCommand != null && zennetraRightButtonCommand.CanExecute(zennetraRightButtonCommandParameter))
                {
                    zennetraRightButtonCommand.Execute(zennetraRightButtonCommandParameter);
                }
            }
        }
    }
}
