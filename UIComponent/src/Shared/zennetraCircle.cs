/*
 * A SkiaSharp canvas view that paints one filled, antialiased circle in the centre of its drawing
 * surface. Its radius and fill colour come from bindable properties. A change to zennetraColor
 * invalidates the surface, and OnPaintSurface then draws with the current values.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared
{
    public class zennetraCircle : SKCanvasView
    {
        /// <summary>
        /// The radius is in surface pixels; the default of 0 draws nothing visible.
        /// </summary>
        public static readonly BindableProperty zennetraRadiusProperty =
            BindableProperty.Create(
                                propertyName: "zennetraRadius",
                                returnType: typeof(float),
                                declaringType: typeof(zennetraCircle),
                                defaultValue: 0f,
                                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// A hex string read by Color.FromHex, such as "#FF0000". Null leaves the paint at its
        /// default colour.
        /// </summary>
        public static readonly BindableProperty zennetraColorProperty =
            BindableProperty.Create(nameof(zennetraColor),
                                                typeof(string),
                                                typeof(zennetraCircle), null,
                                                BindingMode.TwoWay);

        public static readonly BindableProperty zennetraShowThreeDotsProperty =
            BindableProperty.Create(
                                propertyName: "zennetraShowThreeDots",
                                returnType: typeof(bool),
                                declaringType: typeof(zennetraCircle),
                                defaultValue: false,
                                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty zennetraShowCloseIconProperty =
            BindableProperty.Create(
                                propertyName: "zennetraShowCloseIcon",
                                returnType: typeof(bool),
                                declaringType: typeof(zennetraCircle),
                                defaultValue: false,
                                defaultBindingMode: BindingMode.OneWay);

        public float zennetraRadius
        {
            get { return (float)GetValue(zennetraRadiusProperty); }
            set { SetValue(zennetraRadiusProperty, value); }
        }

        public string zennetraColor
        {
            get { return (string)GetValue(zennetraColorProperty); }
            set { SetValue(zennetraColorProperty, value); }
        }

        public bool zennetraShowThreeDots
        {
            get { return (bool)GetValue(zennetraShowThreeDotsProperty); }
            set { SetValue(zennetraShowThreeDotsProperty, value); }
        }

        public bool zennetraShowCloseIcon
        {
            get { return (bool)GetValue(zennetraShowCloseIconProperty); }
            set { SetValue(zennetraShowCloseIconProperty, value); }
        }

        /// <summary>
        /// Only zennetraColor forces a repaint; a new radius shows at the next repaint caused some
        /// other way.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == zennetraColorProperty.PropertyName)
            {
                InvalidateSurface();
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            // Integer division puts the centre on whole pixels: a 101 by 60 surface gives (50,
            // 30).
            var center = new SKPoint(x: info.Width / 2, y: info.Height / 2);

            // Antialiasing smooths the circle edge, and dithering smooths colour banding.
            SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                IsDither = true,
                Style = SKPaintStyle.Fill
            };
            if (zennetraColor != null)
            {
                paint.Color = Color.FromHex(zennetraColor).ToSKColor();
            }
            // The surface edges clip any radius larger than half the smaller side; for example,
            // radius 40 on a surface 60 pixels high is cut off at top and bottom.
            canvas.DrawCircle(center.X, center.Y, zennetraRadius, paint);
            paint.Dispose();

        }

        private void CreateCircleIcon(SKCanvas canvas, SKImageInfo info)
        {
            var center = new SKPoint(info.Width / 2, info.Height / 2);
        }

        private void CreateCloseIcon(SKCanvas canvas, SKImageInfo info)
        {
            var center = new SKPoint(info.Width / 2, info.Height / 2);
        }
    }
}
