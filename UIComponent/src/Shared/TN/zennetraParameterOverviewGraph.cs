/*
 * Draws a SkiaSharp chart with two axis lines and one period of a cosine curve whose height spans
 * the configured high-to-low limit range. It also offers linear conversions between raw and
 * displayed parameter values. Bindable properties hold the limits, gradients, offsets and formats,
 * and every change reaching OnPropertyChanged invalidates the surface so OnPaintSurface redraws.
 * OnPaintSurface stores the bar width and pixels-per-unit scale in fields before GetCosinePoints
 * reads them, so that order must hold. Limit getters pass through an optional Multiplier, which
 * the first XAxisHighLimit read can fix and which then stays until reassigned.
 */
using System;
using System.Collections.Generic;
using UIComponent.Shared.Common;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
namespace UIComponent.Shared.TN
{
    public class zennetraParameterOverviewGraph : SKCanvasView
    {
        #region Parameters

        /// <summary>
        /// Left margin in pixels, which OnPaintSurface subtracts from the surface width; the
        /// literal 50 used for the axis origin matches it.
        /// </summary>
        public const int WidthOffset = 50;
        public const int HeightOffset = 0;
        public const int PaddingWidth = 50;
        public const int PaddingHight = 0;
      
        protected const string RobotoText = "Roboto";
        protected SKTypeface _sKTypeface;
        /// <summary>
        /// Horizontal extent of the plot, recomputed on each paint as surface width minus
        /// WidthOffset and read by GetCosinePoints, so it is 0 before the first paint.
        /// </summary>
        private float  Widthofbar;
        /// <summary>
        /// Pixels per unit of the limit range, written on each paint as surface height divided by
        /// YMaxValue; a 400-pixel-high surface with a range of 2000 gives 0.2.
        /// </summary>
        public float  HeightForEachValue;
        #endregion


        public zennetraParameterOverviewGraph()
        {
            _sKTypeface = SKTypeface.FromFamilyName(RobotoText);
        }

        #region UI Values

        /// <summary>
        /// Below a range of 60 the gap is 1, otherwise whole sixtieths of the range times 10: a
        /// range of 2000 gives 2000/60 = 33 by integer division, then 330.
        /// </summary>
        public int GapInYAxis
        {
            get
            {
                if (YMaxValue < 60)
                    return 1;
                else
                    return ((int)YMaxValue / 60) * 10;
            }
        }
        /// <summary>
        /// Static, so a value written here is shared by every instance of this graph and its
        /// subclasses.
        /// </summary>
        public static string CurrentDisplayYUnit = "";

        /// <summary>
        /// With defaults (AEP 0, high 1500, low -500, no multiplier) this returns 1500 - (-500) =
        /// 2000; a positive AEP high limit switches to the AEP/ASP pair instead.
        /// </summary>
        public double YMaxValue
        {
            get
            {
               
                if (AEPXAxisHighLimit > 0)
                {
                    // Reading YMaxValue in this branch overwrites the XAxis limit properties with
                    // the raw AEP and ASP values, and SetValue raises a change, and so a repaint,
                    // when the value differs.
                    XAxisHighLimit = (float)GetValue(AEPXAxisHighLimitProperty);
                    XAxisLowLimit = (double)GetValue(ASPXAxisLowLimitProperty);
                    return AEPXAxisHighLimit - ASPXAxisLowLimit;
                }
                else
                {
                   // The high limit is evaluated first, so if that read fixes the Multiplier, the
                   // low limit read right after is scaled by the same factor.
                   return XAxisHighLimit - XAxisLowLimit;
                }
               
            }
           
        }

        /// <summary>
        /// The only limit getter allowed to set Multiplier; if none exists yet, the factor is
        /// derived from this raw high limit on its first read.
        /// </summary>
        public float XAxisHighLimit
        {
            get
            {
                return GetValueWithMultiplier((float)GetValue(XAxisHighLimitProperty), true);
            }
            set
            {
                SetValue(XAxisHighLimitProperty, value);
            }
        }
        public double XAxisLowLimit
        {
            get
            {
                return GetValueWithMultiplier((double)GetValue(XAxisLowLimitProperty));
            }
            set
            {
                SetValue(XAxisLowLimitProperty, value);
            }
        }
        /// <summary>
        /// Scaled only if Multiplier is already set, since this getter never sets it.
        /// </summary>
        public float AEPXAxisHighLimit
        {
            get
            {
                return GetValueWithMultiplier((float)GetValue(AEPXAxisHighLimitProperty));
            }
            set
            {
                SetValue(AEPXAxisHighLimitProperty, value);
            }
        }
        public double ASPXAxisLowLimit
        {
            get
            {
                return GetValueWithMultiplier((double)GetValue(ASPXAxisLowLimitProperty));
            }
            set
            {
                SetValue(ASPXAxisLowLimitProperty, value);
            }
        }
        public int XMaxValue
        {
            get
            {
                return (int)GetValue(XMaxValueProperty);
            }
            set
            {
                SetValue(XMaxValueProperty, value);
            }
        }

        public string YAxisUnit
        {
            get
            {
                return (string)GetValue(YAxisUnitProperty);
            }
            set
            {
                SetValue(YAxisUnitProperty, value);
            }
        }
        public string XAxisUnit
        {
            get
            {
                return (string)GetValue(XAxisUnitProperty);
            }
            set
            {
                SetValue(XAxisUnitProperty, value);
            }
        }

        /// <summary>
        /// The backing property is registered as double with default 0.0, so this reads 0 until
        /// bound, and 0 makes the converters skip this gradient.
        /// </summary>
        public double? zennetraGradient
        {
            get
            {
                return (double?)GetValue(zennetraGradientProperty);
            }
            set
            {
                SetValue(zennetraGradientProperty, value);
            }
        }
        public double? zennetraOffset
        {
            get
            {
                return (double?)GetValue(zennetraOffsetProperty);
            }
            set
            {
                SetValue(zennetraOffsetProperty, value);
            }
        }

        public string zennetraDisplayFormat
        {
            get
            {
                return (string)GetValue(zennetraDisplayFormatProperty);
            }
            set
            {
                SetValue(zennetraDisplayFormatProperty, value);
            }
        }

        public double? zennetraAEPGradient
        {
            get
            {
                return (double?)GetValue(zennetraAEPGradientProperty);
            }
            set
            {
                SetValue(zennetraAEPGradientProperty, value);
            }
        }
        public double? zennetraAEPOffset
        {
            get
            {
                return (double?)GetValue(zennetraAEPOffsetProperty);
            }
            set
            {
                SetValue(zennetraAEPOffsetProperty, value);
            }
        }

        public string zennetraAEPDisplayFormat
        {
            get
            {
                return (string)GetValue(zennetraAEPDisplayFormatProperty);
            }
            set
            {
                SetValue(zennetraAEPDisplayFormatProperty, value);
            }
        }


        public bool zennetraIsUpperHandlerUpdatingValue
        {
            get
            {
                return (bool)GetValue(zennetraIsUpperHandlerUpdatingValueProperty);
            }
            set
            {
                SetValue(zennetraIsUpperHandlerUpdatingValueProperty, value);
            }
        }

        public bool zennetraIsLowerHandlerUpdatingValue
        {
            get
            {
                return (bool)GetValue(zennetraIsLowerHandlerUpdatingValueProperty);
            }
            set
            {
                SetValue(zennetraIsLowerHandlerUpdatingValueProperty, value);
            }
        }

        #endregion


        #region Private Methods


        /// <summary>
        /// Clears the canvas, draws a vertical axis at x 50 from the bottom edge to the top and a
        /// horizontal axis along the bottom from x 50 to Widthofbar, then plots the cosine as
        /// separate points with the same 5-pixel paint.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            var canvas = surface.Canvas;

            Widthofbar = info.Width - WidthOffset;
            int Height = info.Height;
            // If YMaxValue is 0 this float division yields infinity rather than throwing.
            HeightForEachValue = (Height / (float)(YMaxValue));
            canvas.Clear();
            SKPoint origin = new SKPoint(50, Height);
           
            
            SKPaint paint = new SKPaint();
            // Looks up the color by key in the running application's resources; a missing key or a
            // non-Color entry throws here.
            paint.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"]).ToSKColor();

            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 5;
            SKPath drawingPath = new SKPath();
            drawingPath.MoveTo(origin);
            drawingPath.LineTo(50, 0);
            canvas.DrawPath(drawingPath, paint);
            SKPath drawingPath1 = new SKPath();
            drawingPath1.MoveTo(origin);
            drawingPath1.LineTo(Widthofbar, Height);
            canvas.DrawPath(drawingPath1, paint);
            canvas.DrawPoints(SKPointMode.Points, GetCosinePoints(Widthofbar, Height).ToArray(), paint);
            // Paint and paths wrap native objects, so they are disposed right after drawing.
            paint.Dispose();
            drawingPath.Dispose();
            drawingPath1.Dispose();
        }

        /// <summary>
        /// Every property change, including those raised by SetValue on the bindable properties,
        /// requests a repaint; an exception from either call is written to the console and not
        /// passed on to the setter.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            try
            {
                base.OnPropertyChanged(propertyName);
                InvalidateSurface();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("New Exception ====== " + e.Message);
            }
        }

        /// <summary>
        /// Builds a new gray 1-pixel stroke paint on every read, so each caller owns its instance;
        /// inside OnPaintSurface the local named paint hides this property.
        /// </summary>
        SKPaint paint
        {
            get
            {
                return new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Gray,
                    StrokeWidth = 1
                };
            }
        }

        /// <summary>
        /// Samples one full cosine period, one point per pixel, as y = -A*cos(2*pi*i/B) + A + C.
        /// With a 450-pixel-wide surface, Widthofbar is 400, xOffSet and graphOffset are 175, B is
        /// 350 and x runs from 50 to 400. At the centre (i = 0) y is C, the top, and at both ends y
        /// is 2A + C.
        /// </summary>
        private List<SKPoint> GetCosinePoints(float width, float height)
        {
            float HighLimit = (float)XAxisHighLimit;
            float xOffSet = Widthofbar / 2 - 25;
            float graphOffset = Widthofbar / 2 - 25;
            // Half the limit span in pixels: with defaults the span 2000 times H/2000 per unit
            // gives A = H/2, so the curve fills the whole height.
            float DisplayAmplitude = (float)(((XAxisHighLimit - XAxisLowLimit) * HeightForEachValue) / 2);
            float coefficientB = xOffSet + graphOffset;
            // HighLimit is this same high limit cast to float, so this term comes to 0 and the
            // curve's top touches y 0.
            float coefficientC = (float)((HighLimit - XAxisHighLimit) * HeightForEachValue);

            // Shifts i so the leftmost sample lands at the margin: -175 + 175 + 50 = 50.
            float origin = xOffSet + WidthOffset;

            List<SKPoint> points = new List<SKPoint>();
            for (float i = -xOffSet; i <= graphOffset; i++)
            {
                double y = (Math.Cos(2.0f * i * Math.PI / coefficientB)) * -DisplayAmplitude + DisplayAmplitude + coefficientC;
                points.Add(new SKPoint(i + origin, (float)y));
            }

            return points;
        }
        #endregion

        #region PublicMethods


        /// <summary>
        /// Uses the main gradient and offset when the gradient is set and non-zero, else the AEP
        /// pair, else returns the input; gradient 2, offset 5 and value 10 give 25. A null offset
        /// makes its cast throw, and the catch returns the input unchanged.
        /// </summary>
        public double ConvertValue(double value)
        {
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    return ConvertToDisplayFormat((value * (double)zennetraGradient) + (double)zennetraOffset);
                }
                else if (zennetraAEPGradient != null && zennetraAEPGradient != 0)
                {
                    return ConvertToDisplayFormat((value * (double)zennetraAEPGradient) + (double)zennetraAEPOffset);
                }
                else
                {
                    return value;
                }

            }
            catch (Exception)
            {
                return value;
            }

        }

        /// <summary>
        /// Inverse of ConvertValue with the same choice of gradient: 25 with gradient 2 and offset
        /// 5 gives (25 - 5) / 2 = 10.
        /// </summary>
        public double ConvertBack(double value)
        {
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    return (value - (double)zennetraOffset) / ((double)zennetraGradient);
                }
                else if (zennetraAEPGradient != null && zennetraAEPGradient != 0)
                {
                    return (value - (double)zennetraAEPOffset) / ((double)zennetraAEPGradient);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Strips the Multiplier first, then inverts the main gradient only and rounds to a whole
        /// number; with Multiplier 10, value 250, gradient 2 and offset 5 this gives 25, then 10.
        /// The AEP gradient is never consulted here.
        /// </summary>
        public double ConvertBackFixedValue(double value)
        {
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    var val = RevertMultiplier(value);
                    var newValue = (val - (double)zennetraOffset) / ((double)zennetraGradient);
                    return Convert.ToDouble(newValue.ToString("0"));
                }
                else
                {
                    return value;
                }
            }
            catch (Exception)
            {
                return value;
            }
        }


        /// <summary>
        /// Inverts with the AEP pair only, ignoring the main gradient even when it is set.
        /// </summary>
        public double ConvertBackAEP_ASP(double value)
        {
            try
            {
                if (zennetraAEPGradient != null && zennetraAEPGradient != 0)
                {
                    return (value - (double)zennetraAEPOffset) / ((double)zennetraAEPGradient);
                }
                else
                {
                    return value;
                }
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Formats the number with the default format and parses that text back with the current
        /// culture, returning the parsed number.
        /// </summary>
        public double ConvertToDisplayFormat(double value)
        {
            return Double.Parse(value.ToString());
        }
        /// <summary>
        /// Picks the number of decimals from zennetraDisplayFormat; null or any unlisted text falls
        /// back to two decimals.
        /// </summary>
        public string ToFormatedDisplay(double value)
        {
            switch (zennetraDisplayFormat)
            {
                case "Dec.1":
                    return value.ToString("0.0");
                case "Dec.2":
                    return value.ToString("0.00");
                case "Dec.3":
                    return value.ToString("0.000");
                case "Dec.4":
                    return value.ToString("0.0000");
                default:
                    return value.ToString("0.00");
            }
        }

        /// <summary>
        /// Change callback registered on the gradient and offset properties; its body is empty, so
        /// those changes reach a repaint only through OnPropertyChanged.
        /// </summary>
        private static void ConvertCurrentValue(BindableObject bindable, object oldValue, object newValue)
        {
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// The default range, 1500 down to -500, gives YMaxValue 2000 until the limits are bound.
        /// </summary>
        public static readonly BindableProperty XAxisHighLimitProperty =
            BindableProperty.Create(
                propertyName: "XAxisHighLimit",
                returnType: typeof(float),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 1500f,
      defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty XAxisLowLimitProperty =
            BindableProperty.Create(
                propertyName: "XAxisLowLimit",
                returnType: typeof(double),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: -500.0,
             defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Default 0 keeps YMaxValue on the XAxis limits; any positive value switches it to the
        /// AEP/ASP pair.
        /// </summary>
        public static readonly BindableProperty AEPXAxisHighLimitProperty =
            BindableProperty.Create(
                propertyName: "AEPXAxisHighLimit",
                returnType: typeof(float),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 0f,
             defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ASPXAxisLowLimitProperty =
            BindableProperty.Create(
                propertyName: "ASPXAxisLowLimit",
                returnType: typeof(double),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 0.0,
              defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty XMaxValueProperty =
            BindableProperty.Create(
                propertyName: "XMaxValue",
                returnType: typeof(int),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 60,
             defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty YAxisUnitProperty =
            BindableProperty.Create(
                propertyName: "YAxisUnit",
                returnType: typeof(string),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: null,
             defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty XAxisUnitProperty =
       BindableProperty.Create(
           propertyName: "XAxisUnit",
           returnType: typeof(string),
           declaringType: typeof(zennetraParameterOverviewGraph),
           defaultValue: "Sec",
         defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty zennetraGradientProperty =
    BindableProperty.Create(
        propertyName: "zennetraGradient",
        returnType: typeof(double),
        declaringType: typeof(zennetraParameterOverviewGraph),
        defaultValue: 0.0,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: ConvertCurrentValue);

        public static readonly BindableProperty zennetraOffsetProperty =
            BindableProperty.Create(
                propertyName: "zennetraOffset",
                returnType: typeof(double),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: ConvertCurrentValue);
        public static readonly BindableProperty zennetraDisplayFormatProperty =
  BindableProperty.Create(
      propertyName: "zennetraDisplayFormat",
      returnType: typeof(string),
      declaringType: typeof(zennetraParameterOverviewGraph),
      defaultValue: null,
      defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty zennetraAEPGradientProperty =
           BindableProperty.Create(
               propertyName: "zennetraAEPGradient",
               returnType: typeof(double),
               declaringType: typeof(zennetraParameterOverviewGraph),
               defaultValue: 0.0,
               defaultBindingMode: BindingMode.OneWay,
               propertyChanged: ConvertCurrentValue);

        public static readonly BindableProperty zennetraAEPOffsetProperty =
            BindableProperty.Create(
                propertyName: "zennetraAEPOffset",
                returnType: typeof(double),
                declaringType: typeof(zennetraParameterOverviewGraph),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: ConvertCurrentValue);
        public static readonly BindableProperty zennetraAEPDisplayFormatProperty =
  BindableProperty.Create(
      propertyName: "zennetraAEPDisplayFormat",
      returnType: typeof(string),
      declaringType: typeof(zennetraParameterOverviewGraph),
      defaultValue: null,
      defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty zennetraIsUpperHandlerUpdatingValueProperty =
      BindableProperty.Create(
          propertyName: "zennetraIsUpperHandlerUpdatingValue",
          returnType: typeof(bool),
          declaringType: typeof(zennetraParameterOverviewGraph),
          defaultValue: false,
        defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty zennetraIsLowerHandlerUpdatingValueProperty =
      BindableProperty.Create(
          propertyName: "zennetraIsLowerHandlerUpdatingValue",
          returnType: typeof(bool),
          declaringType: typeof(zennetraParameterOverviewGraph),
          defaultValue: false,
          defaultBindingMode: BindingMode.OneWay);


        #endregion

        #region Muliplier

        /// <summary>
        /// Null until assigned or until the first XAxisHighLimit read computes it; once set,
        /// GetValueWithMultiplier does not recompute it.
        /// </summary>
        public int? Multiplier { get; set; }

        /// <summary>
        /// Gets the value with multiplier.
        /// </summary>
        /// <returns>The value with multiplier.</returns>
        /// <param name="value">Value.</param>
        protected float GetValueWithMultiplier(double value, bool getmultiplier = false)
        {
            // Only callers passing getmultiplier true may fix the factor, and only while none
            // exists; with Multiplier 10, a value of 1500 comes back as 15000, narrowed to float.
            if (!Multiplier.HasValue && getmultiplier)
            {
                Multiplier = zennetraUtility.GetMultipleFactorForGraph(value);
            }
            if (Multiplier.HasValue)
            {
                return ((float)value) * Multiplier.Value;
            }
            return (float)value;
        }

        /// <summary>
        /// Removes the multiplier from the value.
        /// </summary>
        /// <returns>The value without multiplier.</returns>
        /// <param name="value">Value.</param>
        protected double RevertMultiplier(double value, bool changeFormat = false)
        {
            // Divides by the factor, so 15000 with Multiplier 10 gives 1500; with changeFormat the
            // quotient is rounded to a whole number by formatting with "0" and parsing back,
            // otherwise it is cast to float.
            if (Multiplier.HasValue)
            {
                if (changeFormat)
                {
                    return double.Parse((value / Multiplier.Value).ToString("0"));
                }
                return (float)(value / Multiplier.Value);
            }
            // With no factor set the value passes through, still narrowed to float.
            return (float)value;
        }

        #endregion
    }
}
