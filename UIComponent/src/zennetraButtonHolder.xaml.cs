/*
 * Combines a caption label and a gradient button, both declared in the paired XAML, into one
 * reusable view whose caption text, button text, command and command parameter are bindable
 * properties. When a property changes, OnPropertyChanged copies the new caption or button text
 * onto the named child controls. A button press goes to CommandClicked, which first raises
 * ButtonClicked and then runs the bound command if it allows execution.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraButtonHolder : ContentView
    {
        /// <summary>
        /// Each property is registered under its own property name, so PropertyName matches the
        /// string that OnPropertyChanged receives.
        /// </summary>
        public static readonly BindableProperty zennetraLabelTextProperty = BindableProperty.Create(nameof(zennetraLabelText), typeof(string), typeof(zennetraButtonHolder));
        public static readonly BindableProperty zennetraButtonTextProperty = BindableProperty.Create(nameof(zennetraButtonText), typeof(string), typeof(zennetraButtonHolder));
        public static readonly BindableProperty zennetraButtonCommandProperty = BindableProperty.Create(nameof(zennetraButtonCommand), typeof(ICommand), typeof(zennetraButtonHolder));
        public static readonly BindableProperty zennetraButtonCommandParameterProperty = BindableProperty.Create(nameof(zennetraButtonCommandParameter), typeof(object), typeof(zennetraButtonHolder));

        public string zennetraLabelText
        {
            get { return (string)GetValue(zennetraLabelTextProperty); }
            set { SetValue(zennetraLabelTextProperty, value); }
        }

        public string zennetraButtonText
        {
            get { return (string)GetValue(zennetraButtonTextProperty); }
            set { SetValue(zennetraButtonTextProperty, value); }
        }

        public ICommand zennetraButtonCommand
        {
            get { return (ICommand)GetValue(zennetraButtonCommandProperty); }
            set { SetValue(zennetraButtonCommandProperty, value); }
        }

        public object zennetraButtonCommandParameter
        {
            get { return GetValue(zennetraButtonCommandParameterProperty); }
            set { SetValue(zennetraButtonCommandParameterProperty, value); }
        }

        /// <summary>
        /// Invoked with this view as sender, before the bound command executes.
        /// </summary>
        public EventHandler ButtonClicked;

        public zennetraButtonHolder()
        {
            // Must run first because it creates TitleLabel and CommandButton, which
            // OnPropertyChanged writes to.
            InitializeComponent();
        }

        private void CommandClicked(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(this, e);

            // CanExecute gets the same parameter as Execute. With no bound command, only the
            // handler above runs.
            if (zennetraButtonCommand != null && zennetraButtonCommand.CanExecute(zennetraButtonCommandParameter))
            {
                zennetraButtonCommand.Execute(zennetraButtonCommandParameter);
            }

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call keeps the PropertyChanged notifications that bindings rely on.
            base.OnPropertyChanged(propertyName);
            
            if(propertyName == zennetraLabelTextProperty.PropertyName)
            {
                TitleLabel.Text = zennetraLabelText;
                // A name matches at most one property, so the second check is skipped.
                return;
            }

            if (propertyName == zennetraButtonTextProperty.PropertyName)
            {
                CommandButton.Text = zennetraButtonText;
            }
        }
    }
}
