/*
 * Draws a time graph on a SkiaSharp canvas: faint axes and grid with descending scale labels, a
 * dotted cosine curve spanning the band between the low and high limits, an optional second curve
 * narrowed by the coF offset, and a straight line at the offset value. OnPaintSurface first sets
 * the pixel scales from the surface size, the limits and the inherited XMaxValue. GetCosinePoints
 * then reads those scales, so it has to run after them within the same paint. Any property change
 * invalidates the surface, which repaints everything from the current values.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TN
{
    public class zennetraTNOffsetGraph : zennetraParameterOverviewGraph
    {
        #region ' Private Data '

        /// <summary>
        /// Every tenth x step gets a vertical grid line and a label.
        /// </summary>
        public const int GapInXAxis = 10;
        /// <summary>
        /// Used both as the pixel lift of the x labels above the bottom edge and as the number of
        /// value units between horizontal grid lines.
        /// </summary>
        public const int GapInYAxis = 30;
        /// <summary>
        /// Top margin of the plot; it is also subtracted from the surface height to get the row of
        /// the bottom axis.
        /// </summary>
        float heightOffset = 50;
        /// <summary>
        /// Pixel x of the vertical axis; both grid loops start their lines here.
        /// </summary>
        private const float offsetForWidth = 90;
        private const float widthbarOffset = 150;
        private const float WidthForUseOffset = 92;
        private const float CosineGraphHeightOffset = 52;
        private const float XStartOffset = 100;
        private const float OffsetForLine = 60;
        private const float OffsetXAxisText = 50;
        /// <summary>
        /// Set in OnPaintSurface and read by GetCosinePoints, so the curve follows the most
        /// recently measured surface width.
        /// </summary>
        float WidthForUse, Widthofbar;

        #endregion ' Private Data '

        #region ' Exposed Data '

        #region TNY MaxValue
        /// <summary>
        /// Vertical span in value units; with limits 1500 and -500 it is 2000, because the absolute
        /// value makes a negative low limit widen the span.
        /// </summary>
        public double TNYMaxValue
        {
            get { return TNXAxisHighLimit + Math.Abs(TNXAxisLowLimit); }
        }
        #endregion

        #region TNXAxisHighLimit
        /// <summary>gets or sets TNXAxis high limit </summary>
        public float TNXAxisHighLimit
        {
            // The value is stored as a float and unboxed as a float before ConvertValue; the
            // result is cast back to float.
            get { return (float)ConvertValue((float)GetValue(TNXAxisHighLimitProperty)); }
            set { SetValue(TNXAxisHighLimitProperty, value); }
        }
        #endregion TNXAxisHighLimit

        #region TNXAxisLowLimit
        /// <summary>gets or sets TNXAxis low limit</summary>
        public double TNXAxisLowLimit
        {
            get { return ConvertValue((double)GetValue(TNXAxisLowLimitProperty)); }
            set { SetValue(TNXAxisLowLimitProperty, value); }
        }
        #endregion TNXAxisLowLimit

        #region OffsetcoFValue

        public double OffsetcoFValue
        {
            get { return ConvertValue((double)GetValue(OffsetcoFValueProperty)); }
            set { SetValue(OffsetcoFValueProperty, value); }
        }
        #endregion

        #endregion ' Exposed Data '

        #region ' Event Handler '
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;

            // For a surface 1150 px wide, Widthofbar is 1000 and WidthForUse is 1092, so the
            // horizontal axis ends 58 px from the right edge.
            Widthofbar = info.Width - widthbarOffset;
            WidthForUse = Widthofbar + WidthForUseOffset;
            var Height = info.Height - heightOffset;
            var WidthForEachValue = Widthofbar / XMaxValue;

            // The plot runs from row heightOffset down to Height, so one value unit takes
            // (info.Height - 100) / TNYMaxValue pixels; a 1100 px tall surface with a span of 2000
            // gives 0.5 px.
            HeightForEachValue = (float)(Height - heightOffset) / (float)TNYMaxValue;
            canvas.Clear();
            // Stops before drawing anything else when the surface is 150 px wide or less; with a
            // non-positive step the x grid loop below would never advance.
            if (WidthForEachValue <= 0) return;

            var baseLine = new SKPaint();
            baseLine.IsAntialias = true;
            baseLine.IsDither = true;
            baseLine.Style = SKPaintStyle.Fill;
            baseLine.Color = SKColors.Orange;
            baseLine.Dispose();

            var AxisPheripherypaint = new SKPaint();
            // Axis colour from the app resources at alpha 76 of 255; the same paint later draws
            // the base curve before its colour is changed.
            AxisPheripherypaint.Color = (((Color)Xamarin.Forms.Application.Current.Resources["GraphAxisColor"]).ToSKColor()).WithAlpha(76);
            AxisPheripherypaint.Style = SKPaintStyle.Stroke;
            AxisPheripherypaint.StrokeWidth = 3;

            int xCount = 0;
            var BtmLeftCornerPoint = new SKPoint(offsetForWidth, Height);
            var path1 = new SKPath();
            path1.MoveTo(BtmLeftCornerPoint);
            path1.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(path1, AxisPheripherypaint);
            path1.Dispose();

            var path = new SKPath();
            path.MoveTo(BtmLeftCornerPoint);
            path.LineTo(WidthForUse, Height);
            canvas.DrawPath(path, AxisPheripherypaint);
            path.Dispose();


            var Textpaint = new SKPaint();
            Textpaint.Style = SKPaintStyle.Fill;
            Textpaint.Color = ((Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            Textpaint.TextSize = 25;
            Textpaint.StrokeWidth = 8;
            Textpaint.Dispose();

            // Steps one value unit at a time from the vertical axis to the right end; the labels
            // count down, so the leftmost reads XMaxValue and the one XMaxValue steps to the right
            // reads 0.
            for (float i = offsetForWidth; i < WidthForUse; i += WidthForEachValue)
            {
                // The span is 2 px wider than Widthofbar, so the loop can take a step past
                // XMaxValue; the bound keeps such a step from getting a negative label.
                if (xCount <= XMaxValue && xCount % GapInXAxis == 0)
                {
                    canvas.DrawLine(i, heightOffset, i, Height, paint);
                    canvas.DrawText((XMaxValue - xCount).ToString(), i, (args.Info.Height - GapInYAxis), TextPaint);
                }
                xCount++;
            }
            int yCount = 0;

            // Same scheme vertically: a grid line every 30 value units, labelled downward from
            // TNXAxisHighLimit, e.g. 1500, 1470, 1440.
            for (float j = heightOffset; j < Height; j += HeightForEachValue)
            {
                if (yCount <= TNYMaxValue && yCount % GapInYAxis == 0)
                {
                    canvas.DrawLine(offsetForWidth, j, WidthForUse, j, paint);
                    canvas.DrawText(ToFormatedDisplay(TNXAxisHighLimit - yCount), 20, j, TextPaint);
                }
                yCount++;
            }

            // Both calls depend on Widthofbar and HeightForEachValue as set above.
            var points = GetArcPoints(false).ToArray();
            var pointsForOffset = GetArcPoints(true).ToArray();

            // The points are one pixel apart, so the 3 px stroke renders them as a dotted curve.
            canvas.DrawPoints(SKPointMode.Points, points, AxisPheripherypaint);

            AxisPheripherypaint.Color = ((Color)Xamarin.Forms.Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor();
            // dotted cosine lines
            if (OffsetcoFValue != 0)
            {
                // With a zero offset, GetCosinePoints returns the same points as the base curve,
                // so nothing extra is drawn.
                canvas.DrawPoints(SKPointMode.Points, pointsForOffset, AxisPheripherypaint);
            }
            AxisPheripherypaint.Dispose();

            var paintOffSetline = new SKPaint();
            paintOffSetline.Style = SKPaintStyle.Stroke;
            paintOffSetline.StrokeWidth = 3;
            paintOffSetline.Color = ((Color)Xamarin.Forms.Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor();
            // draw coF line (The straight line)
            var y = ((float)(TNXAxisHighLimit - OffsetcoFValue) * HeightForEachValue) + heightOffset;
            // The row maps a value as (high limit minus value) times pixels per unit plus the top
            // margin; an offset of 500 with a high limit of 1500 at 0.5 px per unit lands on row
            // 550.
            canvas.DrawLine(offsetForWidth, y, WidthForUse, y, paintOffSetline);
            canvas.DrawText("coF", WidthForUse, y, TextPaint);

            paintOffSetline.StrokeWidth = 1;
            paintOffSetline.Color = ((Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            canvas.DrawText("Time", info.Width - 50, info.Height - 40, TextPaint);
            // A set unit is drawn and saved in the shared static, so a graph without its own unit
            // shows the last unit any graph stored.
            if (YAxisUnit != null)
            {
                canvas.DrawText(YAxisUnit, 80, 30, TextPaint);
                zennetraParameterOverviewGraph.CurrentDisplayYUnit = YAxisUnit;
            }
            else
            {
                canvas.DrawText(zennetraParameterOverviewGraph.CurrentDisplayYUnit, 80, 30, TextPaint);
            }
            paintOffSetline.Dispose();
        }

        /// <summary>Occurs when any Bindable property is changed</summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Repaints on every property change, including the limits and the offset, so the graph
            // follows its bindings.
            InvalidateSurface();
        }
        #endregion ' Event Handler '

        #region ' Private Property '
        /// <summary>
        /// Builds a new faint grid paint on each access.
        /// </summary>
        private SKPaint paint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = ((Color)Xamarin.Forms.Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(25),
                    StrokeWidth = 1,
                };
            }
        }

        /// <summary>
        /// Builds a new label paint on each access, using the inherited typeface.
        /// </summary>
        private SKPaint TextPaint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Xamarin.Forms.Application.Current.Resources["DefaultGraphValueColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 1,
                    Typeface = _sKTypeface,
                };
            }
        }
        #endregion ' Private Property '

        #region ' Private Method '

        /// <summary>Gets the points</summary>
        /// <returns>The points</returns>
        private List<SKPoint> GetArcPoints(bool isOffsetLine)
        {
            return GetCosinePoints(isOffsetLine);
        }

        /// <summary>Calculates the cosine curve points</summary>
        /// <param name="isOffsetLine">Whether the curve is shifted by the offset value</param>
        private List<SKPoint> GetCosinePoints(bool isOffsetLine)
        {
            // The curve runs 10 units inside each limit, e.g. from 1490 down to -490 with limits
            // 1500 and -500.
            float h, l;
            h = TNXAxisHighLimit - 10;
            l = (float)TNXAxisLowLimit + 10;

            // The offset curve pulls both ends inward by the offset; an offset of 100 gives 1390
            // and -390.
            if (!(OffsetcoFValue == 0) && isOffsetLine == true)
            {
                h -= (float)OffsetcoFValue;
                l += (float)OffsetcoFValue;
            }

            float max = TNXAxisHighLimit;

            float min = 10;
            // rightXpoint plus LeftXpoint equals Widthofbar - 10, which is the period, and the
            // loop below covers exactly that range, so one full cosine cycle is drawn.
            float rightXpoint = Widthofbar / 2 - min;
            float LeftXpoint = Widthofbar / 2;
            float amp;
            // Half the band height in pixels; taking the absolute difference keeps it non-negative
            // when a large offset makes l exceed h.
            amp = ((l > h) ? (float)(l - h) * HeightForEachValue / 2 : (float)(h - l) * HeightForEachValue / 2);

            float period = rightXpoint + LeftXpoint;
            // max - h is the inset of h from the top in value units, so baseShift is the pixel row
            // of h, two pixels below where the grid mapping (which adds 50) places it.
            float baseShift = (float)((max - h) * HeightForEachValue) + CosineGraphHeightOffset;

            // Puts the first point at x 95, just right of the vertical axis at 90.
            float xShift = rightXpoint + 95;

            var points = new List<SKPoint>();

            for (float x = -rightXpoint; x <= LeftXpoint; x++)
            {
                // At x 0 the cosine is 1 and y equals baseShift, the row of h; at both ends it is
                // -1 and y equals baseShift plus twice amp, the row of l, so the curve peaks in
                // the middle. With Widthofbar 1000 this gives 991 points from x 95 to 1085.
                double y = ((double)Math.Cos(2 * x * Math.PI / period) * -amp + amp + baseShift);
                points.Add(new SKPoint((x + xShift), (float)y));
            }
            return points;
        }
        #endregion ' Private Method '

        /// <summary>Initializes a new instance of the <see cref="zennetraTNOffsetGraph"/> class.</summary>
        public zennetraTNOffsetGraph()
        {
        }
        #region Bindable properties
        /// <summary>The T N x axis high limit property</summary>
        public static readonly BindableProperty TNXAxisHighLimitProperty =
          BindableProperty.Create(
          "TNXAxisHighLimit",                     // Name of the Property
          typeof(float),                           // Type of the Property
          typeof(zennetraParameterOverviewGraph),       // TypeOfTheComponentInAny its derivatives classes
          (float)1500, BindingMode.TwoWay);         // default Value and default Binding Type 
        /// <summary>The T N x axis low limit property</summary>
        public static readonly BindableProperty TNXAxisLowLimitProperty =
          BindableProperty.Create(
          "TNXAxisLowLimit",                     // Name of the Property
          typeof(double),                           // Type of the Property
          typeof(zennetraParameterOverviewGraph),       // TypeOfTheComponentInAny its derivatives classes
          (double)(-500), BindingMode.TwoWay);         // default Value and default Binding Type 
        /// <summary>
        /// The default of 0 means no offset curve is drawn and the coF line sits on the row for
        /// value zero.
        /// </summary>
        public static readonly BindableProperty OffsetcoFValueProperty =
               BindableProperty.Create(
               "OffsetcoFValue",                     // Name of the Property
               typeof(double),                           // Type of the Property
               typeof(zennetraTNOffsetGraph),       // TypeOfTheComponentInAny its derivatives classes
               0.00, BindingMode.TwoWay);         // default Value and default Binding Type 
        #endregion

    }
}
