/*
 * Shows a bottom popup where the user either picks an entry from a list or types a value into
 * InputValue, then reports the result through public delegates and optional commands. When the
 * caller assigns zennetraItemSource, OnPropertyChanged uses reflection to turn each object into a
 * ModelForPicker. The Key comes from the property named in zennetraActualItemName and the label
 * from the one named in zennetraBindingText; the list goes to a ListView on iOS or a
 * CollectionView elsewhere. Picking an entry sets zennetraSelectedActualItem to its Key and
 * zennetraDisplayName to its Value, while confirmed typed text becomes the selected item, whose
 * change callback tries to map it onto an entry through offset and gradient. The IsValueSelected
 * flag on InputValue tells the confirm paths whether the current text came from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class zennetraPickerWithEntry : PopupPage
	{
        /// <summary>
        /// Raised after a valid Confirm and after Done, whether or not the value changed. These are
        /// public delegate fields, so assigning with = replaces any earlier handler instead of
        /// adding to it.
        /// </summary>
        public EventHandler DoneClicked;
        /// <summary>
        /// Raised only by Confirm, and only when the entry text differs from zennetraDisplayName,
        /// before OKCommand runs.
        /// </summary>
        public EventHandler OKClicked;
        /// <summary>
        /// Raised first on Cancel, before CancelCommand runs and before the popup closes.
        /// </summary>
        public EventHandler CancelEvent;
        /// <summary>
        /// The iOS cell currently highlighted by ViewCell_Tapped, kept so its background can be
        /// cleared when another cell is tapped.
        /// </summary>
        private zennetraViewCell lastCell;

        public zennetraPickerWithEntry()
		{
            InitializeComponent();
        }

		#region property declaration

		/// <summary>
		/// Copied into TitleLabel by OnPropertyChanged each time it changes; the label has no
		/// binding of its own.
		/// </summary>
		public static readonly BindableProperty zennetraTitleProperty =
			BindableProperty.Create(propertyName: "zennetraTitle",
				returnType: typeof(string),
				declaringType: typeof(zennetraPickerWithEntry),
				defaultValue: null,
				defaultBindingMode: BindingMode.TwoWay);

        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public static readonly BindableProperty zennetraSubTitleProperty =
            BindableProperty.Create(propertyName: "zennetraSubTitle",
                returnType: typeof(string),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraSubTitle
        {
            get { return (string)GetValue(zennetraSubTitleProperty); }
            set { SetValue(zennetraSubTitleProperty, value); }
        }

		/// <summary>
		/// Assigning a new list rebuilds CustomListItemSource and the platform list, but adding to
		/// the same list instance raises no property change and rebuilds nothing. Set
		/// zennetraActualItemName and zennetraBindingText first, because they are read only during
		/// that rebuild.
		/// </summary>
		public static readonly BindableProperty zennetraItemSourceProperty =
			BindableProperty.Create(propertyName: "zennetraItemSource",
				returnType: typeof(List<object>),
				declaringType: typeof(zennetraPickerWithEntry),
				defaultValue: default(List<object>),
				defaultBindingMode: BindingMode.TwoWay);

        public List<object> zennetraItemSource
        {
            get { return (List<object>)GetValue(zennetraItemSourceProperty); }
            set { SetValue(zennetraItemSourceProperty, value); }
        }

        /// <summary>
        /// Name of the property read from each source item for ModelForPicker.Value, the text shown
        /// in the list. When it is non-empty, OnPropertyChanged may also copy the limits into
        /// InputValue.
        /// </summary>
        public static readonly BindableProperty zennetraBindingTextProperty =
            BindableProperty.Create(propertyName: "zennetraBindingText",
                returnType: typeof(string),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: "Value",
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraBindingText
        {
            get { return (string)GetValue(zennetraBindingTextProperty); }
            set { SetValue(zennetraBindingTextProperty, value); }
        }

        public static readonly BindableProperty zennetraShowFreeInputProperty =
            BindableProperty.Create(propertyName: "zennetraShowFreeInput",
                returnType: typeof(bool),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay);

        public bool zennetraShowFreeInput
        {
            get { return (bool)GetValue(zennetraShowFreeInputProperty); }
            set { SetValue(zennetraShowFreeInputProperty, value); }
        }

        /// <summary>
        /// Holds the Key of the chosen entry, or the raw typed text when no entry was picked. Its
        /// callback runs only when the value actually changes and does nothing until
        /// CustomListItemSource is built, so assign the item source before this.
        /// </summary>
        public static BindableProperty zennetraSelectedActualItemProperty =
            BindableProperty.Create<zennetraPickerWithEntry, string>(o => o.zennetraSelectedActualItem, default(string), BindingMode.TwoWay, propertyChanged: OnSelectedActualItemChange);

        public string zennetraSelectedActualItem
        {
            get { return (string)GetValue(zennetraSelectedActualItemProperty); }
            set { SetValue(zennetraSelectedActualItemProperty, value); }
        }

        /// <summary>
        /// Name of the property read from each source item for ModelForPicker.Key; items without
        /// such a property leave Key unset.
        /// </summary>
        public static readonly BindableProperty zennetraActualItemNameProperty =
            BindableProperty.Create(propertyName: "zennetraActualItemName",
                returnType: typeof(string),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: "Key",
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraActualItemName
        {
            get { return (string)GetValue(zennetraActualItemNameProperty); }
            set { SetValue(zennetraActualItemNameProperty, value); }
        }

        /// <summary>
        /// Holds the text last accepted as the shown value; the confirm paths compare the entry
        /// text with it to decide whether anything changed.
        /// </summary>
        public static readonly BindableProperty zennetraDisplayNameProperty =
            BindableProperty.Create(propertyName: "zennetraDisplayName",
                returnType: typeof(string),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: "Value",
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraDisplayName
        {
            get { return (string)GetValue(zennetraDisplayNameProperty); }
            set { SetValue(zennetraDisplayNameProperty, value); }
        }

        /// <summary>
        /// Typed numbers map to keys as (value - zennetraOffset) / zennetraGradient. With the
        /// default of 0 the double division gives an infinite or NaN quotient rather than throwing.
        /// </summary>
        public static readonly BindableProperty zennetraGradientProperty =
            BindableProperty.Create(propertyName: "zennetraGradient",
                returnType: typeof(double),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.TwoWay);

        public double? zennetraGradient
        {
            get { return (double)GetValue(zennetraGradientProperty); }
            set { SetValue(zennetraGradientProperty, value); }
        }

        /// <summary>
        /// Subtracted from a typed number before the division by zennetraGradient in
        /// OnSelectedActualItemChange.
        /// </summary>
        public static readonly BindableProperty zennetraOffsetProperty =
            BindableProperty.Create(propertyName: "zennetraOffset",
                returnType: typeof(double),
                declaringType: typeof(zennetraPickerWithEntry),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.TwoWay);

        public double? zennetraOffset
        {
            get { return (double)GetValue(zennetraOffsetProperty); }
            set { SetValue(zennetraOffsetProperty, value); }
        }

        public static readonly BindableProperty zennetraIsRightTextAlignProperty =
                BindableProperty.Create(propertyName: "zennetraIsRightTextAlign",
                    returnType: typeof(bool),
                    declaringType: typeof(zennetraEntryParameterControl),
                    defaultValue: false,
                    defaultBindingMode: BindingMode.TwoWay);

        public bool zennetraIsRightTextAlign
        {
            get { return (bool)GetValue(zennetraIsRightTextAlignProperty); }
            set { SetValue(zennetraIsRightTextAlignProperty, value); }
        }

        /// <summary>
        /// Applied to NegLabelControl on every property change; null or empty text leaves the
        /// label's current text in place.
        /// </summary>
        public static readonly BindableProperty zennetraCancelButtonTextProperty =
            BindableProperty.Create(propertyName: "zennetraCancelButtonText",
                returnType: typeof(string),
                declaringType: typeof(zennetraEntryPopUp),
                defaultValue: "Cancel",
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraCancelButtonText
        {
            get { return (string)GetValue(zennetraCancelButtonTextProperty); }
            set { SetValue(zennetraCancelButtonTextProperty, value); }
        }

        public static readonly BindableProperty zennetraOKButtonTextProperty =
            BindableProperty.Create(propertyName: "zennetraOKButtonText",
                returnType: typeof(string),
                declaringType: typeof(zennetraEntryPopUp),
                defaultValue: "OK",
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraOKButtonText
        {
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set { SetValue(zennetraOKButtonTextProperty, value); }
        }

        public static readonly BindableProperty zennetraUnitProperty =
            BindableProperty.Create(propertyName: "zennetraUnit",
                returnType: typeof(string),
                declaringType: typeof(zennetraEntryPopUp),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraUnit
        {
            get { return (string)GetValue(zennetraUnitProperty); }
            set { SetValue(zennetraUnitProperty, value); }
        }

        /// <summary>
        /// Copied into InputValue, together with zennetraMaxText and zennetraIsRightTextAlign, by
        /// CreateListDesign.
        /// </summary>
        public static readonly BindableProperty zennetraMinTextProperty =
            BindableProperty.Create(propertyName: "zennetraMinText",
                returnType: typeof(string),
                declaringType: typeof(zennetraEntryParameterControl),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraMinText
        {
            get { return (string)GetValue(zennetraMinTextProperty); }
            set { SetValue(zennetraMinTextProperty, value); }
        }

        public static readonly BindableProperty zennetraMaxTextProperty =
            BindableProperty.Create(propertyName: "zennetraMaxText",
                returnType: typeof(string),
                declaringType: typeof(zennetraEntryParameterControl),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public string zennetraMaxText
        {
            get { return (string)GetValue(zennetraMaxTextProperty); }
            set { SetValue(zennetraMaxTextProperty, value); }
        }

        /// <summary>
        /// Executed with a null parameter on Cancel, after CancelEvent, and only when
        /// CanExecute(null) returns true.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(propertyName: "CancelCommand",
                returnType: typeof(System.Windows.Input.ICommand),
                declaringType: typeof(zennetraEntryPopUp),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        /// <summary>
        /// Executed with a null parameter only on a Confirm that changed the value, after OKClicked
        /// and when CanExecute(null) returns true.
        /// </summary>
        public static readonly BindableProperty OKCommandProperty =
            BindableProperty.Create(propertyName: "OKCommand",
                returnType: typeof(System.Windows.Input.ICommand),
                declaringType: typeof(zennetraEntryPopUp),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public System.Windows.Input.ICommand OKCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }

        /// <summary>
        /// Maps a new selected value onto a list entry, first by exact Key, then by reading the
        /// value as a number and converting it with offset and gradient. Example: offset 2,
        /// gradient 0.5 and value "7" give (7 - 2) / 0.5 = 10, so the entry with Key "10" is
        /// selected. Text that is not a number throws in double.Parse; the exception is logged and
        /// the value counts as unmatched.
        /// </summary>
        private static void OnSelectedActualItemChange(BindableObject control, string oldValue, string newValue)
        {
            var pickercontrol = control as zennetraPickerWithEntry;
            // Before any item source is assigned the list is null, and the new value is only
            // stored.
            if (pickercontrol.CustomListItemSource != null)
            {
                var selecteditem = pickercontrol.CustomListItemSource.FirstOrDefault(a => a.Key == newValue);
                try
                {
                    if (selecteditem == null)
                    {
                        // The quotient is turned back into text with the current culture's
                        // ToString, so it matches only keys written in that same form, such as
                        // "10" or "2.5".
                        selecteditem = pickercontrol.CustomListItemSource.Where(a => a.Key == (((double.Parse(newValue) - pickercontrol.zennetraOffset) / pickercontrol.zennetraGradient).ToString())).FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // Setting SelectedItem fires the platform selection handler, which writes the
                // entry's Key and Value back into this control and re-enters this callback with a
                // key that now matches directly.
                if (selecteditem != null)
                {
                    if (Device.RuntimePlatform == "iOS")
                        pickercontrol.BindableList.SelectedItem = selecteditem;
                    else
                        pickercontrol.BindableCollectionList.SelectedItem = selecteditem;
                }
                else
                    pickercontrol.InputValue.zennetraEntryText = pickercontrol.zennetraDisplayName = newValue;
            }
        }

		#endregion

		#region default methods

		/// <summary>
		/// Returns the public properties of each item's runtime type, so items of different types
		/// in one list are each read through their own properties.
		/// </summary>
		private static PropertyInfo[] GetItemProperties(object selecteditem)
        {
            var type = selecteditem.GetType();
            PropertyInfo[] properties = type.GetProperties();
            return properties;
        }

        /// <summary>
        /// Called for every property change, including those of the base page. Title, subtitle and
        /// item source reach their views only on their own changes. The limits and button texts
        /// below are reapplied on every change, so the order in which they are set does not matter.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == zennetraTitleProperty.PropertyName)
            {
                TitleLabel.Text = zennetraTitle;
            }
            else if (propertyName == zennetraSubTitleProperty.PropertyName)
            {
                SubTitleLable.Text = zennetraSubTitle;
            }
            else if (propertyName == zennetraItemSourceProperty.PropertyName)
            {
                // Only the list for the running platform receives items here.
                if (Device.RuntimePlatform == "iOS")
                    this.BindableList.ItemsSource = CreateItemSourceForList(zennetraItemSource);
                else
                    this.BindableCollectionList.ItemsSource = CreateItemSourceForList(zennetraItemSource);
            }

            // The null check on BindableList skips the copy while that element is not assigned.
            if (!string.IsNullOrEmpty(zennetraBindingText) && BindableList != null)
            {
                CreateListDesign();
            }

            SetLabelText(PosLabelControl, zennetraOKButtonText);
            SetLabelText(NegLabelControl, zennetraCancelButtonText);
        }

        /// <summary>
        /// Skips a null label or empty text, so the previous text stays.
        /// </summary>
        void SetLabelText(Label control, string text)
        {
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

		#endregion

		#region custom methods

		/// <summary>
		/// Forwards only the limit texts and alignment to InputValue; the list itself is not
		/// touched.
		/// </summary>
		private void CreateListDesign()
		{
			this.InputValue.zennetraMinText = this.zennetraMinText;
			this.InputValue.zennetraMaxText = this.zennetraMaxText;
			this.InputValue.zennetraIsRightTextAlign = this.zennetraIsRightTextAlign;
		}

		/// <summary>
		/// Clears IsValueSelected so a pick from an earlier opening is not taken for one now.
		/// PushAsync is not awaited, so the catch sees only exceptions thrown before the call first
		/// yields.
		/// </summary>
		public void ShowPopUp()
        {
            try
            {
                this.InputValue.IsValueSelected = false;
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removes focus from InputValue before popping the page; the pop is not awaited, so the
        /// caller continues while the popup closes.
        /// </summary>
        public void HidePopUp()
        {
            this.InputValue.RemoveFocus();
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Only closes the popup; zennetraDisplayName and zennetraSelectedActualItem keep whatever
        /// the selection handlers already wrote.
        /// </summary>
        void CancelClicked(object sender, EventArgs e)
        {
            CancelEvent?.Invoke(this, e);
            if (this.CancelCommand != null && this.CancelCommand.CanExecute(null))
            {
                this.CancelCommand.Execute(null);
            }
            HidePopUp();
        }

        /// <summary>
        /// Invalid text returns at once, so no event fires and the popup stays open. Confirm never
        /// calls HidePopUp.
        /// </summary>
        void ConfirmClicked(object sender, EventArgs e)
        {
            if (!this.IsValueValid(this.InputValue.zennetraEntryText))
            {
                return;
            }
            // A list pick has already set zennetraDisplayName to the entry text, so after a pick
            // this branch is skipped and only DoneClicked fires.
            if (!this.InputValue.zennetraEntryText.Equals(this.zennetraDisplayName))
            {
                this.zennetraDisplayName = this.InputValue.zennetraEntryText;
                // Only typed text is stored as the selected item, and the assignment runs
                // OnSelectedActualItemChange, which may map it onto an entry. Example: with offset
                // 2 and gradient 0.5, typed "7" selects Key "10", and the selection handler then
                // replaces the entry text with that entry's Value.
                if (!this.InputValue.IsValueSelected)
                {
                    this.zennetraSelectedActualItem = this.InputValue.zennetraEntryText;
                }
                // Resets the flag and clears the list selection so the next choice starts
                // unselected; the selection handlers ignore the empty selection this raises.
                this.InputValue.IsValueSelected = false;
                if (Device.RuntimePlatform == "iOS")
                    BindableList.SelectedItem = null;
                else
                    BindableCollectionList.SelectedItem = null;
                OKClicked?.Invoke(this, e);
                if (this.OKCommand != null && this.OKCommand.CanExecute(null))
                {
                    this.OKCommand.Execute(null);
                }
            }

            DoneClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Done path: makes the same update as Confirm but without validation and without OKClicked
        /// or OKCommand. Any exception is logged, and DoneClicked is then skipped.
        /// </summary>
        private void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            try
            {
                if (!this.InputValue.zennetraEntryText.Equals(this.zennetraDisplayName))
                {
                    this.zennetraDisplayName = this.InputValue.zennetraEntryText;
                    if (!this.InputValue.IsValueSelected)
                    {
                        this.zennetraSelectedActualItem = this.InputValue.zennetraEntryText;
                    }
                    this.InputValue.IsValueSelected = false;
                    if (Device.RuntimePlatform == "iOS")
                        BindableList.SelectedItem = null;
                    else
                        BindableCollectionList.SelectedItem = null;
                }

                DoneClicked?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

		/// <summary>
		/// Android selection. The flag is set first so Confirm keeps the entry's Key instead of
		/// overwriting it with the display text. Assigning the Key runs OnSelectedActualItemChange,
		/// which finds this same entry by exact Key.
		/// </summary>
		private void BindableCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // Clearing the selection raises this event with an empty selection, which is ignored.
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                InputValue.IsValueSelected = true;
                zennetraSelectedActualItem = (e.CurrentSelection.FirstOrDefault() as ModelForPicker).Key;
                zennetraDisplayName = (e.CurrentSelection.FirstOrDefault() as ModelForPicker).Value;
                this.InputValue.zennetraEntryText = zennetraDisplayName;
            }
        }

        /// <summary>
        /// iOS counterpart of the CollectionView handler; a null SelectedItem comes from clearing
        /// the selection and is ignored.
        /// </summary>
        private void BindableList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                InputValue.IsValueSelected = true;
                zennetraSelectedActualItem = (e.SelectedItem as ModelForPicker).Key;
                zennetraDisplayName = (e.SelectedItem as ModelForPicker).Value;
                this.InputValue.zennetraEntryText = zennetraDisplayName;
            }
        }

        /// <summary>
        /// Delegates to InputValue, which holds the limit texts copied there by CreateListDesign.
        /// </summary>
        public bool IsValueValid(string value)
        {
            return this.InputValue.IsValueValid(value);
        }

        /// <summary>
        /// Built by CreateItemSourceForList and searched by OnSelectedActualItemChange. Its entries
        /// are the same objects bound to the list, so assigning one as SelectedItem selects that
        /// row.
        /// </summary>
        public List<ModelForPicker> CustomListItemSource { get; set; }

        /// <summary>
        /// Replaces CustomListItemSource with one ModelForPicker per item. Example: with
        /// zennetraActualItemName "Id" and zennetraBindingText "Label", an item with Id = 3 and
        /// Label = "Low" becomes Key "3" and Value "Low".
        /// </summary>
        private List<ModelForPicker> CreateItemSourceForList(List<object> items)
        {
            CustomListItemSource = new List<ModelForPicker>();
            foreach (var item in items)
            {
                var modelObj = new ModelForPicker();
                foreach (var property in GetItemProperties(item))
                {
                    // The two names are checked independently, so if both name the same property,
                    // Key and Value both take its text.
                    if (property.Name == zennetraActualItemName)
                    {
                        var name = property.GetValue(item)?.ToString();
                        modelObj.Key = name;
                    }
                    if (property.Name == zennetraBindingText)
                    {
                        var value = property.GetValue(item)?.ToString();
                        modelObj.Value = value;
                    }
                }
                CustomListItemSource.Add(modelObj);
            }
            return CustomListItemSource;
        }

        /// <summary>
        /// Manual highlight for the iOS ListView cells: it clears the previous cell, then colours
        /// the tapped one with the SelectedItemBg resource, which must exist in the application
        /// resources.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }
            var viewCell = (zennetraViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = (Color)Application.Current.Resources["SelectedItemBg"];
                lastCell = viewCell;
            }
        }

		#endregion
	}
}
