/*
 * Keeps scroll and swipe gestures inside Forms WebViews by stopping parent views from intercepting
 * touches while a finger is down.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(altaLin.Droid.Renderers.WebViewRendererAndroid))]
namespace altaLin.Droid.Renderers
{
    public class WebViewRendererAndroid : WebViewRenderer
    {
        public WebViewRendererAndroid()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            // The touch handler is removed from the old element's control and added for the new
            // one, so a reused renderer keeps a single subscription.
            if (e.OldElement != null)
            {
                Control.Touch -= Control_Touch;
            }

            if (e.NewElement != null)
            {
                Control.Touch += Control_Touch;
            }
        }

        void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    // From Down until Up, a parent such as a scroll container cannot take over the
                    // gesture. Up hands interception back to the parent.
                    Control.Parent.RequestDisallowInterceptTouchEvent(true);
                    break;
                case MotionEventActions.Up:
                    Control.Parent.RequestDisallowInterceptTouchEvent(false);
                    break;
            }
            // Every event, whatever its action, is still passed to the WebView's own touch
            // handling so it scrolls and responds to taps.
            Control.OnTouchEvent(e.Event);
        }
    }
}
