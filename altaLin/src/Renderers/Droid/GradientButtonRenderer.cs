/*
 * Android renderer that paints a GradientButton as a top-to-bottom gradient with a border, taking
 * its colors from app-wide resources. It subscribes to the element's Pressed and Released events,
 * which set or clear a shared flag and repaint. The flag picks the clicked or the default color
 * pair. Handlers are detached when the element is swapped or the renderer is disposed. Any failure
 * while looking up colors or drawing is caught and written to the console.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using DrateMex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace altaLin.Renderers.Droid
{

    public class GradientButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Set by OnPressed and cleared by OnReleased; SetBackgroundColor reads it to choose the
        /// color pair.
        /// </summary>
        bool _pressed;
        /// <summary>
        /// Stops handlers being attached twice; it is cleared whenever they are detached so that a
        /// new element can subscribe.
        /// </summary>
        bool _hasPressedEvent;

        public GradientButtonRenderer(Context context) : base(context)
        {
            this._pressed = false;
            this._hasPressedEvent = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Detaching from the outgoing element first stops its events from repainting this
            // renderer.
            GradientButton oldButton = e?.OldElement as GradientButton;
            if (oldButton != null)
            {
                oldButton.Released -= OnReleased;
                oldButton.Pressed -= OnPressed;
                this._hasPressedEvent = false;
            }

            GradientButton button = e?.NewElement as GradientButton;

            if (button != null && !this._hasPressedEvent)
            {
                this._hasPressedEvent = true;
                button.Released += OnReleased;
                button.Pressed += OnPressed;
            }

            if (Control != null)
            {
                // Paints the initial state once the native control exists.
                SetBackgroundColor();
            }
        }

        void OnPressed(object sender, EventArgs e)
        {
            _pressed = true;
            if (Control != null)
            {
                SetBackgroundColor();
            }
        }

        void OnReleased(object sender, EventArgs e)
        {
            _pressed = false;
            if (Control != null)
            {
                SetBackgroundColor();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the element still attached at disposal has its handlers removed here.
            if (disposing && Element is GradientButton button)
            {
                button.Released -= OnReleased;
                button.Pressed -= OnPressed;
                this._hasPressedEvent = false;
            }
            base.Dispose(disposing);
        }

        void SetBackgroundColor()
        {
            try
            {
                var startColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonDefaultStartColor"];
                var endColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonDefaultEndColor"];
                var startColorClick = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonClickedStartColor"];
                var endColorClick = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonClickedEndColor"];
                var borderColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonDefaultBorderColor"];
                var borderColorClick = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["zennetraButtonClickedBorderColor"];

                // Default colors; they are overwritten below when the button is pressed.
                int[] colors = new int[] { startColor.ToAndroid(), endColor.ToAndroid() };
                Android.Graphics.Color pColor = borderColor.ToAndroid();

                if (this._pressed)
                {
                    colors = new int[] { startColorClick.ToAndroid(), endColorClick.ToAndroid() };
                    pColor = borderColorClick.ToAndroid();
                }
                else
                {
                    Control.SetBackgroundColor(Xamarin.Forms.Color.Blue.ToAndroid());
                }

                // The first color sits at the top edge and the second at the bottom.
                var gradient = new GradientDrawable(
                    GradientDrawable.Orientation.TopBottom,colors);
                // Without an element the drawable keeps square corners.
                if (Element != null)
                    gradient.SetCornerRadius((float)Element.CornerRadius);
                // Border width is 2 pixels in whichever color was chosen above.
                gradient.SetStroke(2, pColor);

                Control.SetBackground(gradient);
                ((Android.Widget.TextView)Control).SetAllCaps(false);
            }
            catch (Exception ex)
            {
                // A missing or non-Color resource key fails in the casts above, before anything is
                // drawn, so the control keeps its previous background.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
