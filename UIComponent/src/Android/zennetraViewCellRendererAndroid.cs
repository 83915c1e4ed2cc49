/*
 * Adjusts the Android list that hosts each zennetraViewCell. Whenever a cell view is built inside
 * a ListView, the list's selector is set to a system grey colour resource and its cache colour
 * hint to the SelectedItemBg application resource.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using UIComponent.Android;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(zennetraViewCell), typeof(zennetraViewCellRendererAndroid))]
namespace UIComponent.Android
{
    class zennetraViewCellRendererAndroid : ViewCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cellView = base.GetCellCore(item, convertView, parent, context);
            var listview = parent as global::Android.Widget.ListView;
            if(listview != null)
            {
                listview.SetSelector(global::Android.Resource.Color.DarkerGray);
                listview.CacheColorHint = ((Color)Application.Current.Resources["SelectedItemBg"]).ToAndroid();
            }
            // The cell view itself is returned unchanged.
            return cellView;
        }
    }
}
