/*
 * Gives CustomPicker controls bottom-aligned text and an underline tinted with the element's
 * LineColor. The color is applied once, when a new element is attached. Later property changes are
 * only written to the console, so a changed LineColor is not reapplied.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using altaLin.Droid.Renderers;
using DrateMex.Classes;
using DrateMex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRendererAndroid))]
namespace altaLin.Droid.Renderers
{
    public class CustomPickerRendererAndroid: PickerRenderer
    {
        private Android.App.AlertDialog _dialog;
        /// <summary>
        /// The attached element as CustomPicker, or null if it is another Picker type.
        /// </summary>
        CustomPicker zennetraPickerAndroid;
        IElementController ElementController => Element;
        public CustomPickerRendererAndroid(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // A detached renderer, with no new element, is left untouched.
            if (e.NewElement == null) return;
            zennetraPickerAndroid = e.NewElement as CustomPicker;
            if (e.NewElement != null && Control != null)
            {
                Control.Gravity = GravityFlags.Bottom;
                UpdateBottomLine();
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Console.WriteLine(e.PropertyName);
        }
        private void UpdateBottomLine()
        {
            try
            {
                // The cast throws if the element is not a CustomPicker. The exception is logged,
                // not rethrown, and the underline then keeps its default tint.
                var lineColor = ((CustomPicker)Element).LineColor.ToAndroid();
                Control.Background.SetColorFilter(lineColor, PorterDuff.Mode.SrcAtop);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
    }
}
