/*
 * Draws a scrolling process-value line chart on a SkiaSharp canvas, with dashed marker lines for
 * the HNO switch and reset levels and an optional shaded FNO band. Each new CurrentProcessValue
 * goes through AddNewChartData. That method moves every stored point one step left, appends the
 * new point at the right edge and asks for a repaint on the main thread. OnPaintSurface then works
 * out the pixel scale from the canvas size and the limits, calls CreateHNOandFNOIndex to find
 * where the curve sits at or below each HNO level, and paints the bands, grid, labels, axes and
 * curve. The point list is static, so every instance of the control shares the same data.
 */
using UIComponent.Shared.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace UIComponent.Shared.LR
{
    /// <summary>
    /// Plot area runs from PaddingWidth to info.Width - PaddingHight across, and from PaddingHight
    /// to info.Height - HeightOffset down. A value v maps to y = (YAxisHighLimit - v) *
    /// HeightForEachValue + PaddingHight, so the high limit sits at the top edge.
    /// </summary>
    public class zennetraLRProcessValueGraph : SKCanvasView
    {
        /// <summary>
        /// Static and shared by every instance. It is ordered oldest first, and since each add
        /// lowers every XValue by one, that is also ascending XValue. AddNewChartData replaces the
        /// list rather than only changing it, so do not keep a long-lived reference to it.
        /// </summary>
        public static List<LineChartData> GraphPoints = new List<LineChartData>();

        /// <summary>
        /// Stored as float while the low limit is double; YMaxValue mixes the two.
        /// </summary>
        public static readonly BindableProperty YAxisHighLimitProperty =
            BindableProperty.Create(
                "YAxisHighLimit",
                typeof(float),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: (float)0, BindingMode.TwoWay);

        public static readonly BindableProperty YAxisLowLimitProperty =
            BindableProperty.Create(
                "YAxisLowLimit",
                typeof(double),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: Convert.ToDouble(0), BindingMode.TwoWay);

        /// <summary>
        /// Number of horizontal steps across the plot, and also the leftmost X label, since the
        /// labels count down from it.
        /// </summary>
        public static readonly BindableProperty XMaxValueProperty =
            BindableProperty.Create(
                "XMaxValue",
                typeof(int),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: 60, BindingMode.TwoWay);



        public static readonly BindableProperty YAxisUnitProperty =
            BindableProperty.Create(
                "YAxisUnit",
                typeof(string),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: null, BindingMode.OneWay, propertyChanged: ProcessValueUnitChanged);

        /// <summary>
        /// Empties the shared point list when a unit was already set and a different object
        /// arrives, so old-unit values are not drawn against the new unit. The first assignment
        /// from null keeps the points. The test compares object references.
        /// </summary>
        static void ProcessValueUnitChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Console.WriteLine($"================= Current Unit{newValue}=========== previous unit{oldValue}");
            if (oldValue != null && newValue != oldValue)
            {
                GraphPoints.Clear();
            }
        }

        public static readonly BindableProperty XAxisUnitProperty =
            BindableProperty.Create(
                "XAxisUnit",
                typeof(string),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: "Sec", BindingMode.OneWay);

        public static readonly BindableProperty HNOSwitchPointValueProperty =
            BindableProperty.Create(
                "HNOSwitchPointValue",
                typeof(double),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: Convert.ToDouble(0), BindingMode.TwoWay);

        public static readonly BindableProperty HNOResetPointValueProperty =
            BindableProperty.Create(
                "HNOResetPointValue",
                typeof(double),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: Convert.ToDouble(0), BindingMode.TwoWay);

        public static readonly BindableProperty FNOSwitchPointValueProperty =
            BindableProperty.Create(
                "FNOSwitchPointValue",
                typeof(double),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: Convert.ToDouble(0), BindingMode.TwoWay);

        public static readonly BindableProperty FNOResetPointValueProperty =
            BindableProperty.Create(
                "FNOResetPointValue",
                typeof(double),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: Convert.ToDouble(0), BindingMode.TwoWay);

        /// <summary>
        /// Its change callback feeds each new value into the chart. An equal value fires no
        /// callback, and the property setter below covers that case.
        /// </summary>
        public static readonly BindableProperty CurrentProcessValueProperty =
            BindableProperty.Create(
                "CurrentProcessValue",
                typeof(float),
                typeof(zennetraLRProcessValueGraph),
                defaultValue: (float)0,
                defaultBindingMode: BindingMode.OneWay, propertyChanged: OnCurrentProcessValueChanged);

        /// <summary>
        /// New points always enter at XValue OffsetForLine. The boxed value is turned back into a
        /// float by parsing its text.
        /// </summary>
        static void OnCurrentProcessValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((zennetraLRProcessValueGraph)bindable).AddNewChartData(new LineChartData(OffsetForLine, float.Parse(newValue.ToString()), 0));
        }


        public float WidthForEachValue { get; set; }
        public float HeightForEachValue { get; set; }

        /// <summary>
        /// Number of Y steps between horizontal grid lines, using integer division: YMaxValue 100
        /// gives 100 / 60 = 1, times 10 = 10; 600 gives 100; any range under 60 gives 0, raised to
        /// 1.
        /// </summary>
        public int GapInYAxis => Math.Max(1, (int)this.YMaxValue / 60 * GapInXAxis);

        /// <summary>
        /// Value span of the Y axis; HeightForEachValue divides by it.
        /// </summary>
        public double YMaxValue => this.YAxisHighLimit - this.YAxisLowLimit;
        public float YAxisHighLimit
        {
            get => (float)GetValue(YAxisHighLimitProperty);
            set => SetValue(YAxisHighLimitProperty, value);
        }

        public double YAxisLowLimit
        {
            get => (double)GetValue(YAxisLowLimitProperty);
            set => SetValue(YAxisLowLimitProperty, value);
        }

        public int XMaxValue
        {
            get => (int)GetValue(XMaxValueProperty);
            set => SetValue(XMaxValueProperty, value);
        }

        public string YAxisUnit
        {
            get => (string)GetValue(YAxisUnitProperty);
            set => SetValue(YAxisUnitProperty, value);
        }

        public string XAxisUnit
        {
            get => (string)GetValue(XAxisUnitProperty);
            set => SetValue(XAxisUnitProperty, value);
        }

        public double HNOSwitchPointValue
        {
            get => (double)GetValue(HNOSwitchPointValueProperty);
            set => SetValue(HNOSwitchPointValueProperty, value);
        }

        public double HNOResetPointValue
        {
            get => (double)GetValue(HNOResetPointValueProperty);
            set => SetValue(HNOResetPointValueProperty, value);
        }

        public double FNOSwitchPointValue
        {
            get => (double)GetValue(FNOSwitchPointValueProperty);
            set => SetValue(FNOSwitchPointValueProperty, value);
        }

        public double FNOResetPointValue
        {
            get => (double)GetValue(FNOResetPointValueProperty);
            set => SetValue(FNOResetPointValueProperty, value);
        }

        public float CurrentProcessValue
        {
            get => (float)GetValue(CurrentProcessValueProperty);
            set
            {
                // SetValue raises no change callback for an unchanged value, so a repeated reading
                // is added here directly. A different value is added by
                // OnCurrentProcessValueChanged instead, giving one point per assignment either
                // way.
                if (CurrentProcessValue == value)
                    AddNewChartData(new LineChartData(OffsetForLine, float.Parse(value.ToString()), 0));
                SetValue(CurrentProcessValueProperty, value);
            }
        }



        /// <summary>
        /// Moves every stored point left by one, drops any whose XValue fell below zero, then
        /// appends the new point if it lies within the Y limits. A rejected point still causes the
        /// shift, which leaves a gap. With entry at 60, a point survives 61 adds (X 60 down to 0).
        /// </summary>
        public void AddNewChartData(LineChartData chartitem)
        {
            try
            {
                foreach (var item in GraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    item.XValue = item.XValue - 1;
                }
                GraphPoints = GraphPoints.Where(a => a.XValue >= 0).ToList();

                // Out-of-range readings are skipped, not clamped, so the curve never leaves the
                // plot area vertically.
                if (!(chartitem.YValue > YAxisHighLimit || chartitem.YValue < YAxisLowLimit))
                    GraphPoints.Add(chartitem);
                // Caps the list by removing the oldest entry, which sits at index 0.
                if (GraphPoints.Count >= 62)
                {
                    GraphPoints.RemoveAt(0);
                }
                // The repaint request is marshalled to the main thread because values may arrive
                // from another thread.
                Device.BeginInvokeOnMainThread(() => { this.InvalidateSurface(); });
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        protected const string RobotoText = "Roboto";
        protected SKTypeface _sKTypeface = null;
        /// <summary>
        /// Redraws everything each time and works out the scales here. Example: a 750 x 550 surface
        /// with XMaxValue 60 and limits 0..100 gives width 600, height 500, WidthForEachValue 10
        /// and HeightForEachValue (500 - 50) / 100 = 4.5. The value 80 then sits at y = 20 * 4.5 +
        /// 50 = 140, and XValue 60 sits at x = 700.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;

            var width = info.Width - WidthOffset;
            var height = info.Height - HeightOffset;
            WidthForEachValue = width / (float)XMaxValue;
            HeightForEachValue = ((height - PaddingHight)) / (float)YMaxValue;
            // The typeface is looked up once and cached for later paints.
            if (_sKTypeface == null) _sKTypeface = SKTypeface.FromFamilyName(RobotoText);
            canvas.Clear();
            // When the step width is not positive, drawing stops after the clear, leaving a blank
            // canvas.
            if (WidthForEachValue <= 0) return;
            var origin = new SKPoint(PaddingWidth, height);
            SKPaint paint = new SKPaint();
            SKPaint textpaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 1
            };



            // Must run before the HNO drawing below, which reads the two dictionaries this call
            // rebuilds.
            CreateHNOandFNOIndex(GraphPoints);


            // If both FNO values are zero, no band is drawn; any other pair draws two lines with a
            // filled rectangle between them.
            if (FNOSwitchPointValue == 0 && FNOResetPointValue == 0)
            {
                Console.WriteLine("No FNO value define");
            }
            else
            {
                paint.Color = Color.FromHex("#7CA8E1").ToSKColor();
                var FNOWidthY = ((float)(YAxisHighLimit - FNOSwitchPointValue) * (float)HeightForEachValue) + PaddingHight;
                canvas.DrawLine(PaddingWidth, FNOWidthY, info.Width - PaddingHight, FNOWidthY, paint);

                var FNOresetWidthY = ((float)(YAxisHighLimit - FNOResetPointValue) * (float)HeightForEachValue) + PaddingHight;
                canvas.DrawLine(PaddingWidth, FNOresetWidthY, info.Width - PaddingHight, FNOresetWidthY, paint);

                paint.Style = SKPaintStyle.Fill;
                paint.Color = Color.FromHex("#ABECFF").ToSKColor();
                // The rectangle's top is the reset line and its height is the distance to the
                // switch line, so it fills downward when the switch value is below the reset
                // value.
                canvas.DrawRect(PaddingWidth, FNOresetWidthY, info.Width - WidthOffset, FNOWidthY - FNOresetWidthY, paint);
            }

            paint.Style = SKPaintStyle.Stroke;
            paint.Color = Color.FromHex("#A343CA").ToSKColor();
            paint.StrokeWidth = 5;
            paint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, phase: 3);

            var linePaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex("#A343CA").ToSKColor(),
                StrokeWidth = 5,
                BlendMode = SKBlendMode.Overlay
            };
            // Dashed line at the switch level across the full width; the solid segments drawn next
            // mark where the curve stayed at or below it.
            var HNOWidthY = ((float)(YAxisHighLimit - HNOSwitchPointValue) * (float)HeightForEachValue) + PaddingHight;
            canvas.DrawLine(PaddingWidth, HNOWidthY, info.Width - PaddingHight, HNOWidthY, paint);
            if (HNOSwitchIndex.Count > 0)
            {
                var path = new SKPath();
                path.MoveTo(HNOSwitchIndex.ElementAt(0).Key.Value * WidthForEachValue + PaddingWidth, HNOWidthY * HeightForEachValue + PaddingHight);

                // Each entry runs from the X where the curve dropped to the X where it rose again.
                // A null end means it has not risen yet, so the segment reaches the right edge.
                for (int i = 0; i < HNOSwitchIndex.Count; i++)
                {
                    if (HNOSwitchIndex.ElementAt(i).Value != null)
                        canvas.DrawLine(HNOSwitchIndex.ElementAt(i).Value.Value * WidthForEachValue + PaddingWidth, HNOWidthY, HNOSwitchIndex.ElementAt(i).Key.Value * WidthForEachValue + PaddingWidth, HNOWidthY, linePaint);
                    else
                        canvas.DrawLine(info.Width - PaddingHight, HNOWidthY, HNOSwitchIndex.ElementAt(i).Key.Value * WidthForEachValue + PaddingWidth, HNOWidthY, linePaint);
                }
                path.Dispose();
            }


            paint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, phase: 3);
            // Same treatment for the reset level, using HNOResetIndex.
            var resetWidthY = ((float)(YAxisHighLimit - HNOResetPointValue) * (float)HeightForEachValue) + PaddingHight;
            canvas.DrawLine(PaddingWidth, resetWidthY, info.Width - PaddingHight, resetWidthY, paint);
            if (HNOResetIndex.Count > 0)
            {
                for (int i = 0; i < HNOResetIndex.Count; i++)
                {
                    if (HNOResetIndex.ElementAt(i).Value != null)
                        canvas.DrawLine(HNOResetIndex.ElementAt(i).Value.Value * WidthForEachValue + PaddingWidth, resetWidthY, HNOResetIndex.ElementAt(i).Key.Value * WidthForEachValue + PaddingWidth, resetWidthY, linePaint);
                    else
                        canvas.DrawLine(info.Width - PaddingHight, resetWidthY, HNOResetIndex.ElementAt(i).Key.Value * WidthForEachValue + PaddingWidth, resetWidthY, linePaint);
                }
            }

            SKPaint axelpaths = new SKPaint
            {
                Color = (((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76)),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5
            };

            // Counts X steps from the left and draws a line and label every GapInXAxis steps. Each
            // label is XMaxValue - gapvalue, so the right edge reads 0.
            int gapvalue = 0;
            TextPaint.Style = SKPaintStyle.Stroke;
            // Grid lines reuse paint, so the dash and width left from the HNO lines are cleared
            // first.
            paint.PathEffect = null;
            paint.StrokeWidth = 1;
            paint.Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(25);
            SKPaint textPaint2 = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 8,
                Typeface = _sKTypeface
            };
            for (float i = PaddingWidth; i < info.Width; i = i + WidthForEachValue)
            {

                if (gapvalue <= XMaxValue && gapvalue % GapInXAxis == 0)
                {
                    canvas.DrawLine(i, PaddingHight, i, height, paint);
                    canvas.DrawText((XMaxValue - gapvalue).ToString(), i, info.Height - 30, textPaint2);
                }
                gapvalue++;
            }
            var gapvalue2 = 0;

            // Walks down from the top one value step at a time and labels every GapInYAxis steps
            // with YAxisHighLimit minus the count, e.g. 100.00, 90.00 for a 0..100 range.
            for (float i = PaddingHight; i < height; i = i + HeightForEachValue)
            {

                if (gapvalue2 <= YMaxValue && gapvalue2 % GapInYAxis == 0)
                {
                    canvas.DrawLine(PaddingWidth, i, info.Width - PaddingHight, i, paint);
                    canvas.DrawText((YAxisHighLimit - gapvalue2).ToString("0.00"), 20, i, textPaint2);
                }
                gapvalue2++;
            }

            paint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            canvas.DrawText(XAxisUnit ?? string.Empty, info.Width - (40), info.Height - 40, textPaint2);
            canvas.DrawText(YAxisUnit ?? string.Empty, 80, 30, textPaint2);
            // Y axis from the origin up to the top padding; the second path is the X axis out to
            // the right end of the plot.
            var myPath = new SKPath();
            myPath.MoveTo(origin);
            myPath.LineTo(PaddingWidth, PaddingHight);
            canvas.DrawPath(myPath, axelpaths);
            var myPath2 = new SKPath();
            myPath2.MoveTo(origin);
            myPath2.LineTo(info.Width - PaddingHight, height);
            canvas.DrawPath(myPath2, axelpaths);

            SKPaint morepaint = new SKPaint();
            // The path starts at the oldest point and joins the points in list order, left to
            // right. It is stroked again after each segment is added.
            if (GraphPoints?.Count > 0)
            {
                var path = new SKPath();
                var point = GraphPoints[0];
                path.MoveTo(point.XValue * WidthForEachValue + PaddingWidth, ((float)YAxisHighLimit - point.YValue) * HeightForEachValue + PaddingHight);
                foreach (var val in GraphPoints.ToList())
                {
                    if (val != null)
                    {
                        morepaint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
                        morepaint.StrokeWidth = 2;
                        morepaint.Style = SKPaintStyle.Stroke;
                        morepaint.StrokeJoin = SKStrokeJoin.Round;
                        morepaint.IsAntialias = true;
                        morepaint.BlendMode = SKBlendMode.HardLight;

                        float yvalue = 0;
                        yvalue = (float)YAxisHighLimit - val.YValue;
                        var pointPaint = new SKPoint(val.XValue * WidthForEachValue + PaddingWidth, yvalue * HeightForEachValue + PaddingHight);
                        path.LineTo(val.XValue * WidthForEachValue + PaddingWidth, yvalue * HeightForEachValue + PaddingHight);
                        canvas.DrawPath(path, morepaint);
                    }
                }
                path.Dispose();
            }
            morepaint.Dispose();
            myPath.Dispose();
            myPath2.Dispose();
            axelpaths.Dispose();
            textPaint2.Dispose();
            linePaint.Dispose();
            textpaint.Dispose();
            paint.Dispose();
        }

        /// <summary>
        /// Space taken off the surface size before scaling; PaddingHight also serves as the top
        /// margin and the right-hand inset of lines.
        /// </summary>
        public const int WidthOffset = 150;
        public const int HeightOffset = 50;
        public const int PaddingWidth = 100;
        public const int PaddingHight = 50;
        public const int GapInXAxis = 10;
        private const float offsetForWidth = 90F;
        /// <summary>
        /// XValue given to each new point. It equals the default XMaxValue, so fresh points land on
        /// the right edge.
        /// </summary>
        private const float OffsetForLine = 60F;
        /// <summary>
        /// Keys are the integer X where a run at or below the switch level begins; values are the X
        /// where it ends, or null while still open.
        /// </summary>
        private Dictionary<int?, int?> HNOSwitchIndex { get; set; }
        private Dictionary<int?, int?> HNOResetIndex { get; set; }
        /// <summary>
        /// Scans the points oldest first with a start flag for each level: a value at or below the
        /// level opens a run keyed by its X, and the next value above closes it. Example with
        /// switch 50 and values 60, 40, 45, 55, 30 at X 56 to 60: the result is {57: 59, 60: null}.
        /// Keys do not repeat because every stored point has its own XValue.
        /// </summary>
        private void CreateHNOandFNOIndex(List<LineChartData> lineCharts)
        {
            starthnoFound = false;
            endhnoFound = false;
            startresethnoFound = false;
            endresethnoFound = false;
            HNOSwitchIndex = new Dictionary<int?, int?>();
            HNOResetIndex = new Dictionary<int?, int?>();
            foreach (var item in lineCharts.ToList())
            {
                if (item != null)
                {
                    if (item.YValue <= HNOSwitchPointValue && !starthnoFound && !endhnoFound)
                    {

                        HNOSwitchIndex.Add((int)item.XValue, null);
                        starthnoFound = true;
                    }
                    if (item.YValue > HNOSwitchPointValue && starthnoFound && !endhnoFound)
                    {

                        // Takes the most recently added entry, which is the run still open.
                        var id = HNOSwitchIndex.LastOrDefault().Key;
                        HNOSwitchIndex[id] = (int)item.XValue;
                        starthnoFound = false;
                    }
                    if (item.YValue <= HNOResetPointValue && !startresethnoFound && !endresethnoFound)
                    {

                        HNOResetIndex.Add((int)item.XValue, null);
                        startresethnoFound = true;
                    }
                    if (item.YValue > HNOResetPointValue && startresethnoFound && !endresethnoFound)
                    {

                        var id = HNOResetIndex.LastOrDefault().Key;
                        HNOResetIndex[id] = (int)item.XValue;
                        startresethnoFound = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new SKPaint on every read.
        /// </summary>
        public SKPaint TextPaint => new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
            TextSize = 20,
            StrokeWidth = 1
        };
        /// <summary>
        /// Open-run flags for the switch and reset scans, cleared at the start of each
        /// CreateHNOandFNOIndex call.
        /// </summary>
        private bool starthnoFound;
        private bool endhnoFound;

        private bool startresethnoFound;
        private bool endresethnoFound;
    }


}
