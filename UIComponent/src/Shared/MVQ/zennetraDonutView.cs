/*
 * Draws a circular dial: a filled background disc, a coloured pie wedge, a smaller disc on top
 * that hollows out the centre, and optionally the value as text in the middle. Angle-like
 * properties pass through ConvertNewValue on every read, so drawing and text use the scaled value
 * rather than the raw bound one. IsOffset switches between two modes. In one the wedge spans
 * StartAngle ± Tolerance in the colour named by ArcColor; in the other it sweeps OffsetAngle from
 * the top in a fixed colour.
 */
using System;
using UIComponent.Shared.Common;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using UIComponent.Shared.TN;

namespace UIComponent.Shared.MVQ
{
    public class zennetraDonutView : zennetraParameterOverviewGraph
    {
        #region Constants

        /// <summary>
        /// Lower bound for the drawn radius in pixels. On a 200×200 surface the computed radius of
        /// 100 is raised to 120, so the dial is larger than the surface and is clipped at its
        /// edges.
        /// </summary>
        private const float MinimumRadius = 120;

        #endregion

        #region BindableProperty

        public static readonly BindableProperty StartAngleProperty =
            BindableProperty.Create(
                nameof(StartAngle),
                typeof(double),
                typeof(zennetraDonutView),
                0d,
                BindingMode.OneWay
            );
        /// <summary>
        /// Reads return the converted value. With a gradient of 2 and an offset of 1, a stored 10
        /// reads back as 21 after formatting, so the getter and setter are not symmetric.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return ConvertNewValue((double)GetValue(StartAngleProperty));
            }
            set
            {
                SetValue(StartAngleProperty, value);
            }
        }

        public static readonly BindableProperty ToleranceProperty =
          BindableProperty.Create(
              nameof(Tolerance),
              typeof(double),
              typeof(zennetraDonutView),
              0d,
              BindingMode.OneWay
          );
        /// <summary>
        /// Half-width of the wedge in degrees on each side of StartAngle. It goes through the same
        /// gradient-and-offset conversion as StartAngle.
        /// </summary>
        public double Tolerance
        {
            get
            {
                return ConvertNewValue((double)GetValue(ToleranceProperty));
            }
            set
            {
                SetValue(ToleranceProperty, value);
            }
        }

        public static readonly BindableProperty DonutBackgroundColorProperty =
         BindableProperty.Create(
             /* This is the property name. */
             nameof(DonutBackgroundColor),
             /* This is the property type. */
             typeof(Color),
             /* This is the class on which you are declaring the BindableProperty. */
             typeof(zennetraDonutView),
             /* This is the default value of the property. In this case, the default value is Color.LightGray. */
             Color.LightGray,
             /* This is the binding mode. It can be TwoWay or OneWay.*/
             BindingMode.OneWay
         );
        public Color DonutBackgroundColor
        {
            get
            {
                return (Color)GetValue(DonutBackgroundColorProperty);
            }
            set
            {
                SetValue(DonutBackgroundColorProperty, value);
            }
        }

        public static readonly BindableProperty DonutForgroundColorProperty =
         BindableProperty.Create(
             nameof(DonutForgroundColor),
             typeof(Color),
             typeof(zennetraDonutView),
             Color.White,
             BindingMode.OneWay
         );
        public Color DonutForgroundColor
        {
            get
            {
                return (Color)GetValue(DonutForgroundColorProperty);
            }
            set
            {
                SetValue(DonutForgroundColorProperty, value);
            }
        }

        public static readonly BindableProperty ArcColorProperty =
       BindableProperty.Create(
           nameof(ArcColor),
           typeof(string),
           typeof(zennetraDonutView),
           null,
           BindingMode.OneWay
       );
        /// <summary>
        /// A colour code rather than a colour. It is resolved through
        /// zennetraUtility.GetColorFromCode when painting, and is not used when IsOffset is true.
        /// </summary>
        public string ArcColor
        {
            get
            {
                return (string)GetValue(ArcColorProperty);
            }
            set
            {
                SetValue(ArcColorProperty, value);
            }
        }

        public static readonly BindableProperty CenterTextColorProperty =
      BindableProperty.Create(
          nameof(CenterTextColor),
          typeof(Color),
          typeof(zennetraDonutView),
          Color.Black,
          BindingMode.OneWay
      );
        public Color CenterTextColor
        {
            get
            {
                return (Color)GetValue(CenterTextColorProperty);
            }
            set
            {
                SetValue(CenterTextColorProperty, value);
            }
        }

        public static readonly BindableProperty RatioOfCirclesProperty =
      BindableProperty.Create(
          nameof(RatioOfCircles),
          typeof(int),
          typeof(zennetraDonutView),
          4,
          BindingMode.OneWay
      );
        /// <summary>
        /// Divisor for the inner disc radius. The default 4 gives an inner disc a quarter of the
        /// outer radius.
        /// </summary>
        public int RatioOfCircles
        {
            get
            {
                return (int)GetValue(RatioOfCirclesProperty);
            }
            set
            {
                SetValue(RatioOfCirclesProperty, value);
            }
        }

        public static readonly BindableProperty CenterTextSizeProperty =
      BindableProperty.Create(
          nameof(CenterTextSize),
          typeof(float),
          typeof(zennetraDonutView),
          20.0f,
          BindingMode.OneWay
      );
        public float CenterTextSize
        {
            get
            {
                return (float)GetValue(CenterTextSizeProperty);
            }
            set
            {
                SetValue(CenterTextSizeProperty, value);
            }
        }

        public static readonly BindableProperty CenterTextRequireProperty =
      BindableProperty.Create(
          nameof(CenterTextRequire),
          typeof(bool),
          typeof(zennetraDonutView),
          true,
          BindingMode.OneWay
      );
        public bool CenterTextRequire
        {
            get
            {
                return (bool)GetValue(CenterTextRequireProperty);
            }
            set
            {
                SetValue(CenterTextRequireProperty, value);
            }
        }

        public static readonly BindableProperty IsOffsetProperty =
                        BindableProperty.Create(nameof(IsOffset), typeof(bool), typeof(zennetraDonutView), false, BindingMode.TwoWay);
        /// <summary>
        /// Chooses the wedge geometry, the wedge colour and which value is printed in the centre.
        /// </summary>
        public bool IsOffset
        {
            get { return (bool)GetValue(IsOffsetProperty); }
            set { SetValue(IsOffsetProperty, value); }
        }

        public static readonly BindableProperty OffsetAngleProperty =
      BindableProperty.Create(
          nameof(OffsetAngle),
          typeof(float),
          typeof(zennetraDonutView),
          0f,
          BindingMode.OneWay
      );

        /// <summary>
        /// Stored as float but converted as double, then narrowed back to float on each read.
        /// </summary>
        public float OffsetAngle
        {
            get
            {
                return (float)ConvertNewValue((float)GetValue(OffsetAngleProperty));
            }
            set
            {
                SetValue(OffsetAngleProperty, value);
            }
        }

        #endregion  

        #region "--- Event ---"

        /// <summary>
        /// Paint order matters: background disc, then wedge, then inner disc over the wedge's
        /// point, then text on top. Each layer hides part of the one below.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();

            // Centre uses integer halves of the pixel size. The radius fits the shorter side
            // unless MinimumRadius overrides it.
            SKPoint center = new SKPoint(info.Width / 2, info.Height / 2);
            float radius = Math.Min(info.Width, info.Height) / 2;
            if (radius < MinimumRadius)
            {
                radius = MinimumRadius;
            }
            // Bounding square of the outer circle; ArcTo uses it to place the wedge's arc on the
            // circle's edge.
            SKRect rect = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);

           
            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill; 
                paint.Color = DonutBackgroundColor.ToSKColor(); 
                canvas.DrawCircle(center.X, center.Y, radius, paint);
            }

            using (var arcPath = new SKPath())
            using (var arcPaint = new SKPaint())
            {
                // Starting at the centre and closing afterwards turns the arc into a filled pie
                // slice rather than a thin band.
                arcPath.MoveTo(center); 
                          
                if (IsOffset)
                {                
                    // Sweeps from angle 0 by OffsetAngle; a negative value sweeps the other way.
                    arcPath.ArcTo(rect, 0, OffsetAngle, false);
                }
                else
                {                    
                    // Centres the wedge on StartAngle. StartAngle 30 and Tolerance 5 give a start
                    // of 25 and a sweep of 10, covering 25° to 35°.
                    arcPath.ArcTo(rect, (float)(StartAngle - Tolerance), (float)(Tolerance * 2), false);
                }
                
                arcPath.Close();

                arcPaint.Style = SKPaintStyle.Fill;

                if (IsOffset)
                {                
                   arcPaint.Color = Color.FromHex("#A03833").ToSKColor();
                }
                else
                {                    
                    arcPaint.Color = Color.FromHex(zennetraUtility.GetColorFromCode(ArcColor)).ToSKColor();
                }

                canvas.Save();
                // Skia measures 0° at the three o'clock position, clockwise. Rotating by -90°
                // about the centre moves 0° to the top, so angles read clockwise from twelve
                // o'clock. Save and Restore keep the rotation from affecting the later layers.
                canvas.RotateDegrees(-90, center.X, center.Y);
                canvas.DrawPath(arcPath, arcPaint);
                canvas.Restore();
            }

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;  
                paint.Color = DonutForgroundColor.ToSKColor();  
                // Drawn after the wedge so it covers the wedge's point and leaves a ring.
                canvas.DrawCircle(center.X, center.Y, radius/RatioOfCircles, paint);
            }

            if (CenterTextRequire)
            {
                var textPaint = new SKPaint
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    Color = CenterTextColor.ToSKColor(),
                    TextSize = CenterTextSize,
                    Typeface = _sKTypeface
                };

                if (IsOffset)
                {
                    // Fixed pixel offsets from the centre place the text roughly in the middle;
                    // they do not change with text width or size.
                    canvas.DrawText(OffsetAngle.ToString("0.0"), center.X - 20, center.Y + 10, textPaint);
                }
                else
                {
                    canvas.DrawText(StartAngle.ToString("0.0"), center.X - 20, center.Y + 10, textPaint);
                }

                textPaint.Dispose();
            }
        }
        #endregion

        #region "--- Private Method ---"

        /// <summary>
        /// Applies a linear calibration, gradient × value + offset, then round-trips through
        /// ToFormatedDisplay and double.Parse so the result carries the same precision as the
        /// display string. When the gradient is null or zero, the value passes through unchanged.
        /// </summary>
        private double ConvertNewValue(double value)
        {
            double newvalue;
            try
            {
                if (zennetraGradient != null && zennetraGradient != 0)
                {
                    newvalue = value;
                    newvalue = (double)(zennetraGradient * newvalue + zennetraOffset);
                    newvalue = double.Parse(ToFormatedDisplay(newvalue));
                }
                else
                {
                    newvalue = value;
                }
            }
             catch (Exception)
            {
                // Any failure in the conversion or parse falls back to the raw value, so a getter
                // never throws from here.
                newvalue = value;
            }
            return newvalue;
        }
        #endregion
    }
}
