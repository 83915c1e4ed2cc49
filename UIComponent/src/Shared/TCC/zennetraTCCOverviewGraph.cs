/*
 * Draws a read-only TCC graph. Each paint sizes the plot exactly like the configuration graph,
 * then draws only the two axes and, unless IsAEPOff is set, the cosine curve, its translucent CCL
 * band and the AEP and ASP lines. There are no grid, labels, handles or touch handling.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TCC
{
    public class zennetraTCCOverviewGraph : zennetraTCCGraphBase
    {
        /// <summary>
        /// Widthofbar, WidthForUse and HeightForEachValue are recomputed before SetASPAndAEPValue
        /// runs, because the curve geometry is built from them. With the default span of 185 and a
        /// 600 px high canvas, the plot covers rows 50 to 550 at about 2.70 px per unit.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            Widthofbar = info.Width - widthbarOffset;
            WidthForUse = Widthofbar + WidthForUseOffset;
            var height = info.Height - heightOffset;
            var step = Widthofbar / XMaxValue;
            HeightForEachValue = (height - heightOffset) / (float)TCCYMaxValue;
            var xSpan = (float)CCLValue - (float)CCLLowValue;
            canvas.Clear();
            var strokePaint = new SKPaint();
            strokePaint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.StrokeWidth = 3;
            var point = new SKPoint(offsetForWidth, height);
            var vertical = new SKPath();
            vertical.MoveTo(point);
            vertical.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(vertical, strokePaint);
            var horizontal = new SKPath();
            horizontal.MoveTo(point);
            horizontal.LineTo(WidthForUse, height);
            canvas.DrawPath(horizontal, strokePaint);
            // paint1 blends with DstOut, so the AEP and ASP lines clear pixels along their rows
            // and cut through the band.
            var paint1 = new SKPaint();
            paint1.BlendMode = SKBlendMode.DstOut;
            paint1.Style = SKPaintStyle.Stroke;
            paint1.StrokeWidth = 3;
            paint1.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            
            var points = SetASPAndAEPValue(Widthofbar,  (float)height).ToArray();
            if (!IsAEPOff)
            {
                // The second pass over the same points widens the stroke to xSpan value units on
                // each side of the curve.
                canvas.DrawPoints(SKPointMode.Polygon, points, strokePaint);
                strokePaint.StrokeWidth = (float)(xSpan * HeightForEachValue * 2); // Compare Width with aep and asp
                strokePaint.Color = Color.FromHex("#4D7295C2").ToSKColor();
                strokePaint.BlendMode = SKBlendMode.DstATop;
                canvas.DrawPoints(SKPointMode.Polygon, points, strokePaint);
                // Draw horizontal line to show the AEP
                var aepY = (float)((AEPHighValue - AEPValue) * HeightForEachValue) + heightOffset;
                // Both rows take AEPHighValue as the top at heightOffset, matching the grid of the
                // configuration graph.
                canvas.DrawLine(offsetForWidth, aepY, WidthForUse, aepY, paint1);
                
                
                // Draw horizontal line to show the ASP
                var aspY = (float)(AEPHighValue - ASPValue) * HeightForEachValue + heightOffset;
               
                canvas.DrawLine(offsetForWidth, aspY, WidthForUse, aspY, paint1);
            
               
            }
            vertical.Dispose();
            horizontal.Dispose();
            paint1.Dispose();
            strokePaint.Dispose();
        }

    }
}
