/*
 * Draws an output graph on a SkiaSharp canvas: two axes, a cosine-shaped curve of sampled points,
 * optional shaded switch/reset bands and, when defined, horizontal AEP and ASP lines. Bindable
 * properties supply the values, and every property change calls InvalidateSurface. OnPaintSurface
 * first recomputes the layout fields Widthofbar, WidthForUse and HeightForEachValue, then calls
 * GetArcPoints, whose curve builders read those fields, so the order matters. The OU2Value and
 * set/reset callbacks copy the set and reset values into either the HNO pair or the FNO pair and
 * zero the other pair, which decides which highlight gets painted. Values map to pixel rows as
 * (XAxisHighLimit - value) * HeightForEachValue + heightOffset, so larger values sit higher on the
 * canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TN
{
    public class zennetraParameterOverviewOutputGraph : zennetraParameterOverviewGraph
    {
        #region Interface
        /// <summary>
        /// Picks one of two fill colours, used for both the FNO band and the HNO area under the
        /// curve. The binding is one-time, so later source changes are not pushed to it.
        /// </summary>
        public static readonly BindableProperty IsOut2GraphProperty = BindableProperty.Create("IsOut2Graph", typeof(bool), typeof(zennetraParameterOverviewOutputGraph), false, BindingMode.OneTime);
        public bool IsOut2Graph
        {
            get
            {
                return (bool)GetValue(IsOut2GraphProperty);
            }
            set
            {
                SetValue(IsOut2GraphProperty, value);
            }
        }
        /// <summary>
        /// A change triggers SetPointValueUpdated, which copies the value into the HNO or FNO
        /// switch point. The getter returns ConvertValue of the stored value, so those copies
        /// already hold converted values.
        /// </summary>
        public static readonly BindableProperty SetPointValueProperty = BindableProperty.Create("SetPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay, null, SetPointValueUpdated);
        public double SetPointValue
        {
            get
            {
                return ConvertValue((double)GetValue(SetPointValueProperty));
            }
            set
            {
                SetValue(SetPointValueProperty, value);
            }
        }

        /// <summary>
        /// Shares SetPointValueUpdated with SetPointValue, so a change to either value
        /// redistributes both of them.
        /// </summary>
        public static readonly BindableProperty ResetPointValueProperty = BindableProperty.Create("ResetPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay, null, SetPointValueUpdated);
        public double ResetPointValue
        {
            get
            {
                return ConvertValue((double)GetValue(ResetPointValueProperty));
            }
            set
            {
                SetValue(ResetPointValueProperty, value);
            }
        }

        /// <summary>
        /// These HNO getters, unlike the set and reset getters, do not call ConvertValue. The
        /// callbacks fill them with values that are already converted. If the switch and reset
        /// values are both 0 or both 32, no HNO area is drawn.
        /// </summary>
        public static readonly BindableProperty HNOSwitchPointValueProperty = BindableProperty.Create("HNOSwitchPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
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

        public static readonly BindableProperty HNOResetPointValueProperty = BindableProperty.Create("HNOResetPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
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

        /// <summary>
        /// The FNO pair follows the same 0 or 32 rule. When defined, it is drawn as two horizontal
        /// lines with a filled rectangle between them.
        /// </summary>
        public static readonly BindableProperty FNOSwitchPointValueProperty = BindableProperty.Create("FNOSwitchPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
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

        public static readonly BindableProperty FNOResetPointValueProperty = BindableProperty.Create("FNOResetPointValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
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

        /// <summary>
        /// SetASPAndAEPValue uses this value as the top of the scale when XAxisLowLimit is
        /// negative. Otherwise it uses YMaxValue.
        /// </summary>
        public static readonly BindableProperty AEPHighValueProperty = BindableProperty.Create("AEPHighValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 1500.0, BindingMode.TwoWay);
        public double AEPHighValue
        {
            get
            {
                return ConvertValue((double)GetValue(AEPHighValueProperty));
            }
            set
            {
                SetValue(AEPHighValueProperty, value);
            }
        }

        public static readonly BindableProperty ASPHighValueProperty = BindableProperty.Create("ASPHighValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 1450.0, BindingMode.TwoWay);
        public double ASPHighValue
        {
            get
            {
                return ConvertValue((double)GetValue(ASPHighValueProperty));
            }
            set
            {
                SetValue(ASPHighValueProperty, value);
            }
        }

        /// <summary>
        /// AEP and ASP both 0, or both 32, count as undefined. The default cosine curve is used
        /// then, and the AEP/ASP lines are skipped.
        /// </summary>
        public static readonly BindableProperty AEPValueProperty = BindableProperty.Create("AEPValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
        public double AEPValue
        {
            get
            {
                return ConvertValue((double)GetValue(AEPValueProperty));
            }
            set
            {
                SetValue(AEPValueProperty, value);
            }
        }

        public static readonly BindableProperty ASPValueProperty = BindableProperty.Create("ASPValue", typeof(double), typeof(zennetraParameterOverviewOutputGraph), 0.0, BindingMode.TwoWay);
        public double ASPValue
        {
            get
            {
                return ConvertValue((double)GetValue(ASPValueProperty));
            }
            set
            {
                SetValue(ASPValueProperty, value);
            }
        }

        /// <summary>
        /// A change runs CurrentOu2Value, which sets the end labels and chooses between the HNO and
        /// FNO pair.
        /// </summary>
        public static readonly BindableProperty OU2ValueProperty = BindableProperty.Create("OU2Value", typeof(int), typeof(zennetraParameterOverviewOutputGraph), 0, BindingMode.TwoWay, null, CurrentOu2Value);
        public int OU2Value
        {
            get
            {
                return (int)GetValue(OU2ValueProperty);
            }
            set
            {
                SetValue(OU2ValueProperty, value);
            }
        }
        #endregion
        /// <summary>
        /// Besides being public constants, GapInXAxis (10) is also compared as an OU2Value code in
        /// CurrentOu2Value.
        /// </summary>
        public const int GapInXAxis = 10;
        public const int GapInYAxis = 30;
        /// <summary>
        /// offsetForWidth (90) is the x of the vertical axis. The horizontal axis ends at
        /// info.Width - 8, because Widthofbar is info.Width - 100 and WidthForUse adds 92.
        /// </summary>
        const float offsetForWidth = 50f + 40f;
        const float widthbarOffset = 50f + 50f;
        const float WidthForUseOffset = 50f + 40f + 2;
        const float CosineGraphHeightOffset = 50f + 2;
        const float XStartOffset = 50f + 50f;

        /// <summary>
        /// Margin used both at the bottom (height = info.Height - 50) and at the top of the value
        /// scale.
        /// </summary>
        float heightOffset = 50f;

        /// <summary>
        /// Each read builds a new SKPaint. OnPaintSurface declares a local paint that hides this
        /// property.
        /// </summary>
        private SKPaint paint { get => new SKPaint { Style = SKPaintStyle.Stroke, Color = ((Color)Application.Current.Resources["DefaultAxisColor"]).ToSKColor(), StrokeWidth = 1 }; }


        private SKPaint TextPaint
        {
            get
            {
                return new SKPaint { Style = SKPaintStyle.Fill, Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(), TextSize = 20, StrokeWidth = 1 };
            }
        }

        public zennetraParameterOverviewOutputGraph()
        {
        }

        /// <summary>
        /// The list is reused by GetCosinePoints, which clears and refills it on every call. The
        /// paint step copies it into an array before drawing.
        /// </summary>
        List<SKPoint> cosine_points = new List<SKPoint>();

        /// <summary>
        /// Both fields are set at the start of each paint and read by the curve builders.
        /// </summary>
        float Widthofbar;
        float WidthForUse;
        const float OffsetForLine = 10f;

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            // Example: with a 500 px wide surface, Widthofbar = 400 and WidthForUse = 492.
            Widthofbar = info.Width - widthbarOffset;
            WidthForUse = Widthofbar + WidthForUseOffset;
            float height = info.Height - heightOffset;
            // Pixels per unit value. With a 450 px tall surface, height = 400, and YMaxValue = 100
            // gives (400 - 50) / 100 = 3.5.
            HeightForEachValue = (float)(height - heightOffset) / (float)YMaxValue;
            canvas.Clear();

            var paintArc = new SKPaint
            {
                IsAntialias = true,
                IsDither = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Orange
            };

            SKPaint paint = new SKPaint();
            paint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();

            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 3;

            //Draw Main line vertical & Horizontal 
            SKPoint po = new SKPoint(offsetForWidth, height);
            SKPath pathMain1 = new SKPath();
            pathMain1.MoveTo(po);
            pathMain1.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(pathMain1, paint);
            pathMain1.Dispose();
            SKPath pathMain2 = new SKPath();
            pathMain2.MoveTo(po);
            pathMain2.LineTo(WidthForUse, height);
            canvas.DrawPath(pathMain2, paint);
            pathMain2.Dispose();
            //Arc Draw
            SKPoint[] points = GetArcPoints(Widthofbar, height).ToArray();
            // The curve is rendered as separate dots, one per x pixel. The same array is reused
            // below to find the HNO area.
            canvas.DrawPoints(SKPointMode.Points, points, paint);
            paint.Dispose();

            //Side Highlighter
            SKPaint paintRectSide = new SKPaint();
            // Example row: XAxisHighLimit 100, value 25 and 4 px per unit give (100 - 25) * 4 + 50
            // = 350.
            paintRectSide.BlendMode = SKBlendMode.HardLight;

            if ((FNOSwitchPointValue == 0 && FNOResetPointValue == 0) || (FNOSwitchPointValue == 32 && FNOResetPointValue == 32))
            {
                Console.WriteLine("No HNO Value define");
            }
            else
            {
                paintRectSide.Color = Color.FromHex("#7CA8E1").ToSKColor();
                paintRectSide.StrokeWidth = 1;
                float axisSwitchPoint = (float)(XAxisHighLimit - FNOSwitchPointValue) * HeightForEachValue + heightOffset;
                canvas.DrawLine(offsetForWidth, axisSwitchPoint, info.Width - OffsetForLine, axisSwitchPoint, paintRectSide);
                float axisResetPoint = (float)(XAxisHighLimit - FNOResetPointValue) * HeightForEachValue + heightOffset;
                canvas.DrawLine(offsetForWidth, axisResetPoint, info.Width - OffsetForLine, axisResetPoint, paintRectSide);

                paintRectSide.Style = SKPaintStyle.Fill;
                paintRectSide.Color = (IsOut2Graph) ? Color.FromHex("#7295C2").ToSKColor() : Color.FromHex("#A343CA").ToSKColor();
                // SKCanvas.DrawRect takes x, y, width and height here. The height is the distance
                // from the reset row to the switch row.
                canvas.DrawRect(offsetForWidth, axisResetPoint, info.Width - widthbarOffset, axisSwitchPoint - axisResetPoint, paintRectSide);
            }
            if ((HNOSwitchPointValue == 0 && HNOResetPointValue == 0) || (HNOSwitchPointValue == 32 && HNOResetPointValue == 32))
            {
                Console.WriteLine("No HNO Value define");
            }
            else
            {
                paintRectSide.Color = (IsOut2Graph) ? Color.FromHex("#7295C2").ToSKColor() : Color.FromHex("#A343CA").ToSKColor();
                paintRectSide.Style = SKPaintStyle.StrokeAndFill;

                SKPath SideRectPath = new SKPath();
                // The offset grows with the switch value (1.5 %). It shifts both thresholds so the
                // band edges land slightly lower on the curve.
                HNOFNOOffset = HNOSwitchPointValue * 0.015;
                // Canvas y grows downward, so Y below a threshold means above that value's row.
                // firstpoint is the leftmost curve point above the switch row, and lastpoint is
                // the rightmost point above the reset row. If no point qualifies, a default
                // SKPoint at (0,0) is used.
                SKPoint firstpoint = points.Where(a => { return a.Y < (float)(XAxisHighLimit + HNOFNOOffset - HNOSwitchPointValue) * HeightForEachValue + heightOffset; }).FirstOrDefault();
                SKPoint lastpoint = points.Where(a => { return a.Y < (float)(XAxisHighLimit + HNOFNOOffset - HNOResetPointValue) * HeightForEachValue + heightOffset; }).LastOrDefault();

                // The path starts at whichever end point belongs to the larger value.
                if (HNOResetPointValue > HNOSwitchPointValue)
                {
                    SideRectPath.MoveTo(lastpoint);
                }
                else
                {
                    SideRectPath.MoveTo(firstpoint);
                }

                for (int i = 0; i < points.Count(); i++)
                {
                    SKPoint a = points[i];
                    SKPoint b;
                    // The last point is paired with itself, so its segment has zero width and
                    // reading past the array is avoided.
                    if (i == points.Count() - 1)
                    {
                        b = points[i];
                    }
                    else
                    {
                        b = points[i + 1];
                    }
                    // For each sample between the two end points, two closed triangles, (a, a at
                    // the bottom, b at the bottom) and (a, b, b at the bottom), together fill the
                    // strip from the curve down to the horizontal axis.
                    if (a.X >= firstpoint.X && a.X <= lastpoint.X)
                    {
                        SideRectPath.LineTo(a.X, a.Y);
                        SideRectPath.LineTo(a.X, height);
                        SideRectPath.LineTo(b.X, height);
                        SideRectPath.Close();
                        SideRectPath.LineTo(a.X, a.Y);
                        SideRectPath.LineTo(b.X, b.Y);
                        SideRectPath.LineTo(b.X, height);
                        SideRectPath.Close();
                    }
                    SideRectPath.MoveTo(b);
                }
                canvas.DrawPath(SideRectPath, paintRectSide);
                // Orange markers of radius OffsetForLine (10) are drawn at both band ends.
                canvas.DrawCircle(firstpoint.X, firstpoint.Y, OffsetForLine, paintArc);
                canvas.DrawCircle(lastpoint.X, lastpoint.Y, OffsetForLine, paintArc);
                SideRectPath.Dispose();
            }
            paintArc.Dispose();
            // Draw Mainline for AEP,ASP
            paintRectSide.Style = SKPaintStyle.Stroke;
            // The early return below disposes paintRectSide itself, because the final dispose
            // would not be reached.
            paintRectSide.StrokeWidth = 3;

            paintRectSide.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();

            if ((ASPValue == 0 && AEPValue == 0) || (ASPValue == 32 && AEPValue == 32))
            {
                Console.WriteLine("No AEP ASP Value define");

                paintRectSide.Dispose();
                return;
            }

            // These lines span from the vertical axis to the end of the horizontal axis, at the
            // same rows that the value scale gives the AEP and ASP values.
            float AEPAxis = (float)((XAxisHighLimit - AEPValue) * HeightForEachValue) + heightOffset;
            canvas.DrawLine(offsetForWidth, AEPAxis, WidthForUse, AEPAxis, paintRectSide);


            float ASPAxis = (float)(XAxisHighLimit - ASPValue) * HeightForEachValue + heightOffset;

            canvas.DrawLine(offsetForWidth, ASPAxis, WidthForUse, ASPAxis, paintRectSide);
            paintRectSide.Dispose();


        }

        /// <summary>
        /// Any property change, bindable or not, redraws the surface.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            InvalidateSurface();
        }

        /// <summary>
        /// Uses the same 0/32 sentinel test as the end of OnPaintSurface. A defined AEP/ASP pair
        /// shapes the curve, and otherwise a default cosine fills the plot.
        /// </summary>
        List<SKPoint> GetArcPoints(float width, float height)
        {
            if ((ASPValue == 0 && AEPValue == 0) || (ASPValue == 32 && AEPValue == 32))
            {
                return GetCosinePoints(width, height);
            }
            else
            {
                return SetASPAndAEPValue(width, height);
            }
        }

        /// <summary>
        /// One full cosine period, one point per x pixel, with its peak (smallest y) in the middle.
        /// Example: Widthofbar 400 gives originx 190, endx 200, beam 390 and plus 290, so x runs
        /// from -190 to 200 and is drawn at screen x 100 to 490. The y at x = 0 is 52, the top, and
        /// it nears 2 * heightForUse + 52 at the ends.
        /// </summary>
        List<SKPoint> GetCosinePoints(float width, float height)
        {
            cosine_points.Clear();
            if (cosine_points.Count == 0)
            {
                float centerOffset = OffsetForLine;
                float originx = Widthofbar / 2 - centerOffset;
                float endx = Widthofbar / 2;
                // Half the pixel span of YMaxValue - 1 units, used as the cosine amplitude.
                float heightForUse = (float)(((YMaxValue - 1) * HeightForEachValue) / 2);
                float beam = originx + endx;
                float plus = originx + XStartOffset;

                for (float x = -originx; x <= endx; x++)
                {
                    double y = (Math.Cos(((2 * x * Math.PI) / beam))
                                    * -heightForUse) + heightForUse + CosineGraphHeightOffset;
                    cosine_points.Add(new SKPoint(x + plus, (float)y));
                }
            }

            return cosine_points;
        }

        /// <summary>
        /// Shapes the same cosine so that its peak sits on the AEP row and its ends drop by the
        /// AEP–ASP distance. Example: scale top 100, AEP 80, ASP 20 and 4 px per unit give
        /// amplitude 120 and upper offset 20 * 4 + 52 = 132, so y runs from 132 at the centre to
        /// 372 at the ends.
        /// </summary>
        List<SKPoint> SetASPAndAEPValue(float width, float height)
        {
            float axisvalue = 0;
            if (XAxisLowLimit >= 0)
            {
                axisvalue = (float)YMaxValue;
            }
            else
            {
                axisvalue = (float)AEPHighValue;
            }
            float centerOffset = OffsetForLine;
            // This local hides the 50 px field, so the curve is placed with a 52 px top offset.
            float heightOffset = CosineGraphHeightOffset;
            // Half the absolute AEP–ASP gap in pixels, so the order of the two values does not
            // flip the curve.
            float heightForUseSubtraction = (float)((ASPValue > AEPValue) ? ((ASPValue - AEPValue) * HeightForEachValue) / 2 : ((AEPValue - ASPValue) * HeightForEachValue) / 2);
            float originx = Widthofbar / 2 - centerOffset;
            float endx = Widthofbar / 2;
            float beam = originx + endx;
            float upperwidthheightOffset = (float)(axisvalue - AEPValue) * HeightForEachValue + heightOffset;
            // The x shift is 95 here, while GetCosinePoints uses XStartOffset (100).
            float plus = originx + 95f;

            List<SKPoint> points2 = new List<SKPoint>();

            for (float x = -originx; x <= endx; x++)
            {
                double y = (Math.Cos(((2 * x * Math.PI) / beam))
                                * -heightForUseSubtraction) + heightForUseSubtraction + upperwidthheightOffset;
                points2.Add(new SKPoint(x + plus, (float)y));
            }

            return points2;
        }

        /// <summary>
        /// Codes 1 and 10 set current labels (20mA/4mA in either order), and 2 and 11 set voltage
        /// labels. Other codes leave the labels unchanged. Codes 3 and 4 route the set and reset
        /// values to the HNO pair, and codes 5 and 6 route them to the FNO pair, zeroing the other
        /// pair so its 0/0 sentinel hides it.
        /// </summary>
        static void CurrentOu2Value(BindableObject bindable, object oldValue, object newValue)
        {
            var pov = bindable as zennetraParameterOverviewOutputGraph;
            if ((int)newValue == 1)
            {
                pov.AEPCurrent = "20mA";
                pov.ASPCurrent = "4mA";
            }
            else if ((int)newValue == GapInXAxis)
            {
                pov.ASPCurrent = "20mA";
                pov.AEPCurrent = "4mA";
            }
            else if ((int)newValue == 2)
            {
                pov.ASPCurrent = "0V";
                pov.AEPCurrent = "10V";
            }
            else if ((int)newValue == 11)
            {
                pov.ASPCurrent = "10V";
                pov.AEPCurrent = "0V";
            }

            if ((int)newValue == 3 || (int)newValue == 4)
            {
                pov.FNOSwitchPointValue = 0;
                pov.FNOResetPointValue = 0;
                pov.HNOSwitchPointValue = pov.SetPointValue;
                pov.HNOResetPointValue = pov.ResetPointValue;
            }
            else if ((int)newValue == 5 || (int)newValue == 6)
            {
                pov.HNOSwitchPointValue = 0;
                pov.HNOResetPointValue = 0;
                pov.FNOSwitchPointValue = pov.SetPointValue;
                pov.FNOResetPointValue = pov.ResetPointValue;
            }
            pov.InvalidateSurface();
        }

        /// <summary>
        /// Reapplies the HNO/FNO routing for the current OU2Value whenever the set or reset value
        /// changes. For codes other than 3 to 6, both pairs keep their old values.
        /// </summary>
        static void SetPointValueUpdated(BindableObject bindable, object oldValue, object newValue)
        {
            var pov = bindable as zennetraParameterOverviewOutputGraph;

            if (pov.OU2Value == 3 || pov.OU2Value == 4)
            {
                pov.FNOSwitchPointValue = 0;
                pov.FNOResetPointValue = 0;
                pov.HNOSwitchPointValue = pov.SetPointValue;
                pov.HNOResetPointValue = pov.ResetPointValue;

            }
            else if (pov.OU2Value == 5 || pov.OU2Value == 6)
            {
                pov.HNOSwitchPointValue = 0;
                pov.HNOResetPointValue = 0;
                pov.FNOSwitchPointValue = pov.SetPointValue;
                pov.FNOResetPointValue = pov.ResetPointValue;
            }
            pov.InvalidateSurface();
        }

        /// <summary>
        /// These labels are written only by CurrentOu2Value, and its 20mA/4mA defaults match code
        /// 1.
        /// </summary>
        string AEPCurrent = "20mA";
        string ASPCurrent = "4mA";

        const float OffsetXAxisText = 50f;


        /// <summary>
        /// The initial 4 is replaced in OnPaintSurface each time an HNO area is drawn.
        /// </summary>
        double HNOFNOOffset = 4;


    }
}
