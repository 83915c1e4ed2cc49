/*
 * Shows a caption and a value in two labels, driven by bindable property changes. The caption
 * always mirrors zennetraLabelText. The value label shows zennetraValueText only while no item
 * list is set. Once an item list, both field names and a selected item are all set, each property
 * change builds a zennetraDialogPopUp from those four values and shows its zennetraDisplayName in
 * the value label instead.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraReadOnlyHolder : ContentView
    {
        public static readonly BindableProperty zennetraLabelTextProperty = BindableProperty.Create("zennetraLabelText", typeof(string), typeof(zennetraReadOnlyHolder), null, BindingMode.OneWay);
        public static readonly BindableProperty zennetraValueTextProperty = BindableProperty.Create("zennetraValueText", typeof(string), typeof(zennetraReadOnlyHolder), null, BindingMode.OneWay);
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create("zennetraItemSource", typeof(List<object>), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay); public static readonly BindableProperty zennetraBindingTextProperty = BindableProperty.Create("zennetraBindingText", typeof(string), typeof(zennetraGenericParameterControl), null, BindingMode.OneWay);
        /// <summary>
        /// Defaults to "Key", so this is already non-empty unless a caller clears it, and the
        /// lookup below then waits only on the other three values.
        /// </summary>
        public static readonly BindableProperty zennetraActualItemNameProperty = BindableProperty.Create("zennetraActualItemName", typeof(string), typeof(zennetraDialogPopUp), "Key", BindingMode.OneWay);
        /// <summary>
        /// Unlike the other properties this one is TwoWay, so a value set on the control also flows
        /// back to its bound source.
        /// </summary>
        public static readonly BindableProperty zennetraSelectedActualItemProperty = BindableProperty.Create("zennetraSelectedActualItem", typeof(string), typeof(zennetraDialogPopUp), null, BindingMode.TwoWay);
        public zennetraReadOnlyHolder()
        {
            InitializeComponent();
        }

        public string zennetraLabelText
        {
            get { return (string)GetValue(zennetraLabelTextProperty); }
            set { SetValue(zennetraLabelTextProperty, value); }
        }

        public string zennetraValueText
        {
            get { return (string)GetValue(zennetraValueTextProperty); }
            set { SetValue(zennetraValueTextProperty, value); }
        }

        public List<object> zennetraItemSource
        {
            get { return (List<object>)GetValue(zennetraItemSourceProperty); }
            set { SetValue(zennetraItemSourceProperty, value); }
        }

        public string zennetraBindingText
        {
            get { return (string)GetValue(zennetraBindingTextProperty); }
            set { SetValue(zennetraBindingTextProperty, value); }
        }

        public string zennetraActualItemName
        {
            get { return (string)GetValue(zennetraActualItemNameProperty); }
            set { SetValue(zennetraActualItemNameProperty, value); }
        }

        public string zennetraSelectedActualItem
        {
            get { return (string)GetValue(zennetraSelectedActualItemProperty); }
            set { SetValue(zennetraSelectedActualItemProperty, value); }
        }

        /// <summary>
        /// Runs for every property change, including inherited ContentView properties, so the
        /// lookup check at the end runs on each call, whichever property changed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == zennetraLabelTextProperty.PropertyName)
            {
                TitleLabel.Text = zennetraLabelText;
            }
            else
            {
                // Raw value text is shown only while zennetraItemSource is null; once a list is
                // set, value changes leave the label to the lookup path.
                if (propertyName == zennetraValueTextProperty.PropertyName && zennetraItemSource == null)
                {
                    ValueLabel.Text = zennetraValueText;
                }
            }
            // zennetraValueText plays no part here; the shown value comes from
            // zennetraSelectedActualItem, so all four lookup inputs must be non-empty.
            if (zennetraItemSource != null && !string.IsNullOrEmpty(zennetraActualItemName) && !string.IsNullOrEmpty(zennetraBindingText) && !string.IsNullOrEmpty(zennetraSelectedActualItem))
            {
                CreatePickerPopup();
            }
        }

        /// <summary>
        /// The popup is never added to the layout or shown; it is used only to work out a display
        /// name.
        /// </summary>
        private void CreatePickerPopup()
        {
            zennetraDialogPopUp zennetraDialogDialogPopUp = new zennetraDialogPopUp();
            zennetraDialogDialogPopUp.zennetraItemSource = zennetraItemSource;
            zennetraDialogDialogPopUp.zennetraBindingText = zennetraBindingText;
            zennetraDialogDialogPopUp.zennetraActualItemName = zennetraActualItemName;
            zennetraDialogDialogPopUp.zennetraSelectedActualItem = zennetraSelectedActualItem;
            // Read only after all four inputs are assigned, so the display name reflects the
            // current list and selection.
            ValueLabel.Text = zennetraDialogDialogPopUp.zennetraDisplayName;
        }
    }
}
