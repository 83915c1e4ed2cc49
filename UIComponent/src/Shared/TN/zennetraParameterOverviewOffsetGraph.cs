/*
 * Draws a variant of the parameter overview chart that insets the plot by fixed margins and plots
 * two cosine curves. One uses the high and low limits pulled in by 10 units each. The other, drawn
 * in a second resource color only when the converted offset coefficient is non-zero, pulls them in
 * further by that coefficient. OnPaintSurface sets the width and pixel-scale fields before the
 * curve method reads them, and every property change repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TN
{
    public class zennetraParameterOverviewOffsetGraph : zennetraParameterOverviewGraph
    {
        public const int GapInXAxis = 10;
        /// <summary>
        /// Hides the base GapInYAxis property with the constant 30, so the value read depends on
        /// the static type used to read it.
        /// </summary>
        public new const int GapInYAxis = 30;
        const float offsetForWidth = 90;
        const float widthbarOffset = 100;
        const float WidthForUseOffset = 92;
        const float heightOffset = 50;
        const float CosineGraphHeightOffset = 52;
        const float XStartOffset = 100;
        const float OffsetForLine = 60;
        const float OffsetXAxisText = 50;
        float WidthForUse;
        /// <summary>
        /// Separate from the base class's private field of the same name; set here on each paint
        /// and read by this class's GetCosinePoints.
        /// </summary>
        float Widthofbar;

        public zennetraParameterOverviewOffsetGraph()
        {
          
        }

        public static readonly BindableProperty OffsetcoFValueProperty =
            BindableProperty.Create(
                propertyName: "OffsetcoFValue",
                returnType: typeof(double),
                declaringType: typeof(zennetraParameterOverviewOffsetGraph),
                defaultValue: 0.0,
              defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The bound value passes through ConvertValue, so the main or AEP gradient and offset
        /// apply before it narrows the curve.
        /// </summary>
        public double OffsetcoFValue
        {
            get
            {
                return ConvertValue((double)GetValue(OffsetcoFValueProperty));
            }
            set
            {
                SetValue(OffsetcoFValueProperty, value);
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            var canvas = surface.Canvas;

            // For a 500 by 450 surface: Widthofbar is 400, the horizontal axis ends at x 492 and
            // lies at y 400, and the scale spreads the range over the 350 pixels between y 50 and
            // that axis.
            Widthofbar = info.Width - (XStartOffset);
            WidthForUse = Widthofbar + WidthForUseOffset;
            int Height = info.Height- (int)heightOffset;
            HeightForEachValue = ((float)(Height- heightOffset) / (float)(YMaxValue));
            canvas.Clear();

            SKPaint pathStroke = new SKPaint();
            pathStroke.IsAntialias = true;
            pathStroke.IsDither = true;
            pathStroke.Style = SKPaintStyle.Fill;
            pathStroke.Color = SKColors.Orange;

            SKPaint paint = new SKPaint();
            paint.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 3;
            SKPoint origin = new SKPoint(offsetForWidth, Height);
            SKPath drawingPath = new SKPath();
            drawingPath.MoveTo(origin);
            drawingPath.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(drawingPath, paint);
            SKPath drawingPath1 = new SKPath();
            drawingPath1.MoveTo(origin);
            drawingPath1.LineTo(WidthForUse, Height);
            canvas.DrawPath(drawingPath1, paint);



            SKPoint[] sKPoints = GetArcPoints(false).ToArray();
            SKPoint[] sKPoints2 = GetArcPoints(true).ToArray();

            // The main curve is drawn before the paint's color switches, so it keeps
            // DefaultTextColor while the offset curve gets GraphScaleValuesTextColor.
            canvas.DrawPoints(SKPointMode.Points, sKPoints, paint);

            paint.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor();
            // Both point sets are computed on every paint; with a zero offset the second would
            // only repeat the first.
            if (OffsetcoFValue != 0)
            {
                canvas.DrawPoints(SKPointMode.Points, sKPoints2, paint);
            }
            drawingPath.Dispose();
            drawingPath1.Dispose();
            paint.Dispose();
            pathStroke.Dispose();
        }

        /// <summary>
        /// The base override already repaints inside its try block, so this adds a second
        /// InvalidateSurface with no catch around it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            InvalidateSurface();
        }

        private List<SKPoint> GetArcPoints(bool isOffsetLine)
        {
            return GetCosinePoints(isOffsetLine);
        }

        /// <summary>
        /// The period is graphOffset + SV_Offset = Widthofbar - 10, and x runs from 95 to 95 plus
        /// that period. With default limits the curve spans 1490 to -490; an offset of 100 narrows
        /// this to 1390 and -390, shrinking the amplitude and adding 110 units' worth of pixels to
        /// coefficientC, which lowers the top.
        /// </summary>
        private List<SKPoint> GetCosinePoints(bool isOffsetLine)
        {
            float HighLimit = (float)XAxisHighLimit - GapInXAxis;
            float LowLimit = (float)XAxisLowLimit + GapInXAxis;
            if (OffsetcoFValue != 0 && isOffsetLine)
            {
                HighLimit = HighLimit - (float)OffsetcoFValue;
                LowLimit = LowLimit + (float)OffsetcoFValue;
            }
            float actualHighLimit = (float)(XAxisHighLimit);
            float xOffSet = 10;
            float graphOffset = Widthofbar / 2 - xOffSet;
            float SV_Offset = Widthofbar / 2;
            // Takes the absolute span, so an offset that pushes LowLimit above HighLimit still
            // gives a positive amplitude: high 490 and low 510 give a span of 20.
            float DisplayAmplitude = (float)(LowLimit > HighLimit ? ((float)(LowLimit - HighLimit) * HeightForEachValue) / 2 : ((float)(HighLimit - LowLimit) * HeightForEachValue) / 2);
            float coefficientB = graphOffset + SV_Offset;
            // The 52-pixel term places the curve's top just below the 50-pixel top margin.
            float coefficientC = (float)((actualHighLimit - HighLimit) * HeightForEachValue) + CosineGraphHeightOffset;

            float origin = graphOffset + 95;

            List<SKPoint> points = new List<SKPoint>();
            for (float i = -graphOffset; i <= SV_Offset; i++)
            {
                double y = (Math.Cos(2.0f * i * Math.PI / coefficientB)) * -DisplayAmplitude + DisplayAmplitude + coefficientC;
                points.Add(new SKPoint(i + origin, (float)y));
            }

            return points;
        }

    }
}
