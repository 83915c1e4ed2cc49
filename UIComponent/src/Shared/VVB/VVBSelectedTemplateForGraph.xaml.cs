/*
 * Bindable properties feed a row of labels and a colored circle, and every property change goes
 * through OnPropertyChanged. That method refills the labels when the selected item changes,
 * rebuilds the picker when the item list changes, and recolors the circle on most other changes. A
 * tap hands the current item to the picker and shows it. Confirming writes the picker's item back,
 * records its list index and raises SelectedIndexChanged. The picker exists only after
 * zennetraItemSource has been set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Rg.Plugins.Popup.Contracts;
using UIComponent.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UIComponent.Shared.VVB
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VVBSelectedTemplateForGraph : ContentView 
	{

        #region BindableProperty

        /// <summary>
        /// This property has no change callback of its own; OnPropertyChanged rebuilds the picker
        /// each time a new list is assigned.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create(
           propertyName: "zennetraItemSource",
           returnType: typeof(List<ProcessDataModel>),
           declaringType: typeof(VVBSelectedTemplateForGraph),
           defaultValue: default(List<ProcessDataModel>),
           propertyChanged: null,  defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// It is two-way so that a choice confirmed in the picker flows back to the bound source.
        /// The callback is empty, so the labels are refreshed through OnPropertyChanged.
        /// </summary>
        public static BindableProperty zennetraCurrentSelectedItemProperty =
           BindableProperty.Create<VVBSelectedTemplateForGraph, ProcessDataModel>(o => o.zennetraCurrentSelectedItem, default(ProcessDataModel),BindingMode.TwoWay,propertyChanged: OnCurrentSelectedItemChange);


        public static readonly BindableProperty zennetraCurrentProcessValueProperty = BindableProperty.Create(
          propertyName: "zennetraCurrentProcessValue",
          returnType: typeof(string),
          declaringType: typeof(VVBSelectedTemplateForGraph),
          defaultValue: default(string),
          propertyChanged: OnPVChanged,
          defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The label update is queued on the main thread, so the value may be set from any thread.
        /// A null new value throws inside ToString; the exception is caught and logged, and the
        /// label keeps its old text.
        /// </summary>
        private static void OnPVChanged(BindableObject bindable, object value, object newvalue)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    (bindable as VVBSelectedTemplateForGraph).ParamValue.Text = newvalue.ToString();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("==============newex====" + ex.Message + "=======" + ex.StackTrace);
                }
            });
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == VVBSelectedTemplateForGraph.zennetraCurrentSelectedItemProperty.PropertyName)
            {
                SetTextValue();

            }
            if(propertyName == VVBSelectedTemplateForGraph.zennetraItemSourceProperty.PropertyName)
            {
                CreatePicker();
            }
            // Every property except the process value reaches this, including layout properties.
            if(propertyName != VVBSelectedTemplateForGraph.zennetraCurrentProcessValueProperty.PropertyName)
            {
                SetCircleColor();
            }
        }

        private void SetCircleColor()
        {
            // ColorRepresent is null until InitializeComponent has run, and the selected item may
            // not be set yet.
            if (this.zennetraCurrentSelectedItem != null && this.ColorRepresent != null)
            {
                ColorRepresent.zennetraColor = this.zennetraCurrentSelectedItem.CircleColor;
            }
            
        }

        private void SetTextValue()
        {
            if (zennetraCurrentSelectedItem == null)
                return;

            ParamName.Text = zennetraCurrentSelectedItem.ParameterName;
            ParamValue.Text = zennetraCurrentSelectedItem.ParameterValue;
            // If IsOut2Value is true, the label shows "Out2"; otherwise it shows "Out1".
            ParamOutText.Text = zennetraCurrentSelectedItem.IsOut2Value ? "Out2" : "Out1";
            // A null OutValue is shown as "False".
            ParamOutValue.Text = zennetraCurrentSelectedItem.OutValue ?? "False";
            // OutText is a plain property and raises no change of its own. It must be assigned
            // before the selected item changes, or the label keeps the older text.
            ParamHNOFNO.Text = OutText;
            // The switch-point text is the value followed directly by ParameterStatus, with no
            // separator between them.
            ParamMinValue.Text = zennetraCurrentSelectedItem.RPFLValue + zennetraCurrentSelectedItem.ParameterStatus;
            ParamMaxValue.Text = zennetraCurrentSelectedItem.SPFHValue + zennetraCurrentSelectedItem.ParameterStatus;

            ColorRepresent.zennetraColor = zennetraCurrentSelectedItem.CircleColor;
        }


        private static void OnCurrentSelectedItemChange(BindableObject control, ProcessDataModel oldValue, ProcessDataModel newValue)
        {
        }

        #endregion

        public List<ProcessDataModel> zennetraItemSource
        {
            set { SetValue(zennetraItemSourceProperty, value); }
            get { return (List<ProcessDataModel>)GetValue(zennetraItemSourceProperty); }
        }

        public ProcessDataModel zennetraCurrentSelectedItem
        {
            set { SetValue(zennetraCurrentSelectedItemProperty, value); }
            get { return (ProcessDataModel)GetValue(zennetraCurrentSelectedItemProperty); }

        }

        public string zennetraCurrentProcessValue
        {
            set { SetValue(zennetraCurrentProcessValueProperty, value); }
            get { return (string)GetValue(zennetraCurrentProcessValueProperty); }
        }


        VVBPickerControl vVBPickerControl;
        public EventHandler SelectedIndexChanged;
        public int ChangedSelectedIndex { get; set; }
        public string OutText { get; set; }
        public VVBSelectedTemplateForGraph()
		{
			InitializeComponent ();
        }

        private void CreatePicker()
        {
            // Each new list replaces the picker with a fresh one and subscribes to its
            // DoneClicked.
            vVBPickerControl = new VVBPickerControl();
            vVBPickerControl.zennetraItemSource = zennetraItemSource;
            vVBPickerControl.DoneClicked +=  ConfirmClicked;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Passing the current item lets the picker open with it already chosen.
                vVBPickerControl.zennetraSelectedActualItem = this.zennetraCurrentSelectedItem;
                vVBPickerControl.ShowPopUp();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

            }
        }

        private void ConfirmClicked(object sender, EventArgs e)
        {
            zennetraCurrentSelectedItem = vVBPickerControl.zennetraSelectedActualItem;
            // IndexOf gives -1 if the returned item is not in zennetraItemSource.
            ChangedSelectedIndex = zennetraItemSource.IndexOf(zennetraCurrentSelectedItem);
            // ChangedSelectedIndex is already updated when handlers run, and the picker's event
            // args are passed on unchanged.
            SelectedIndexChanged?.Invoke(this, e);
        }
    }
}
