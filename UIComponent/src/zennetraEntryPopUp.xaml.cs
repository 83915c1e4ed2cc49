/*
 * Collects one value in a popup page. The page's bindable properties are copied onto the embedded
 * entry control (InputValue) every time any page property changes, and that control does the
 * validation. ShowPopUp and HidePopUp share the entry control's NeedToSetFocus flag, which decides
 * whether a property change also requests focus. The confirm tap validates, writes the entered
 * text back into zennetraEntryText, raises OKClicked, runs OKCommand and closes. The cancel tap
 * raises CancelClicked, runs CancelCommand and closes without validating.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class zennetraEntryPopUp : PopupPage
	{
        #region Events

        /// <summary>
        /// A public delegate field rather than an event, so callers can overwrite it with = and
        /// drop earlier handlers. It is raised only after the input passes validation and
        /// zennetraEntryText already holds the new text, and before OKCommand runs.
        /// </summary>
        public EventHandler OKClicked;

        /// <summary>
        /// Raised on every cancel tap, before CancelCommand runs and before the popup closes. No
        /// validation is done on this path.
        /// </summary>
        public EventHandler CancelClicked;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent builds the XAML tree, so the named controls (InputValue, TitleLabel
        /// and the others) exist only after it returns.
        /// </summary>
        public zennetraEntryPopUp()
        {
            InitializeComponent();
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// The default "Set Value" reaches TitleLabel only when OnPropertyChanged runs its refresh.
        /// Until some property on the page changes, the label keeps the text it had from the XAML.
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(nameof(zennetraTitle),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: "Set Value",
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraTitle
        {
            get => (string)GetValue(zennetraTitleProperty);
            set => SetValue(zennetraTitleProperty, value);
        }

        /// <summary>
        /// Defaults to null. SetLabelText skips null or empty text, so setting this to an empty
        /// string leaves any subtitle already shown in place instead of clearing it.
        /// </summary>
        public static readonly BindableProperty zennetraSubTitleProperty = BindableProperty.Create(nameof(zennetraSubTitle),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: null,
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraSubTitle
        {
            get => (string)GetValue(zennetraSubTitleProperty);
            set => SetValue(zennetraSubTitleProperty, value);
        }

        /// <summary>
        /// Also acts as a gate for SetValueForEntry. While this is null or empty, none of the entry
        /// settings (alignment, min, max, unit, changed flag) are copied to InputValue.
        /// </summary>
        public static readonly BindableProperty zennetraLabelTextForEntryProperty = BindableProperty.Create(nameof(zennetraLabelTextForEntry),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: "Set Value",
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraLabelTextForEntry
        {
            get => (string)GetValue(zennetraLabelTextForEntryProperty);
            set => SetValue(zennetraLabelTextForEntryProperty, value);
        }

        /// <summary>
        /// TwoWay, so a bound source gets the value written back on confirm. Setting it pushes the
        /// text into InputValue as both TextBeforeChange and zennetraEntryText. Edits typed into
        /// the entry reach this property only through a successful confirm, and cancel leaves it
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty zennetraEntryTextProperty = BindableProperty.Create(nameof(zennetraEntryText),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.TwoWay,
                                                       defaultValue: null,
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraEntryText
        {
            get => (string)GetValue(zennetraEntryTextProperty);
            set => SetValue(zennetraEntryTextProperty, value);
        }

        /// <summary>
        /// Passed unchanged as a string to InputValue. Any range check against it happens inside
        /// InputValue.IsValueValid.
        /// </summary>
        public static readonly BindableProperty zennetraMinTextProperty = BindableProperty.Create(nameof(zennetraMinText),
                                                        typeof(string),
                                                        typeof(zennetraEntryPopUp),
                                                        defaultBindingMode: BindingMode.OneWay,
                                                        defaultValue: null,
                                                        validateValue: null,
                                                        propertyChanged: null,
                                                        propertyChanging: null
                                                        );

        public string zennetraMinText
        {
            get => (string)GetValue(zennetraMinTextProperty);
            set => SetValue(zennetraMinTextProperty, value);
        }

        /// <summary>
        /// Copied to InputValue together with the minimum on each refresh. Like the minimum, it is
        /// stored as text, not as a number.
        /// </summary>
        public static readonly BindableProperty zennetraMaxTextProperty = BindableProperty.Create(nameof(zennetraMaxText),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: null,
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraMaxText
        {
            get => (string)GetValue(zennetraMaxTextProperty);
            set => SetValue(zennetraMaxTextProperty, value);
        }

        /// <summary>
        /// Copied to InputValue by SetValueForEntry. It has no effect of its own on this page.
        /// </summary>
        public static readonly BindableProperty zennetraIsRightTextAlignProperty = BindableProperty.Create(nameof(zennetraIsRightTextAlign),
                                                       typeof(bool),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: false,
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public bool zennetraIsRightTextAlign
        {
            get => (bool)GetValue(zennetraIsRightTextAlignProperty);
            set => SetValue(zennetraIsRightTextAlignProperty, value);
        }

        /// <summary>
        /// Shown on NegLabelControl, whose tap runs the cancel path.
        /// </summary>
        public static readonly BindableProperty zennetraCancelButtonTextProperty = BindableProperty.Create(nameof(zennetraCancelButtonText),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: "Cancel",
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraCancelButtonText
        {
            get => (string)GetValue(zennetraCancelButtonTextProperty);
            set => SetValue(zennetraCancelButtonTextProperty, value);
        }

        /// <summary>
        /// Shown on PosLabelControl, whose tap runs the validating confirm path.
        /// </summary>
        public static readonly BindableProperty zennetraOKButtonTextProperty = BindableProperty.Create(nameof(zennetraOKButtonText),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: "OK",
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraOKButtonText
        {
            get => (string)GetValue(zennetraOKButtonTextProperty);
            set => SetValue(zennetraOKButtonTextProperty, value);
        }

        /// <summary>
        /// Forwarded to InputValue, which decides how to show it.
        /// </summary>
        public static readonly BindableProperty zennetraUnitProperty = BindableProperty.Create(nameof(zennetraUnit),
                                                       typeof(string),
                                                       typeof(zennetraEntryPopUp),
                                                       defaultBindingMode: BindingMode.OneWay,
                                                       defaultValue: null,
                                                       validateValue: null,
                                                       propertyChanged: null,
                                                       propertyChanging: null
                                                       );

        public string zennetraUnit
        {
            get => (string)GetValue(zennetraUnitProperty);
            set => SetValue(zennetraUnitProperty, value);
        }

        /// <summary>
        /// Forwarded to InputValue on each refresh. This page only passes the value along and never
        /// sets it.
        /// </summary>
        public static readonly BindableProperty zennetraIsValueChangedProperty = BindableProperty.Create(nameof(zennetraIsValueChanged),
                                                        typeof(bool),
                                                        typeof(zennetraEntryPopUp),
                                                        defaultBindingMode: BindingMode.OneWay,
                                                        defaultValue: false,
                                                        validateValue: null,
                                                        propertyChanged: null,
                                                        propertyChanging: null
                                                        );

        public bool zennetraIsValueChanged
        {
            get => (bool)GetValue(zennetraIsValueChangedProperty);
            set => SetValue(zennetraIsValueChangedProperty, value);
        }

        /// <summary>
        /// Run with a null parameter, and only when it is non-null and CanExecute(null) returns
        /// true. If CanExecute returns false, the popup still closes.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand),
                                                        typeof(ICommand),
                                                        typeof(zennetraEntryPopUp),
                                                        defaultBindingMode: BindingMode.OneWay,
                                                        defaultValue: null,
                                                        validateValue: null,
                                                        propertyChanged: null,
                                                        propertyChanging: null
                                                        );

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        /// <summary>
        /// Same null-parameter and CanExecute rule as CancelCommand. It runs only after validation
        /// passes and after OKClicked has been raised.
        /// </summary>
        public static readonly BindableProperty OKCommandProperty = BindableProperty.Create(nameof(OKCommand),
                                                        typeof(ICommand),
                                                        typeof(zennetraEntryPopUp),
                                                        defaultBindingMode: BindingMode.OneWay,
                                                        defaultValue: null,
                                                        validateValue: null,
                                                        propertyChanged: null,
                                                        propertyChanging: null
                                                        );

        public ICommand OKCommand
        {
            get => (ICommand)GetValue(OKCommandProperty);
            set => SetValue(OKCommandProperty, value);
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Cancel tap, with the order event, command, hide. Whatever is typed in the entry is left
        /// as it is, and zennetraEntryText keeps its previous value.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            CancelClicked?.Invoke(this, e);
            if (CancelCommand != null && CancelCommand.CanExecute(null))
            {
                CancelCommand.Execute(null);
            }
            HidePopUp();
        }

        /// <summary>
        /// Confirm tap. If InputValue rejects the text, the handler returns at once: no event, no
        /// command, and the popup stays open so the user can correct the value.
        /// </summary>
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            if (!IsValueValid(InputValue.zennetraEntryText))
                return;

            // Copied before OKClicked and OKCommand so that handlers reading zennetraEntryText see
            // the new value. Setting it also fires OnPropertyChanged, which writes the same text
            // back into InputValue as both its text and TextBeforeChange.
            zennetraEntryText = InputValue.zennetraEntryText;
            OKClicked?.Invoke(this, e);
            if (OKCommand != null && OKCommand.CanExecute(null))
            {
                OKCommand.Execute(null);
            }
            HidePopUp();
        }

        /// <summary>
        /// Runs for every property change on the page, inherited ones included. Each time, it
        /// refreshes all labels and entry settings, not just the one that changed. As a result, the
        /// order in which properties are set does not matter for what is finally shown.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = default(string))
        {
            base.OnPropertyChanged(propertyName);
            // Only a change of the entry text overwrites InputValue's text. TextBeforeChange is
            // set first, so the entry's baseline and its current text end up equal.
            if (propertyName == zennetraEntryTextProperty.PropertyName)
            {
                InputValue.TextBeforeChange = zennetraEntryText;
                InputValue.zennetraEntryText = zennetraEntryText;
            }
            SetLabelText(TitleLabel, zennetraTitle);
            SetLabelText(SubTitleLable, zennetraSubTitle);
            SetLabelText(PosLabelControl, zennetraOKButtonText);
            SetLabelText(NegLabelControl, zennetraCancelButtonText);
            // Besides copying settings, this can request focus. While NeedToSetFocus is true, any
            // property change on the page asks for focus again.
            SetValueForEntry();
        }


        /// <summary>
        /// Pushes the page's entry settings into InputValue. The null check covers calls made
        /// before InitializeComponent has created the control.
        /// </summary>
        void SetValueForEntry()
        {
            if (InputValue != null && !string.IsNullOrEmpty(zennetraLabelTextForEntry))
            {
                InputValue.zennetraLabelTextForEntry = zennetraLabelTextForEntry;
                InputValue.zennetraIsRightTextAlign = zennetraIsRightTextAlign;
                InputValue.zennetraMinText = zennetraMinText;
                InputValue.zennetraMaxText = zennetraMaxText;
                InputValue.zennetraUnit = zennetraUnit;
                InputValue.zennetraIsValueChanged = zennetraIsValueChanged;
                // NeedToSetFocus is true only between ShowPopUp and HidePopUp, so focus is
                // requested only while the popup is meant to be showing.
                if(InputValue.NeedToSetFocus)
                {
                    InputValue.SetEntryFocus();
                }
            }
        }

        /// <summary>
        /// Assigns the text only when it is non-empty and the label exists. Empty or null values
        /// therefore never clear a label; they leave its previous text in place.
        /// </summary>
        void SetLabelText(Label control, string text)
        {
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

        /// <summary>
        /// Sets the focus flag before pushing the page, so property changes made while or after the
        /// page appears put focus on the entry.
        /// </summary>
        public void ShowPopUp()
        {
            try
            {
                InputValue.NeedToSetFocus = true;
                // The returned task is not awaited, so the catch sees only exceptions thrown
                // synchronously by the call. Those are written to the console and not rethrown, so
                // the caller cannot tell that showing failed.
                PopupNavigation.Instance.PushAsync(this);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Delegates all rules to InputValue, so the min, max and format checks live there. The
        /// confirm tap uses this before accepting the text.
        /// </summary>
        public bool IsValueValid(string value) => InputValue.IsValueValid(value);

        /// <summary>
        /// Called by both tap handlers, and callers may also call it directly. The flag is cleared
        /// first so that property changes during dismissal do not request focus again. Focus is
        /// then removed before the pop.
        /// </summary>
        public void HidePopUp()
        {
            InputValue.NeedToSetFocus = false;
            InputValue.RemoveFocus();
            // Not awaited. PopupNavigation pops the topmost popup, which is this page only if
            // nothing else was pushed above it.
            PopupNavigation.Instance.PopAsync();
        }

        #endregion
    }
}
