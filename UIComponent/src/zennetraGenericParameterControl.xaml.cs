/*
 * Shows one parameter row (title, current value, unit, change and error icons) and, when tapped,
 * opens a popup chosen by zennetraControlType: an entry, a list picker, a picker with free entry,
 * a read-only view, a button dialog or a date picker. Bindable properties feed both the row and
 * the popups. OnPropertyChanged redraws the row on each property change. It also prebuilds the
 * picker popups once the item list, key name, binding text and selected key are all set, so a
 * later tap only has to show them. Values pass through a linear scaling: ConvertValue turns stored
 * text into displayed text as value × gradient + offset, and ConvertBack inverts it before popup
 * results are written back into the two-way zennetraEntryText or zennetraSelectedActualItem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraGenericParameterControl : ContentView
    {
        /// <summary>
        /// List picker popup built by CreatePickerPopup from OnPropertyChanged and kept so
        /// ShowPickerPopup, OnSelectedActualItemChange and ShowReadOnlyPopUp can reach it. Each
        /// qualifying property change replaces it with a new instance. It stays null until the
        /// picker inputs are complete, and a Picker tap then does nothing.
        /// </summary>
        zennetraDialogPopUp zennetraDialogPopUpNew;
        /// <summary>
        /// Picker-with-entry popup built by CreatePickerWithEntryPopup when zennetraShowFreeInput
        /// is true, then shown by ShowPickerWithEntryPopup. It is null until those conditions are
        /// met, and a PickerWithEntry tap then does nothing.
        /// </summary>
        zennetraPickerWithEntry zennetraPickerWithEntryControl;
        /// <summary>
        /// Data type tags compared against zennetraDataType. Only the integer, unsigned and float
        /// tags change behaviour here: they switch the entry popups to right-aligned text.
        /// </summary>
        public const string DATATYPE_TimeSpan = "TimeSpanT";
        public const string DATATYPE_TIME = "TimeT";
        public const string DATATYPE_ARRAY_String = "StringT";
        public const string DATATYPE_ARRAY = "ArrayT";
        public const string DATATYPE_OCTETSTRING = "OctetStringT";
        public const string DATATYPE_STRING = "StringT";
        public const string DATATYPE_INT = "IntegerT";
        public const string DATATYPE_FLOAT = "Float32T";
        public const string DATATYPE_BOOLEAN = "BooleanT";
        public const string DATATYPE_RECORD = "RecordT";
        public const string DATATYPE_UINT = "UIntegerT";
        /// <summary>
        /// Matches an optional minus sign, digits and an optional dot with more digits, for example
        /// "-12.5", ".5" or "12.". Because every part is optional, it also matches the empty
        /// string.
        /// </summary>
        public const string AngleRegex = @"^-?\d*(\.\d*)?$";
        public zennetraGenericParameterControl()
        {
            // Builds the XAML-declared children (TitleLabel, CurrentValueLable, icons,
            // DatepickerControl). Until this runs they are null, which is why the handlers below
            // check them before use.
            InitializeComponent();
        }
        #region Property
        /// <summary>
        /// Main heading shown in the row and passed as the title of each popup. It defaults to "Set
        /// Value".
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty =
        BindableProperty.Create(nameof(zennetraTitle), typeof(string), typeof(zennetraGenericParameterControl), "Set Value", BindingMode.OneWay);
        public string zennetraTitle
        {
            get => (string)GetValue(zennetraTitleProperty);
            set => SetValue(zennetraTitleProperty, value);
        }
        /// <summary>
        /// Secondary heading. When it and the title are both set, the row shows them joined as
        /// "title - subtitle".
        /// </summary>
        public static readonly BindableProperty zennetraSubTitleProperty =
        BindableProperty.Create(nameof(zennetraSubTitle), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraSubTitle
        {
            get => (string)GetValue(zennetraSubTitleProperty);
            set => SetValue(zennetraSubTitleProperty, value);
        }
        /// <summary>
        /// Subtitle the button dialog shows instead of zennetraSubTitle when IsRestoreCommand
        /// returns true.
        /// </summary>
        public static readonly BindableProperty zennetraSubTitleResetTextProperty =
       BindableProperty.Create(nameof(zennetraSubTitleResetText), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraSubTitleResetText
        {
            get => (string)GetValue(zennetraSubTitleResetTextProperty);
            set => SetValue(zennetraSubTitleResetTextProperty, value);
        }
        /// <summary>
        /// Decides which of ChangeIcon and NoChangeIcon SetChangeIcon shows. It is also handed to
        /// the entry popup.
        /// </summary>
        public static readonly BindableProperty zennetraIsValueChangedProperty =
        BindableProperty.Create(nameof(zennetraIsValueChanged), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.OneWay);
        public bool zennetraIsValueChanged
        {
            get => (bool)GetValue(zennetraIsValueChangedProperty);
            set => SetValue(zennetraIsValueChangedProperty, value);
        }
        /// <summary>
        /// Picks the popup that TapGestureRecognizer_Tapped opens. It also drives icon visibility
        /// and, for Picker, the fixed 200-unit value label width.
        /// </summary>
        public static readonly BindableProperty zennetraControlTypeProperty =
        BindableProperty.Create(nameof(zennetraControlType), typeof(ControlType), typeof(zennetraGenericParameterControl), ControlType.Entry, BindingMode.OneWay);
        public ControlType zennetraControlType
        {
            get => (ControlType)GetValue(zennetraControlTypeProperty);
            set => SetValue(zennetraControlTypeProperty, value);
        }
        /// <summary>
        /// Only compared against the integer, unsigned and float tags to decide right alignment in
        /// the entry popups.
        /// </summary>
        public static readonly BindableProperty zennetraDataTypeProperty =
        BindableProperty.Create(nameof(zennetraDataType), typeof(string), typeof(zennetraEntryParameterControl), DATATYPE_STRING, BindingMode.OneWay);
        public string zennetraDataType
        {
            get => (string)GetValue(zennetraDataTypeProperty);
            set => SetValue(zennetraDataTypeProperty, value);
        }
        /// <summary>
        /// When true, SetErrorIcon shows ErrorIcon and hides both change icons. Tapping the error
        /// icon shows zennetraErrorMessage.
        /// </summary>
        public static readonly BindableProperty zennetraIsErrValueProperty =
        BindableProperty.Create(nameof(zennetraIsErrValue), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.OneWay);
        public bool zennetraIsErrValue
        {
            get => (bool)GetValue(zennetraIsErrValueProperty);
            set => SetValue(zennetraIsErrValueProperty, value);
        }
        public static readonly BindableProperty zennetraErrorMessageProperty =
        BindableProperty.Create(nameof(zennetraErrorMessage), typeof(string), typeof(zennetraEntryParameterControl), null, BindingMode.OneWay);
        public string zennetraErrorMessage
        {
            get => (string)GetValue(zennetraErrorMessageProperty);
            set => SetValue(zennetraErrorMessageProperty, value);
        }
        public static readonly BindableProperty zennetraLabelTextForEntryProperty =
        BindableProperty.Create(nameof(zennetraLabelTextForEntry), typeof(string), typeof(zennetraGenericParameterControl), "Set Value", BindingMode.OneWay);
        public string zennetraLabelTextForEntry
        {
            get => (string)GetValue(zennetraLabelTextForEntryProperty);
            set => SetValue(zennetraLabelTextForEntryProperty, value);
        }
        /// <summary>
        /// The stored (unscaled) value. It is two-way so that ValueUpdated and the date picker can
        /// push edits back to the bound source. Each change reruns ConvertValue into
        /// CurrentValueLable.
        /// </summary>
        public static readonly BindableProperty zennetraEntryTextProperty =
        BindableProperty.Create(nameof(zennetraEntryText), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.TwoWay);
        public string zennetraEntryText
        {
            get => (string)GetValue(zennetraEntryTextProperty);
            set => SetValue(zennetraEntryTextProperty, value);
        }
        public static readonly BindableProperty zennetraMinTextProperty =
        BindableProperty.Create(nameof(zennetraMinText), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraMinText
        {
            get => (string)GetValue(zennetraMinTextProperty);
            set => SetValue(zennetraMinTextProperty, value);
        }
        public static readonly BindableProperty zennetraMaxTextProperty =
        BindableProperty.Create(nameof(zennetraMaxText), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraMaxText
        {
            get => (string)GetValue(zennetraMaxTextProperty);
            set => SetValue(zennetraMaxTextProperty, value);
        }
        public static readonly BindableProperty zennetraUnitProperty =
        BindableProperty.Create(nameof(zennetraUnit), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraUnit
        {
            get => (string)GetValue(zennetraUnitProperty);
            set => SetValue(zennetraUnitProperty, value);
        }
        public static readonly BindableProperty zennetraCancelButtonTextProperty =
        BindableProperty.Create(nameof(zennetraCancelButtonText), typeof(string), typeof(zennetraEntryParameterControl), "Cancel", BindingMode.OneWay);
        public string zennetraCancelButtonText
        {
            get => (string)GetValue(zennetraCancelButtonTextProperty);
            set => SetValue(zennetraCancelButtonTextProperty, value);
        }
        public static readonly BindableProperty zennetraOKButtonTextProperty =
        BindableProperty.Create(nameof(zennetraOKButtonText), typeof(string), typeof(zennetraEntryParameterControl), "OK", BindingMode.OneWay);
        public string zennetraOKButtonText
        {
            get => (string)GetValue(zennetraOKButtonTextProperty);
            set => SetValue(zennetraOKButtonTextProperty, value);
        }
        /// <summary>
        /// Set to true by CreateEntryPopup and CreatePickerWithEntryPopup for numeric data types.
        /// The value stays on this control afterwards; it is not reset for later non-numeric use.
        /// </summary>
        public static readonly BindableProperty zennetraIsRightTextAlignProperty =
        BindableProperty.Create(nameof(zennetraIsRightTextAlign), typeof(bool), typeof(zennetraEntryParameterControl), false, BindingMode.OneWay);
        public bool zennetraIsRightTextAlign
        {
            get => (bool)GetValue(zennetraIsRightTextAlignProperty);
            set => SetValue(zennetraIsRightTextAlignProperty, value);
        }
        public static readonly BindableProperty zennetraDescriptionLabelTextProperty =
        BindableProperty.Create(nameof(zennetraDescriptionLabelText), typeof(string), typeof(zennetraReadOnlyPopUp), null, BindingMode.OneWay);
        public string zennetraDescriptionLabelText
        {
            get => (string)GetValue(zennetraDescriptionLabelTextProperty);
            set => SetValue(zennetraDescriptionLabelTextProperty, value);
        }
        /// <summary>
        /// Items for the picker popups. Together with zennetraActualItemName, zennetraBindingText
        /// and zennetraSelectedActualItem, it must be set before OnPropertyChanged builds any
        /// picker popup.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty =
        BindableProperty.Create(nameof(zennetraItemSource), typeof(List<object>), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public List<object> zennetraItemSource
        {
            get => (List<object>)GetValue(zennetraItemSourceProperty);
            set => SetValue(zennetraItemSourceProperty, value);
        }
        public static readonly BindableProperty zennetraBindingTextProperty =
        BindableProperty.Create(nameof(zennetraBindingText), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraBindingText
        {
            get => (string)GetValue(zennetraBindingTextProperty);
            set => SetValue(zennetraBindingTextProperty, value);
        }
        /// <summary>
        /// Chooses between the picker-with-entry popup (true) and the plain list picker (false)
        /// when OnPropertyChanged builds a popup. It is also passed into the list picker.
        /// </summary>
        public static readonly BindableProperty zennetraShowFreeInputProperty =
        BindableProperty.Create(nameof(zennetraShowFreeInput), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.OneWay);
        public bool zennetraShowFreeInput
        {
            get => (bool)GetValue(zennetraShowFreeInputProperty);
            set => SetValue(zennetraShowFreeInputProperty, value);
        }
        /// <summary>
        /// Name of the item member that holds the key stored in zennetraSelectedActualItem. It
        /// defaults to "Key".
        /// </summary>
        public static readonly BindableProperty zennetraActualItemNameProperty =
           BindableProperty.Create(nameof(zennetraActualItemName), typeof(string), typeof(zennetraDialogPopUp), "Key", BindingMode.OneWay);
        public string zennetraActualItemName
        {
            get => (string)GetValue(zennetraActualItemNameProperty);
            set => SetValue(zennetraActualItemNameProperty, value);
        }
        /// <summary>
        /// Key of the chosen item. It is two-way so DoneClicked and PickerWithEntryDoneClicked can
        /// write the user's choice back. The change callback keeps an already built list picker in
        /// step.
        /// </summary>
        public static readonly BindableProperty zennetraSelectedActualItemProperty =
     BindableProperty.Create(nameof(zennetraSelectedActualItem), typeof(string), typeof(zennetraDialogPopUp), null, BindingMode.TwoWay, propertyChanged: OnSelectedActualItemChange);
        public string zennetraSelectedActualItem
        {
            get => (string)GetValue(zennetraSelectedActualItemProperty);
            set => SetValue(zennetraSelectedActualItemProperty, value);
        }
        /// <summary>
        /// Runs when the selected key changes from outside or from DoneClicked. For the Picker type
        /// with an existing popup, it hands the new key to the popup and shows the display name the
        /// popup resolves for it. OnPropertyChanged skips rebuilding for this property, so this is
        /// the path that updates the label.
        /// </summary>
        private static void OnSelectedActualItemChange(BindableObject bindable, object oldValue, object newValue)
        {
            zennetraGenericParameterControl zennetraGenericParameterControl = (zennetraGenericParameterControl)bindable;
            if (zennetraGenericParameterControl.zennetraControlType == ControlType.Picker && zennetraGenericParameterControl.zennetraDialogPopUpNew != null)
            {
                zennetraGenericParameterControl.zennetraDialogPopUpNew.zennetraSelectedActualItem = newValue as string;
                zennetraGenericParameterControl.CurrentValueLable.Text = zennetraGenericParameterControl.zennetraDialogPopUpNew.zennetraDisplayName;

            }
        }
        /// <summary>
        /// Marks that the value is being updated elsewhere. OnPropertyChanged paints the value and
        /// unit labels orange while it is true, and HandlerUpdated paints them with the
        /// FadedTextColor resource when it turns false.
        /// </summary>
        public static readonly BindableProperty zennetraIsHandlerUpdatingValueProperty =
     BindableProperty.Create(nameof(zennetraIsHandlerUpdatingValue), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.TwoWay, propertyChanged: HandlerUpdated);
        public bool zennetraIsHandlerUpdatingValue
        {
            get => (bool)GetValue(zennetraIsHandlerUpdatingValueProperty);
            set => SetValue(zennetraIsHandlerUpdatingValueProperty, value);
        }
        /// <summary>
        /// Only the true-to-false direction is handled here. The orange colour for true is set in
        /// OnPropertyChanged.
        /// </summary>
        private static void HandlerUpdated(BindableObject bindable, object oldValue, object newValue)
        {
            var zennetraGenericParameterControl = bindable as zennetraGenericParameterControl;
            // FadedTextColor must exist in the application resources; the indexer and the Color
            // cast depend on it.
            if (!Convert.ToBoolean(newValue) && zennetraGenericParameterControl.CurrentValueLable != null)
            {
                zennetraGenericParameterControl.CurrentValueLable.TextColor = (Color)(Application.Current.Resources["FadedTextColor"]);
                zennetraGenericParameterControl.CurrentUnitLable.TextColor = (Color)(Application.Current.Resources["FadedTextColor"]);
            }
        }
        /// <summary>
        /// Hides both change icons regardless of zennetraIsValueChanged.
        /// </summary>
        public static readonly BindableProperty HideChangeIconProperty =
       BindableProperty.Create(nameof(HideChangeIcon), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.OneWay);
        public bool HideChangeIcon
        {
            get
            {
                return (bool)GetValue(HideChangeIconProperty);
            }
            set
            {
                SetValue(HideChangeIconProperty, value);
                // Applies the new visibility at once when set through the CLR property. A change
                // made via binding also reaches SetChangeIcon through OnPropertyChanged.
                SetChangeIcon();
            }
        }
        /// <summary>
        /// Culture name used by ConvertToDisplayFormat and ConvertToWritableFormat. It is a plain
        /// field, not bindable, so changing it does not refresh the shown value until another
        /// property changes.
        /// </summary>
        string currentLocale = "en";
        public string zennetraCurrentLocale
        {
            get
            {
                return currentLocale;
            }
            set
            {
                currentLocale = value;
            }
        }
        /// <summary>
        /// Scale factor for ConvertValue and ConvertBack. A value of 0 turns the conversion off and
        /// text passes through unchanged. A change relabels the current value via
        /// ConvertCurrentValue.
        /// </summary>
        public static readonly BindableProperty zennetraGradientProperty =
        BindableProperty.Create(nameof(zennetraGradient), typeof(double), typeof(zennetraGenericParameterControl), 0d, BindingMode.OneWay, propertyChanged: ConvertCurrentValue);
        public double? zennetraGradient
        {
            get => (double)GetValue(zennetraGradientProperty);
            set => SetValue(zennetraGradientProperty, value);
        }
        /// <summary>
        /// Added after scaling in ConvertValue and subtracted first in ConvertBack. It has no
        /// effect while the gradient is 0.
        /// </summary>
        public static readonly BindableProperty zennetraOffsetProperty =
         BindableProperty.Create(nameof(zennetraOffset), typeof(double), typeof(zennetraGenericParameterControl), 0d, BindingMode.OneWay, propertyChanged: ConvertCurrentValue);
        public double? zennetraOffset
        {
            get => (double)GetValue(zennetraOffsetProperty);
            set => SetValue(zennetraOffsetProperty, value);
        }
        /// <summary>
        /// Selects the number of decimals in ConvertToDisplayFormat ("Dec.0" to "Dec.4"). Any other
        /// value, including null, uses the default number formatting.
        /// </summary>
        public static readonly BindableProperty zennetraDisplayFormatProperty =
        BindableProperty.Create(nameof(zennetraDisplayFormat), typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public string zennetraDisplayFormat
        {
            get => (string)GetValue(zennetraDisplayFormatProperty);
            set => SetValue(zennetraDisplayFormatProperty, value);
        }
        /// <summary>
        /// Run after the entry popup's OK and after the button dialog's action button, with
        /// zennetraButtonCommandParameter, if CanExecute allows.
        /// </summary>
        public static readonly BindableProperty ActionCommandProperty =
        BindableProperty.Create(nameof(ActionCommand), typeof(ICommand), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public ICommand ActionCommand
        {
            get => (ICommand)GetValue(ActionCommandProperty);
            set => SetValue(ActionCommandProperty, value);
        }
        /// <summary>
        /// Argument for ActionCommand. IsRestoreCommand also inspects it by reflection.
        /// </summary>
        public static readonly BindableProperty zennetraButtonCommandParameterProperty =
        BindableProperty.Create(nameof(zennetraButtonCommandParameter), typeof(Object), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        public Object zennetraButtonCommandParameter
        {
            get => GetValue(zennetraButtonCommandParameterProperty);
            set => SetValue(zennetraButtonCommandParameterProperty, value);
        }

        #endregion 
        /// <summary>
        /// Runs for every property change on this view, including inherited ones, so each step
        /// below first checks which property changed or whether the needed child exists.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // With title "Pressure" and subtitle "Inlet", the row shows "Pressure - Inlet". With
            // no subtitle, only the title is shown. With no title, the label is left as it was.
            if (TitleLabel != null && zennetraTitle != null && zennetraSubTitle != null)
            {
                TitleLabel.Text = zennetraTitle + " - " + zennetraSubTitle;
            }
            else if (TitleLabel != null && zennetraTitle != null)
            {
                TitleLabel.Text = zennetraTitle;
            }
            if (propertyName == zennetraEntryTextProperty.PropertyName)
            {
                // Shows the scaled form. For example, with gradient 0.1 and offset 0, a stored
                // "250" appears as 25 in the format set by zennetraDisplayFormat.
                CurrentValueLable.Text = ConvertValue(zennetraEntryText);
            }
            // Only the switch to true is handled here. HandlerUpdated resets the colour when the
            // flag clears.
            if (propertyName == zennetraIsHandlerUpdatingValueProperty.PropertyName && zennetraIsHandlerUpdatingValue)
            {
                CurrentValueLable.TextColor = Color.FromHex("#FF9900");
                CurrentUnitLable.TextColor = Color.FromHex("#FF9900");
            }
            if (propertyName == zennetraUnitProperty.PropertyName)
            {
                CurrentUnitLable.Text = zennetraUnit;
            }
            // Icons are recalculated on every change because they depend on several properties at
            // once.
            SetChangeIcon();
            if (ErrorIcon != null)
            {
                // Runs after SetChangeIcon so that an error state can override the change icons it
                // just set.
                SetErrorIcon();
            }
            // Changes to the selected key itself are excluded because OnSelectedActualItemChange
            // updates the existing popup instead. Any other property change rebuilds the popup
            // from the current values.
            if (zennetraItemSource != null && !string.IsNullOrEmpty(zennetraActualItemName) && !string.IsNullOrEmpty(zennetraBindingText)
                && !string.IsNullOrEmpty(zennetraSelectedActualItem) && propertyName != zennetraSelectedActualItemProperty.PropertyName)
            {
                if (zennetraShowFreeInput)
                {
                    // Changes to zennetraIsValueChanged do not rebuild the picker-with-entry
                    // popup.
                    if (propertyName != zennetraIsValueChangedProperty.PropertyName)
                    {
                        CreatePickerWithEntryPopup();
                    }
                }
                else
                {
                    CreatePickerPopup();
                }
            }
            // Setting the width and min width of pickers to 200
            if (CurrentValueLable != null && zennetraControlTypeProperty.PropertyName == propertyName && zennetraControlType == ControlType.Picker)
            {
                CurrentValueLable.WidthRequest = 200;
                CurrentValueLable.MinimumWidthRequest = 200;
            }
        }
        /// <summary>
        /// ChangeIcon is shown when the value differs and NoChangeIcon when it does not. Both are
        /// hidden for ReadOnly or HideChangeIcon. For Button, only ButtonIcon remains, and the
        /// title is centred with the subtitle row hidden.
        /// </summary>
        private void SetChangeIcon()
        {
            if (ChangeIcon != null)
            {
                if (zennetraControlType == ControlType.ReadOnly || HideChangeIcon)
                {
                    ChangeIcon.IsVisible = false;
                }
                else
                {
                    ChangeIcon.IsVisible = zennetraIsValueChanged;
                }
            }

            if (NoChangeIcon != null)
            {
                if (zennetraControlType == ControlType.ReadOnly || HideChangeIcon)
                {
                    NoChangeIcon.IsVisible = false;
                }
                else
                {
                    NoChangeIcon.IsVisible = !zennetraIsValueChanged;
                }
            }
            if (ButtonIcon != null)
            {
                ButtonIcon.IsVisible = (zennetraControlType == ControlType.Button);
            }
            // The Button layout is applied only when all five children exist. Before
            // InitializeComponent it is skipped and redone on a later property change.
            if (zennetraControlType == ControlType.Button && ChangeIcon != null && NoChangeIcon != null && TitleLabel != null && TitleStack != null && SubTitleStack != null)
            {
                ChangeIcon.IsVisible = false;
                NoChangeIcon.IsVisible = false;
                TitleLabel.VerticalOptions = LayoutOptions.Center;
                TitleStack.VerticalOptions = LayoutOptions.Center;
                SubTitleStack.IsVisible = false;
            }
        }
        /// <summary>
        /// ErrorIcon must be non-null here. OnPropertyChanged checks it before calling.
        /// </summary>
        private void SetErrorIcon()
        {
            if (zennetraIsErrValue)
            {
                ErrorIcon.IsVisible = true;
                ChangeIcon.IsVisible = false;
                NoChangeIcon.IsVisible = false;
            }
            else
            {
                ErrorIcon.IsVisible = false;
            }
        }
        /// <summary>
        /// Tap handler for the row, wired up in XAML. Picker and PickerWithEntry only show a popup
        /// built earlier by OnPropertyChanged, while the other types build a new popup on each tap.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            switch (zennetraControlType)
            {
                case ControlType.Entry:
                    CreateEntryPopup();
                    break;
                case ControlType.Picker:
                ShowPickerPopup();
                    break;
                case ControlType.PickerWithEntry:
                    ShowPickerWithEntryPopup();
                    break;
                case ControlType.ReadOnly:
                    ShowReadOnlyPopUp();
                    break;
                case ControlType.Button:
                    ShowButtonPopUp();
                    break;
                case ControlType.DatePicker:
                   ShowDatePicker();
                    break;
                default:
                    CreateEntryPopup();
                    break;
            }


        }
        #region Entry
        /// <summary>
        /// Opens a fresh entry popup each time, seeded with the scaled display value. The popup's
        /// OK is routed to ValueUpdated, which unscales and stores the result.
        /// </summary>
        private void CreateEntryPopup()
        {
            // Numeric types get right-aligned text. The flag is written into the bindable
            // property, so it also affects later popups.
            if (zennetraDataType.Equals(DATATYPE_INT) || zennetraDataType.Equals(DATATYPE_UINT) || zennetraDataType.Equals(DATATYPE_FLOAT))
            {
                zennetraIsRightTextAlign = true;
            }
            zennetraEntryPopUp zennetraEntryPopUp = new zennetraEntryPopUp()
            {
                zennetraTitle = zennetraTitle,
                zennetraSubTitle = zennetraSubTitle,
                zennetraLabelTextForEntry = zennetraLabelTextForEntry,
                zennetraEntryText = ConvertValue(zennetraEntryText),
                zennetraOKButtonText = zennetraOKButtonText,
                zennetraCancelButtonText = zennetraCancelButtonText,
                zennetraIsRightTextAlign = zennetraIsRightTextAlign,
                zennetraMinText = zennetraMinText,
                zennetraMaxText = zennetraMaxText,
                zennetraUnit = zennetraUnit,
                zennetraIsValueChanged = zennetraIsValueChanged
            };
            // Each popup is a new object with its own subscription, so one OK updates the value
            // only once.
            zennetraEntryPopUp.OKClicked += ValueUpdated;
            zennetraEntryPopUp.ShowPopUp();
        }
        /// <summary>
        /// Writing zennetraEntryText goes through ConvertBack, then OnPropertyChanged redraws the
        /// label, and the two-way binding updates the source before ActionCommand runs. Any
        /// exception, including from the command, is written to the console instead of propagating.
        /// </summary>
        private void ValueUpdated(object sender, EventArgs e)
        {
            try
            {
                // With gradient 0.1 and offset 0, typing "25.0" stores (25 − 0) / 0.1, which
                // ConvertToWritableFormat rounds to "250".
                zennetraEntryText = ConvertBack((sender as zennetraEntryPopUp).zennetraEntryText);
                if(ActionCommand!=null && ActionCommand.CanExecute(zennetraButtonCommandParameter))
                {
                    ActionCommand.Execute(zennetraButtonCommandParameter);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
        }
        #endregion
        #region Picker
        /// <summary>
        /// Builds the list picker without showing it. ShowPickerPopup shows it on tap. The label is
        /// filled at once from the display name the popup resolves for the current key.
        /// </summary>
        private void CreatePickerPopup()
        {
            zennetraDialogPopUpNew = new zennetraDialogPopUp();
            zennetraDialogPopUpNew.zennetraTitle = zennetraTitle;
            zennetraDialogPopUpNew.zennetraSubTitle = zennetraSubTitle;
            // With free input enabled in the list, choosing it opens the plain entry popup through
            // FreeTextClicked.
            zennetraDialogPopUpNew.FreeTextClicked += FreeTextClicked;
            zennetraDialogPopUpNew.DoneClicked += DoneClicked;
            zennetraDialogPopUpNew.zennetraShowFreeInput = zennetraShowFreeInput;
            zennetraDialogPopUpNew.zennetraItemSource = zennetraItemSource;
            zennetraDialogPopUpNew.zennetraBindingText = zennetraBindingText;
            zennetraDialogPopUpNew.zennetraOKButtonText = zennetraOKButtonText;
            zennetraDialogPopUpNew.zennetraCancelButtonText = zennetraCancelButtonText;
            zennetraDialogPopUpNew.zennetraActualItemName = zennetraActualItemName;
            // The key is set last so the popup can resolve it against the item source and
            // actual-item name set above.
            zennetraDialogPopUpNew.zennetraSelectedActualItem = zennetraSelectedActualItem;
            CurrentValueLable.Text = zennetraDialogPopUpNew.zennetraDisplayName;
        }
        /// <summary>
        /// Builds the picker-with-entry popup without showing it. It passes the gradient and offset
        /// so the popup can work with scaled values, and it passes the selected key in scaled form
        /// when the key is numeric.
        /// </summary>
        private void CreatePickerWithEntryPopup()
        {
            if (zennetraDataType.Equals(DATATYPE_INT) || zennetraDataType.Equals(DATATYPE_UINT) || zennetraDataType.Equals(DATATYPE_FLOAT) || zennetraDataType.Equals(DATATYPE_UINT))
            {

                zennetraIsRightTextAlign = true;
            }

            zennetraPickerWithEntryControl = new zennetraPickerWithEntry();
            zennetraPickerWithEntryControl.zennetraTitle = zennetraTitle;
            zennetraPickerWithEntryControl.zennetraSubTitle = zennetraSubTitle;
            zennetraPickerWithEntryControl.DoneClicked += PickerWithEntryDoneClicked;
            zennetraPickerWithEntryControl.zennetraShowFreeInput = zennetraShowFreeInput;
            zennetraPickerWithEntryControl.zennetraItemSource = zennetraItemSource;
            zennetraPickerWithEntryControl.zennetraBindingText = zennetraBindingText;
            zennetraPickerWithEntryControl.zennetraOKButtonText = zennetraOKButtonText;
            zennetraPickerWithEntryControl.zennetraCancelButtonText = zennetraCancelButtonText;
            zennetraPickerWithEntryControl.zennetraIsRightTextAlign = zennetraIsRightTextAlign;
            zennetraPickerWithEntryControl.zennetraMaxText = zennetraMaxText;
            zennetraPickerWithEntryControl.zennetraMinText = zennetraMinText;
            zennetraPickerWithEntryControl.zennetraGradient = zennetraGradient;
            zennetraPickerWithEntryControl.zennetraOffset = zennetraOffset;
            zennetraPickerWithEntryControl.zennetraActualItemName = zennetraActualItemName;
            float result;
            // Numeric keys are scaled before going into the popup, and PickerWithEntryDoneClicked
            // unscales them on the way out. Non-numeric keys pass through unchanged. This TryParse
            // uses the current culture.
            if (float.TryParse(zennetraSelectedActualItem, out result))
            {
                zennetraPickerWithEntryControl.zennetraSelectedActualItem = ConvertValue(zennetraSelectedActualItem);
            }
            else
            {
                zennetraPickerWithEntryControl.zennetraSelectedActualItem = zennetraSelectedActualItem;
            }
            CurrentValueLable.Text = zennetraPickerWithEntryControl.zennetraDisplayName;


        }
        /// <summary>
        /// Does nothing if OnPropertyChanged has not built the list picker yet.
        /// </summary>
        private void ShowPickerPopup()
        {
            if (zennetraDialogPopUpNew != null)
            {
                zennetraDialogPopUpNew.ShowPopUp();
            }
        }
        private void ShowPickerWithEntryPopup()
        {
            if (zennetraPickerWithEntryControl != null)
            {
                zennetraPickerWithEntryControl.ShowPopUp();
            }
        }
        /// <summary>
        /// Falls back to the stored popup when the sender is not a zennetraDialogPopUp. Writing
        /// zennetraSelectedActualItem pushes the key to the bound source and, for the Picker type,
        /// back into the popup through OnSelectedActualItemChange.
        /// </summary>
        private void DoneClicked(object sender, EventArgs e)
        {
            zennetraDialogPopUp popup = sender as zennetraDialogPopUp ?? zennetraDialogPopUpNew;
            CurrentValueLable.Text = popup.zennetraDisplayName;
            zennetraSelectedActualItem = popup.zennetraSelectedActualItem;
            popup.HidePopUp();
        }
        /// <summary>
        /// Reverses the scaling done in CreatePickerWithEntryPopup. For example, with gradient 0.1,
        /// a picked display value of 25.0 stores "250", while a text entry that does not parse as a
        /// number is stored as is.
        /// </summary>
        private void PickerWithEntryDoneClicked(object sender, EventArgs e)
        {
            CurrentValueLable.Text = zennetraPickerWithEntryControl.zennetraDisplayName;
            float result;
            if (float.TryParse(zennetraPickerWithEntryControl.zennetraDisplayName, out result))
            {
                zennetraSelectedActualItem = ConvertBack(zennetraPickerWithEntryControl.zennetraSelectedActualItem);
            }
            else
            {
                zennetraSelectedActualItem = zennetraPickerWithEntryControl.zennetraSelectedActualItem;
            }
            zennetraPickerWithEntryControl.HidePopUp();
        }
        private void FreeTextClicked(object sender, EventArgs e)
        {
            CreateEntryPopup();
        }
        #endregion
        #region ReadOnly
        /// <summary>
        /// Shows the picker's display name when a list picker exists. Otherwise it shows the scaled
        /// entry text followed by the unit, for example "25.0 bar".
        /// </summary>
        private void ShowReadOnlyPopUp()
        {
            zennetraReadOnlyPopUp zennetraReadOnlyPopUp = new zennetraReadOnlyPopUp();
            zennetraReadOnlyPopUp.zennetraTitle = zennetraTitle;
            if (zennetraDialogPopUpNew != null)
            {
                zennetraReadOnlyPopUp.zennetraSubTitle = zennetraDialogPopUpNew.zennetraDisplayName;
            }
            else
            {
                zennetraReadOnlyPopUp.zennetraSubTitle = ConvertValue(zennetraEntryText) + " " + zennetraUnit;
            }
            zennetraReadOnlyPopUp.zennetraDescriptionLabelText = zennetraDescriptionLabelText;
            zennetraReadOnlyPopUp.zennetraOKButtonText = zennetraOKButtonText;
            zennetraReadOnlyPopUp.ShowPopUp();
        }
        #endregion
        #region Button
        /// <summary>
        /// Uses zennetraSubTitleResetText as the subtitle when IsRestoreCommand is true. The
        /// dialog's single button is labelled with the cancel text, and its separate action button
        /// runs ActionCommand through ActionButtonClicked.
        /// </summary>
        private void ShowButtonPopUp()
        {
            zennetraButtonPopup ifmbuttonPopup = new zennetraButtonPopup();
            ifmbuttonPopup.zennetraTitle = zennetraTitle;
            if (IsRestoreCommand())
            {
                ifmbuttonPopup.zennetraSubTitle = zennetraSubTitleResetText;
            }
            else
            {
                ifmbuttonPopup.zennetraSubTitle = zennetraSubTitle;
            }
            ifmbuttonPopup.zennetraValueLabelText = zennetraDescriptionLabelText;
            ifmbuttonPopup.zennetraOKButtonText = zennetraCancelButtonText;
            ifmbuttonPopup.ActionButtonClicked += ActionButtonClicked;
            this.IsRestoreCommand();
            ifmbuttonPopup.ShowPopUp();
        }
        /// <summary>
        /// The command runs only when it exists and its CanExecute accepts
        /// zennetraButtonCommandParameter.
        /// </summary>
        private void ActionButtonClicked(object sender, EventArgs e)
        {
            if (ActionCommand != null && ActionCommand.CanExecute(zennetraButtonCommandParameter))
            {
                ActionCommand.Execute(zennetraButtonCommandParameter);
            }
        }
        #endregion
        #region Gradient And Offset
        /// <summary>
        /// Turns stored text into display text as value × gradient + offset, formatted by
        /// ConvertToDisplayFormat. For example, "250" with gradient 0.1 and offset 0 and "Dec.1"
        /// gives "25.0". Text that does not parse counts as 0, so it shows the offset. A null value
        /// throws on Contains and is returned as null by the catch.
        /// </summary>
        private string ConvertValue(string value)
        {
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    // A comma decimal separator is replaced with a dot so text shown in a
                    // comma-decimal locale parses under the invariant culture below. For example,
                    // "25,0" becomes "25.0".
                    if (value.Contains(','))
                    {
                        value = value.Replace(',', '.');
                    }
                    float dtemp = 0;
                    float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out dtemp);
                    double temp = dtemp;
                    temp = ((temp * zennetraGradient) + zennetraOffset).Value;
                    return ConvertToDisplayFormat((float)temp);
                }
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }
        /// <summary>
        /// Inverse of ConvertValue: (value − offset) / gradient, rounded to a whole number by
        /// ConvertToWritableFormat. With gradient 0.1 and offset 0, "25,0" becomes "25.0" and then
        /// "250". Any fractional part of the unscaled value is lost to that rounding.
        /// </summary>
        private string ConvertBack(string value)
        {
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    if (value.Contains(','))
                    {
                        value = value.Replace(',', '.');
                    }
                    float dtemp = 0;
                    float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out dtemp);
                    double temp = dtemp;
                    temp = ((temp - zennetraOffset) / zennetraGradient).Value;
                    return ConvertToWritableFormat((float)temp);
                }
                return value;
            }
            catch (Exception)
            {
                return value;
            }
        }
        /// <summary>
        /// "Dec.N" gives N decimals, using zennetraCurrentLocale when it is non-empty. For example,
        /// 25 with "Dec.2" is "25.00" under "en" and "25,00" under "de". "Dec.0" always uses the
        /// current culture.
        /// </summary>
        private string ConvertToDisplayFormat(double value)
        {
            switch (zennetraDisplayFormat)
            {
                case "Dec.0":
                    return value.ToString("0");
                case "Dec.1":
                    if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
                    {
                        return value.ToString("0.0", CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
                    }
                    else
                    {
                        return value.ToString("0.0");
                    }
                case "Dec.2":
                    if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
                    {
                        return value.ToString("0.00", CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
                    }
                    else
                    {
                        return value.ToString("0.00");
                    }
                case "Dec.3":
                    if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
                    {
                        return value.ToString("0.000", CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
                    }
                    else
                    {
                        return value.ToString("0.000");
                    }
                case "Dec.4":
                    if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
                    {
                        return value.ToString("0.0000", CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
                    }
                    else
                    {
                        return value.ToString("0.0000");
                    }
                default:
                    if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
                    {
                        return value.ToString(CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
                    }
                    else
                    {
                        return value.ToString();
                    }
            }
        }
        /// <summary>
        /// Rounds to a whole number with no separators, for example 249.99 becomes "250", so no
        /// decimal separator appears in the locale.
        /// </summary>
        private string ConvertToWritableFormat(float value)
        {
            if (!string.IsNullOrEmpty(this.zennetraCurrentLocale))
            {
                return value.ToString("0", CultureInfo.GetCultureInfo(this.zennetraCurrentLocale));
            }
            else
            {
                return value.ToString("0");
            }
        }
        /// <summary>
        /// Change callback for gradient and offset. It redraws the label from the stored entry text
        /// with the new scaling. The stored value itself is not altered.
        /// </summary>
        private static void ConvertCurrentValue(BindableObject bindable, object oldValue, object newValue)
        {
            var zennetraGenericParameterControl = bindable as zennetraGenericParameterControl;
            if (newValue != null && zennetraGenericParameterControl.CurrentValueLable != null)
            {
                zennetraGenericParameterControl.CurrentValueLable.Text = zennetraGenericParameterControl.ConvertValue(zennetraGenericParameterControl.zennetraEntryText);
            }
        }
        #endregion
        /// <summary>
        /// Tap handler for the error icon, wired up in XAML.
        /// </summary>
        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            this.ShowErrorPopUp();
        }
        /// <summary>
        /// Reuses the read-only popup to show zennetraErrorMessage under the title.
        /// </summary>
        private void ShowErrorPopUp()
        {
            zennetraReadOnlyPopUp zennetraReadOnlyPopUp = new zennetraReadOnlyPopUp();
            zennetraReadOnlyPopUp.zennetraTitle = zennetraTitle;
            zennetraReadOnlyPopUp.zennetraSubTitle = zennetraErrorMessage;
            zennetraReadOnlyPopUp.zennetraOKButtonText = zennetraOKButtonText;
            zennetraReadOnlyPopUp.ShowPopUp();
        }
        /// <summary>
        /// Reads DeviceParameterDto.DefaultValue from the command parameter by reflection and tests
        /// whether its lower-cased text contains "130". A null parameter, a missing property or a
        /// null value throws, and the catch turns that into false.
        /// </summary>
        private bool IsRestoreCommand()
        {
            try
            {
                object zennetraDeviceParameterDto = zennetraButtonCommandParameter.GetType().GetProperty("DeviceParameterDto").GetValue(zennetraButtonCommandParameter);
                object defaultValue = zennetraDeviceParameterDto.GetType().GetProperty("DefaultValue").GetValue(zennetraDeviceParameterDto);
                if (defaultValue.ToString().ToLower().Contains("130"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Seeds or reads the date shown before focusing the hidden DatepickerControl, which opens
        /// the platform date dialog. Dates are kept as "dd-MM-yyyy" text.
        /// </summary>
        private void ShowDatePicker()
        {
            // When no date has been chosen (the label shows the "yyyy-mm-dd" placeholder), today's
            // date is stored. OnPropertyChanged then copies it into the label.
            if (this.CurrentValueLable == null || CurrentValueLable.Text == "yyyy-mm-dd")
            {
                DateTime dateTime = DateTime.Now;
                dateTime = dateTime.Date;
                zennetraEntryText = dateTime.ToString("dd-MM-yyyy");
            }
            else
            {
                try
                {
                    // Presets the picker to the date already shown. Text that is not in
                    // "dd-MM-yyyy" form leaves the picker as it was.
                    DatepickerControl.Date = DateTime.ParseExact(CurrentValueLable.Text, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {

                }
            }
            DatepickerControl.Focus();
        }

        /// <summary>
        /// Stores the chosen date as "dd-MM-yyyy" text. Setting zennetraEntryText then reruns
        /// ConvertValue on the label, which leaves the text unchanged while the gradient is 0.
        /// </summary>
        void DatePicker_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            CurrentValueLable.Text = (sender as DatePicker).Date.ToString("dd-MM-yyyy");
            zennetraEntryText = CurrentValueLable.Text;

        }
    }
}
