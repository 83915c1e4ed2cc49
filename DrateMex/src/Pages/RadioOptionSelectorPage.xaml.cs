/*
 * Code-behind that forwards a tapped list row's name to the bound page model's SelectItem; taps on
 * the radio image instead reach the model through SelectCommand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DrateMex.Models;
using DrateMex.PageModels;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioOptionSelectorPage : ContentPage
    {
        public RadioOptionSelectorPage()
        {
            InitializeComponent();
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) return;
            // The cast assumes the list holds SelectableMenuItem entries; the null-conditional
            // call skips selection when BindingContext is missing or another type.
            var selModel = ((SelectableMenuItem)e.Item);
            (BindingContext as RadioOptionSelectorPageModel)?.SelectItem(selModel.Name);
        }
    }
}
