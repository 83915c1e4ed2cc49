/*
 * A Picker that keeps SelectedActualItem, a string bound two-way, in step with the chosen item.
 * When the selection changes, it reads the chosen item's public field named by ActualItemName and
 * stores that field's text in SelectedActualItem. When SelectedActualItem is set while nothing is
 * selected, the items are searched for one whose field has that text, and that item becomes the
 * selection. Both directions use reflection over public fields only, so properties on the items
 * are never matched.
 */
using System;
using Xamarin.Forms;

namespace UIComponent.Shared
{
    public class zennetraPicker : Picker
    {
        public static BindableProperty SelectedActualItemProperty =
            BindableProperty.Create<zennetraPicker, string>(o => o.SelectedActualItem, null, BindingMode.TwoWay, null, OnSelectedActualItemChange);

        public zennetraPicker()
        {
            SelectedIndexChanged += ZennetraPicker_SelectedIndexChanged;
        }

        private void ZennetraPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = sender as zennetraPicker;
            if (picker.SelectedIndex != -1)
            {
                // SelectedItem is taken from ItemsSource by index, which assumes ItemsSource is
                // set. With ActualItemName "Name" and an item whose Name field is 7,
                // SelectedActualItem becomes "7".
                picker.SelectedItem = picker.ItemsSource[picker.SelectedIndex];
                foreach (var p in GetItemFields(picker.SelectedItem))
                {
                    if(p.Name == ActualItemName)
                    {
                        SelectedActualItem = p.GetValue(picker.SelectedItem)?.ToString();
                    }
                }
            }
        }

        private static System.Reflection.FieldInfo[] GetItemFields(object selecteditem)
        {
            return selecteditem.GetType().GetFields();
        }

        public string SelectedActualItem
        {
            get { return (string)GetValue(SelectedActualItemProperty); }
            set { SetValue(SelectedActualItemProperty, value); }
        }

        private static void OnSelectedActualItemChange(BindableObject control, string oldValue, string newValue)
        {
            var picker = control as zennetraPicker;
            // Runs only when nothing is selected, which also stops the value written by the
            // selection handler from starting another search. If several items match, the last one
            // wins.
            if (picker.SelectedItem == null && picker.ItemsSource != null)
            {
                foreach (var item in picker.ItemsSource)
                {
                    foreach (var itemType in GetItemFields(item))
                    {
                        if(itemType.Name == picker.ActualItemName)
                        {
                            string i = itemType.GetValue(item)?.ToString();
                            if(newValue == i)
                            {
                                picker.SelectedItem = item;
                            }
                        }
                    }
                }
            }
        }

        public static readonly BindableProperty ActualItemNameProperty =
       BindableProperty.Create(propertyName: "ActualItemName",
                                      returnType: typeof(string),
                                      declaringType: typeof(zennetraPicker),
                                      defaultValue: "Name",
                                      defaultBindingMode: BindingMode.TwoWay);

        public string ActualItemName
        {
            get => (string)GetValue(ActualItemNameProperty);
            set => SetValue(ActualItemNameProperty, value);
        }
    }
}
