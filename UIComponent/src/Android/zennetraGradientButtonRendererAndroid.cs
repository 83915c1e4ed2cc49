/*
 * Renders zennetraGradientButton on Android with a top-to-bottom gradient background and a border
 * whose colours switch while the button is held down. The renderer subscribes once to the
 * element's Pressed and Released events, which flip the shared _pressed flag. Each state change,
 * and each new element, then calls SetBackgroundColor, which rebuilds the whole drawable from six
 * colour entries in the application resources.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using UIComponent.Android;
using UIComponent.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRendererAttribute(typeof(zennetraGradientButton), typeof(zennetraGradientButtonRendererAndroid))]
namespace UIComponent.Android
{
    class zennetraGradientButtonRendererAndroid : ButtonRenderer
    {
        /// <summary>
        /// True between Pressed and Released, which selects the clicked colour set.
        /// </summary>
        bool _pressed;
        /// <summary>
        /// Guards against subscribing the same handlers twice when OnElementChanged runs again for
        /// this renderer.
        /// </summary>
        bool _hasPressedEvent;
        public zennetraGradientButtonRendererAndroid(Context context) : base(context)
        {
            _pressed = false;
            _hasPressedEvent = false;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e?.OldElement is zennetraGradientButton oldBtn && _hasPressedEvent)
            {
                oldBtn.Released -= OnReleased;
                oldBtn.Pressed -= OnPressed;
                _hasPressedEvent = false;
            }

            var zennetraBtn = e?.NewElement as zennetraGradientButton;
            // The handlers move from the old element to each new zennetraGradientButton given to
            // this renderer.
            if (zennetraBtn != null && !_hasPressedEvent)
            {
                _hasPressedEvent = true;
                zennetraBtn.Released += OnReleased;
                zennetraBtn.Pressed += OnPressed;
            }

            if (Control != null)
            {
                SetBackgroundColor();
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && _hasPressedEvent && Element is zennetraGradientButton btn)
            {
                btn.Released -= OnReleased;
                btn.Pressed -= OnPressed;
                _hasPressedEvent = false;
            }
            base.Dispose(disposing);
        }
        private void OnPressed(object sender, EventArgs e)
        {
            _pressed = true;
            if (Control != null)
            {
                SetBackgroundColor();
            }
        }

        private void OnReleased(object sender, EventArgs e)
        {
            _pressed = false;
            if (Control != null)
            {
                SetBackgroundColor();
            }
        }
        /// <summary>
        /// Every key must exist and hold a Color. A missing key throws KeyNotFoundException and a
        /// wrong type throws an invalid cast; both are caught below, so the button keeps its
        /// previous background.
        /// </summary>
        private void SetBackgroundColor()
        {
            try
            {
                Xamarin.Forms.Color zennetraButtonStartColor = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonDefaultStartColor"];
                Xamarin.Forms.Color zennetraButtonEndColor = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonDefaultEndColor"];
                Xamarin.Forms.Color zennetraButtonStartColorClicked = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonClickedStartColor"];
                Xamarin.Forms.Color zennetraButtonEndColorClicked = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonClickedEndColor"];
                Xamarin.Forms.Color zennetraButtonBorderColor = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonDefaultBorderColor"];
                Xamarin.Forms.Color zennetraButtonBorderColorClicked = (Xamarin.Forms.Color)Application.Current.Resources["zennetraButtonClickedBorderColor"];
                int[] GradientColors = new int[2];
                global::Android.Graphics.Color BorderColor;
                if (!_pressed)
                {
                    GradientColors[0] = zennetraButtonStartColor.ToAndroid();
                    GradientColors[1] = zennetraButtonEndColor.ToAndroid();
                    BorderColor = zennetraButtonBorderColor.ToAndroid();
                    Control.SetBackgroundColor(Xamarin.Forms.Color.Blue.ToAndroid());
                }
                else
                {
                    GradientColors[0] = zennetraButtonStartColorClicked.ToAndroid();
                    GradientColors[1] = zennetraButtonEndColorClicked.ToAndroid();
                    BorderColor = zennetraButtonBorderColorClicked.ToAndroid();
                }
            
                // The gradient runs from GradientColors[0] at the top to GradientColors[1] at the
                // bottom. The element's CornerRadius rounds the corners, and the border is a 2
                // pixel stroke.
                GradientDrawable gradientBg = new GradientDrawable(GradientDrawable.Orientation.TopBottom, GradientColors);
                if (Element != null)
                    gradientBg.SetCornerRadius((float)Element.CornerRadius);
                gradientBg.SetStroke(2, BorderColor);

                Control.SetBackground(gradientBg);

                // Keeps Android from showing the button text in upper case.
                Control.SetAllCaps(false);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
