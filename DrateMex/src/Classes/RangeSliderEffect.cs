/*
 * Routes a slider effect to the platform effect registered under that name.
 */
using Xamarin.Forms;

namespace DrateMex.Classes
{
    public class RangeSliderEffect : RoutingEffect
    {
        public RangeSliderEffect() : base("XamarinDocs.RangeSliderEffect") { }
    }
}
