/*
 * Draws a SkiaSharp chart with labelled axes and grid lines, a cosine-shaped curve of points, and
 * a horizontal line at LegLengthValue that ends in a round knob; dragging the knob vertically
 * changes LegLengthValue. OnPaintSurface recalculates the pixel sizes Widthofbar, WidthForUse and
 * HeightForEachValue on every paint, and GetArcPoints and OnTouch read them, so they rely on a
 * paint having already happened. Every property change calls InvalidateSurface, so a new
 * LegLengthValue set during a drag is redrawn at once. IsPressedInZone carries the drag from
 * Pressed through Moved until Released or Cancelled clears it.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.TN;
using Xamarin.Forms;

using Color = Xamarin.Forms.Color;

namespace UIComponent.Shared.LR
{
    /// <summary>
    /// zenneTra Physical Needs Graph class <see cref="zennetraParameterOverviewGraph"/>
    /// </summary>
    public class zennetraPhysicalNeedsGraph : zennetraParameterOverviewGraph
    {
        #region constants

        /// <summary>
        /// The gap in x axis
        /// </summary>
        public const int GapInXAxis = 10;

        #endregion

        #region  private Variables

        /// <summary>
        /// Top margin of the plot; HeightofBar also subtracts it from the canvas height, so the Y
        /// axis runs from y = 50 down to HeightofBar.
        /// </summary>
        private float heightOffset = 50;
        /// <summary>
        /// X pixel of the Y axis and the starting x of every vertical grid line.
        /// </summary>
        private const float offsetForWidth = 90f;
        /// <summary>
        /// Widthofbar = canvas width - 150 and WidthForUse = Widthofbar + 92; for a 1000 px wide
        /// canvas that gives 850 and 942, where 942 is the right end of the X axis and the leg
        /// length line.
        /// </summary>
        private const float widthbarOffset = 150;
        private const float WidthForUseOffset = 92;
        /// <summary>
        /// Recomputed on each paint and read afterwards by GetArcPoints and OnTouch.
        /// </summary>
        private float WidthForUse;
        private float Widthofbar;
    
        /// <summary>
        /// Added to the curve's vertical position in GetArcPoints, which places the curve's peak 2
        /// px below the leg length line.
        /// </summary>
        private const float CosineGraphHeightOffset = 52;
        private const float XStartOffset = 100f;
        private const float OffsetForLine = 60;
        /// <summary>
        /// Set when a press lands on the knob; it allows Moved events to change the value and turns
        /// the knob orange.
        /// </summary>
        private bool IsPressedInZone;
        /// <summary>
        /// Subtracted from the touch y in OnTouch; it equals heightOffset, so it undoes the top
        /// margin that the drawing adds.
        /// </summary>
        private const float OffsetXAxisText = 50f;

        #endregion

        #region Properties

        /// <summary>
        /// The leg length value property
        /// </summary>
        public static readonly BindableProperty LegLengthValueProperty =
                BindableProperty.Create(nameof(LegLengthValue), typeof(double), typeof(zennetraTNOffsetGraph), 0.0, BindingMode.TwoWay);

        /// <summary>
        /// Gets or Sets the leg length value.
        /// </summary>
        /// <value>
        /// The leg length value.
        /// </value>
        public double LegLengthValue
        {
            // The getter returns the stored value passed through ConvertValue, while the setter
            // stores whatever it is given unchanged.
            get { return ConvertValue((double)GetValue(LegLengthValueProperty)); }
            set { SetValue(LegLengthValueProperty, value); }
        }

        /// <summary>
        /// Gets the gap in Y axis between each labelled value.
        /// </summary>
        /// <value>
        /// The gap in Y axis.
        /// </value>
        public int LRGapInYAxis
        {
            // Step, in value units, between labelled horizontal grid lines; it is 1 below 60 and
            // at least 10 otherwise, so the modulo in OnPaintSurface never divides by zero.
            get
            {
                if (LRYMaxValue < 60)
                {
                    return 1;
                }
                else
                {
                    // The cast applies before the division, so with the defaults (span 1850) this
                    // gives 1850 / 60 = 30 in integer arithmetic, times 10 = 300.
                    return (int)LRYMaxValue/60 * GapInXAxis;
                }
            }
        }

        /// <summary>
        /// Gets the maximum y value.
        /// </summary>
        /// <value>
        /// The maximum y value.
        /// </value>
        public double LRYMaxValue
        {
            get
            {
                // Number of value units on the Y scale; the defaults 2000 and 150 give 1850, and a
                // low limit of -150 gives the same result.
                return LRXAxisHighLimit - Math.Abs(LRXAxisLowLimit);
            }
        }

        /// <summary>
        /// The high limit is a float with default 2000, while the low limit below is a double with
        /// default 150.
        /// </summary>
        public static readonly BindableProperty LRXAxisHighLimitProperty =
                BindableProperty.Create(nameof(LRXAxisHighLimit), typeof(float), typeof(zennetraParameterOverviewGraph), 2000f, BindingMode.TwoWay);

        /// <summary>
        /// Gets or Sets the highest and lowest values of Y axis
        /// </summary>
        /// <value>
        /// Highest value of the.
        /// </value>
        public float LRXAxisHighLimit
        {
            get { return (float)GetValue(LRXAxisHighLimitProperty); }
            set { SetValue(LRXAxisHighLimitProperty, value); }
        }

        /// <summary>
        /// The LRX axis low limit property
        /// </summary>
        public static readonly BindableProperty LRXAxisLowLimitProperty =
        BindableProperty.Create(nameof(LRXAxisLowLimit), typeof(double), typeof(zennetraParameterOverviewGraph), 150.0, BindingMode.TwoWay);

        /// <summary>
        /// Get or set the LRX axis low limit.
        /// </summary>
        public double LRXAxisLowLimit
        {
            get { return (double)GetValue(LRXAxisLowLimitProperty); }
            set { SetValue(LRXAxisLowLimitProperty, value); }
        }

        #endregion

        #region Overided Methods
        /// <summary>
        /// Called when [paint surface].
        /// </summary>
        /// <param name="args">The arguments.</param>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            Widthofbar = info.Width - widthbarOffset;
            WidthForUse = Widthofbar + WidthForUseOffset;
            float HeightofBar = info.Height - heightOffset;
            // Pixels per X unit and per Y unit; a 600 px tall canvas gives HeightofBar 550 and,
            // with a 1850 span, HeightForEachValue = 500 / 1850 ≈ 0.27.
            float WidthForEachValue = Widthofbar / XMaxValue;
            HeightForEachValue = (HeightofBar - heightOffset) / (float)LRYMaxValue;
            // The surface is cleared before the early return, so a non-positive X step leaves it
            // blank instead of letting the X loop, which advances by this step, run without end.
            canvas.Clear();
            if (WidthForEachValue <= 0) return;

            SKPaint pathPaint = new SKPaint
            {
                IsAntialias = true,
                IsDither = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#9B9B9B").ToSKColor()
            };

            SKPaint linePaint = new SKPaint
            {
                Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 3
            };
            int count = 0;
            // Bottom-left corner shared by both axes.
            SKPoint startpoint = new SKPoint(offsetForWidth, HeightofBar);
            //Y AXIS
            SKPath yAxispath = new SKPath();
            yAxispath.MoveTo(startpoint);
            yAxispath.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(yAxispath, linePaint);

            //X AXIS
            SKPath xPath = new SKPath();
            xPath.MoveTo(startpoint);
            xPath.LineTo(WidthForUse, HeightofBar);
            canvas.DrawPath(xPath, linePaint);

            SKPaint TextPt = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor(),                
                TextSize = 25,
                StrokeWidth = 1 * 8
            };
            // The paint and TextPaint properties build a new SKPaint on every read, so these
            // locals belong to this method and are disposed at its end.
            SKPaint gridPaint = paint;
            SKPaint axisTextPaint = TextPaint;
            // Moves one X unit per step from the Y axis to the right end; every 10th unit gets a
            // vertical grid line and a label. Labels count down from XMaxValue at the left edge,
            // and count <= XMaxValue stops labels past the scale.
            for (float i = offsetForWidth; i < WidthForUse; i += WidthForEachValue)
            {

                if (count <= XMaxValue && count % GapInXAxis == 0)
                {
                    canvas.DrawLine(i, heightOffset, i, HeightofBar, gridPaint);
                    canvas.DrawText((XMaxValue - count).ToString(), i, info.Height - 30, axisTextPaint);
                }
                count++;
            }

            //Render the Y Axis human readable data
            int Ycount = 0;
            // Moves one Y unit per step from the top; every LRGapInYAxis-th unit gets a horizontal
            // grid line and a label of LRXAxisHighLimit minus the unit count, so the top edge is
            // labelled with the high limit.
            for (float i = heightOffset; i < HeightofBar; i += HeightForEachValue)
            {
                if (Ycount <= LRYMaxValue && Ycount % LRGapInYAxis == 0)
                {
                    canvas.DrawLine(offsetForWidth, i, WidthForUse, i, gridPaint);
                    canvas.DrawText(ToFormatedDisplay(LRXAxisHighLimit - Ycount), 10, i, axisTextPaint);
                }
                Ycount++;
            }
            //Render the Cosine graph
            SKPoint[] l = GetArcPoints().ToArray();
            canvas.DrawPoints(SKPointMode.Points, l, linePaint);

            SKPaint linePaint1 = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 3,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor()
            };

            // Y coordinate of the leg length line
            float yStart = (float)(LRXAxisHighLimit - LegLengthValue) * HeightForEachValue + heightOffset;
            // yStart converts the value to a pixel: with a high limit of 2000 and 0.27 px per
            // unit, a value of 2000 lands at y = 50 (the top) and 1000 at about 320.
            canvas.DrawLine(offsetForWidth, yStart, WidthForUse, yStart, linePaint1);

            // for circle
            if (IsPressedInZone)
            {
                // The knob is orange only while a drag is active.
                pathPaint.Color = SKColors.Orange;
            }
            else
            {
                pathPaint.Color = Color.FromHex("#9B9B9B").ToSKColor();
            }

            // Draw filled circle
            canvas.DrawCircle(WidthForUse + 25, yStart, 25, pathPaint);
            // Label placed 100 px left of the line's right end and 12 px above the line.
            canvas.DrawText("LEnG", WidthForUse - XStartOffset, yStart - 12, axisTextPaint);

            linePaint1.StrokeWidth = 1;
            linePaint1.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            canvas.DrawText("Time", info.Width - 50, info.Height - 30, axisTextPaint);
            // A non-null YAxisUnit is drawn and remembered; when it is null, the last remembered
            // unit is drawn instead.
            if (YAxisUnit != null)
            {
                canvas.DrawText(YAxisUnit, 80, 30, axisTextPaint);
                CurrentDisplayYUnit = YAxisUnit;
            }
            else
            {
                canvas.DrawText(CurrentDisplayYUnit, 80, 30, axisTextPaint);
            }

            // Disposes every paint and path created in this paint call, including the two taken
            // from the paint and TextPaint properties.
            pathPaint.Dispose();
            linePaint.Dispose();
            linePaint1.Dispose();
            TextPt.Dispose();
            gridPaint.Dispose();
            axisTextPaint.Dispose();
            yAxispath.Dispose();
            xPath.Dispose();
        }

        /// <summary>
        /// The on property changed
        /// </summary>
        /// <param name="propertyName">The property name</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Any property change, including LegLengthValue set while dragging, schedules a
            // redraw.
            InvalidateSurface();
        }
        #endregion
        #region get paint
        /// <summary>
        /// Returns a new paint on each access; the caller owns it and must dispose it.
        /// </summary>
        private SKPaint paint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(25),
                    StrokeWidth = 1
                };
            }
        }

        private SKPaint TextPaint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 1,
                    Typeface = _sKTypeface
                };
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Calculates the points of the cosine curve for the current leg length.
        /// </summary>
        /// <returns>The curve points.</returns>
        private List<SKPoint> GetArcPoints()
        {
            // length is how far the leg length lies above the low limit; half of it, in pixels,
            // becomes the cosine amplitude.
            double length = (float)LegLengthValue - LRXAxisLowLimit;
            float canvasHeight = (float)LRYMaxValue;
            const float stroke = 10f; // absolute amount of thickness - constant
            // With Widthofbar 850: widthForGraph 415, WidthforSineCurve 425 and period 840, so i
            // runs from -415 to 425, one full period, and xfinal 510 maps it to x from 95 to 935.
            float widthForGraph = Widthofbar / 2 - stroke;
            float WidthforSineCurve = Widthofbar / 2;
            float heightForCosine = (float)(length * HeightForEachValue / 2);
            double cosFinalWidth = widthForGraph + WidthforSineCurve;
            // When the low limit is not negative, this equals the leg line's y plus 2, because
            // (high - low) - (value - low) = high - value.
            float heightForCosinePosition = (float)(canvasHeight - length) * HeightForEachValue + CosineGraphHeightOffset;
            float xfinal = widthForGraph + 95;

            List<SKPoint> points = new List<SKPoint>();
            for (float i = -widthForGraph; i <= WidthforSineCurve; i = i + 1)
            {
                // At i = 0 the cosine is 1 and y equals the leg line position; near both ends it
                // is close to -1 and y drops by length × HeightForEachValue to about the bottom of
                // the scale, giving one hump that peaks at the leg length.
                double y = Math.Cos(2 * i * Math.PI / cosFinalWidth) * (-heightForCosine) + heightForCosine + heightForCosinePosition;
                points.Add(new SKPoint(i + xfinal, (float)y));
            }
            return points;
        }
        #endregion
        #region Move the Leg Length Line & Get Value
        /// <summary>
        /// Called when [touch].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            // pressing
            float Xaxis = WidthForUse + 45;
            // The horizontal hit band runs from 30 px left of the line end to 45 px right of it,
            // which covers the knob drawn centred 25 px right of the line end.
            float Xaxis1 = WidthForUse - 30;
            // Marking the touch handled keeps the Moved and Released events of this gesture coming
            // to this view.
            e.Handled = true;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    // Get the coordinates of the Knob on the Leg length line.
                    // Knob Y coordinate is calculated from the value.
                    double KnobCoordinate = (LRXAxisHighLimit - LegLengthValue) * HeightForEachValue + heightOffset;
                    // If this is the case, start handling/updating value on moving
                    if (e.Location.X > (Xaxis1) && e.Location.X < (Xaxis))
                    {
                        // A press counts only within 60 px above or below the knob's current y.
                        float Limit = 60;
                        if (e.Location.Y > (KnobCoordinate - Limit) && e.Location.Y < (KnobCoordinate + Limit))
                        {
                            IsPressedInZone = true;
                        }
                    }

                    break;
                case SKTouchAction.Moved:
                    //if previous point was pressed and with this movement, it was pressed in stroke width then update value
                    if (IsPressedInZone)
                    {
                        // Set for the whole drag and cleared on Released or Cancelled.
                        zennetraIsLowerHandlerUpdatingValue = true;
                        // Y-axis coordinates for leg length are offset here.
                        float yway = (e.Location.Y - OffsetXAxisText);
                        // Turns the touch y back into a value: NewValue is the number of units
                        // below the top, so with 0.27 px per unit a touch at y = 320 gives 270 /
                        // 0.27 = 1000, and the value becomes 2000 - 1000 = 1000.
                        float NewValue = yway / HeightForEachValue;
                        // A touch above the top would give a negative NewValue, so the result is
                        // capped at the high limit; it then passes through ConvertBack and is
                        // rounded to a whole number by the "0" format.
                        LegLengthValue = double.Parse(ConvertBack(LRXAxisHighLimit - NewValue
                        > LRXAxisHighLimit ? LRXAxisHighLimit : LRXAxisHighLimit - NewValue).ToString("0"));
                        // The ternary above only caps the top, so the low limit is enforced here;
                        // both checks compare the converted value that the getter returns.
                        if (LegLengthValue < LRXAxisLowLimit)
                        {
                            LegLengthValue = ConvertBackFixedValue((float)LRXAxisLowLimit);
                        }
                        else if (LegLengthValue > LRXAxisHighLimit)
                        {
                            LegLengthValue = ConvertBackFixedValue(LRXAxisHighLimit);
                        }
                    }
                    break;
                case SKTouchAction.Released:
                    // Released and Cancelled both end the drag, so an interrupted gesture does not
                    // leave the knob orange or still moving the value.
                    IsPressedInZone = false;
                    zennetraIsLowerHandlerUpdatingValue = false;
                    break;
                case SKTouchAction.Cancelled:
                    IsPressedInZone = false;
                    zennetraIsLowerHandlerUpdatingValue = false;
                    break;
            }
        }
        #endregion
    }
}
