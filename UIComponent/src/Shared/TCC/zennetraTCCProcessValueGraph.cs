/*
 * Draws a scrolling line chart of process data with SkiaSharp. Each change of CurrentProcessValue
 * appends a point at x 60 to the shared GraphPoints list and shifts the older points one step
 * left, keeping at most 60. OnPaintSurface maps every point to pixels and draws four things: the
 * YValue line, a filled band of half-height CCLValue minus CCLMinValue around that line, RefYValue
 * as a dashed line, and a red fill wherever the dashed line reaches or leaves the band edge.
 * Dashed AEP and ASP threshold lines with current labels are drawn last, unless Ou2Value matched
 * the off value for the current CurrentUnit. CurrentUnit must be set before Ou2Value, because the
 * labels are only recomputed when Ou2Value changes.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UIComponent.Shared.Common;
using UIComponent.Shared.Models;
using Xamarin.Forms;

namespace UIComponent.Shared.TCC
{
    public class zennetraTCCProcessValueGraph : zennetraGraphBase
    {
        public zennetraTCCProcessValueGraph() : base()
        {
        }
        /// <summary>
        /// Pixels per x unit. It is recomputed on every paint from the drawable width and
        /// XMaxValue, so a value set from outside is overwritten before it is used.
        /// </summary>
        public float WidthForEachValue { get; set; }
        /// <summary>
        /// Pixels per y unit after PaddingHight is taken off the drawable height. It is recomputed
        /// on every paint.
        /// </summary>
        public float HeightForEachValue { get; set; }
        /// <summary>
        /// Set by GetASPandAEPValues when Ou2Value equals the off value. While it is true, the AEP
        /// and ASP lines and their labels are not drawn.
        /// </summary>
        private bool CurrentOff;
        /// <summary>
        /// Half-height of the band in data units, CCLValue minus CCLMinValue. For example, 12 and
        /// 10 give 2, so the band spans 2 units above and below each point of the main line.
        /// </summary>
        private float CCLBandValue;
        /// <summary>
        /// Last out-of-band distance seen. Together with IsFirstEntry it survives across points and
        /// across paints, and a change in the distance restarts the red zone outline at the current
        /// point.
        /// </summary>
        private decimal PastDiffTemp;
        private bool IsFirstEntry = true;
        /// <summary>
        /// Labels drawn at the right end of the ASP and AEP lines; GetASPandAEPValues swaps them.
        /// </summary>
        private string ASPcurrent = "4mA";
        private string AEPcurrent = "20mA";
        /// <summary>
        /// Values that Ou2Value is compared with: InEg and IOFF when CurrentUnit is 0, InEgG and
        /// IOFFG when it is 1.
        /// </summary>
        private string InEg = "0A";
        private string IOFF = "10";

        private string InEgG = "32.00";
        private string IOFFG = "50.00";

        public static readonly BindableProperty CurrentUnitProperty =
        BindableProperty.Create("CurrentUnit", typeof(double), typeof(zennetraTCCProcessValueGraph), default(double), BindingMode.OneWay);

        public double CurrentUnit
        {
            get { return (double)GetValue(CurrentUnitProperty); }
            set { SetValue(CurrentUnitProperty, value); }
        }

        public static readonly BindableProperty CCLMaxValueProperty =
        BindableProperty.Create("CCLMaxValue", typeof(double), typeof(zennetraTCCProcessValueGraph), default(double), BindingMode.OneWay);

        public double CCLMaxValue
        {
            get { return (double)GetValue(CCLMaxValueProperty); }
            set { SetValue(CCLMaxValueProperty, value); }
        }

        public static readonly BindableProperty CCLMinValueProperty =
        BindableProperty.Create("CCLMinValue", typeof(double), typeof(zennetraTCCProcessValueGraph), default(double), BindingMode.OneWay);

        public double CCLMinValue
        {
            get { return (double)GetValue(CCLMinValueProperty); }
            set { SetValue(CCLMinValueProperty, value); }
        }

        public static readonly BindableProperty AEPValueProperty =
            BindableProperty.Create("AEPValue", typeof(float), typeof(zennetraTCCProcessValueGraph), default(float), BindingMode.OneWay);

        public float AEPValue
        {
            get { return (float)GetValue(AEPValueProperty); }
            set { SetValue(AEPValueProperty, value); }
        }

        public static readonly BindableProperty ASPValueProperty =
            BindableProperty.Create("ASPValue", typeof(float), typeof(zennetraTCCProcessValueGraph), default(float), BindingMode.OneWay);

        public float ASPValue
        {
            get { return (float)GetValue(ASPValueProperty); }
            set { SetValue(ASPValueProperty, value); }
        }

        public static readonly BindableProperty CCLValueProperty =
            BindableProperty.Create("CCLValue", typeof(float), typeof(zennetraTCCProcessValueGraph), default(float), BindingMode.OneWay);

        public float CCLValue
        {
            get { return (float)GetValue(CCLValueProperty); }
            set { SetValue(CCLValueProperty, value); }
        }


        public static readonly BindableProperty Ou2ValueProperty =
            BindableProperty.Create("Ou2Value", typeof(string), typeof(zennetraTCCProcessValueGraph), null, BindingMode.OneWay,
                propertyChanged: Ou2Changed);

        public string Ou2Value
        {
            get { return (string)GetValue(Ou2ValueProperty); }
            set { SetValue(Ou2ValueProperty, value); }
        }

        /// <summary>
        /// Recomputes the threshold labels and the off flag from the new value, reading CurrentUnit
        /// as it is at this moment.
        /// </summary>
        private static void Ou2Changed(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as zennetraTCCProcessValueGraph).GetASPandAEPValues();
        }

        public static readonly BindableProperty CurrentProcessValueProperty =
            BindableProperty.Create("CurrentProcessValue", typeof(float), typeof(zennetraGraphBase), default(float), BindingMode.TwoWay,
                propertyChanged: ProcessValueChanged);

        public float CurrentProcessValue
        {
            get { return (float)GetValue(CurrentProcessValueProperty); }
            set { SetValue(CurrentProcessValueProperty, value); }
        }

        /// <summary>
        /// Turns each new process value into a point at x 60 with 0 as the third argument; the
        /// value is parsed from its string form. The point goes into the static list, so every
        /// instance sees it.
        /// </summary>
        private static void ProcessValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var xaxisData = new LineChartData(60, float.Parse(newValue.ToString()), 0);
            AddNewChartData(xaxisData);
        }

        /// <summary>
        /// Slides the chart window: every stored point moves one x unit left, the new point is
        /// appended, and once 61 points are held the first, oldest one is removed. Starting from
        /// empty, the 60th call leaves x values 1 to 60; the 61st shifts them to 0 to 59, appends
        /// 60 and drops the x 0 point, so at most 60 points remain. GraphPoints is static, because
        /// this static method reads it directly.
        /// </summary>
        public static void AddNewChartData(LineChartData chartitem)
        {
            try
            {
                // The descending order only sets the iteration order. The loop runs over a ToList
                // copy, while the decrement applies to the stored items themselves.
                foreach (var item in GraphPoints.OrderByDescending(point => point.XValue).ToList())
                {
                    item.XValue = item.XValue - 1;
                }
                GraphPoints.Add(chartitem);
                if (GraphPoints.Count >= 61)
                    GraphPoints.RemoveAt(0);

            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so the new point may be missing or the
                // shift only partly applied.
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnPaintSurface(SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs args)
        {

            var info = args.Info;
            var canvas = args.Surface.Canvas;
            // Drawable area after the base offsets. Data maps to y as (AEPHighLimit - value) *
            // HeightForEachValue + 50, so larger values sit higher on screen; with AEPHighLimit
            // 100, value 40 and 2 pixels per unit, y is 170.
            var screenwith = info.Width - WidthOffset;
            var screenheight = info.Height - HeightOffset;
            WidthForEachValue = screenwith / (float)XMaxValue;
            HeightForEachValue = (screenheight - PaddingHight) / (float)YMaxValue;
            SKPaint ThreesholdPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Gray,
                StrokeWidth = 1f
            };
            SKPaint textPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 1,
                Typeface = _sKTypeface
            };

            // Four paths are built: the main line, the dashed reference line, the band, and the
            // red out-of-band zone. All start at the first point and grow as points are appended
            // below.
            if (GraphPoints != null && GraphPoints.Count > 0)
            {
                SKPath path = new SKPath();
                SKPath reflinepath = new SKPath();
                SKPath CCLBandPath = new SKPath();
                SKPath ZonePath = new SKPath();
                var firstItem = GraphPoints[0];

                path.MoveTo(firstItem.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - firstItem.YValue) * HeightForEachValue + 50);
                reflinepath.MoveTo(firstItem.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - firstItem.RefYValue) * HeightForEachValue + 50);
                CCLBandPath.MoveTo(firstItem.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - firstItem.YValue) * HeightForEachValue + 50);
                ZonePath.MoveTo(firstItem.XValue * WidthForEachValue + PaddingWidth, (AEPHighLimit - firstItem.RefYValue) * HeightForEachValue + 50);

                // Iterates over a snapshot, so a point added by AddNewChartData while drawing does
                // not change the collection being enumerated.
                foreach (var item in GraphPoints.ToList())
                {
                    if (item != null)
                    {
                        SKPaint ZonePaint = new SKPaint
                        {
                            Color = Color.FromHex("#4c5b6d").ToSKColor(),
                        };
                        // Depends only on bindable properties, so the value is the same for every
                        // point within one paint.
                        CCLBandValue = CCLValue - (float)CCLMinValue;
                        ZonePaint.StrokeWidth = 3f;
                        ZonePaint.Style = SKPaintStyle.Fill;
                        ZonePaint.StrokeJoin = SKStrokeJoin.Round;
                        ZonePaint.StrokeCap = SKStrokeCap.Round;
                        ZonePaint.BlendMode = SKBlendMode.Lighten;

                        ThreesholdPaint.Color = Color.FromHex("#6D8CB5").ToSKColor();
                        ThreesholdPaint.StrokeWidth = 3f;
                        ThreesholdPaint.Style = SKPaintStyle.Stroke;
                        ThreesholdPaint.StrokeJoin = SKStrokeJoin.Round;
                        ThreesholdPaint.IsAntialias = true;

                        // Inverted y in data units: how far the main value (AEPVal) and the
                        // reference value (PVVal) lie below AEPHighLimit.
                        var AEPVal = AEPHighLimit - item.YValue;
                        var PVVal = AEPHighLimit - item.RefYValue;

                        path.LineTo(item.XValue * WidthForEachValue + PaddingWidth, AEPVal * HeightForEachValue + 50);

                        // Between two points, the band is filled with 50 thin vertical strips,
                        // each running from the interpolated y plus the band offset to y minus it.
                        // The first point gets a single vertical segment instead.
                        if (GraphPoints.IndexOf(item) > 0)
                        {
                            var prevouspath = GraphPoints[GraphPoints.IndexOf(item) - 1];
                            var bandpoints = CreateMorePoints(prevouspath, item);
                            CCLBandPath.MoveTo(bandpoints[0].X, bandpoints[0].Y);
                            foreach (var bandpoint in bandpoints)
                            {
                                CCLBandPath.LineTo(bandpoint.X, bandpoint.Y + CCLBandValue * HeightForEachValue);
                                CCLBandPath.LineTo(bandpoint.X, bandpoint.Y - CCLBandValue * HeightForEachValue);
                                CCLBandPath.Close();
                            }
                        }
                        else
                        {
                            CCLBandPath.LineTo(item.XValue * WidthForEachValue + PaddingWidth, (AEPVal + CCLBandValue) * HeightForEachValue + 50);
                            CCLBandPath.LineTo(item.XValue * WidthForEachValue + PaddingWidth, (AEPVal - CCLBandValue) * HeightForEachValue + 50);
                        }
                        CCLBandPath.Close();
                        // The main path is drawn again after each point is appended to it.
                        canvas.DrawPath(path, ThreesholdPaint);

                        SKPaint ProcessValuePaint = new SKPaint
                        {
                            PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3),
                            Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor(),
                            StrokeWidth = 3f,
                            Style = SKPaintStyle.Stroke,
                            StrokeJoin = SKStrokeJoin.Round,
                        };
                        ProcessValuePaint.IsAntialias = true;
                        reflinepath.LineTo(item.XValue * WidthForEachValue + PaddingWidth, PVVal * HeightForEachValue + 50);
                        canvas.DrawPath(reflinepath, ProcessValuePaint);
                        canvas.DrawPath(CCLBandPath, ZonePaint);

                        // Absolute distance between the main and reference values. At or above the
                        // band half-height, the reference line lies on or beyond the band edge and
                        // that gap is filled red; for example, AEPVal 30, PVVal 35 and a band of 2
                        // give 5, which is filled.
                        var CCLBandCal = AEPVal > PVVal ? AEPVal - PVVal : PVVal - AEPVal;
                        if (CCLBandCal >= CCLBandValue)
                        {
                            ProcessValuePaint.Color = SKColors.Red;
                            ProcessValuePaint.Style = SKPaintStyle.Fill;
                            // When the distance differs from the last one stored, IsFirstEntry is
                            // set so that the zone outline starts again at this point.
                            if ((decimal)CCLBandCal != PastDiffTemp)
                            {
                                IsFirstEntry = true;
                                PastDiffTemp = (decimal)CCLBandCal;
                            }

                            if (IsFirstEntry)
                            {
                                // AEPVal greater than PVVal means the reference line is above the
                                // main line on screen, so the upper band edge is used; otherwise
                                // the lower edge is used.
                                if (AEPVal > PVVal)
                                {
                                    ZonePath.MoveTo(item.XValue * WidthForEachValue + PaddingWidth, (AEPVal * HeightForEachValue + 50) - CCLBandValue * HeightForEachValue);
                                }
                                else
                                {
                                    ZonePath.MoveTo(item.XValue * WidthForEachValue + PaddingWidth, (AEPVal * HeightForEachValue + 50) + CCLBandValue * HeightForEachValue);
                                }
                                IsFirstEntry = false;
                            }
                            if (GraphPoints.IndexOf(item) > 0)
                            {
                                var prevouspath = GraphPoints[GraphPoints.IndexOf(item) - 1];
                                // CreateZonePoints returns 20 interpolated points already in
                                // inverted data units, so they are scaled here without subtracting
                                // from AEPHighLimit again.
                                var cclborderpoints = CreateZonePoints(prevouspath, item);
                                if (AEPVal > PVVal)
                                {
                                    CCLBandPath.MoveTo(cclborderpoints[0].XValue * WidthForEachValue + PaddingWidth, (cclborderpoints[0].YValue * HeightForEachValue + 50) - CCLBandValue * HeightForEachValue);

                                }
                                else
                                {
                                    CCLBandPath.MoveTo(cclborderpoints[0].XValue * WidthForEachValue + PaddingWidth, (cclborderpoints[0].YValue * HeightForEachValue + 50) + CCLBandValue * HeightForEachValue);

                                }

                                // Each interpolated point adds a closed vertical strip from the
                                // band edge to the reference line, and together the strips fill
                                // the gap.
                                foreach (var graphpoints in cclborderpoints)
                                {

                                    if (AEPVal > PVVal)
                                    {
                                        ZonePath.LineTo(graphpoints.XValue * WidthForEachValue + PaddingWidth, (graphpoints.YValue * HeightForEachValue + 50) - CCLBandValue * HeightForEachValue);
                                    }
                                    else
                                    {
                                        ZonePath.LineTo(graphpoints.XValue * WidthForEachValue + PaddingWidth, (graphpoints.YValue * HeightForEachValue + 50) + CCLBandValue * HeightForEachValue);
                                    }

                                    ZonePath.LineTo(graphpoints.XValue * WidthForEachValue + PaddingWidth, graphpoints.RefYValue * HeightForEachValue + 50);
                                    ZonePath.Close();
                                }
                            }

                            canvas.DrawPath(ZonePath, ProcessValuePaint);
                        }
                        else
                        {
                            // The point is back inside the band, so the next out-of-band point
                            // starts a fresh zone outline.
                            IsFirstEntry = true;
                        }
                        // These paints and the dash effect are created per point and released
                        // here; the four paths are released after the loop.
                        ProcessValuePaint.PathEffect.Dispose();
                        ProcessValuePaint.Dispose();
                        ZonePaint.Dispose();
                    }
                }
                path.Dispose();
                reflinepath.Dispose();
                CCLBandPath.Dispose();
                ZonePath.Dispose();
            }

            // ThreesholdPaint is reused for the threshold lines as a 5-pixel dashed stroke in the
            // default text colour.
            ThreesholdPaint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            ThreesholdPaint.StrokeWidth = 5;
            ThreesholdPaint.Color =  ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            if (!CurrentOff)
            {
                // Threshold lines use the same y mapping as the data and run from PaddingWidth to
                // 50 pixels short of the right edge. The name is drawn at x 40 and the current
                // label at the right end.
                var AEP = (AEPHighLimit - AEPValue) * HeightForEachValue + 50;
                canvas.DrawLine(PaddingWidth, AEP, info.Width - 50, AEP,
                    ThreesholdPaint);

                canvas.DrawText("AEP", 40, AEP, textPaint);
                canvas.DrawText(AEPcurrent, info.Width - 50, AEP, textPaint);


                var ASP = (AEPHighLimit - ASPValue) * HeightForEachValue + 50;
                canvas.DrawLine(PaddingWidth, ASP, info.Width - 50, ASP,
                    ThreesholdPaint);

                canvas.DrawText("ASP", 40, ASP, textPaint);
                canvas.DrawText(ASPcurrent, info.Width - 50, ASP, textPaint);
            }
            ThreesholdPaint.PathEffect.Dispose();
            ThreesholdPaint.Dispose();
            textPaint.Dispose();
        }

        /// <summary>
        /// Returns the list of points between two points
        /// </summary>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <returns></returns>
        private List<SKPoint> CreateMorePoints(LineChartData pointOne, LineChartData pointTwo)
        {
            List<SKPoint> points = new List<SKPoint>();
            var AEPHighPointOneDiget = AEPHighLimit - pointOne.YValue;

            var AEPHighPointTwoDiget = AEPHighLimit - pointTwo.YValue;


            // Splits the segment into 50 equal steps in pixel space; the start point is left out
            // and the end point included. For example, x from 100 to 150 gives an xIncrement of 1
            // and points at 101 to 150.
            var increment = 50;
            var startX = pointOne.XValue * WidthForEachValue + PaddingWidth;
            var endX = pointTwo.XValue * WidthForEachValue + PaddingWidth;
            var startY = AEPHighPointOneDiget * HeightForEachValue + 50;
            var endY = AEPHighPointTwoDiget * HeightForEachValue + 50;

            var xIncrement = (float)(endX - startX) / increment;
            var yIncrement = (float)(endY - startY) / increment;

            for (var i = 1; i <= increment; i++)
            {
                startX = startX + xIncrement;
                startY = startY + yIncrement;
                points.Add(new SKPoint(startX, startY));
            }
            return points;
        }

        /// <summary>
        /// Returns the list of points between two points
        /// </summary>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <returns></returns>
        private List<LineChartData> CreateZonePoints(LineChartData pointOne, LineChartData pointTwo)
        {
            List<LineChartData> points = new List<LineChartData>();
            // Interpolates in data units over 20 steps and returns x, main and reference values
            // already inverted against AEPHighLimit. As in CreateMorePoints, the start point is
            // left out and the end point included.
            var increment = 20;
            var xPos = pointOne.XValue;
            var AEPHighPointOneDiget = AEPHighLimit - pointOne.YValue;

            var AEPHighPointTwoDiget = AEPHighLimit - pointTwo.YValue;

            var AEPLowPointOneDiget = AEPHighLimit - pointOne.RefYValue;

            var AEPLowPointTwoDiget = AEPHighLimit - pointTwo.RefYValue;

            var xPosIncrement = (float)(pointTwo.XValue - pointOne.XValue) / increment;
            var AEPHighDiget = (float)(AEPHighPointTwoDiget - AEPHighPointOneDiget) / increment;
            var AEPLowDiget = (float)(AEPLowPointTwoDiget - AEPLowPointOneDiget) / increment;
            for (var i = 1; i <= increment; i++)
            {
                xPos = xPos + xPosIncrement;
                AEPHighPointOneDiget = AEPHighPointOneDiget + AEPHighDiget;
                AEPLowPointOneDiget = AEPLowPointOneDiget + AEPLowDiget;
                points.Add(new LineChartData(xPos, AEPHighPointOneDiget, AEPLowPointOneDiget));
            }
            return points;
        }

        private void GetASPandAEPValues()
        {
            // If Ou2Value equals the on value for the unit, the labels swap to 20mA at ASP and 4mA
            // at AEP. If it equals the off value, the lines are hidden and the labels are left as
            // they were. Any other value restores 4mA at ASP and 20mA at AEP.
            if (Ou2Value.Equals(GetOUTCompareValue(true)))
            {
                CurrentOff = false;
                ASPcurrent = "20mA";
                AEPcurrent = "4mA";
            }
            else if (Ou2Value.Equals(GetOUTCompareValue(false)))
            {
                CurrentOff = true;
            }
            else
            {
                CurrentOff = false;
                ASPcurrent = "4mA";
                AEPcurrent = "20mA";
            }
        }

        private String GetOUTCompareValue(bool isOn)
        {
            // CurrentUnit is matched exactly against 0 and 1. Any other value, such as 2 or 0.5,
            // returns String.Empty for both the on and the off request.
            if (CurrentUnit == 0 & isOn)
            {
                return InEg;
            }
            else if (CurrentUnit == 0 & (!isOn))
            {
                return IOFF;
            }
            else if (CurrentUnit == 1 & isOn)
            {
                return InEgG;
            }
            else if (CurrentUnit == 1 & (!isOn))
            {
                return IOFFG;
            }

            return String.Empty;
        }
    }
}
