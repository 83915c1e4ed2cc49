// Stand-in for SkiaSharp.Views.Forms.Extensions: Xamarin.Forms colour to Skia colour.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        private static byte ToByte(double component)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
        }
    }
}
