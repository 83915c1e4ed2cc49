/*
 * Base for multi-adapter views: it gives subclasses a Roboto family name, a typeface slot and
 * empty appearing and disappearing hooks to override.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace DrateMex.Pages.MultiAdapter.Common
{
    public class BaseContentView : ContentView
    {
        protected const string RobotoText = "Roboto";
        protected SKTypeface _sKTypeface;

        internal virtual void ViewIsAppearing()
        {
        }

        internal virtual void ViewIsDisappearing()
        {
        }
    }
}
