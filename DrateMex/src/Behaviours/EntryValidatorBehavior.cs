/*
 * Limits how long an Entry's text may be. Once attached, the behavior watches every text change
 * and puts back the previous text whenever the new text is longer than the bindable MaxLength,
 * which defaults to 1.
 */
using Xamarin.Forms;

namespace DrateMex.Behaviours
{
    public class EntryValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(EntryValidatorBehavior), 1, BindingMode.OneWay);
        public int MaxLength
        {
            set
            {
                // Only a different value is stored and announced, so setting the same limit again
                // raises no PropertyChanged.
                if (MaxLength != value)
                {
                    this.SetValue(MaxLengthProperty, value);
                    OnPropertyChanged(nameof(MaxLength));
                }
            }
            get => (int)GetValue(MaxLengthProperty);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entryControl = (Entry)sender;
            // Null text is never counted or rejected.
            if (entryControl.Text != null)
            {
                if (entryControl.Text.Length > MaxLength)
                {
                    // The handler is detached while the old text is restored so that assigning
                    // Text does not re-enter it. For example, with MaxLength 3, typing a fourth
                    // character after "abc" sets Text back to "abc".
                    entryControl.TextChanged -= OnEntryTextChanged;
                    entryControl.Text = e.OldTextValue;
                    entryControl.TextChanged += OnEntryTextChanged;
                }
            }
        }
    }
}
