/*
 * Draws a scrolling process-value chart on a SkiaSharp canvas, with horizontal lines for the HNO
 * switch and reset thresholds and, when set, the FNO switch and reset thresholds. Each value
 * assigned to CurrentProcessValue goes through AddNewChartData. That method shifts the stored
 * points one step left, appends the new point at the right, trims the oldest and posts a repaint
 * to the UI thread. OnPaintSurface then rebuilds the HNO run dictionaries from GraphPoints and
 * draws, in order, the threshold lines with highlighted spans, the grid and labels, the axes and
 * the value polyline. GraphPoints, the axis limits and the paddings are inherited from
 * zennetraGraphBase.
 */
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;
using System.Linq;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.Models;
using UIComponent.Shared.Common;
using System;

namespace UIComponent.Shared.TN
{
    public class zennetraTNProcessValueGraph : zennetraGraphBase
    {
        /// <summary>
        /// Pixels per x step and per y unit, recomputed at the start of every paint from the canvas
        /// size, so both read 0 before the first paint.
        /// </summary>
        public float WidthForEachValue { get; set; }
        public float HeightForEachValue { get; set; }
        /// <summary>
        /// Maps the x of the first point in a run at or below HNOSwitchPointValue to the x of the
        /// first later point above it; the value stays null while the run is still open at the
        /// newest point.
        /// </summary>
        private Dictionary<int?, int?> HNOSwitchIndex { get; set; }
        /// <summary>
        /// Same pairing as HNOSwitchIndex, taken against HNOResetPointValue; both dictionaries are
        /// replaced on every paint.
        /// </summary>
        private Dictionary<int?, int?> HNOResetIndex { get; set; }
        /// <summary>
        /// Run-tracking flags used only while CreateHNOandFNOIndex scans; a start flag marks an
        /// open run and is cleared when the run closes.
        /// </summary>
        private bool starthnoFound;
        private bool endhnoFound;
        private bool startresethnoFound;
        private bool endresethnoFound;

        /// <summary>
        /// Threshold values in process units, defaulting to 0; OnPaintSurface turns each into a y
        /// pixel with the same mapping it uses for the data.
        /// </summary>
        public static readonly BindableProperty HNOSwitchPointValueProperty =
          BindableProperty.Create("HNOSwitchPointValue", typeof(double), typeof(zennetraTNProcessValueGraph), default(double), BindingMode.TwoWay);
        public static readonly BindableProperty HNOResetPointValueProperty =
         BindableProperty.Create("HNOResetPointValue", typeof(double), typeof(zennetraTNProcessValueGraph), default(double), BindingMode.TwoWay);
        /// <summary>
        /// When both FNO values are 0, OnPaintSurface treats FNO as undefined and draws no FNO
        /// lines.
        /// </summary>
        public static readonly BindableProperty FNOSwitchPointValueProperty =
        BindableProperty.Create("FNOSwitchPointValue", typeof(double), typeof(zennetraTNProcessValueGraph), default(double), BindingMode.TwoWay);
        public static readonly BindableProperty FNOResetPointValueProperty =
        BindableProperty.Create("FNOResetPointValue", typeof(double), typeof(zennetraTNProcessValueGraph), default(double), BindingMode.TwoWay);
        public double HNOSwitchPointValue
        {
            get
            {
                return (double)GetValue(HNOSwitchPointValueProperty);
            }
            set
            {
                SetValue(HNOSwitchPointValueProperty, value);
            }
        }
        public double HNOResetPointValue
        {
            get
            {
                return (double)GetValue(HNOResetPointValueProperty);
            }
            set
            {
                SetValue(HNOResetPointValueProperty, value);
            }
        }
        public double FNOSwitchPointValue
        {
            get
            {
                return (double)GetValue(FNOSwitchPointValueProperty);
            }
            set
            {
                SetValue(FNOSwitchPointValueProperty, value);
            }
        }
        public double FNOResetPointValue
        {
            get
            {
                return (double)GetValue(FNOResetPointValueProperty);
            }
            set
            {
                SetValue(FNOResetPointValueProperty, value);
            }
        }
        public static readonly BindableProperty CurrentProcessValueProperty =
        BindableProperty.Create("CurrentProcessValue", typeof(float), typeof(zennetraGraphBase), default(float), BindingMode.OneWay);
        public float CurrentProcessValue
        {
            get
            {
                return (float)GetValue(CurrentProcessValueProperty);
            }
            set
            {
                // Setting the property also feeds the chart, appending the value at x 60, the
                // right-hand end of the window kept by AddNewChartData.
                SetValue(CurrentProcessValueProperty, value);
                AddNewChartData(new LineChartData(60, float.Parse(value.ToString()), 0));
            }
        }

        /// <summary>
        /// Casts bindable to this graph and appends the new value at x 61; any exception, such as a
        /// parse failure, is only written to the console.
        /// </summary>
        private static void ProcessValueChanged(BindableObject bindable,
       object oldValue, object newValue)
        {
            try
            {
                ((zennetraTNProcessValueGraph)bindable).AddNewChartData(new LineChartData(61, float.Parse(newValue.ToString()), 0));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Scrolls the series one step: every stored point's XValue drops by 1, then the new point
        /// is appended and the oldest is trimmed.
        /// </summary>
        public void AddNewChartData(LineChartData chartitem)
        {
            try
            {
              
                // Each point is decremented exactly once, so the descending order has no effect on
                // the result.
                foreach (var item in GraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    item.XValue -= 1;
                }

                GraphPoints.Add(chartitem);

                // Example: with 61 points at x 0..60, the shift moves them to -1..59, the new
                // point at 60 makes the count 62, and index 0 (x -1) is removed, leaving 61 points
                // at 0..60. Index 0 is the oldest because points are only appended.
                if (GraphPoints.Count >= 62)
                {
                    GraphPoints.RemoveAt(0);
                }

                // The repaint is posted to the UI thread, so this method can be called from
                // another thread; exceptions are only logged.
                Device.BeginInvokeOnMainThread(() =>
                {
                    InvalidateSurface();
                }

                );
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// Scans the points in list order and records runs where the value is at or below each HNO
        /// threshold. Example: with HNOSwitchPointValue 50 and values 60, 45, 40, 55 at x 10..13, x
        /// 11 opens key 11 with value null and x 13 closes it, giving {11: 13}. If the value were
        /// still below 50 at the last point, the entry would stay {11: null}.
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
                // Null entries are skipped and neither open nor close a run.
                if (item != null)
                {
                    //HNO Switch Timer
                    if (item.YValue <= HNOSwitchPointValue && !starthnoFound && !endhnoFound)
                    {

                        HNOSwitchIndex.Add((int)item.XValue, null);
                        starthnoFound = true;
                    }
                   
                    if (item.YValue > HNOSwitchPointValue && starthnoFound && !endhnoFound)
                    {
                       
                        // Closes the run on the most recently added key; clearing the flag lets
                        // the next dip open a new entry.
                        HNOSwitchIndex[HNOSwitchIndex.LastOrDefault().Key] = (int)item.XValue;
                        starthnoFound = false;
                    }
                    
                    //HNO Reset Timer
                    if (item.YValue <= HNOResetPointValue && !startresethnoFound && !endresethnoFound)
                    {

                        HNOResetIndex.Add((int)item.XValue, null);
                        startresethnoFound = true;
                    }
                    if (item.YValue > HNOResetPointValue && startresethnoFound && !endresethnoFound)
                    {
                       
                        HNOResetIndex[HNOResetIndex.LastOrDefault().Key] = (int)item.XValue;
                        startresethnoFound = false;
                    }
                    
                }
            }
        }
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            // Nothing is drawn, not even a Clear, while YAxisUnit is null or empty.
            if (!string.IsNullOrEmpty(YAxisUnit))
            {
                //Values
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;
                int width = info.Width - WidthOffset;
                int height = info.Height - HeightOffset;
                // Example: a drawable width of 600 px with XMaxValue 60 gives 10 px per step; the
                // height less PaddingHight, divided by YMaxValue, gives pixels per unit.
                WidthForEachValue = width / (float)XMaxValue;
                HeightForEachValue = (height - PaddingHight) / (float)YMaxValue;

                canvas.Clear();

                // Bottom-left corner of the plot, where both axes start.
                SKPoint origin = new SKPoint(PaddingWidth, height);
                // Graph setup.
                SKPaint xAxisPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 1,
                };

                // Must run before the threshold spans below, which read HNOSwitchIndex and
                // HNOResetIndex.
                CreateHNOandFNOIndex(GraphPoints);
                // paint path

                SKPathEffect dashEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
                SKPaint stroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = Color.FromHex("#A343CA").ToSKColor(), StrokeWidth = 5, PathEffect = dashEffect };
                SKPaint closedStroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = Color.FromHex("#A343CA").ToSKColor(), StrokeWidth = 5, BlendMode = SKBlendMode.Overlay };


                // Values map to y as (AEPHighLimit - value) * HeightForEachValue + 50, so
                // AEPHighLimit sits at y 50 and lower values lie further down. Example:
                // AEPHighLimit 100, HeightForEachValue 2 and a switch point of 40 give y 170. The
                // dashed line spans from PaddingWidth to 50 px short of the right edge.
                var hnoline = (AEPHighLimit - HNOSwitchPointValue) * HeightForEachValue + 50;
                canvas.DrawLine(PaddingWidth, (float)hnoline, info.Width - 50, (float)hnoline, stroke);

                if (HNOSwitchIndex.Count > 0)
                {
                    //TNHNOSwitch1 
                    var new_path = new SKPath();

                    // Set the path's starting point
                    new_path.MoveTo((float)HNOSwitchIndex.ElementAt(0).Key * WidthForEachValue + PaddingWidth, (float)hnoline * HeightForEachValue + 50);

                    // Each recorded run is overdrawn as a solid segment on the dashed line,
                    // between its start x and end x. An open run with a null end extends to the
                    // line's right end at info.Width - 50.
                    for (int i = 0; i < HNOSwitchIndex.Count; i++)
                    {
                        if (HNOSwitchIndex.ElementAt(i).Value != null)
                        {
                            canvas.DrawLine((float)HNOSwitchIndex.ElementAt(i).Value * WidthForEachValue + PaddingWidth, (float)hnoline, (float)(HNOSwitchIndex.ElementAt(i).Key) * WidthForEachValue + PaddingWidth, (float)hnoline, closedStroke);
                        }
                        else
                        {
                            canvas.DrawLine(info.Width - 50, (float)hnoline, (float)(HNOSwitchIndex.ElementAt(i).Key) * WidthForEachValue + PaddingWidth, (float)hnoline, closedStroke);
                        }
                    }
                    new_path.Dispose();
                }
                stroke.PathEffect = dashEffect;
                // The reset line and its runs use the same mapping and drawing as the switch line.
                var reshnoline = (AEPHighLimit - HNOResetPointValue) * HeightForEachValue + 50;
                canvas.DrawLine(PaddingWidth, (float)reshnoline, info.Width - 50, (float)reshnoline, stroke);
                if (HNOResetIndex.Count > 0)
                {
                    //TNHOResTime1
                    for (int i = 0; i < HNOResetIndex.Count; i++)
                    {
                        if (HNOResetIndex.ElementAt(i).Value != null)
                        {
                            canvas.DrawLine((float)HNOResetIndex.ElementAt(i).Value * WidthForEachValue + PaddingWidth, (float)reshnoline, (float)(HNOResetIndex.ElementAt(i).Key) * WidthForEachValue + PaddingWidth, (float)reshnoline, closedStroke);
                        }
                        else
                        {
                            canvas.DrawLine(info.Width - 50, (float)reshnoline, (float)(HNOResetIndex.ElementAt(i).Key) * WidthForEachValue + PaddingWidth, (float)reshnoline, closedStroke);
                        }
                    }
                }
                if (FNOSwitchPointValue == 0 && FNOResetPointValue == 0)
                {
                    Console.WriteLine("No FNO value define");
                }
                else
                {
                    // FNO lines reuse the dashed stroke in another colour and get no run
                    // highlighting.
                    stroke.Color = Color.FromHex("#7CA8E1").ToSKColor();
                    var fnoline = (AEPHighLimit - FNOSwitchPointValue) * HeightForEachValue + 50;
                    canvas.DrawLine(PaddingWidth, (float)fnoline, info.Width - 50, (float)fnoline, stroke);
                    var resfnoline = (AEPHighLimit - FNOResetPointValue) * HeightForEachValue + 50;
                    canvas.DrawLine(PaddingWidth, (float)resfnoline, info.Width - 50, (float)resfnoline, stroke);
                }

                SKPaint axisPaint = new SKPaint
                {
                    Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 5
                };
                int k = 0;
                // TextPaint belongs to the base class, so this style change outlasts this paint.
                TextPaint.Style = SKPaintStyle.Stroke;

                // The same stroke is turned into a thin, faint solid pen for the grid.
                stroke.PathEffect = null;
                stroke.StrokeWidth = 1;
                stroke.Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(25);
                SKPaint gpaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 8,
                    Typeface = _sKTypeface,
                };
                // Walks the x axis one step per value, stopping at the canvas edge or after
                // XMaxValue. Every tenth step gets a vertical grid line and the label XMaxValue -
                // k. With XMaxValue 60, the labels read 60, 50 … 0 from left to right, so the
                // newest point at x 60 sits above 0.
                for (float i = PaddingWidth; i < info.Width && k <= XMaxValue; i = i + WidthForEachValue, k++)
                {
                    if (k % 10 == 0)
                    {
                        canvas.DrawLine(i, PaddingHight, i, height, stroke);
                        canvas.DrawText((XMaxValue - k).ToString(), i, info.Height - 20, gpaint);
                    }

                }
                int j = 0;
                // Walks down from PaddingHight one unit per step; every 30th unit gets a
                // horizontal grid line and the label AEPHighLimit - j.
                for (float i = PaddingHight; i < height && j <= YMaxValue; i = i + HeightForEachValue, j++)
                {
                    if (j % 30 == 0)
                    { 
                        canvas.DrawLine(PaddingWidth, i, info.Width - 50, i, stroke);
                        canvas.DrawText((AEPHighLimit - j).ToString(), 40, i, gpaint);

                    }

                }

                stroke.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
                canvas.DrawText("Sec", info.Width - 40, info.Height - 50, gpaint);
                canvas.DrawText(YAxisUnit, 80, 30, gpaint);

                // Draws the y axis from the origin up to PaddingHight; path1 below draws the x
                // axis to 50 px short of the right edge.
                SKPath path = new SKPath();
                path.MoveTo(origin);
                path.LineTo(PaddingWidth, PaddingHight);
                canvas.DrawPath(path, axisPaint);

                SKPath path1 = new SKPath();
                path1.MoveTo(origin);
                path1.LineTo(info.Width - 50, height);
                canvas.DrawPath(path1, axisPaint);

                SKPaint fillPaint = new SKPaint();

                // The polyline starts at the first stored point and grows by one point per item.
                // The growing path is stroked after each added point with a rounded, antialiased 2
                // px pen.
                if (GraphPoints != null && GraphPoints.Count > 0)
                {

                    SKPath soildPath = new SKPath();

                    var firstPoint = GraphPoints[0];
                    if (firstPoint != null)
                    {
                        soildPath.MoveTo((float)firstPoint.XValue * WidthForEachValue + PaddingWidth, (float)( AEPHighLimit - firstPoint.YValue) * HeightForEachValue + 50);

                        foreach (var item in GraphPoints.ToList())
                        {
                            if (item != null)
                            {
                                fillPaint.Color = ((Color)(Application.Current.Resources["DefaultTextColor"])).ToSKColor();
                                fillPaint.StrokeWidth = 2;
                                fillPaint.Style = SKPaintStyle.Stroke;
                                fillPaint.StrokeJoin = SKStrokeJoin.Round;
                                fillPaint.IsAntialias = true;
                                fillPaint.BlendMode = SKBlendMode.HardLight;
                                float yCalc = 0;
                                // Uses the same value-to-pixel mapping as the threshold lines, so
                                // a value equal to a threshold lies on its line.
                                yCalc = ((float)(AEPHighLimit - item.YValue));

                                var point1 = new SKPoint((float)item.XValue * WidthForEachValue + PaddingWidth, yCalc * HeightForEachValue + 50);

                                soildPath.LineTo((float)item.XValue * WidthForEachValue + PaddingWidth, yCalc * HeightForEachValue + 50);
                                canvas.DrawPath(soildPath, fillPaint);
                            }
                        }
                    }
                    soildPath.Dispose();
                }
                // The paints, paths and dash effect are created on every paint and released here.
                path.Dispose();
                path1.Dispose();
                fillPaint.Dispose();
                gpaint.Dispose();
                axisPaint.Dispose();
                closedStroke.Dispose();
                stroke.Dispose();
                dashEffect.Dispose();
                xAxisPaint.Dispose();
            }
        }
    }
}
