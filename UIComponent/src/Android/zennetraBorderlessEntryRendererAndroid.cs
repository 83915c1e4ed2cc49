/*
 * Gives the Android text box of zennetraBorderlessEntry a transparent background, no padding and
 * no suggestions, and keeps the caret at the end of the text. OnElementChanged sets up the native
 * control once it exists. After that, the focus and click handlers both move the selection to the
 * text length.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using UIComponent.Android;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(zennetraBorderlessEntry), typeof(zennetraBorderlessEntryRendererAndroid))]
namespace UIComponent.Android
{
    public class zennetraBorderlessEntryRendererAndroid : EntryRenderer
    {
        public zennetraBorderlessEntryRendererAndroid(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // A plain transparent drawable replaces the default background, which removes the
                // underline the platform normally draws.
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);
                Control.SetPadding(0, 0, 0, 0);
                Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
                Control.FocusChange -= Control_FocusChange;
                Control.Click -= Control_Click;
                Control.FocusChange += Control_FocusChange;
                Control.Click += Control_Click;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.FocusChange -= Control_FocusChange;
                Control.Click -= Control_Click;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tapping a box that already has focus also sends the caret to the end; for text "abc" it
        /// lands at index 3.
        /// </summary>
        private void Control_Click(object sender, System.EventArgs e)
        {
            if (Control.HasFocus)
            {
                Control.SetSelection(Control.Text.Length);
            }
        }

        private void Control_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                Control.SetSelection(Control.Text.Length);
            }
        }

    }
}
