// Stand-in for SkiaSharp.Views.Forms.SKCanvasView (the package is not served). There is no native renderer
// headless: the view is drawn when it has a size and its surface is invalid, into an SKSurface of its size in
// the screen's pixels made with the served SkiaSharp, either on the next main-loop turn (when Xamarin.Forms has
// a platform) or when its picture is asked for (Snapshot). Touches come in through SendTouch, in those pixels.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        private bool surfaceInvalid = true;
        private bool drawPending;
        private bool drawing;
        private SKImage picture;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents
        {
            get { return (bool)GetValue(EnableTouchEventsProperty); }
            set { SetValue(EnableTouchEventsProperty, value); }
        }

        /// <summary>Marks the surface to be drawn again; the drawing never happens inside this call.</summary>
        public void InvalidateSurface()
        {
            surfaceInvalid = true;
            if (drawing || drawPending || Width <= 0 || Height <= 0)
                return;
            try
            {
                drawPending = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    drawPending = false;
                    Draw();
                });
            }
            catch (InvalidOperationException)
            {
                // No platform (Forms not initialised): the surface is drawn when Snapshot asks for it.
                drawPending = false;
            }
        }

        /// <summary>Draws the view if its surface is invalid and returns the last picture (null before it has a size).</summary>
        public SKImage Snapshot()
        {
            Draw();
            return picture;
        }

        /// <summary>Delivers a touch the way a platform renderer does: only when touch events are enabled.</summary>
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                OnTouch(e);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        private static double PixelsPerUnit()
        {
            try
            {
                return Device.Info.ScalingFactor;
            }
            catch (InvalidOperationException)
            {
                // No platform: one pixel a unit.
                return 1;
            }
        }

        private void Draw()
        {
            if (!surfaceInvalid || drawing || Width <= 0 || Height <= 0)
                return;
            var scale = PixelsPerUnit();
            var info = new SKImageInfo((int)Math.Round(Width * scale), (int)Math.Round(Height * scale));
            drawing = true;
            try
            {
                using (var surface = SKSurface.Create(info))
                {
                    surfaceInvalid = false;
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                    picture?.Dispose();
                    picture = surface.Snapshot();
                }
            }
            finally
            {
                drawing = false;
            }
        }
    }
}
