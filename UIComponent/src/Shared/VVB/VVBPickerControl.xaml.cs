/*
 * Code-behind for a popup that lists ProcessDataModel entries by ParameterName and tracks one
 * selected entry. Setting the item source fills the list through BindableLayout and highlights the
 * selected entry. Tapping an entry recolors the labels and sets the selection, which triggers
 * OnPropertyChanged again. ShowPopUp pushes the page onto the popup stack. Cancel pops it, and
 * confirm pops it and then raises DoneClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UIComponent.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
namespace UIComponent.Shared.VVB
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVBPickerControl : PopupPage
    {
        public VVBPickerControl()
        {
            InitializeComponent();
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) 
        { 
                
            // Every entry is faded first, so after the tap only the tapped label carries the
            // highlight color.
            foreach (View w in itemPicker.Children) { 
                (w as Label).TextColor= (Color)Application.Current.Resources["FadedTextColor"]; 
            }
            (sender as Label).TextColor = (Color)Application.Current.Resources["DefaultTextColor"]; 
            // The selection is matched by ParameterName against the label text. If names repeat,
            // the first match wins, and if nothing matches the selection becomes null.
            zennetraSelectedActualItem = zennetraItemSource.Where(a=>a.ParameterName.Equals((sender as Label).Text)).FirstOrDefault(); 

        }
         
        /// <summary>
        /// DoneClicked is raised only from confirm, after the popup has been popped, and it
        /// receives the tap's event args.
        /// </summary>
        public EventHandler DoneClicked; 


        public string zennetraCancelButtonText
        {
            get { return (string)GetValue(zennetraCancelButtonTextProperty); }
            set
            {
                SetValue(zennetraCancelButtonTextProperty, value);
            }
        }
        /// <summary>
        /// This caption reaches the label only through OnPropertyChanged, which reapplies both
        /// captions on every property change of the page.
        /// </summary>
        public static readonly BindableProperty zennetraCancelButtonTextProperty = BindableProperty.Create("zennetraCancelButtonText", typeof(string), typeof(VVBPickerControl), "CANCEL", BindingMode.OneWay, null, null, null, null, null);
        public string zennetraOKButtonText
        {
            get { return (string)GetValue(zennetraOKButtonTextProperty); }
            set
            {
                SetValue(zennetraOKButtonTextProperty, value);
            }
        }
        public static readonly BindableProperty zennetraOKButtonTextProperty = BindableProperty.Create("zennetraOKButtonText", typeof(string), typeof(VVBPickerControl), "CONFIRM", BindingMode.OneWay, null, null, null, null, null);

        
        public List<ProcessDataModel> zennetraItemSource
        {
            get { return (List<ProcessDataModel>)GetValue(zennetraItemSourceProperty); }
            set
            {
                SetValue(zennetraItemSourceProperty, value);
            }
        }
        public static readonly BindableProperty zennetraItemSourceProperty = BindableProperty.Create("zennetraItemSource", typeof(List<ProcessDataModel>), typeof(VVBPickerControl), null, BindingMode.OneWay, null, null, null, null, null);

         

        public ProcessDataModel zennetraSelectedActualItem
        {
            get { return (ProcessDataModel)GetValue(zennetraSelectedActualItemProperty); }
            set
            {
                SetValue(zennetraSelectedActualItemProperty, value);
            }
        }
        /// <summary>
        /// The TwoWay mode lets a binding on the caller's side receive a selection made by tapping.
        /// The change callback does nothing.
        /// </summary>
        public static BindableProperty zennetraSelectedActualItemProperty = BindableProperty.Create<VVBPickerControl, ProcessDataModel>(o => o.zennetraSelectedActualItem, default(ProcessDataModel), BindingMode.TwoWay, null, OnSelectedActualItemChange);
        private static void OnSelectedActualItemChange(BindableObject control, ProcessDataModel oldValue, ProcessDataModel newValue)
        {

        }
        /// <summary>
        /// Each property change can refresh the list, refresh the highlight, or both, and it always
        /// reapplies the button captions.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == zennetraItemSourceProperty.PropertyName)
            {
                // Setting the items source rebuilds the child labels, so the highlight has to be
                // applied after this call.
                BindableLayout.SetItemsSource(itemPicker, zennetraItemSource);
                SetSelectedItemColor();
            }
            if(propertyName == zennetraSelectedActualItemProperty.PropertyName)
            {
                SetSelectedItemColor();
            }
            SetLabelText(PosLabelControl, zennetraOKButtonText);
            SetLabelText(NegLabelControl, zennetraCancelButtonText);
        }

        private void SetLabelText(Label control, string text)
        {
            // An empty or null caption leaves the label's current text in place.
            if (!string.IsNullOrEmpty(text) && control !=null)
            {
                control.Text = text;
            }
        }
        private void SetSelectedItemColor()
        {
            // For example, with three items and the second one selected, index is 1 and the second
            // label is highlighted. A null source, or a selection missing from the list, gives -1
            // and no change.
            int index = zennetraItemSource?.IndexOf(zennetraSelectedActualItem) ?? -1;
            if (zennetraSelectedActualItem != null && index >= 0 && index < itemPicker.Children.Count)
            {
                foreach (View w in itemPicker.Children) {
                    (w as Label).TextColor = (Color)Application.Current.Resources["FadedTextColor"];
                }
                (itemPicker.Children[index] as Label).TextColor = (Color)Application.Current.Resources["DefaultTextColor"];
            }
        }

        public void HidePopUp()
        { 
            // The call is not awaited and removes the topmost popup.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        private void CancelClicked(object sender, EventArgs e)
        { 
            HidePopUp();
        }

        private void ConfirmClicked(object sender, EventArgs e)
        {
            HidePopUp(); 
            DoneClicked?.Invoke(this, e);
        }

        public void ShowPopUp()
        {
            try
            { 
                // The second argument animates the push. An exception thrown here is written to
                // the console, and the popup is not shown.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
