/*
 * Copies the numbers chosen in two pickers into static BaseContentPage properties, so the choices
 * are shared state that other pages can read.
 */
namespace DrateMex.Pages.Common.DiagScreenPages {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DiagScreenConfig : BaseContentPage {

        public DiagScreenConfig() {
            this.InitializeComponent();
            PortsPicker.SelectedIndex = 0;
            // Set directly rather than read from the picker.
            BaseContentPage.SelectedPorts = 4;
            multiPortPicker.SelectedIndex = 0;
            // Handlers are attached only after the initial indexes are set, so those assignments
            // do not write the static values.
            PortsPicker.SelectedIndexChanged += PortsPicker_SelectedIndexChanged;
            multiPortPicker.SelectedIndexChanged += MultiPortPicker_SelectedIndexChanged;
            
        }

        private void MultiPortPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Convert.ToInt32 parses the selected item; a null item yields 0.
            BaseContentPage.SelectedMultiPort = Convert.ToInt32(((Picker)sender).SelectedItem);
        }

        private void PortsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
           BaseContentPage.SelectedPorts = Convert.ToInt32(((Picker)sender).SelectedItem);
        }
    }
}
