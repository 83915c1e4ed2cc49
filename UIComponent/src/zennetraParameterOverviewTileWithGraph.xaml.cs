/*
 * Renders a tappable tile with a title, an optional SkiaSharp graph, change and error icons, and a
 * list of label/value rows. The rows are read by reflection from arbitrary objects. Every bindable
 * property change runs OnPropertyChanged, which rebuilds the rows from zennetraItemSource and then
 * refreshes the title, graph and icons. Each row value is either looked up in a combobox key/value
 * list or scaled by gradient and offset and formatted with the locale in zennetraCurrentLocale. A
 * tap raises TileClicked first and then runs TileClickCommand.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace UIComponent
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraParameterOverviewTileWithGraph : ContentView
    {
        /// <summary>
        /// Holds a view instance rather than drawing data, and that instance is placed as a child
        /// of CanvasStack, so one graph view can sit in only one tile at a time.
        /// </summary>
        public static readonly BindableProperty zennetraOverviewGraphProperty = BindableProperty.Create("zennetraOverviewGraph", typeof(SKCanvasView), typeof(zennetraParameterOverviewTileWithGraph), null);
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create("zennetraTitle", typeof(string), typeof(zennetraParameterOverviewTileWithGraph), null);
        /// <summary>
        /// Each item must expose ReferencedDataModel, whose DeviceParameterDto supplies the name,
        /// unit, conversion rule and optional combobox entries that FormatedList reads by name.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create("zennetraItemSource", typeof(List<object>), typeof(zennetraParameterOverviewTileWithGraph), null);
        public static readonly BindableProperty zennetraLabelBindingTextProperty = BindableProperty.Create("zennetraLabelBindingText", typeof(string), typeof(zennetraParameterOverviewTileWithGraph), null);
        public static readonly BindableProperty zennetraValueBindingTextProperty = BindableProperty.Create("zennetraValueBindingText", typeof(string), typeof(zennetraParameterOverviewTileWithGraph), null);
        public static readonly BindableProperty zennetraIsValueChangedProperty = BindableProperty.Create(nameof(zennetraIsValueChanged), typeof(bool), typeof(zennetraGenericParameterControl), false);
        public static readonly BindableProperty zennetraIsErrorValueProperty = BindableProperty.Create(nameof(zennetraIsErrorValue), typeof(bool), typeof(zennetraGenericParameterControl), false);
        public static readonly BindableProperty TileClickCommandProperty = BindableProperty.Create(nameof(TileClickCommand), typeof(ICommand), typeof(zennetraParameterOverviewTileWithGraph));
        public static readonly BindableProperty zennetraTileClickCommandParameterProperty = BindableProperty.Create(nameof(zennetraTileClickCommandParameter), typeof(object), typeof(zennetraParameterOverviewTileWithGraph));
        /// <summary>
        /// Raised before TileClickCommand on every tap, whether or not the command can run.
        /// </summary>
        public EventHandler TileClicked;
        /// <summary>
        /// A null or empty locale makes ConvertToDisplayFormat format with the current culture
        /// instead of a named one.
        /// </summary>
        private string currentLocale = "en";

        public zennetraParameterOverviewTileWithGraph()
        {
            InitializeComponent();
        }
        public SKCanvasView zennetraOverviewGraph
        {
            get { return (SKCanvasView)GetValue(zennetraOverviewGraphProperty); }
            set { SetValue(zennetraOverviewGraphProperty, value); }
        }
        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public List<object> zennetraItemSource
        {
            get { return (List<object>)GetValue(zennetraItemSourceProperty); }
            set { SetValue(zennetraItemSourceProperty, value); }
        }

        public string zennetraLabelBindingText
        {
            get { return (string)GetValue(zennetraLabelBindingTextProperty); }
            set { SetValue(zennetraLabelBindingTextProperty, value); }
        }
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

        public ICommand TileClickCommand
        {
            get { return (ICommand)GetValue(TileClickCommandProperty); }
            set { SetValue(TileClickCommandProperty, value); }
        }

        public object zennetraTileClickCommandParameter
        {
            get { return GetValue(zennetraTileClickCommandParameterProperty); }
            set { SetValue(zennetraTileClickCommandParameterProperty, value); }
        }

        /// <summary>
        /// Plain property, not bindable: changing it does not rebuild the rows, so a new locale
        /// only shows after the next property change.
        /// </summary>
        public string zennetraCurrentLocale
        {
            get { return currentLocale; }
            set { currentLocale = value; }
        }

        /// <summary>
        /// The same zennetraTileClickCommandParameter is passed to CanExecute and Execute, so the
        /// command only runs when it accepts that parameter.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            TileClicked?.Invoke(this, e);
            if (TileClickCommand != null && TileClickCommand.CanExecute(zennetraTileClickCommandParameter))
            {
                TileClickCommand.Execute(zennetraTileClickCommandParameter);
            }
        }
        /// <summary>
        /// Runs for every property change, including base ones such as IsVisible, so the row list
        /// is rebuilt and the icons are refreshed each time. The null checks on named elements
        /// cover calls that arrive before InitializeComponent has assigned them.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (zennetraItemSource != null && BindableList != null)
            {
                try
                {
                    // Any exception here is swallowed, and the list then keeps whatever items it
                    // had before.
                    var mylist = FormatedList(zennetraItemSource);
                    BindableLayout.SetItemsSource(BindableList, mylist.AsEnumerable());
                }
                catch (Exception)
                {
                }
            }

            if (propertyName == zennetraTitleProperty.PropertyName)
            {
                MainTitleForControl.Text = zennetraTitle;
            }
            else if (propertyName == zennetraOverviewGraphProperty.PropertyName)
            {
                // Every existing canvas is removed first so that at most one graph is shown.
                // ToList copies the children so the collection can be changed while looping.
                foreach (var oldGraph in CanvasStack.Children.OfType<SKCanvasView>().ToList())
                    CanvasStack.Children.Remove(oldGraph);
                if (zennetraOverviewGraph != null)
                    CanvasStack.Children.Add(zennetraOverviewGraph);
            }

            // Visibility follows the bound flags on any property change, not only on changes to
            // the flags themselves.
            if (ChangeIcon != null)
            {
                ChangeIcon.IsVisible = zennetraIsValueChanged;
            }
            if (ErrorIcon != null)
            {
                ErrorIcon.IsVisible = zennetraIsErrorValue;
            }
            if (BindableList != null && !string.IsNullOrEmpty(zennetraLabelBindingText) && !string.IsNullOrEmpty(zennetraValueBindingText))
            {
                CreateListDesign();
            }

        }

        private void CreateListDesign()
        {

        }

        /// <summary>
        /// Builds one row per item whose DeviceParameterDto is not null and silently skips the
        /// others. A missing property makes GetProperty return null, and the following GetValue
        /// then throws. The catch prints the message and returns the rows built before the failing
        /// item, so later items are dropped too.
        /// </summary>
        private List<OverviewTileModel> FormatedList(List<object> list)
        {
            List<OverviewTileModel> formatedList = new List<OverviewTileModel>();
            try
            {
                foreach (var item in list)
                {
                    object comboboxlist = null;
                    OverviewTileModel overviewTileModel = new OverviewTileModel();
                    var ReferencedDataModel = item.GetType().GetProperty("ReferencedDataModel").GetValue(item);
                    var DeviceParameterDto = ReferencedDataModel.GetType().GetProperty("DeviceParameterDto").GetValue(ReferencedDataModel);
                    if(DeviceParameterDto != null)
                    {
                        var ConversationRule = DeviceParameterDto.GetType().GetProperty("ConversationRule").GetValue(DeviceParameterDto);
                        var Name = DeviceParameterDto.GetType().GetProperty("Name").GetValue(DeviceParameterDto);
                        var Combo = DeviceParameterDto.GetType().GetProperty("Combo").GetValue(DeviceParameterDto);
                        if (Combo != null)
                        {
                            comboboxlist = Combo.GetType().GetProperty("ComboboxStringEntryList").GetValue(Combo);
                        }
                        var Unit = DeviceParameterDto.GetType().GetProperty("Unit").GetValue(DeviceParameterDto);
                        var ReferencedDataModelValue = ReferencedDataModel.GetType().GetProperty("NewValue").GetValue(ReferencedDataModel);
                        // A null ConversationRule throws here even for combobox parameters, which
                        // ends the whole list.
                        var Gradient = ConversationRule.GetType().GetProperty("Gradient").GetValue(ConversationRule);
                        var Offset = ConversationRule.GetType().GetProperty("Offset").GetValue(ConversationRule);
                        var DisplayFormat = ConversationRule.GetType().GetProperty("DisplayFormat").GetValue(ConversationRule);
                        overviewTileModel.LabelText = Name.ToString();
                        if (comboboxlist != null)
                        {
                            // Key and Value are read as fields, not properties. Keys and the raw
                            // value are compared as doubles under the invariant culture, and the
                            // last matching entry wins. For example, a NewValue of 2 and an entry
                            // with Key 2.0 and Value "On" gives "On". With no match, LabelValue
                            // stays unset.
                            var mylist = ((System.Collections.IEnumerable)comboboxlist).Cast<object>().ToList();
                            if (mylist != null && mylist.Count > 0)
                            {
                                foreach (var val in mylist)
                                {
                                    var mykey = val.GetType().GetField("Key").GetValue(val);
                                    if (ReferencedDataModelValue != null && Convert.ToDouble(ReferencedDataModelValue, CultureInfo.InvariantCulture) == Convert.ToDouble(mykey, CultureInfo.InvariantCulture))
                                    {
                                        overviewTileModel.LabelValue = val.GetType().GetField("Value").GetValue(val).ToString();

                                    }
                                }
                            }
                            else
                            {
                                // The unit is appended after a space; a null unit still leaves the
                                // trailing space.
                                overviewTileModel.LabelValue = ConvertValue(ReferencedDataModelValue,Gradient, Offset, DisplayFormat) + " " + Unit?.ToString();
                            }
                        }
                        else
                        {
                            overviewTileModel.LabelValue = ConvertValue(ReferencedDataModelValue, Gradient, Offset, DisplayFormat) + " " + Unit?.ToString();
                        }
                        formatedList.Add(overviewTileModel);
                    }
                }
                return formatedList;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return formatedList;
            }

        }

        private string ConvertValue(object value, object Gradient, object Offset, object DisplayFormat)
        {
            try
            {
                if (Gradient != null && Offset != null)
                {
                    var calcValue = Convert.ToDouble(value) * Convert.ToDouble(Gradient) + Convert.ToDouble(Offset);
                    return ConvertToDisplayFormat(calcValue, Convert.ToString(DisplayFormat));
                }
                else
                {
                    // Without both Gradient and Offset, the raw value is shown unscaled; a null
                    // value throws here and ends in the catch.
                    return value.ToString();
                }
            }
            catch (Exception)
            {
                // Catches conversion failures and unknown culture names from
                // ConvertToDisplayFormat, then shows the raw value. Convert.ToString turns null
                // into an empty string.
                return Convert.ToString(value);
            }
        }

        private string ConvertToDisplayFormat(double value, string DisplayFormat)
        {
            switch (DisplayFormat)
            {
                // With an empty locale this case breaks out to the final return, which uses the
                // "0.0" format with the current culture.
                case "Dec.1":
                    if (!string.IsNullOrEmpty(zennetraCurrentLocale))
                        return value.ToString("0.0", CultureInfo.GetCultureInfo(zennetraCurrentLocale));
                    break;
                case "Dec.2":
                    if (!string.IsNullOrEmpty(zennetraCurrentLocale))
                        return value.ToString("0.00", CultureInfo.GetCultureInfo(zennetraCurrentLocale));
                    else
                        return value.ToString("0.00");
                // Any other DisplayFormat, including null, uses the general numeric format, so
                // 5.25 with "en" stays "5.25".
                default:
                    if (!string.IsNullOrEmpty(zennetraCurrentLocale))
                        return value.ToString(CultureInfo.GetCultureInfo(zennetraCurrentLocale));
                    else
                        return value.ToString();
            }
            // Reached only when "Dec.1" meets an empty locale.
            return value.ToString("0.0");
        }
    }
}
