/*
 * Android renderer that recolors each progress bar from two app-wide color resources when an
 * element is attached: one tints the whole drawable, the other the filled portion.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AProgressBar = Android.Widget.ProgressBar;

namespace altaLin.Renderers.Droid
{

    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        public CustomProgressBarRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            Control.ProgressDrawable.SetTint(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ProgressbarBackgroundColor"]).ToAndroid());
            // Src mode replaces the drawable's own pixels with the tint instead of blending them,
            // so the background resource color shows unchanged.
            Control.ProgressDrawable.SetTintMode(PorterDuff.Mode.Src);

            // The tint list covers only the progress part, so it draws over the flat background
            // tint.
            Control.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ProgressbarForegroundColor"]).ToAndroid());

            Control.ScaleY = 1f;
        }
    }
}
