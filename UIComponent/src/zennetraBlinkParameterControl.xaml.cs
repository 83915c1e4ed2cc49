/*
 * Implements a tap-to-toggle blink control: each tap runs either the bound start or the bound stop
 * command, depending on the current state, and then swaps the BlinkOff and BlinkOn visuals. After
 * a successful start, a one-shot 60-second timer returns the visuals to the off state on the main
 * thread, unless a later start has since replaced that blink. The title is a bindable property
 * that is copied into TitleLabel whenever any property changes.
 */
namespace UIComponent
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraBlinkParameterControl : ContentView
    {
        /// <summary>
        /// Decides which command the next tap runs; it is only changed through SetBlinkValues, so
        /// it always matches the visible visual.
        /// </summary>
        bool IsBlinkOn;
        /// <summary>
        /// Counts successful starts. A pending timer resets the state only if its captured count
        /// still equals this value. For example, start (1), stop, start (2): the first timer fires
        /// holding 1, sees 2, and leaves the second blink alone.
        /// </summary>
        int blinkGeneration;

        /// <summary>
        /// Two-way by default, with the text "Blink function" until bound or set; OnPropertyChanged
        /// pushes it into TitleLabel.
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create("zennetraTitle", typeof(string), typeof(zennetraBlinkParameterControl), defaultValue: "Blink function", defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty BlinkStartCommandProperty = BindableProperty.Create("BlinkStartCommand", typeof(System.Windows.Input.ICommand), typeof(zennetraBlinkParameterControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty BlinkStartCommandParameterProperty = BindableProperty.Create("BlinkStartCommandParameter", typeof(object), typeof(zennetraBlinkParameterControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty BlinkStopCommandProperty = BindableProperty.Create("BlinkStopCommand", typeof(System.Windows.Input.ICommand), typeof(zennetraBlinkParameterControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty BlinkStopCommandParameterProperty = BindableProperty.Create("BlinkStopCommandParameter", typeof(object), typeof(zennetraBlinkParameterControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public zennetraBlinkParameterControl()
        {
            InitializeComponent();
            // The control starts in the off state, so the first tap goes to the start command.
            SetBlinkValues(false);
        }

        /// <summary>
        /// Keeps the flag and both visuals in step, so exactly one of BlinkOff and BlinkOn is
        /// visible.
        /// </summary>
        private void SetBlinkValues(bool value)
        {
            IsBlinkOn = value;
            this.BlinkOff.IsVisible = !value;
            this.BlinkOn.IsVisible = value;
        }

        public string zennetraTitle
        {
            get
            {
                return (string)GetValue(zennetraTitleProperty);
            }
            set
            {
                SetValue(zennetraTitleProperty, value);
            }
        }

        public System.Windows.Input.ICommand BlinkStartCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(BlinkStartCommandProperty);
            }
            set
            {
                SetValue(BlinkStartCommandProperty, value);
            }
        }
        public object BlinkStartCommandParameter
        {
            get
            {
                return GetValue(BlinkStartCommandParameterProperty);
            }
            set
            {
                SetValue(BlinkStartCommandParameterProperty, value);
            }
        }

        public System.Windows.Input.ICommand BlinkStopCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(BlinkStopCommandProperty);
            }
            set
            {
                SetValue(BlinkStopCommandProperty, value);
            }
        }
        public object BlinkStopCommandParameter
        {
            get
            {
                return GetValue(BlinkStopCommandParameterProperty);
            }
            set
            {
                SetValue(BlinkStopCommandParameterProperty, value);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This runs for every property change, including any raised before InitializeComponent
            // has created the label, which is why TitleLabel is checked. A null title leaves the
            // existing label text in place.
            if (TitleLabel != null && zennetraTitle != null)
            {
                TitleLabel.Text = zennetraTitle;
            }
        }

        /// <summary>
        /// If the relevant command is null or its CanExecute returns false, the tap does nothing
        /// and the state stays unchanged.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (IsBlinkOn)
            {
                if (BlinkStopCommand != null && BlinkStopCommand.CanExecute(BlinkStopCommandParameter))
                {
                    BlinkStopCommand.Execute(BlinkStopCommandParameter);
                    // The state flips only after the command has run, so a command that throws
                    // leaves the control as it was.
                    SetBlinkValues(false);
                }
            }
            else
            {
                if (BlinkStartCommand != null && BlinkStartCommand.CanExecute(BlinkStartCommandParameter))
                {
                    BlinkStartCommand.Execute(BlinkStartCommandParameter);
                    SetBlinkValues(true);
                    // Captures this start's number for the timer callback below.
                    int generation = ++blinkGeneration;

                    Device.StartTimer(new System.TimeSpan(0, 0, 60),
                        () =>
                        {
                            // The reset changes visuals, so it is marshalled to the main thread.
                            // The auto-reset does not call BlinkStopCommand.
                            Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    if (generation == blinkGeneration)
                                    {
                                        SetBlinkValues(false);
                                    }
                                });
                            // Returning false makes the timer fire once and then stop.
                            return false;
                        });
                }
            }

        }

    }
}
