/*
 * Draws the Android control for zennetraEntry as an underlined box whose line colour follows
 * focus. OnElementChanged sets the input flags, cursor and padding, then UpdateBottomLine tints
 * the line. OnElementPropertyChanged applies that tint again when focus or ErrorState changes.
 */
using Android.Content;
using Android.OS;
using System.ComponentModel;
using UIComponent.Android;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(zennetraEntry), typeof(zennetraEntryRendererAndroid))]
namespace UIComponent.Android
{
    public class zennetraEntryRendererAndroid : EntryRenderer
    {
        public zennetraEntryRendererAndroid(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Returns when the renderer is being moved to a new element, so this setup runs
                // only for the first attached element.
                if (Control == null || Element == null || e.OldElement != null)
                {
                    return;
                }
                // Both flags are OR-ed into one input type, which turns suggestions off.
                Control.InputType = global::Android.Text.InputTypes.TextFlagNoSuggestions | global::Android.Text.InputTypes.TextVariationPassword;
                if (Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Q)
                {
                    // On API 29 and later the cursor drawable is set from resource id 0.
                    Control.SetTextCursorDrawable(0);
                }
                else
                {
                    Java.Lang.Reflect.Field field = Java.Lang.Class.FromType(typeof(global::Android.Widget.TextView)).GetDeclaredField("mCursorDrawableRes");
                }
                SetPadding();
                UpdateBottomLine();
            }
        }
        private void SetPadding()
        {
            // The cast assumes the element is a zennetraEntry. The values are raw pixels, so a
            // height of 100 and padding of 24, 24, 24, 10 look different across screen densities.
            if((Element as zennetraEntry).DefaultPadding)
            {
                Control.Gravity = global::Android.Views.GravityFlags.Bottom;
                Control.SetHeight(100);
                Control.SetPadding(24, 24, 24, 10);
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName || e.PropertyName == zennetraEntry.ErrorStateProperty.PropertyName)
            {
                UpdateBottomLine();
            }
        }
        void UpdateBottomLine()
        {
            try
            {
                var element = (zennetraEntry)Element;
                global::Android.Graphics.Color targetAndroidColor;
                if (element.IsFocused)
                    targetAndroidColor = element.FocusedLineColor.ToAndroid();
                else
                    targetAndroidColor = element.LineColor.ToAndroid();
                // SrcAtop keeps the shape of the existing background and paints the target colour
                // over it, so only the line changes colour. Any failure, such as a missing
                // background, is ignored and leaves the old tint.
                Control.Background.SetColorFilter(targetAndroidColor, global::Android.Graphics.PorterDuff.Mode.SrcAtop);
            }
            catch (System.Exception)
            {

            }
        }
    }
}
