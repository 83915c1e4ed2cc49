/*
 * Holds the bindable AEP, ASP and CCL values and maps them onto a vertical axis that runs from
 * AEPHighValue at the top down to ASPLowValue. It also builds the cosine-shaped curve that links
 * the AEP and ASP levels. Derived views set Widthofbar and HeightForEachValue in their paint pass,
 * and they must do so before calling SetASPAndAEPValue, because the curve's width, amplitude and
 * offset all come from those two fields. Setting OU2Value swaps the AEP/ASP current labels or
 * hides the AEP drawing, then requests a repaint. The paint properties build a fresh SKPaint from
 * application resource colours on each read.
 */
using System;
using System.Collections.Generic;
using SkiaSharp.Views.Forms;
using Newtonsoft.Json;
using SkiaSharp;
using UIComponent.Shared.TN;
using Xamarin.Forms;
using static UIComponent.Shared.TCC.zennetraTCCGraphBase;

namespace UIComponent.Shared.TCC
{
    public class zennetraTCCGraphBase : zennetraParameterOverviewGraph
    {

        /// <summary>
        /// When true, derived graphs skip the curve, band, value lines and handles, and OnTouch
        /// ignores drags; only CurrentOu2Value sets it, to true for OU2Value 16 and to false for 1
        /// or 10.
        /// </summary>
        public bool IsAEPOff { get; set; }
        /// <summary>
        /// Number of value units between labelled Y gridlines. A span below 60 gives 1; otherwise
        /// the span is cast to int, integer-divided by 60 and multiplied by 10, so the default span
        /// of 185 gives 185/60 = 3, times 10 = 30.
        /// </summary>
        public int TCCGapInYAxis { get { if (TCCYMaxValue < 60) { return 1; } else { return (int)TCCYMaxValue / 60 * GapInXAxis; } } }
        /// <summary>
        /// Every tenth X step gets a gridline and a label; the same constant is the multiplier in
        /// TCCGapInYAxis.
        /// </summary>
        public const int GapInXAxis = 10;
        /// <summary>
        /// Pixel x of the vertical axis; gridlines and value lines all start here.
        /// </summary>
        public const float offsetForWidth = 90f;
        public const float widthbarOffset = 150f;
        /// <summary>
        /// Widthofbar is the canvas width minus widthbarOffset, and WidthForUse adds this value
        /// back; on a 1000 px canvas that gives 850 and 942, so the lines end 58 px from the right
        /// edge.
        /// </summary>
        public const float WidthForUseOffset = 92f;
        /// <summary>
        /// Both widths are recomputed at the start of every paint and read later by
        /// SetASPAndAEPValue and by touch handling.
        /// </summary>
        public float WidthForUse = 0;
        public float Widthofbar = 0;
        /// <summary>
        /// Top margin of the plot, and also the gap kept below it; the paint passes place the
        /// AEPHighValue row at this y.
        /// </summary>
        public float heightOffset = 50f;

        /// <summary>
        /// Labels drawn beside the AEP and ASP lines; these defaults remain until OU2Value becomes
        /// 1 or 10.
        /// </summary>
        public string AEPCurrent = "20mA";
        public string ASPCurrent = "4mA";

        /// <summary>
        /// Value span of the Y axis, from ASPLowValue up to AEPHighValue; the defaults give 160 -
        /// (-25) = 185. Paint divides the plot height by this span to get HeightForEachValue.
        /// </summary>
        public double TCCYMaxValue { get { return   AEPHighValue - ASPLowValue; } }

        public static readonly BindableProperty AEPHighValueProperty = BindableProperty.Create(
            nameof(AEPHighValue),
            typeof(double),
            typeof(zennetraTNOutputGraph), 160d,
            BindingMode.OneWay);

        public double AEPHighValue
        {
            get { return (double)GetValue(AEPHighValueProperty); }
            set { SetValue(AEPHighValueProperty, value); }
        }


        /// <summary>
        /// Used as the lower clamp for a dragged AEP value; it takes no part in the axis span.
        /// </summary>
        public static readonly BindableProperty AEPLowValueProperty = BindableProperty.Create(

           nameof(AEPLowValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), -20d,
           BindingMode.OneWay);

        public double AEPLowValue
        {
            get { return (double)GetValue(AEPLowValueProperty); }
            set { SetValue(AEPLowValueProperty, value); }
        }

        public static readonly BindableProperty ASPHighValueProperty = BindableProperty.Create(

           nameof(ASPHighValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), 155d,
           BindingMode.OneWay);

        public double ASPHighValue
        {
            get { return (double)GetValue(ASPHighValueProperty); }
            set { SetValue(ASPHighValueProperty, value); }
        }
        /// <summary>
        /// Sets the bottom of the Y axis through TCCYMaxValue and is the lower clamp for a dragged
        /// ASP value.
        /// </summary>
        public static readonly BindableProperty ASPLowValueProperty = BindableProperty.Create(

           nameof(ASPLowValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), -25d,
           BindingMode.OneWay);

        public double ASPLowValue
        {
            get { return (double)GetValue(ASPLowValueProperty); }
            set { SetValue(ASPLowValueProperty, value); }
        }

        public static readonly BindableProperty AEPValueProperty = BindableProperty.Create(

           nameof(AEPValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), 0d,
           BindingMode.OneWay);

        /// <summary>
        /// The getter passes the stored value through ConvertValue, while the setter stores its
        /// argument as given. A read after a write therefore returns the same number only if
        /// ConvertValue leaves it unchanged; ASPValue, CCLValue and CCLLowValue follow the same
        /// pattern.
        /// </summary>
        public double AEPValue
        {
            get { return ConvertValue((double)GetValue(AEPValueProperty)); }
            set { SetValue(AEPValueProperty, value); }
        }
        public static readonly BindableProperty ASPValueProperty = BindableProperty.Create(

           nameof(ASPValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), 0d,
           BindingMode.OneWay);

        public double ASPValue
        {
            get { return ConvertValue((double)GetValue(ASPValueProperty)); }
            set { SetValue(ASPValueProperty, value); }
        }

        /// <summary>
        /// Every change runs CurrentOu2Value.
        /// </summary>
        public static readonly BindableProperty OU2ValueProperty = BindableProperty.Create(

           nameof(OU2Value),
           typeof(int),
           typeof(zennetraTNOutputGraph), 0,
           BindingMode.OneWay,
           propertyChanged: CurrentOu2Value);

        public int OU2Value
        {
            get { return (int)GetValue(OU2ValueProperty); }
            set { SetValue(OU2ValueProperty, value); }
        }

        public static readonly BindableProperty CCLValueProperty = BindableProperty.Create(

           nameof(CCLValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), 0d,
           BindingMode.OneWay);

        public double CCLValue
        {
            get { return ConvertValue((double)GetValue(CCLValueProperty)); }
            set { SetValue(CCLValueProperty, value); }
        }
        public static readonly BindableProperty CCLLowValueProperty = BindableProperty.Create(

           nameof(CCLLowValue),
           typeof(double),
           typeof(zennetraTNOutputGraph), 0.5d,
           BindingMode.OneWay);

        public double CCLLowValue
        {
            get { return ConvertValue((double)GetValue(CCLLowValueProperty)); }
            set { SetValue(CCLLowValueProperty, value); }
        }

        /// <summary>
        /// Maps the output mode to labels. Mode 1 puts 20mA on AEP and 4mA on ASP, 10 swaps them,
        /// and 16 hides the AEP drawing while keeping the previous labels; any other value changes
        /// nothing but still repaints.
        /// </summary>
        private static void CurrentOu2Value(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as zennetraTCCGraphBase;
            if ((int)newValue == 1)
            {
                view.IsAEPOff = false;
                view.AEPCurrent = "AEP/20mA";
                view.ASPCurrent = "ASP/4mA";
            }
            else if ((int)newValue == 10)
            {

                view.IsAEPOff = false;
                view.ASPCurrent = "ASP/20mA";
                view.AEPCurrent = "AEP/4mA";
            }
            else if ((int)newValue == 16)
            {
                view.IsAEPOff = true;
            }
            view.InvalidateSurface();

        }

        /// <summary>
        /// Returns one full cosine period of screen points, one per pixel column, from x = -gap to
        /// w, with period = gap + w = Widthofbar - 10. At x = 0 the cosine is 1 and y equals
        /// baseShift; toward both ends y approaches baseShift + 2 * amp. Example: Widthofbar 850
        /// gives gap 415, w 425, period 840 and 841 points with screen x from 95 to 935, the peak
        /// at 510.
        /// </summary>
        public List<SKPoint> SetASPAndAEPValue(float width,  float height)
        {
            var highY = (float)AEPHighValue;
            float i = 10;
            var hight = 52;
            float gap = (Widthofbar / 2) - i;
            float w = Widthofbar / 2;
            // ASP and AEP Current Diffrence
            var amp = (float)(ASPValue > AEPValue ? (ASPValue - AEPValue) * HeightForEachValue / 2 : (AEPValue - ASPValue) * HeightForEachValue / 2);
            // amp above is half the pixel distance between the two values, whichever is larger, so
            // the full swing of 2 * amp covers that distance; period equals the whole x range, so
            // the loop draws exactly one cycle.
            float period = gap + w;
            // hight (52) places the top of the curve 2 px below the AEP line, which the paint
            // passes draw at heightOffset (50) plus the same scaled distance from AEPHighValue.
            float baseShift = (float)(highY - AEPValue) * HeightForEachValue + hight;
            var offsetOfX = gap + 95;
            var points = new List<SKPoint>();
            for (float x = -gap; x <= w; x++)
            {
                // Calculate the Y as a cosine using the ASP and AEP
                double y = Math.Cos(x * 2 * Math.PI * 1 / period) * (-amp) + (amp) + baseShift;
                points.Add(new SKPoint(x + offsetOfX, (float)y));
            }
            return points;
        }
        /// <summary>
        /// Each read of paint, TextPaint or SetRestText builds a new SKPaint from application
        /// resource colours; the two text paints also use the inherited typeface.
        /// </summary>
        public SKPaint paint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = ((Color)Application.Current.Resources["DefaultAxisColor"]).ToSKColor(),
                    StrokeWidth = 1
                };
            }
        }

        public SKPaint TextPaint
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                    TextSize = 20,
                    StrokeWidth = 1,
                    Typeface = this._sKTypeface
                };
            }
        }

        public SKPaint SetRestText
        {
            get
            {
                return new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["ButtonTextColor"]).ToSKColor(),
                    TextSize = 25,
                    StrokeWidth = 5,
                    Typeface = this._sKTypeface
                };
            }
        }


    }

}
