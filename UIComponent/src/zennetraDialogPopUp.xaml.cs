/*
 * Turns an arbitrary list of objects into key/text rows by reflection, reading the two properties
 * whose names are held in zennetraActualItemName and zennetraBindingText, and hands the rows to a
 * CollectionView on Android or a ListView on iOS. The OnPropertyChanged override pushes the
 * bindable values into the header labels, the buttons and the free-input strip. Picking a row
 * writes its key to zennetraSelectedActualItem and its text to zennetraDisplayName and the value
 * label. Setting the key from outside looks it up among the built rows and selects that row. The
 * two name properties must be set before the item source, because rows are built only when the
 * item source changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class zennetraDialogPopUp : PopupPage
    {

        /// <summary>
        /// Builds the controls named in the XAML; the null checks in SetLabelText and
        /// SetDefaultColors cover property changes that arrive while those controls are still null.
        /// </summary>
        public zennetraDialogPopUp()
        {
            InitializeComponent();
          
        }

        #region Bindable Properties


        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(nameof(zennetraTitle),
            typeof(string),
            typeof(zennetraDialogPopUp),
            default(string),
            BindingMode.OneWay);

        public static readonly BindableProperty zennetraSubTitleProperty = BindableProperty.Create(nameof(zennetraSubTitle),
            typeof(string),
            typeof(zennetraDialogPopUp), default(string),
            BindingMode.OneWay);

        /// <summary>
        /// Rows are rebuilt only when a new list is assigned; adding to or removing from the same
        /// list instance raises no property change.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create(nameof(zennetraItemSource),
            typeof(List<Object>),
            typeof(zennetraDialogPopUp),
            default(List<Object>),
            BindingMode.OneWay);

        /// <summary>
        /// Names the property read from each item for its row text; the default "Value" fits items
        /// that expose a Value property.
        /// </summary>
        public static readonly BindableProperty zennetraBindingTextProperty = BindableProperty.Create(nameof(zennetraBindingText),
            typeof(string),
            typeof(zennetraDialogPopUp),
            "Value",
            BindingMode.OneWay
        );

        public static readonly BindableProperty FreeTextCommandProperty = BindableProperty.Create(nameof(FreeTextCommand),
                typeof(ICommand),
                typeof(zennetraDialogPopUp),
                default(ICommand),
                BindingMode.OneWay);

        public string zennetraTitle
        {
            get => (string)GetValue(zennetraTitleProperty);
            set => SetValue(zennetraTitleProperty, value);
        }

        public string zennetraSubTitle
        {
            get => (string)GetValue(zennetraSubTitleProperty);
            set => SetValue(zennetraSubTitleProperty, value);
        }

        public List<object> zennetraItemSource
        {
            get => (List<object>)GetValue(zennetraItemSourceProperty);
            set => SetValue(zennetraItemSourceProperty, value);
        }
        public string zennetraBindingText
        {
            get => (string)GetValue(zennetraBindingTextProperty);
            set => SetValue(zennetraBindingTextProperty, value);
        }
        public ICommand FreeTextCommand
        {
            get => (ICommand)GetValue(FreeTextCommandProperty);
            set => SetValue(FreeTextCommandProperty, value);
        }


        public static readonly BindableProperty zennetraShowFreeInputProperty = BindableProperty.Create(nameof(zennetraShowFreeInput),
            typeof(Boolean),
            typeof(zennetraDialogPopUp),
            default(Boolean),
            BindingMode.OneWay);


        public bool zennetraShowFreeInput
        {
            get => (bool)GetValue(zennetraShowFreeInputProperty);
            set => SetValue(zennetraShowFreeInputProperty, value);
        }

        public static readonly BindableProperty zennetraFreeInputBackGroundColorProperty = BindableProperty.Create(nameof(zennetraFreeInputBackGroundColor),
            typeof(Color),
            typeof(zennetraDialogPopUp),
            Color.FromHex("#555555"),
            BindingMode.OneWay);



        public Xamarin.Forms.Color zennetraFreeInputBackGroundColor
        {
            get => (Xamarin.Forms.Color)GetValue(zennetraFreeInputBackGroundColorProperty);
            set => SetValue(zennetraFreeInputBackGroundColorProperty, value);
        }

        /// <summary>
        /// These are plain delegate fields rather than events, so assigning with = replaces any
        /// handler already attached.
        /// </summary>
        public EventHandler FreeTextClicked;
        public EventHandler DoneClicked;


        /// <summary>
        /// Two-way so that a binding receives the key picked in the list, while the change callback
        /// moves the list selection when the key is set from outside.
        /// </summary>
        public static BindableProperty zennetraSelectedActualItemProperty = BindableProperty.Create<zennetraDialogPopUp, string>(o => o.zennetraSelectedActualItem, default(string), BindingMode.TwoWay, null, OnSelectedActualItemChange);

        /// <summary>
        /// Finds the first row whose Key equals the new key, selects it in the platform's list and
        /// copies its text into zennetraDisplayName. For example, with rows ("1","Red") and
        /// ("2","Blue"), setting "2" selects Blue and sets the display name to "Blue". With no
        /// match, the selection is set to null.
        /// </summary>
        private static void OnSelectedActualItemChange(BindableObject control, string oldValue, string newValue)
        {
            // CustomListItemSource stays null until an item source is first assigned, so a key set
            // before then selects nothing.
            if ((control as zennetraDialogPopUp).CustomListItemSource != null)
            {
                var actualItem = (control as zennetraDialogPopUp).CustomListItemSource.Where(a => a.Key == newValue).FirstOrDefault();
                if (Device.RuntimePlatform == "iOS")
                    (control as zennetraDialogPopUp).BindableList.SelectedItem = actualItem;
                else
                    (control as zennetraDialogPopUp).BindableCollectionList.SelectedItem = actualItem;
                (control as zennetraDialogPopUp).zennetraDisplayName = actualItem?.Value;
                (control as zennetraDialogPopUp).ParamValueLabel.Text = actualItem?.Value;
                if (actualItem != null)
                {
                    if (Device.RuntimePlatform == "iOS")
                        (control as zennetraDialogPopUp).BindableList.SelectedItem = actualItem;
                    else
                        (control as zennetraDialogPopUp).BindableCollectionList.SelectedItem = actualItem;
                }
            }
        }

        public string zennetraSelectedActualItem
        {
            get => (string)GetValue(zennetraSelectedActualItemProperty);
            set => SetValue(zennetraSelectedActualItemProperty, value);
        }


        /// <summary>
        /// Names the property read from each item for its row key; the default "Key" fits items
        /// that expose a Key property.
        /// </summary>
        public static readonly BindableProperty zennetraActualItemNameProperty = BindableProperty.Create(nameof(zennetraActualItemName),
            typeof(string),
            typeof(zennetraDialogPopUp),
             "Key",
            BindingMode.OneWay);

        public string zennetraActualItemName
        {
            get => (string)GetValue(zennetraActualItemNameProperty);
            set => SetValue(zennetraActualItemNameProperty, value);
        }


        /// <summary>
        /// Holds the text of the chosen row rather than a property name. It is written by the
        /// selection handlers and the key callback, and its default is the literal text "Value".
        /// </summary>
        public static readonly BindableProperty zennetraDisplayNameProperty = BindableProperty.Create(nameof(zennetraDisplayName),
            typeof(string),
            typeof(zennetraDialogPopUp),
             "Value",
            BindingMode.OneWay);


        public string zennetraDisplayName
        {
            get => (string)GetValue(zennetraDisplayNameProperty);
            set => SetValue(zennetraDisplayNameProperty, value);
        }

        public static readonly BindableProperty zennetraCancelButtonTextProperty = BindableProperty.Create(nameof(zennetraCancelButtonText),
            typeof(string),
            typeof(zennetraDialogPopUp),
            "Cancel", BindingMode.OneWay);

        public string zennetraCancelButtonText
        {
            get => (string)GetValue(zennetraCancelButtonTextProperty);
            set => SetValue(zennetraCancelButtonTextProperty, value);
        }

        public static readonly BindableProperty zennetraOKButtonTextProperty = BindableProperty.Create(nameof(zennetraOKButtonText),
            typeof(string), typeof(zennetraDialogPopUp), "OK", BindingMode.OneWay);


        public string zennetraOKButtonText
        {
            get => (string)GetValue(zennetraOKButtonTextProperty);
            set => SetValue(zennetraOKButtonTextProperty, value);
        }


        #endregion Bindable Properties

        /// <summary>
        /// Returns the item's public properties; a null entry in the item list throws here.
        /// </summary>
        private static PropertyInfo[] GetItemProperties(object selecteditem)
        {
            return selecteditem.GetType().GetProperties();
        }
        /// <summary>
        /// Runs for every property change on the page, including inherited ones. Because of this,
        /// the button texts and the free-input settings are first applied on the first change of
        /// any kind, since default values raise no change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            SetDefaultColors();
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
                // OnPlatform in the XAML creates only one of the two lists, and the other named
                // field stays null, so this branch must follow the same platform split.
                if(Device.RuntimePlatform == "iOS")
                    BindableList.ItemsSource = CreateItemSourceForList(zennetraItemSource);
                else
                    BindableCollectionList.ItemsSource = CreateItemSourceForList(zennetraItemSource);
            }
            // The buttons are relabelled on every change; an empty or null text leaves the current
            // label unchanged.
            SetLabelText(PosLabelControl, zennetraOKButtonText);
            SetLabelText(NegLabelControl, zennetraCancelButtonText);
        }

        private void SetLabelText(Label control, string text)
        {
            // Skipping empty text keeps the previous label text; skipping a null control covers
            // calls made before the XAML is built.
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }
        /// <summary>
        /// Despite its name, it only shows or hides the free-input strip, which is hidden by
        /// default because the bool defaults to false, and paints its background.
        /// </summary>
        private void SetDefaultColors()
        {
            if (FreeInputStack != null)
            {
                FreeInputStack.IsVisible = zennetraShowFreeInput;
            }
            if (FreeInputStack != null)
            {
                FreeInputStack.BackgroundColor = zennetraFreeInputBackGroundColor;
            }
        }


        private void CreateListDesign()
        {

        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The push is not awaited, so the catch sees only exceptions thrown before PushAsync
        /// returns its task.
        /// </summary>
        public void ShowPopUp()
        {
            try
            {
                PopupNavigation.Instance.PushAsync(this);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Pops the topmost page on the popup stack, whichever page that is.
        /// </summary>
        public void HidePopUp()
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// A tapped row has already written its key and text, so closing here leaves those values
        /// as chosen.
        /// </summary>
        private void CancelClicked(object sender, EventArgs e)
        {
            HidePopUp();
        }

        /// <summary>
        /// Raises FreeTextClicked first, then runs FreeTextCommand with a null parameter, and only
        /// if CanExecute(null) allows it.
        /// </summary>
        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            FreeTextClicked?.Invoke(this, e);
            if (FreeTextCommand != null && FreeTextCommand.CanExecute(null))
                FreeTextCommand.Execute(null);
        }

        /// <summary>
        /// The OK tap only raises DoneClicked; the page stays open unless the handler calls
        /// HidePopUp.
        /// </summary>
        private void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            DoneClicked?.Invoke(this, e);
        }
        /// <summary>
        /// Handles iOS selection. Clearing the selection passes null and is ignored. Setting the
        /// key triggers OnSelectedActualItemChange, which selects the same row again and so raises
        /// no further change.
        /// </summary>
        private void BindableList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                zennetraSelectedActualItem = (e.SelectedItem as ModelForPicker)?.Key;
                zennetraDisplayName = (e.SelectedItem as ModelForPicker)?.Value;
                ParamValueLabel.Text = zennetraDisplayName;
            }
        }

        /// <summary>
        /// Handles Android selection. Single selection mode means only the first item counts. There
        /// is no null check, so an emptied selection sets the key, the text and the label to null.
        /// </summary>
        private void BindableCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            zennetraSelectedActualItem = (e.CurrentSelection.FirstOrDefault() as ModelForPicker)?.Key;
            zennetraDisplayName = (e.CurrentSelection.FirstOrDefault() as ModelForPicker)?.Value;
            ParamValueLabel.Text = zennetraDisplayName;
        }
        /// <summary>
        /// Replaced with a new list each time the item source changes; the key callback searches
        /// this list.
        /// </summary>
        public List<ModelForPicker> CustomListItemSource { get; set; }
        /// <summary>
        /// Matches each item's properties by exact name and stores their ToString values. For
        /// example, with the key name "Id" and the text name "Name", an item with Id 3 and Name
        /// "Red" becomes Key "3" and Value "Red". A missing property leaves that field null, and a
        /// null list throws at the foreach.
        /// </summary>
        private List<ModelForPicker> CreateItemSourceForList(List<object> items)
        {
            CustomListItemSource = new List<ModelForPicker>();
            foreach (var source in items)
            {
                ModelForPicker model = new ModelForPicker();
                var properties = GetItemProperties(source);
                foreach (var property in properties)
                {
                    if (property.Name == zennetraActualItemName)
                    {
                        var key = property.GetValue(source)?.ToString();
                        model.Key = key;
                    }
                    if (property.Name == zennetraBindingText)
                    {
                        var value = property.GetValue(source)?.ToString();
                        model.Value = value;
                    }
                }
                CustomListItemSource.Add(model);
            }
            return CustomListItemSource;
        }
        /// <summary>
        /// Remembers the last tapped iOS cell so that its highlight can be cleared on the next tap.
        /// </summary>
        private zennetraViewCell lastCell;
        /// <summary>
        /// Moves the highlight from the previous cell to the tapped one. It follows taps only, not
        /// selections made through the key callback, and the SelectedItemBg resource must exist or
        /// the lookup throws.
        /// </summary>
        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;

            var cell = (zennetraViewCell)sender;
            if (cell.View != null) { 
                cell.View.BackgroundColor = (Color)Application.Current.Resources["SelectedItemBg"];
                lastCell = cell;
            }
        }
    }
}
