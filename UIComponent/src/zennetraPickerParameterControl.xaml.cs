/*
 * Hosts a tappable form field: a label, an entry showing the selected value and an underline, all
 * inside one grid whose tap opens a new zennetraDialogPopUp. Bindable properties hold the field's
 * texts, the dialog's title, subtitle, item list and binding text, and the selected value.
 * OnPropertyChanged copies the label text and the selected value into the named XAML controls
 * whenever those properties change. On each tap the current values are copied onto a freshly
 * created dialog, and that dialog's DoneClicked event takes its chosen key as the selected value
 * and hides it again.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPickerParameterControl : ContentView
    {
        /// <summary>
        /// Holds only the dialog opened by the latest tap, and is null until the first tap;
        /// DoneClicked reads and hides whatever instance is stored here.
        /// </summary>
        zennetraDialogPopUp zennetraDialogPopUpNew;

        public zennetraPickerParameterControl()
        {
            InitializeComponent();
        }
     
        #region "BINDABLE PROPERTIES"

        /// <summary>
        /// Copied onto the dialog as its title on each tap, so changing it later does not update a
        /// dialog already shown.
        /// </summary>
        public static readonly BindableProperty zennetraTitleProperty = BindableProperty.Create(
               propertyName: nameof(zennetraTitle),
               returnType: typeof(string),
               declaringType: typeof(zennetraPickerParameterControl),
               defaultValue: default(string));

        public string zennetraTitle
        {
            get { return (string)GetValue(zennetraTitleProperty); }
            set { SetValue(zennetraTitleProperty, value); }
        }

        public static readonly BindableProperty zennetraSubTitleProperty = BindableProperty.Create(
               propertyName: nameof(zennetraSubTitle),
               returnType: typeof(string),
               declaringType: typeof(zennetraPickerParameterControl),
               defaultValue: default(string));

        public string zennetraSubTitle
        {
            get { return (string)GetValue(zennetraSubTitleProperty); }
            set { SetValue(zennetraSubTitleProperty, value); }
        }

        /// <summary>
        /// The dialog's list items, passed to it on each tap; null by default, and nothing here
        /// checks for that.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create(
               propertyName: nameof(zennetraItemSource),
               returnType: typeof(List<object>),
               declaringType: typeof(zennetraPickerParameterControl),
               defaultValue: default(List<object>));

        public List<object> zennetraItemSource
        {
            get { return (List<object>)GetValue(zennetraItemSourceProperty); }
            set { SetValue(zennetraItemSourceProperty, value); }
        }

        /// <summary>
        /// Forwarded unchanged to the dialog's own zennetraBindingText on each tap.
        /// </summary>
        public static readonly BindableProperty zennetraBindingTextProperty = BindableProperty.Create(
                    propertyName: nameof(zennetraBindingText),
                    returnType: typeof(string),
                    declaringType: typeof(zennetraPickerParameterControl),
                    defaultValue: default(string));

        public string zennetraBindingText
        {
            get { return (string)GetValue(zennetraBindingTextProperty); }
            set { SetValue(zennetraBindingTextProperty, value); }
        }


        /// <summary>
        /// Forwarded to the dialog on each tap; false by default.
        /// </summary>
        public static readonly BindableProperty zennetraShowFreeInputProperty = BindableProperty.Create(
                   propertyName: nameof(zennetraShowFreeInput),
                   returnType: typeof(bool),
                   declaringType: typeof(zennetraPickerParameterControl),
                   defaultValue: default(bool));

        public bool zennetraShowFreeInput
        {
            get { return (bool)GetValue(zennetraShowFreeInputProperty); }
            set { SetValue(zennetraShowFreeInputProperty, value); }
        }

        /// <summary>
        /// TEXT KATEGORI, UCAPKAN/INPUT SESUAI KONTEKS
        /// </summary>
        public static readonly BindableProperty zennetraLabelTextForEntryProperty = BindableProperty.Create(
                   propertyName: nameof(zennetraLabelTextForEntry),
                   returnType: typeof(string),
                   declaringType: typeof(zennetraPickerParameterControl),
                   defaultValue: "Set Value");

        public string zennetraLabelTextForEntry
        {
            get { return (string)GetValue(zennetraLabelTextForEntryProperty); }
            set { SetValue(zennetraLabelTextForEntryProperty, value); }
        }

        /// <summary>
        /// Bound two-way by default, so a host binding that gives no mode writes changes back to
        /// its source; every change is also mirrored into InputValue.
        /// </summary>
        public static readonly BindableProperty zennetraSelectedActualItemProperty = BindableProperty.Create(
                    propertyName: nameof(zennetraSelectedActualItem),
                    returnType: typeof(string),
                    declaringType: typeof(zennetraPickerParameterControl),
                    defaultValue: default(string),
                    defaultBindingMode: BindingMode.TwoWay);

        public string zennetraSelectedActualItem
        {
            get { return (string)GetValue(zennetraSelectedActualItemProperty); }
            set { SetValue(zennetraSelectedActualItemProperty, value); }
        }

        public static readonly BindableProperty zennetraCancelButtonTextProperty = BindableProperty.Create(
            propertyName: nameof(zennetraCancelButtonText),
            returnType: typeof(string),
            declaringType: typeof(zennetraPickerParameterControl),
            defaultValue: "Cancel");

        public string zennetraCancelButtonText
        {
            get { return (string)GetValue(zennetraCancelButtonTextProperty); }
            set { SetValue(zennetraCancelButtonTextProperty, value); }
        }

        public static readonly BindableProperty zennetraOKButtonTextProperty = BindableProperty.Create(
            propertyName: nameof(zennetraOKButtonText),
            returnType: typeof(string),
            declaringType: typeof(zennetraPickerParameterControl),
            defaultValue: "OK");

        public string zennetraOKButtonText
        {
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set { SetValue(zennetraOKButtonTextProperty, value); }
        }

        #endregion

        #region "EVENT HANDLER"

        /// <summary>
        /// Calls the base first so change notifications for bindable properties still reach
        /// listeners, then mirrors two properties into the named XAML controls, each only when a
        /// change is reported for it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == zennetraLabelTextForEntryProperty.PropertyName)
            {
                EntryName.Text = zennetraLabelTextForEntry;
            }

            // Only this property feeds the entry; nothing here copies text typed into InputValue
            // back into zennetraSelectedActualItem.
            if (propertyName == zennetraSelectedActualItemProperty.PropertyName)
            {
                InputValue.Text = zennetraSelectedActualItem;
            }
        }

        /// <summary>
        /// Writes the text only when it is non-empty and the label exists; null or empty text
        /// leaves the label's current text in place.
        /// </summary>
        private void SetLabelText(Label control, string text)
        {
            if (!string.IsNullOrEmpty(text) && control != null)
            {
                control.Text = text;
            }
        }

        /// <summary>
        /// Tap control to Open/pop up values in list
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A new dialog is built on every tap and replaces the one in the field, so DoneClicked
            // always refers to the most recent dialog.
            zennetraDialogPopUpNew = new zennetraDialogPopUp();
            zennetraDialogPopUpNew.zennetraTitle = zennetraTitle;
            zennetraDialogPopUpNew.zennetraSubTitle = zennetraSubTitle;
            // The handlers are attached before ShowPopUp is called, so they are in place from the
            // moment the dialog is shown.
            zennetraDialogPopUpNew.FreeTextClicked += FreeTextClicked;
            zennetraDialogPopUpNew.DoneClicked += DoneClicked;
            zennetraDialogPopUpNew.zennetraShowFreeInput = zennetraShowFreeInput;
            zennetraDialogPopUpNew.zennetraItemSource = zennetraItemSource;
            zennetraDialogPopUpNew.zennetraBindingText = zennetraBindingText;
            // Every value is assigned before this call and copied only once, so later changes on
            // this control do not reach an open dialog.
            zennetraDialogPopUpNew.ShowPopUp();
        }

        private void DoneClicked(object sender, EventArgs e)
        {
            // Takes the chosen key from the dialog held in the field, which is the one opened by the
            // latest tap, then hides only that dialog.
            zennetraSelectedActualItem = zennetraDialogPopUpNew.zennetraSelectedActualItem;
            zennetraDialogPopUpNew.HidePopUp();
        }

        private void FreeTextClicked(object sender, EventArgs e)
        {
            ShowPopUpControl();
        }

        private void ShowPopUpControl()
        {
        }

        /// <summary>
        /// Reads the text of the zennetraEntryPopUp that raised the event into the selected value,
        /// which then updates InputValue and, through the two-way binding, the host. If the sender
        /// is another type, the as-cast yields null, reading its text throws, and the exception's
        /// message is written to the console while the selected value stays unchanged.
        /// </summary>
        private void ValueUpdated(object sender, EventArgs e)
        {
            try
            {
                zennetraSelectedActualItem = (sender as zennetraEntryPopUp).zennetraEntryText;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
            }
        }

        #endregion
    }
}
