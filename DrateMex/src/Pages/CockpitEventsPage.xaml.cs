/*
 * Forwards taps on the view's two event lists to its bound AvailableEventsPageModel, which shows
 * or hides the tapped event's description, with active and past events handled by separate
 * page-model methods.
 */
using DrateMex.Models;
using DrateMex.PageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitEventsPage : ContentView
    {
        public CockpitEventsPage()
        {
            InitializeComponent();
            this.BindingContextChanged += CockpitEventsPage_BindingContextChanged;
            ActiveEventsListView.ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)new EventItemTemplate(this).LoadDataTemplate() });
            EventsLogListView.ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)new EventItemTemplate(this).LoadDataTemplate() });
        }

        void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item that is not a DeviceEventsModel becomes null but is still passed on;
            // the tap is ignored only when the BindingContext is not an AvailableEventsPageModel.
            DeviceEventsModel selectedItem = e.Item as DeviceEventsModel;
            (this.BindingContext as AvailableEventsPageModel)?.ShowOrHideActiveEventDescription(selectedItem);
        }

        void EventsLogListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DeviceEventsModel selectedItem = e.Item as DeviceEventsModel;
            (this.BindingContext as AvailableEventsPageModel)?.ShowOrHidePastEventDescription(selectedItem);
        }
    }
}
