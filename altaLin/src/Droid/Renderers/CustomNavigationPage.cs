/*
 * Navigation page renderer that adds nothing to NavigationPageRenderer and only passes the context
 * to its base constructor.
 */
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace altaLin.Droid.Renderers
{
    public class CustomNavigationPage : NavigationPageRenderer
    {
        public CustomNavigationPage(Context context) : base(context)
        {
        }
    }
}
