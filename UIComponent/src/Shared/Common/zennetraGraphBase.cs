/*
 * Draws the empty frame of a line chart on a SkiaSharp canvas: gray grid lines, numeric tick
 * labels, unit captions and two thick axis lines. Bindable properties set the scales, with the Y
 * span taken as AEPHighLimit plus the magnitude of ASPLowLimit and the X span as XMaxValue. Any
 * property change calls InvalidateSurface, so OnPaintSurface rebuilds the whole picture from
 * current values. Changing YAxisUnit away from an earlier non-null unit empties the static
 * GraphPoints list shared by every instance.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.Models;
using Xamarin.Forms;

using Color = Xamarin.Forms.Color;

namespace UIComponent.Shared.Common
{
    public class zennetraGraphBase : SKCanvasView
    {
        protected const string RobotoText = "Roboto";
        /// <summary>
        /// Static, so one list serves all chart instances; this class only ever clears it.
        /// </summary>
        public static List<LineChartData> GraphPoints = new List<LineChartData>();
        /// <summary>
        /// Pixels taken off the surface width and height to get the plot extent used in
        /// OnPaintSurface.
        /// </summary>
        public const int WidthOffset = 150;
        public const int HeightOffset = 50;
        /// <summary>
        /// The plot's left edge (x = 100) and top edge (y = 50), where the Y axis and first X grid
        /// line sit.
        /// </summary>
        public const int PaddingWidth = 100;
        public const int PaddingHight = 50;
        /// <summary>
        /// A grid line and label appear every 10 X units and every 30 Y units; GapInYAxis also
        /// lifts X labels above the bottom edge.
        /// </summary>
        public const int GapInXAxis = 10;
        public const int GapInYAxis = 30;
        protected SKTypeface _sKTypeface;
        public zennetraGraphBase()
        {
            _sKTypeface = SKTypeface.FromFamilyName(RobotoText);
        }
        public static readonly BindableProperty AEPHighLimitProperty =
           BindableProperty.Create(nameof(AEPHighLimit), typeof(float), typeof(zennetraGraphBase), 0.0f, BindingMode.TwoWay);
        /// <summary>
        /// Gets the maximum y value.
        /// </summary>
        /// <value>
        /// The maximum y value.
        /// </value>
        public double YMaxValue
        {
            get
            {
                // Full vertical span in value units, e.g. AEPHighLimit 60 and ASPLowLimit -30 give
                // 90; both defaults give 0.
                return AEPHighLimit + Math.Abs(ASPLowLimit);
            }
        }

        /// <summary>
        /// Gets or sets the AEP high limit.
        /// </summary>
        /// <value>
        /// The AEP high limit.
        /// </value>
        public float AEPHighLimit
        {
            get { return (float)GetValue(AEPHighLimitProperty); }
            set { SetValue(AEPHighLimitProperty, value); }
        }

        /// <summary>
        /// The low axis property
        /// </summary>

        public static readonly BindableProperty ASPLowLimitProperty =
        BindableProperty.Create(nameof(ASPLowLimit), typeof(double), typeof(zennetraGraphBase), 0.0, BindingMode.TwoWay);



        /// <summary>
        /// Get or set the low axis.
        /// </summary>
        /// <value>
        /// The low axis.
        /// </value>
        public double ASPLowLimit
        {
            get { return (double)GetValue(ASPLowLimitProperty); }
            set { SetValue(ASPLowLimitProperty, value); }
        }

        /// <summary>
        /// The x maximum value property.
        /// </summary>
        public static readonly BindableProperty XMaxValueProperty =
        BindableProperty.Create(nameof(XMaxValue), typeof(int), typeof(zennetraGraphBase),
            60, BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the x maximum value.
        /// </summary>
        /// <value>
        /// The x maximum value.
        /// </value>
        public int XMaxValue
        {
            get { return (int)GetValue(XMaxValueProperty); }
            set { SetValue(XMaxValueProperty, value); }
        }

        /// <summary>
        /// The y unit property
        /// </summary>

        public static readonly BindableProperty YAxisUnitProperty =
        BindableProperty.Create(nameof(YAxisUnit), typeof(string), typeof(zennetraGraphBase),
            default(string), BindingMode.OneWay, null, ProcessValueUnitChanged);

        /// <summary>
        /// Get or set the Y axis unit.
        /// </summary>
        /// <value>
        /// The Y axis unit.
        /// </value>
        public string YAxisUnit
        {
            get { return (string)GetValue(YAxisUnitProperty); }
            set { SetValue(YAxisUnitProperty, value); }
        }

        /// <summary>
        /// Processes the value unit changed.
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>

        private static void ProcessValueUnitChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Console.WriteLine("================= Current Unit" + newValue
                + "=========== previous unit" + oldValue);

            // Only a switch from a non-null unit to a different value empties the shared list; the
            // first assignment from null keeps it.
            if (oldValue != null && newValue != oldValue)
            {
                GraphPoints.Clear();
            }
        }
        /// <summary>
        /// The XAxisUnit property
        /// </summary>

        public static readonly BindableProperty XAxisUnitProperty =
        BindableProperty.Create(nameof(XAxisUnit), typeof(string), typeof(zennetraGraphBase),
            "Sec", BindingMode.OneWay);

        /// <summary>
        /// Gets the x axis unit.
        /// </summary>
        /// <value>
        /// The x axis unit.
        /// </value>
        public string XAxisUnit
        {
            get { return (string)GetValue(XAxisUnitProperty); }
            set { SetValue(XAxisUnitProperty, value); }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            // Example with a 1150 x 650 surface and XMaxValue 60: the plot is 1000 x 600 pixels,
            // one X unit is about 16.67 pixels, and with YMaxValue 90 one Y unit is 550 / 90,
            // about 6.11 pixels.
            int WidthofBar = info.Width - WidthOffset;
            int HeightofBar = info.Height - HeightOffset;
            float WidthForEachValue = WidthofBar / (float)XMaxValue;
            // A YMaxValue of 0 makes this infinite, so the Y loop runs once and draws a single
            // line labelled AEPHighLimit.
            float HeightForEachValue = (HeightofBar - PaddingHight) / (float)YMaxValue;
            canvas.Clear();
            // A surface no wider than WidthOffset, or a negative XMaxValue, leaves the canvas
            // cleared and empty.
            if (WidthForEachValue <= 0)
            {
                return;
            }
            SKPoint startpoint = new SKPoint(PaddingWidth, HeightofBar);

            SKPaint linePaint = new SKPaint
            {
                Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5
            };
            // Both properties build a new SKPaint on every read, so these locals are owned here
            // and disposed at the end.
            SKPaint gridPaint = paint;
            SKPaint valuePaint = TextPaint;
            int count = 0;
            // Steps one X unit per pass from the left padding; in the example lines fall at counts
            // 0, 10, ..., 60, labelled 60 down to 0, so values count backwards towards the left.
            for (float i = PaddingWidth; i < info.Width; i += WidthForEachValue)
            {
                if (count <= XMaxValue && count % GapInXAxis == 0)
                {
                    canvas.DrawLine(i, PaddingHight, i, HeightofBar, gridPaint);
                    canvas.DrawText((XMaxValue - count).ToString(), i, info.Height - GapInYAxis, valuePaint);
                }
                count++;
            }

            // Render the Y Axis human readable data
            int Ycount = 0;
            // Same scheme downwards from the top padding: each 30th unit gets a line to 50 pixels
            // short of the right edge and the label AEPHighLimit minus the unit index, so the
            // example's labels start at 60 and fall by 30.
            for (float i = PaddingHight; i < HeightofBar; i += HeightForEachValue)
            {
                if (Ycount <= YMaxValue && Ycount % GapInYAxis == 0)
                {
                    canvas.DrawLine(PaddingWidth, i, info.Width - 50, i, gridPaint);
                    canvas.DrawText((AEPHighLimit - Ycount).ToString(), 30, i, valuePaint);
                }
                Ycount++;
            }

            SKPaint TextPt = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor(),
                TextSize = 25,
                StrokeWidth = 1 * 8,
                Typeface = _sKTypeface
            };
            // A null unit becomes an empty string, so no caption is drawn.
            canvas.DrawText(XAxisUnit ?? string.Empty, info.Width - 50, info.Height - 40, TextPt);
            canvas.DrawText(YAxisUnit ?? string.Empty, 80, 30, TextPt);

            // Drawn after the grid so the 5-pixel axes cover it: path1 runs from the origin up to
            // the top padding, path out to 50 pixels from the right edge.
            SKPath path1 = new SKPath();
            path1.MoveTo(startpoint);
            path1.LineTo(PaddingWidth, PaddingHight);
            canvas.DrawPath(path1, linePaint);

            SKPath path = new SKPath();
            path.MoveTo(startpoint);
            path.LineTo(info.Width - 50, HeightofBar);
            canvas.DrawPath(path, linePaint);

            path.Dispose();
            path1.Dispose();
            TextPt.Dispose();
            valuePaint.Dispose();
            gridPaint.Dispose();
            linePaint.Dispose();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every property change, bindable ones included, triggers a redraw without an explicit
            // refresh.
            InvalidateSurface();
        }
        /// <summary>
        /// Thin gray stroke for grid lines; each read returns a new instance the caller must
        /// dispose.
        /// </summary>
        public SKPaint paint
        {
            get
            {
                SKPaint paint = new SKPaint();
                paint.Style = SKPaintStyle.Stroke;
                paint.Color = SKColors.Gray;
                paint.StrokeWidth = 1;
                return paint;
            }
        }
        public SKPaint TextPaint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["DefaultGraphValueColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 1,
                    Typeface = _sKTypeface
                };
            }
        }
    }
}
