/*
 * Shows a tappable tile with a title, a list of label and value rows built from parameter objects,
 * and an error icon and a changed icon. Each property change on the control reaches
 * OnPropertyChanged, which rebuilds the rows. FormatedList reads each item by reflection and, for
 * each row, picks either a combo box text or a scaled number from ConvertValue.
 * ConvertToDisplayFormat then renders that number with the culture named in zennetraCurrentLocale.
 * A tap first raises TileClicked and then runs TileClickCommand with
 * zennetraTileClickCommandParameter if the command allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraParameterOverviewTile : ContentView
    {
        /// <summary>
        /// Plain delegate field, not an event. It is raised on every tap, before TileClickCommand
        /// is checked.
        /// </summary>
        public EventHandler TileClicked;
        /// <summary>
        /// These bindable properties default to two-way binding. A change to any property of the
        /// tile reaches OnPropertyChanged, which reformats the whole list and refreshes both icons.
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(nameof(zennetraTitle), typeof(string), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);
        /// <summary>
        /// Each item is read by reflection in FormatedList. It must expose ReferencedDataModel,
        /// whose object in turn exposes DeviceParameterDto and NewValue, or the item gets no row.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create(nameof(zennetraItemSource), typeof(List<object>), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);
        /// <summary>
        /// The label and value binding texts only act as a condition: both must be non-empty for
        /// CreateListDesign to run. The rows themselves are built from fixed property names.
        /// </summary>
        public static readonly BindableProperty zennetraLabelBindingTextProperty = BindableProperty.Create(nameof(zennetraLabelBindingText), typeof(string), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);
        public static readonly BindableProperty zennetraValueBindingTextProperty = BindableProperty.Create(nameof(zennetraValueBindingText), typeof(string), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);
        /// <summary>
        /// Copied to ChangeIcon visibility on every property change.
        /// </summary>
        public static readonly BindableProperty zennetraIsValueChangedProperty = BindableProperty.Create(nameof(zennetraIsValueChanged), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.TwoWay);
        /// <summary>
        /// Copied to ErrorIcon visibility on every property change.
        /// </summary>
        public static readonly BindableProperty zennetraIsErrorValueProperty = BindableProperty.Create(nameof(zennetraIsErrorValue), typeof(bool), typeof(zennetraGenericParameterControl), false, BindingMode.TwoWay);
        /// <summary>
        /// A tap runs this command only when CanExecute returns true for
        /// zennetraTileClickCommandParameter.
        /// </summary>
        public static readonly BindableProperty TileClickCommandProperty = BindableProperty.Create(nameof(TileClickCommand), typeof(ICommand), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);
        public static readonly BindableProperty zennetraTileClickCommandParameterProperty = BindableProperty.Create(nameof(zennetraTileClickCommandParameter), typeof(object), typeof(zennetraParameterOverviewTile), null, BindingMode.TwoWay);

        /// <summary>
        /// Culture name used by ConvertToDisplayFormat. It defaults to "en", and an empty value
        /// falls back to the thread's current culture.
        /// </summary>
        private string currentLocale = "en";

        public zennetraParameterOverviewTile()
        {
            InitializeComponent();
        }

        /// <summary>
        ///   This Property contains the Text which should be shown as the Title of the Tile
        /// </summary>
        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        /// <summary>
        ///   This Property contains the data List which should be shown inside a Compact Tile
        /// </summary>
        public List<object> zennetraItemSource
        {
            get { return (List<object>)GetValue(zennetraItemSourceProperty); }
            set { SetValue(zennetraItemSourceProperty, value); }
        }

        /// <summary>
        ///   This Property contains the PropertyName from the
        ///   Parameter Object which should be shown as a Text in
        ///   Compact Tile
        /// </summary>
        public string zennetraLabelBindingText
        {
            get { return (string)GetValue(zennetraLabelBindingTextProperty); }
            set { SetValue(zennetraLabelBindingTextProperty, value); }
        }

        /// <summary>
        ///   This Property contains the PropertyName from the
        ///   Parameter Object which should be shown as a Value in
        ///   Compact Tile
        /// </summary>
        public string zennetraValueBindingText
        {
            get { return (string)GetValue(zennetraValueBindingTextProperty); }
            set { SetValue(zennetraValueBindingTextProperty, value); }
        }

        public bool zennetraIsValueChanged
        {
            get { return (bool)GetValue(zennetraIsValueChangedProperty); }
            set { SetValue(zennetraIsValueChangedProperty, value); }
        }

        public bool zennetraIsErrorValue
        {
            get { return (bool)GetValue(zennetraIsErrorValueProperty); }
            set { SetValue(zennetraIsErrorValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command
        /// </summary>
        public ICommand TileClickCommand
        {
            get { return (ICommand)GetValue(TileClickCommandProperty); }
            set { SetValue(TileClickCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter
        /// </summary>
        public object zennetraTileClickCommandParameter
        {
            get { return GetValue(zennetraTileClickCommandParameterProperty); }
            set { SetValue(zennetraTileClickCommandParameterProperty, value); }
        }

        /// <summary>
        /// Plain CLR property, not bindable. Setting it does not reach OnPropertyChanged, so rows
        /// already built keep their old number format until some other property changes.
        /// </summary>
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

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Raised before the command and whatever the command's state is, so handlers run even
            // when the command is null or refuses to execute.
            TileClicked?.Invoke(this, e);
            // 처리 로직 
            if (TileClickCommand != null && TileClickCommand.CanExecute(zennetraTileClickCommandParameter))
            {
                TileClickCommand.Execute(zennetraTileClickCommandParameter);
            }
        }

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call comes first so that bindings and change notifications go out before
            // the tile refreshes its own elements.
            base.OnPropertyChanged(propertyName);

            // Any exception while rebuilding is swallowed, and the rows already shown stay on
            // screen.
            try
            {
                // The rebuild runs on every property change, not only when the item source
                // changes. If the named list element is still null, the rebuild is skipped.
                if (zennetraItemSource != null && BindableList != null)
                {
                    // Builds a new row list each time. Items that cannot be read are dropped, and
                    // the rest of the list is still built.
                    var model_formated = FormatedList(zennetraItemSource);
                    BindableLayout.SetItemsSource(BindableList, model_formated.AsEnumerable());
                }
            }
            catch (Exception ex)
            {
            }

            // The title text is copied only when the title property itself changed.
            if (propertyName == zennetraTitleProperty.PropertyName)
            {
                MainTitleForControl.Text = zennetraTitle;
            }

            if (ErrorIcon != null)
            {
                ErrorIcon.IsVisible = zennetraIsErrorValue;
            }

            if (BindableList != null && !string.IsNullOrEmpty(zennetraLabelBindingText) && !string.IsNullOrEmpty(zennetraValueBindingText))
            {
                CreateListDesign();
            }

            if (ChangeIcon != null)
            {
                ChangeIcon.IsVisible = zennetraIsValueChanged;
                // Forces a new layout pass so that showing or hiding the icon resizes the tile.
                ForceLayout();
            }
        }

        private void CreateListDesign()
        {
        }

        private List<OverviewTileModel> FormatedList(List<object> list)
        {
            List<OverviewTileModel> model = new List<OverviewTileModel>();
            try
            {
                foreach (object item in list)
                {
                    try
                    {
                    object? ComboboxStringEntryList = null;
                    // GetProperty returns null when the property does not exist. A missing
                    // ReferencedDataModel or DeviceParameterDto therefore throws here, and the
                    // per-item catch skips this item.
                    object? DeviceParameterValueObject = item.GetType().GetProperty("ReferencedDataModel").GetValue(item);
                    object? DeviceParameterPropertyObject = DeviceParameterValueObject.GetType().GetProperty("DeviceParameterDto").GetValue(DeviceParameterValueObject);

                    // A null DTO skips the item silently, leaving no row for it.
                    if (DeviceParameterPropertyObject != null)
                    {
                        OverviewTileModel r = new OverviewTileModel();
                        // With a conversion rule, the shown value is either a combo box text or a
                        // scaled number. Without a rule, the raw NewValue is shown.
                        if (DeviceParameterPropertyObject.GetType().GetProperty("ConversationRule").GetValue(DeviceParameterPropertyObject) != null)
                        {
                            object? ConversationRule = DeviceParameterPropertyObject.GetType().GetProperty("ConversationRule").GetValue(DeviceParameterPropertyObject);
                            object? Name = DeviceParameterPropertyObject.GetType().GetProperty("Name").GetValue(DeviceParameterPropertyObject);
                            // Combo is optional, and its entry list is read only when Combo is
                            // present.
                            object? ComboBox = DeviceParameterPropertyObject.GetType().GetProperty("Combo").GetValue(DeviceParameterPropertyObject);
                            if (ComboBox != null)
                            {
                                ComboboxStringEntryList = ComboBox.GetType().GetProperty("ComboboxStringEntryList").GetValue(ComboBox);
                            }
                            object? Unit = DeviceParameterPropertyObject.GetType().GetProperty("Unit").GetValue(DeviceParameterPropertyObject);
                            object? ReadOnly = DeviceParameterPropertyObject.GetType().GetProperty("ReadOnly").GetValue(DeviceParameterPropertyObject);
                            // NewValue is read from the outer value object, not from the DTO.
                            object? Value = DeviceParameterValueObject.GetType().GetProperty("NewValue").GetValue(DeviceParameterValueObject);
                            object? Gradient = ConversationRule.GetType().GetProperty("Gradient").GetValue(ConversationRule);
                            object? Offset = ConversationRule.GetType().GetProperty("Offset").GetValue(ConversationRule);
                            object? DisplayFormat = ConversationRule.GetType().GetProperty("DisplayFormat").GetValue(ConversationRule);

                            r.LabelText = Name.ToString();

                            if (ComboboxStringEntryList != null)
                            {
                                // The entries are cast to object so that their Key and Value can
                                // be read by reflection, whatever the element type is.
                                var ComboBoxObjectList = Enumerable.Cast<object>((System.Collections.IEnumerable)ComboboxStringEntryList).ToList();
                                if (ComboBoxObjectList != null && ComboBoxObjectList.Count > 0)
                                {
                                    foreach (var listitem in ComboBoxObjectList)
                                    {
                                        // Key and Value are read as public fields, not as
                                        // properties.
                                        object? combobox_Key = listitem.GetType().GetField("Key").GetValue(listitem);
                                        // Compares as numbers in the invariant culture, so key 5
                                        // matches a value of 5.0 or "5". The loop does not stop at
                                        // a match, so when keys repeat, the last matching entry
                                        // wins.
                                        if (Value != null && Convert.ToDouble(Value, System.Globalization.CultureInfo.InvariantCulture) == Convert.ToDouble(combobox_Key, System.Globalization.CultureInfo.InvariantCulture))
                                        {
                                            r.LabelValue = listitem.GetType().GetField("Value").GetValue(listitem).ToString();

                                        }
                                    }
                                    // When no key matched, the row falls back to the scaled number
                                    // and unit. For example, value 7 with keys 0 and 1 gives the
                                    // converted 7.
                                    if (r.LabelValue == null && Value != null)
                                    {
                                        // If Unit is null, the text ends in a trailing space, for
                                        // example "20.0 ".
                                        r.LabelValue = ConvertValue(Value, Gradient, Offset, DisplayFormat) + " " + Unit?.ToString();
                                    }
                                }
                                else
                                {
                                    if (Value != null)
                                    {
                                        r.LabelValue = ConvertValue(Value, Gradient, Offset, DisplayFormat) + " " + Unit?.ToString();
                                    }
                                }
                            }
                            else
                            {
                                if (Value != null)
                                {
                                    r.LabelValue = ConvertValue(Value, Gradient, Offset, DisplayFormat) + " " + Unit?.ToString();
                                }
                            }
                        }
                        else
                        {
                            // A missing or null Name throws here, and the item is skipped.
                            string Name = DeviceParameterPropertyObject.GetType().GetProperty("Name").GetValue(DeviceParameterPropertyObject).ToString();
                            r.LabelText = Name;
                            // Without a rule, no scaling or unit is applied. A null NewValue
                            // leaves LabelValue null.
                            string Value = DeviceParameterValueObject.GetType().GetProperty("NewValue").GetValue(DeviceParameterValueObject)?.ToString();
                            r.LabelValue = Value;
                        }

                        model.Add(r);
                    }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error for this item only and goes on with the next one.
                        Console.WriteLine(ex.Message);
                    }
                }
                return model;
            }
            catch (Exception ex)
            {
                // Returns the rows collected before the failure.
                Console.WriteLine(ex.Message);
                return model;
            }
        }

        private string ConvertValue(object value, object Gradient, object Offset, object DisplayFormat)
        {
            try
            {
                // Both factors are needed. If either is null, the raw value text is returned
                // unscaled.
                if (Gradient != null && Offset != null)
                {
                    double r = (Convert.ToDouble(value) * (Convert.ToDouble(Gradient))) + Convert.ToDouble(Offset);
                    return ConvertToDisplayFormat(r, Convert.ToString(DisplayFormat));
                }
                else
                {
                    return value.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a non-numeric value or an unknown culture name thrown from
                // ConvertToDisplayFormat, returns the raw value text.
                return value.ToString();
            }
        }

        /// <summary>
        /// "Dec.1" gives one fixed decimal and "Dec.2" gives two. Any other format, including the
        /// empty string that Convert.ToString gives for null, uses general formatting.
        /// </summary>
        private string ConvertToDisplayFormat(double value, string DisplayFormat)
        {
            switch (DisplayFormat)
            {
                // The culture decides the decimal separator: locale "de" turns 20 into "20,0".
                case "Dec.1":
                    // 1자리 표시
                    return string.IsNullOrEmpty(zennetraCurrentLocale) ? value.ToString("0.0") : value.ToString("0.0", System.Globalization.CultureInfo.GetCultureInfo(zennetraCurrentLocale));

                case "Dec.2":
                    // 2자리
                    return string.IsNullOrEmpty(zennetraCurrentLocale) ? value.ToString("0.00") : value.ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo(zennetraCurrentLocale));

                default:
                    // GetCultureInfo throws for an unknown culture name. ConvertValue catches that
                    // and returns the raw value instead.
                    return string.IsNullOrEmpty(zennetraCurrentLocale) ? value.ToString() : value.ToString(System.Globalization.CultureInfo.GetCultureInfo(zennetraCurrentLocale));
            }
        }
    }
}
