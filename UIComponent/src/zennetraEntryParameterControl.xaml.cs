/*
 * Wraps an input field with a unit label, a min/max hint, a validation label and a coloured bar,
 * all driven by bindable properties. When zennetraIsTouchEnable is true, a tap or focus opens a
 * zennetraEntryPopUp prefilled from those properties, and the popup's OK event writes its text
 * back into zennetraEntryText. When it is false the user types directly, and TextValueUpdated
 * checks each change. In numeric mode (zennetraIsRightTextAlign true) it checks the value against
 * Min/Max and rejects non-numeric keystrokes; otherwise it checks text length against Min/Max; in
 * both modes it then colours the bar. OnPropertyChanged keeps the inner entry, unit label and
 * min/max hint in step with the properties after every change.
 */
using System;
using System.Globalization;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraEntryParameterControl : ContentView
    {
        /// <summary>
        /// Baseline for change highlighting: when it is null, SetChangeBarColor never paints the
        /// orange "changed" colour, only red or the default.
        /// </summary>
        public string TextBeforeChange;

        public zennetraEntryParameterControl()
        {
            InitializeComponent();
            // The validation label starts hidden and is shown only by IntValueValidation or
            // CharValueValidation when a value falls outside Min/Max.
            ValidationLabel.IsVisible = false;
        }

        #region Properties
        /// <summary>
        /// Caption passed on to the popup's entry; defaults to "Set Value" when not bound.
        /// </summary>
        public static readonly BindableProperty zennetraLabelTextForEntryProperty =
           BindableProperty.Create("zennetraLabelTextForEntry",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           "Set Value",
           BindingMode.OneWay);

        public string zennetraLabelTextForEntry
        {
            get { return (string)GetValue(zennetraLabelTextForEntryProperty); }
            set { SetValue(zennetraLabelTextForEntryProperty, value); }
        }

        /// <summary>
        /// TwoWay, so values written here by the popup result or by typing flow back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty zennetraEntryTextProperty =
           BindableProperty.Create("zennetraEntryText",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           null,
           BindingMode.TwoWay);

        public string zennetraEntryText
        {
            get { return (string)GetValue(zennetraEntryTextProperty); }
            set { SetValue(zennetraEntryTextProperty, value); }
        }

        /// <summary>
        /// Kept as a string; numeric mode parses it as a float (comma or point accepted), text mode
        /// parses it as an integer minimum length.
        /// </summary>
        public static readonly BindableProperty zennetraMinTextProperty =
           BindableProperty.Create("zennetraMinText",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           null,
           BindingMode.OneWay);

        public string zennetraMinText
        {
            get { return (string)GetValue(zennetraMinTextProperty); }
            set { SetValue(zennetraMinTextProperty, value); }
        }


        /// <summary>
        /// Kept as a string; numeric mode parses it as a float maximum, text mode as an integer
        /// maximum length that AssignMinMax also applies as the entry's MaxLength.
        /// </summary>
        public static readonly BindableProperty zennetraMaxTextProperty =
           BindableProperty.Create("zennetraMaxText",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           null,
           BindingMode.OneWay);

        public string zennetraMaxText
        {
            get { return (string)GetValue(zennetraMaxTextProperty); }
            set { SetValue(zennetraMaxTextProperty, value); }
        }

        /// <summary>
        /// Appended directly after each number in the min/max hint and copied into UnitName.
        /// </summary>
        public static readonly BindableProperty zennetraUnitProperty =
           BindableProperty.Create("zennetraUnit",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           null,
           BindingMode.OneWay);

        public string zennetraUnit
        {
            get { return (string)GetValue(zennetraUnitProperty); }
            set { SetValue(zennetraUnitProperty, value); }
        }

        public static readonly BindableProperty zennetraTitleProperty =
            BindableProperty.Create("zennetraTitle",
            typeof(string),
            typeof(zennetraEntryParameterControl),
            "Set Value",
            BindingMode.OneWay);

        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public static readonly BindableProperty zennetraSubTitleProperty =
           BindableProperty.Create("zennetraSubTitle",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           null,
           BindingMode.OneWay);

        public string zennetraSubTitle
        {
            get { return (string)GetValue(zennetraSubTitleProperty); }
            set { SetValue(zennetraSubTitleProperty, value); }
        }

        public static readonly BindableProperty zennetraCancelButtonTextProperty =
           BindableProperty.Create("zennetraCancelButtonText",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           "Cancel",
           BindingMode.OneWay);

        public string zennetraCancelButtonText
        {
            get { return (string)GetValue(zennetraCancelButtonTextProperty); }
            set { SetValue(zennetraCancelButtonTextProperty, value); }
        }

        public static readonly BindableProperty zennetraOKButtonTextProperty =
           BindableProperty.Create("zennetraOKButtonText",
           typeof(string),
           typeof(zennetraEntryParameterControl),
           "OK",
           BindingMode.OneWay);

        public string zennetraOKButtonText
        {
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set { SetValue(zennetraOKButtonTextProperty, value); }
        }

        /// <summary>
        /// Besides right-aligning the text, this flag switches the control into numeric mode for
        /// filtering and validation.
        /// </summary>
        public static readonly BindableProperty zennetraIsRightTextAlignProperty =
           BindableProperty.Create("zennetraIsRightTextAlign",
           typeof(bool),
           typeof(zennetraEntryParameterControl),
           false,
           BindingMode.OneWay);

        public bool zennetraIsRightTextAlign
        {
            get { return (bool)GetValue(zennetraIsRightTextAlignProperty); }
            set { SetValue(zennetraIsRightTextAlignProperty, value); }
        }

        /// <summary>
        /// True (the default) routes all editing through the popup; false lets the user type in
        /// place and enables live validation.
        /// </summary>
        public static readonly BindableProperty zennetraIsTouchEnableProperty =
           BindableProperty.Create("zennetraIsTouchEnable",
           typeof(bool),
           typeof(zennetraEntryParameterControl),
           true,
           BindingMode.OneWay);

        public bool zennetraIsTouchEnable
        {
            get { return (bool)GetValue(zennetraIsTouchEnableProperty); }
            set { SetValue(zennetraIsTouchEnableProperty, value); }
        }

        /// <summary>
        /// When true, SetChangeBarColor shows the orange "changed" colour even if the text equals
        /// TextBeforeChange.
        /// </summary>
        public static readonly BindableProperty zennetraIsValueChangedProperty =
            BindableProperty.Create("zennetraIsValueChanged",
            typeof(bool),
            typeof(zennetraEntryParameterControl),
            false,
            BindingMode.OneWay);

        public bool zennetraIsValueChanged
        {
            get { return (bool)GetValue(zennetraIsValueChangedProperty); }
            set { SetValue(zennetraIsValueChangedProperty, value); }
        }
        #endregion



        /// <summary>
        /// Mirrors selected property changes onto the inner views, then rebuilds the min/max hint
        /// whatever property changed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Alignment is switched to End only when the flag becomes true; nothing here sets it
            // back.
            if (propertyName == zennetraIsRightTextAlignProperty.PropertyName && zennetraIsRightTextAlign)
            {
                InputValue.HorizontalTextAlignment = TextAlignment.End;
            }

            if (propertyName == zennetraEntryTextProperty.PropertyName)
            {
                // This is how popup results and the reverts made in TextValueUpdated reach the
                // visible entry.
                InputValue.Text = zennetraEntryText;
            }

            if (propertyName == zennetraUnitProperty.PropertyName)
            {
                UnitName.Text = zennetraUnit;
            }

            // Called for every property so the hint follows changes to min, max or unit in any
            // order; a hint appears only once both min and max are non-empty.
            AssignMinMax();
        }

        /// <summary>
        /// Method for assing values for Min.Max label
        /// </summary>
        private void AssignMinMax()
        {
            try
            {
                if (MinMaxLabel != null)
                {
                    if (!string.IsNullOrEmpty(zennetraMinText) && !string.IsNullOrEmpty(zennetraMaxText))
                    {
                        this.MinMaxLabel.IsVisible = true;

                        // With min "0", max "100" and unit "mm" the spans read "Min = 0mm; Max =
                        // 100mm", with no space before the unit.
                        var formattedString = new FormattedString();
                        formattedString.Spans.Add(new Span { Text = "Min = " });
                        formattedString.Spans.Add(new Span { Text = zennetraMinText });
                        formattedString.Spans.Add(new Span { Text = zennetraUnit });
                        formattedString.Spans.Add(new Span { Text = "; Max = " });
                        formattedString.Spans.Add(new Span { Text = zennetraMaxText });
                        formattedString.Spans.Add(new Span { Text = zennetraUnit });

                        this.MinMaxLabel.FormattedText = formattedString;

                        //Max Length limit, which entered into editor
                        if (InputValue != null && !zennetraIsRightTextAlign)
                        {
                            // Only in text mode, where max is a character count; a max such as
                            // "10.5" makes Int32.Parse throw, which the catch below logs after the
                            // hint has already been set.
                            InputValue.MaxLength = Int32.Parse(zennetraMaxText);
                        }
                    }
                    else
                    {
                        this.MinMaxLabel.IsVisible = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so a bad min/max string leaves the control usable.
                Console.WriteLine(e.Message);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (zennetraIsTouchEnable)
            {
                // With touch disabled a tap does nothing here; editing then happens through typing
                // and TextValueUpdated.
                ShowPopUpControl();
            }
        }

        /// <summary>
        /// Method for showing PopUp editor control
        /// </summary>
        private void ShowPopUpControl()
        {
            //Create and preset entry PopUp control
            zennetraEntryPopUp popUp = new zennetraEntryPopUp
            {
                zennetraTitle = this.zennetraTitle,
                zennetraSubTitle = this.zennetraSubTitle,
                zennetraLabelTextForEntry = this.zennetraLabelTextForEntry,
                zennetraEntryText = this.zennetraEntryText,
                zennetraOKButtonText = this.zennetraOKButtonText,
                zennetraCancelButtonText = this.zennetraCancelButtonText,
                zennetraIsRightTextAlign = this.zennetraIsRightTextAlign,
                zennetraMinText = this.zennetraMinText,
                zennetraMaxText = this.zennetraMaxText,
                zennetraUnit = this.zennetraUnit,
            };

            //Catch updated value from PopUp control - will be used on View
            popUp.OKClicked += ValueUpdated;

            // Each call builds a fresh popup and subscribes ValueUpdated to it, so the result
            // always comes from the popup just shown.
            popUp.ShowPopUp();
        }

        /// <summary>
        /// Value catch from PopUp control
        /// </summary>
        private void ValueUpdated(object sender, EventArgs e)
        {
            try
            {
                // If the sender is not a zennetraEntryPopUp the cast gives null, the access throws
                // and the catch only logs it, leaving the value unchanged; otherwise the
                // assignment goes through OnPropertyChanged, which copies the text into
                // InputValue.
                this.zennetraEntryText = (sender as zennetraEntryPopUp).zennetraEntryText;
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }


        private void InputValue_Focused(object sender, FocusEventArgs e)
        {
            if (zennetraIsTouchEnable)
            {
                var textEntry = sender as zennetraBorderlessEntry;
                // The entry is unfocused before the popup opens so editing happens in the popup
                // rather than in the inline field.
                textEntry.Unfocus();
                ShowPopUpControl();
            }
        }

        /// <summary>
        /// Gives keyboard focus to the inner entry; in touch mode the focus handler above unfocuses
        /// it again and opens the popup.
        /// </summary>
        public void SetEntryFocus()
        {
            this.InputValue.Focus();
        }

        public void RemoveFocus()
        {
            this.InputValue.Unfocus();
        }

        #region Value Validation

        private void TextValueUpdated(object sender, EventArgs e)
        {
            // Stays true in touch mode, where this handler does nothing else.
            bool validationresult = true;

            if (!zennetraIsTouchEnable)
            {
                if (zennetraIsRightTextAlign) //numeric
                {
                    validationresult = IntValueValidation(InputValue.Text);
                }
                else
                {
                    validationresult = CharValueValidation(InputValue.Text);
                }

                // IsValueSelected skips the keystroke filter for one update; the flag is cleared
                // afterwards so the next typed change is filtered again.
                if (zennetraIsRightTextAlign && !IsValueSelected)
                {
                    var entry = InputValue.Text ?? string.Empty;
                    if (entry.Contains(','))
                    {
                        entry = entry.Replace(',', '.');
                    }

                    // IsNumber also accepts partial numbers such as "", "-", "." or "12.", so a
                    // value can be typed one character at a time; the original text, with any
                    // comma, is what gets stored.
                    if (IsNumber(entry))
                    {
                        //Number catch
                        this.zennetraEntryText = InputValue.Text;
                    }
                    else
                    {
                        //Not a number: back to the previous text where that was a number, else the two would undo each other without end
                        var oldText = (e as TextChangedEventArgs)?.OldTextValue;
                        // Example: old text "12", typed "12a": "12a" fails, "12" passes, so both
                        // the property and the entry go back to "12". If the old text is missing
                        // or not a number, the last character is dropped instead.
                        this.zennetraEntryText = InputValue.Text = oldText != null && IsNumber(oldText) ? oldText : InputValue.Text.Remove(InputValue.Text.Length - 1, 1);
                    }

                    // Cleared here in numeric mode; in text mode the flag is left as it is.
                    IsValueSelected = false;
                }
                else
                {
                    this.zennetraEntryText = InputValue.Text;
                }

                //Set background color depend on Validity of text
                SetChangeBarColor(validationresult);

                // Cleared after every update handled in typing mode.
                NeedToSetFocus = false;
            }
        }

        /// <summary>
        /// Red when invalid; orange when valid but the text differs from TextBeforeChange or
        /// zennetraIsValueChanged is set; otherwise the application's DefaultTextColor resource.
        /// </summary>
        private void SetChangeBarColor(bool validationresult)
        {
            if (!validationresult)
            {
                DateEntryBoxView.BackgroundColor = Color.Red;
            }
            else
            {
                if (TextBeforeChange != null)
                {
                    // Compares against zennetraEntryText, which TextValueUpdated has already
                    // updated before calling this method.
                    if (zennetraEntryText != TextBeforeChange || zennetraIsValueChanged)
                    {
                        this.DateEntryBoxView.BackgroundColor = Color.FromHex("#FF9900");
                        return;
                    }
                }
                this.DateEntryBoxView.BackgroundColor = (Color)Application.Current.Resources["DefaultTextColor"];
            }
        }

        /// <summary>
        /// Applies the same numeric or length check used while typing, so it also shows or hides
        /// ValidationLabel as a side effect.
        /// </summary>
        public bool IsValueValid(string value)
        {
            bool validationresult;
            if (zennetraIsRightTextAlign)
            {
                validationresult = IntValueValidation(value);
            }
            else
            {
                validationresult = CharValueValidation(value);
            }

            return validationresult;
        }

        // A number, or the start of one being typed, with a point or a comma as decimal separator.
        private static bool IsNumber(string text) => System.Text.RegularExpressions.Regex.Match(text.Replace(',', '.'), @"^-?\d*(\.\d*)?$").Success;

        /// <summary>
        /// Returns true (valid) for empty values, when no max is set, or while IsValueSelected is
        /// true; each of these hides the validation label.
        /// </summary>
        private bool IntValueValidation(string value)
        {
            try
            {
                if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(this.zennetraMaxText) && !IsValueSelected)
                {
                    if (value.Contains(','))
                    {
                        value = value.Replace(',', '.');
                    }
                    // Like the typing filter, a non-numeric value is judged without its last
                    // character, e.g. "12a" is checked as "12".
                    value = IsNumber(value) ? value : value.Remove(value.Length - 1, 1);

                    // The result of TryParse is ignored, so partial input like "-" or "." is
                    // compared as 0.
                    float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float numericValue);

                    var minText = zennetraMinText != null && zennetraMinText.Contains(",") ? zennetraMinText.Replace(",", ".") : zennetraMinText;

                    // Example: max "100", value "150" gives 150 > 100, so the label takes the
                    // AssetiveTextMax style and false is returned; with min "10", value "5" takes
                    // the AssetiveTextMin branch.
                    if (numericValue > float.Parse(zennetraMaxText.Replace(',', '.'), CultureInfo.InvariantCulture))
                    {
                        this.ValidationLabel.Style = (Style)Application.Current.Resources["AssetiveTextMax"];
                        if (!IsValueSelected)
                        {
                            this.ValidationLabel.IsVisible = true;
                        }
                        return false;
                    }
                    else if (!String.IsNullOrEmpty(minText) && numericValue < float.Parse(minText, CultureInfo.InvariantCulture))
                    {
                        this.ValidationLabel.Style = (Style)Application.Current.Resources["AssetiveTextMin"];
                        if (!IsValueSelected)
                        {
                            this.ValidationLabel.IsVisible = true;
                        }
                        return false;
                    }
                    else
                    {
                        this.ValidationLabel.IsVisible = false;
                        return true;
                    }
                }
                else
                {
                    this.ValidationLabel.IsVisible = false;
                    return true;
                }
            }
            catch (Exception)
            {
                // A min or max that cannot be parsed makes float.Parse throw, and the value is
                // then treated as valid.
                return true;
            }
        }

        private bool CharValueValidation(string value)
        {
            try
            {
                if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(this.zennetraMaxText))
                {
                    int valueLength = value.Length;
                    // Example: max "5", min "2": "abcdef" has length 6 > 5 and "a" has length 1 <
                    // 2, so both show the localized RangeValueError text and return false.
                    if (valueLength > int.Parse(zennetraMaxText) || (!String.IsNullOrEmpty(zennetraMinText) && valueLength < int.Parse(zennetraMinText)))
                    {
                        this.ValidationLabel.Text = Shared.zennetraResourcesManager.ResManager.Value.GetString("RangeValueError", Shared.zennetraResourcesManager.zennetraCultureInfo);
                        this.ValidationLabel.IsVisible = true;
                        return false;
                    }
                }
                this.ValidationLabel.IsVisible = false;
                return true;
            }
            catch (Exception)
            {
                // As in the numeric check, an unparsable min or max makes the value count as
                // valid.
                return true;
            }
        }

        #endregion


        public bool NeedToSetFocus { get; set; }
        /// <summary>
        /// Set from outside to let the next change bypass numeric filtering and range checks;
        /// numeric-mode handling in TextValueUpdated resets it.
        /// </summary>
        public bool IsValueSelected { get; set; }
    }
}
