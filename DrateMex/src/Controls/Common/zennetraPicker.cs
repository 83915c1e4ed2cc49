using System;
using System.Reflection;
using Xamarin.Forms;

namespace DrateMex.Controls.Common
{
    /// <summary>
    /// LRD MOBILE Enhanced picker box control.
    /// </summary>
    public class zennetraPicker : Picker
    {
        /// <summary>
        /// creates the new instance of <see cref="zennetraPicker"/>.
        /// sets the handler for SelectedIndexChanged event.
        /// </summary>
        public zennetraPicker()
        {
            SelectedIndexChanged += ZennetraPicker_SelectedIndexChanged;
        }

        /// <summary>
        /// Event handler for <c>SelectedIndexChanged</c> event.
        /// Sets the Selected Item of <see cref="Picker"/> on Index changed .
        /// </summary>
        /// <param name="sender"> sender is "zennetraPicker" control.</param>
        /// <param name="e">.</param>
        private void ZennetraPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as zennetraPicker;
            if (picker == null || picker.ItemsSource == null || picker.SelectedIndex < 0)
            {
                return;
            }

            picker.SelectedItem = picker.ItemsSource[picker.SelectedIndex];

            // check and set the selected actual item
            var propertyList = GetItemProperties(picker.SelectedItem);
            foreach (var item in propertyList)
            {
                if (item.Name == ActualItemName)
                {
                    SelectedActualItem = item.GetValue(picker.SelectedItem)?.ToString();
                }
            }
        }

        private static PropertyInfo[] GetItemProperties(object selecteditem)
        {
            return selecteditem.GetType().GetProperties();
        }

        /// <summary>
        /// Gets Or sets the actual Item of <see cref="Picker"/>.
        /// </summary>
        public string SelectedActualItem
        {
            get
            {
                return (string)GetValue(SelectedActualItemProperty);
            }

            set
            {
                if (string.Equals(SelectedActualItem, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(SelectedActualItemProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mofdify the SelectedItem Based on Selected Actual Item.
        /// </summary>
        /// <param name="control"> Control as <see cref="BindableObject"/>.</param>
        /// <param name="oldValue">Old value as <see cref="string"/>.</param>
        /// <param name="newValue">New value as <see cref="string"/>.</param>
        private static void OnSelectedActualItemChange(
                    BindableObject control,
                    string oldValue,
                    string newValue)
        {
            var picker = control as zennetraPicker;

            if (picker.ItemsSource != null)
            {
                // loop the item list
                foreach (var item in picker.ItemsSource)
                {
                    var propertyList = GetItemProperties(item);

                    // loop the property list check whether actualItemName available in item source.
                    foreach (var property in propertyList)
                    {
                        if (property.Name == picker.ActualItemName)
                        {
                            var value = property.GetValue(item)?.ToString();
                            if (newValue == value)
                            {
                                picker.SelectedItem = item;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Actual Item Name of <see cref="Picker"/>.
        /// </summary>
        public string ActualItemName
        {
            get
            {
                return (string)GetValue(ActualItemNameProperty);
            }

            set
            {
                if (string.Equals(ActualItemName, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ActualItemNameProperty, value);
                OnPropertyChanged();
            }
        }

        #region Bindable properties
        /// <summary>
        /// Bindable property of <see cref="SelectedActualItem"/>.
        /// </summary>
        public static BindableProperty SelectedActualItemProperty =
            BindableProperty.Create<zennetraPicker, string>(o => o.SelectedActualItem, null, BindingMode.TwoWay, null, OnSelectedActualItemChange);

        /// <summary>
        /// Bindable property of <see cref="ActualItemName"/>.
        /// </summary>
        public static readonly BindableProperty ActualItemNameProperty = BindableProperty.Create(
       "ActualItemName", typeof(string), typeof(zennetraPicker), "Name",BindingMode.OneWay);
        #endregion
    }
}
