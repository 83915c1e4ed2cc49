/*
 * Restyles tab headings and bar colors of a tabbed page once the renderer is attached to a window.
 * It walks the TabLayout's view tree down to each tab's TextView and replaces it with a new
 * TextView that carries the same text, sized by device idiom and colored from app resources. After
 * the tabs it sets the page's bar background and text colors from the ActionBarColor and
 * DefaultTextColor resources.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace altaLin.Droid.Renderers
{
    public class CustomTabbedPage : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        public CustomTabbedPage(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// The tab views are searched only after base.OnAttachedToWindow has run. A layout without
        /// the sliding_tabs TabLayout skips all styling, including the bar colors.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            //set custom text on tabs

            base.OnAttachedToWindow();
            var tabLayout = FindViewById<Google.Android.Material.Tabs.TabLayout>(Resource.Id.sliding_tabs);
            if (tabLayout == null)
                return;
            // The walk goes from the TabLayout to each child ViewGroup, then each LinearLayout
            // inside it, then each TextView. Views of other types at any level are skipped.
            for (int i = 0; i < tabLayout.ChildCount; ++i)
            {
                if (tabLayout.GetChildAt(i) is ViewGroup)
                {
                    ViewGroup tabChild = (ViewGroup)tabLayout.GetChildAt(i);
                    for (int j = 0; j < tabChild.ChildCount; ++j)
                    {
                        if (tabChild.GetChildAt(j) is LinearLayout)
                        {
                            LinearLayout linearLayout = (LinearLayout)tabChild.GetChildAt(j);
                            for (int k = 0; k < linearLayout.ChildCount; ++k)
                            {
                                if (linearLayout.GetChildAt(k) is TextView)
                                {
                                    TextView textView = (TextView)linearLayout.GetChildAt(k);
                                    // The original TextView is removed and a fresh one is appended
                                    // to the end of the same LinearLayout. The heading then shows
                                    // only the original text plus the settings below, with no
                                    // other styling from the old view.
                                    linearLayout.RemoveView(textView);
                                    TextView native_text_view = new TextView(this.Context);

                                    // TextSize is in scaled pixels: 14 on phones and other idioms,
                                    // 18 on tablets.
                                    if (Device.Idiom == TargetIdiom.Phone) //for Phone
                                    {
                                        native_text_view.TextSize = 14f;
                                    }
                                    else if (Device.Idiom == TargetIdiom.Tablet) //for Tablts
                                    {
                                        native_text_view.TextSize = 18f;
                                    }
                                    else //for Other devices
                                    {
                                        native_text_view.TextSize = 14f;
                                    }

                                    // Indexing Resources throws if DefaultTextColor is absent, and
                                    // that also stops the bar colors below from being set.
                                    native_text_view.SetTextColor(((Color)Application.Current.Resources["DefaultTextColor"]).ToAndroid());//set tab heading color

                                    native_text_view.Text = textView.Text;
                                    native_text_view.SetAllCaps(false);//stop the text from uppercase
                                    native_text_view.TextAlignment = Android.Views.TextAlignment.Center;
                                    native_text_view.Gravity = GravityFlags.Center;
                                    linearLayout.AddView(native_text_view);

                                }
                            }
                        }
                    }
                }
            }

            //settings for Navigation bar color and heading
            Element.BarBackgroundColor = (Color)Application.Current.Resources["ActionBarColor"]; //set navigation bar color for android
            Element.BarTextColor = (Color)Application.Current.Resources["DefaultTextColor"]; //set navigation bar heading text

        }
    }
}
