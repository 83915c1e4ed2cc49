/*
 * Shows one parameter as three text labels above a horizontal range bar drawn with SkiaSharp, with
 * the range-end labels underneath. Bindable properties carry all inputs, and every property change
 * copies the current strings into the XAML labels. The bar is drawn only inside the canvas paint
 * handler, which maps values linearly so that the minimum lands at the left edge and the maximum
 * at the right. Tick marks are drawn for the current value and for each switching point that is
 * set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace UIComponent.Shared.VVB
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVBCockpitLineValueView : ContentView
    {
        /// <summary>
        /// Text of the current value. The paint handler parses it as a float to place the white
        /// tick, and skips the tick when parsing fails.
        /// </summary>
        public static readonly BindableProperty zennetraParameterCurrentValueProperty =
           BindableProperty.Create(propertyName: "zennetraParameterCurrentValue",
                                   returnType: typeof(string),
                                   declaringType: typeof(VVBCockpitLineValueView),
                                   defaultValue: "0",
                                   defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Text copied into the ParamName label, in the first column.
        /// </summary>
        public static readonly BindableProperty zennetraParameterNameProperty =
            BindableProperty.Create(propertyName: "zennetraParameterName",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "Set Value",
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Text copied into the ParamValue label, in the middle column.
        /// </summary>
        public static readonly BindableProperty zennetraParameterValueProperty =
            BindableProperty.Create(propertyName: "zennetraParameterValue",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "Set Value",
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Text copied into the ParamOutValue label, in the right column. It defaults to empty, so
        /// that label starts blank.
        /// </summary>
        public static readonly BindableProperty zennetraParameterOutValueProperty =
            BindableProperty.Create(propertyName: "zennetraParameterOutValue",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "",
                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty zennetraParameterUnitProperty =
            BindableProperty.Create(propertyName: "zennetraParameterUnit",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "Set Value",
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Numeric left end of the bar. Together with the maximum it sets the pixel scale in the
        /// paint handler.
        /// </summary>
        public static readonly BindableProperty zennetraLineMinValueProperty =
            BindableProperty.Create(propertyName: "zennetraLineMinValue",
                                    returnType: typeof(double),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: 0.000,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Numeric right end of the bar. Both ends default to 0.
        /// </summary>
        public static readonly BindableProperty zennetraLineMaxValueProperty =
            BindableProperty.Create(propertyName: "zennetraLineMaxValue",
                                    returnType: typeof(double),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: 0.000,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Label text for the left end, set apart from the numeric minimum, so the caller controls
        /// how it is formatted.
        /// </summary>
        public static readonly BindableProperty zennetraLineMinValueStringProperty =
            BindableProperty.Create(propertyName: "zennetraLineMinValueString",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "0",
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Label text for the right end, shown in the ParamMaxValue label.
        /// </summary>
        public static readonly BindableProperty zennetraLineMaxValueStringProperty =
            BindableProperty.Create(propertyName: "zennetraLineMaxValueString",
                                    returnType: typeof(string),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: "0",
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Switching-point value drawn as a purple tick.
        /// </summary>
        public static readonly BindableProperty zennetra_SP_FH_ValueProperty =
            BindableProperty.Create(propertyName: "zennetra_SP_FH_Value",
                                    returnType: typeof(double?),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Switching-point value drawn as a light-blue tick.
        /// </summary>
        public static readonly BindableProperty zennetra_RP_FL_ValueProperty =
            BindableProperty.Create(propertyName: "zennetra_RP_FL_Value",
                                    returnType: typeof(double?),
                                    declaringType: typeof(VVBCockpitLineValueView),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay);
        public string zennetraParameterCurrentValue
        {
            get => (string)GetValue(zennetraParameterCurrentValueProperty);
            set => SetValue(zennetraParameterCurrentValueProperty, value);
        }
        public string zennetraParameterName
        {
            get => (string)GetValue(zennetraParameterNameProperty);
            set => SetValue(zennetraParameterNameProperty, value);
        }

        public string zennetraParameterValue
        {
            get => (string)GetValue(zennetraParameterValueProperty);
            set => SetValue(zennetraParameterValueProperty, value);
        }

        public string zennetraParameterOutValue
        {
            get => (string)GetValue(zennetraParameterOutValueProperty);
            set => SetValue(zennetraParameterOutValueProperty, value);
        }

        public string zennetraParameterUnit
        {
            get => (string)GetValue(zennetraParameterUnitProperty);
            set => SetValue(zennetraParameterUnitProperty, value);
        }

        public double zennetraLineMinValue
        {
            get => (double)GetValue(zennetraLineMinValueProperty);
            set => SetValue(zennetraLineMinValueProperty, value);
        }

        public double zennetraLineMaxValue
        {
            get => (double)GetValue(zennetraLineMaxValueProperty);
            set => SetValue(zennetraLineMaxValueProperty, value);
        }
        public string zennetraLineMinValueString
        {
            get => (string)GetValue(zennetraLineMinValueStringProperty);
            set => SetValue(zennetraLineMinValueStringProperty, value);
        }

        public string zennetraLineMaxValueString
        {
            get => (string)GetValue(zennetraLineMaxValueStringProperty);
            set => SetValue(zennetraLineMaxValueStringProperty, value);
        }

        /// <summary>
        /// The wrapper is nullable, and the paint handler draws the tick only when this is
        /// non-null.
        /// </summary>
        public double? zennetra_SP_FH_Value
        {
            get => (double?)GetValue(zennetra_SP_FH_ValueProperty);
            set => SetValue(zennetra_SP_FH_ValueProperty, value);
        }

        public double? zennetra_RP_FL_Value
        {
            get => (double?)GetValue(zennetra_RP_FL_ValueProperty);
            set => SetValue(zennetra_RP_FL_ValueProperty, value);
        }

        /// <summary>
        /// Constant offsets in pixels.
        /// </summary>
        public const int WidthOffset = 150;
        public const int HeightOffset = 50;

        /// <summary>
        /// Pixels per unit of value. It is recomputed on every paint from the canvas width and the
        /// span.
        /// </summary>
        public float WidthForEachValue { get; set; }
        public float HeightForEachValue { get; set; }

        public VVBCockpitLineValueView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs for every property change, base or bindable, and refreshes all labels, not only the
        /// one that changed. Nothing here asks the canvas to repaint, so the bar updates only when
        /// the SKCanvasView raises PaintSurface.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The label fields stay null until InitializeComponent has run, so each label is
            // checked before it is written. A null name, value or output text leaves the old label
            // text in place.
            if (ParamName != null && zennetraParameterName != null)
            {
                ParamName.Text = zennetraParameterName;
            }
            if (ParamValue != null && zennetraParameterValue != null)
            {
                ParamValue.Text = zennetraParameterValue;
            }
            if (ParamOutValue != null && zennetraParameterOutValue != null)
            {
                ParamOutValue.Text = zennetraParameterOutValue;
            }
            // The range-end labels take null strings as they are.
            if (ParamMinValue != null)
                ParamMinValue.Text = zennetraLineMinValueString;
            if (ParamMaxValue != null)
                ParamMaxValue.Text = zennetraLineMaxValueString;
        }

        /// <summary>
        /// Span of the range (max − min), stored on each paint.
        /// </summary>
        public double XMaxValue;

        /// <summary>
        /// Scales the range onto the canvas width and draws a grey baseline across the vertical
        /// middle, followed by up to three 20-pixel-tall ticks.
        /// </summary>
        void lineGraph_PaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // Width in device pixels of the canvas surface, not in Forms units.
            var w = info.Width - 0;

            // Worked example: min 10, max 50 and width 400 give a span of 40, 10 px per unit and
            // midxo −10. A value of 30 then maps to (30 − 10) × 10 = 200, the centre.
            XMaxValue = zennetraLineMaxValue - zennetraLineMinValue;
            WidthForEachValue = w / (float)XMaxValue;
            // midxo works out to −min, so adding it to any value gives that value's distance from
            // the minimum.
            var midxo = XMaxValue - zennetraLineMaxValue;

            var paintLine = GetPaintColor();
            // Theme colors are read from application resources on every paint, so a resource
            // change shows up at the next repaint.
            paintLine.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();

            var paintGrey = GetPaintColor();
            // An alpha of 76 out of 255 draws the baseline at roughly 30% opacity.
            paintGrey.Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76);

            var paintSP = GetPaintColor();
            paintSP.Color = Color.FromHex("#A343CA").ToSKColor();

            var paintRP = GetPaintColor();
            paintRP.Color = Color.FromHex("#7CA8E1").ToSKColor();

            // Runs from (min + midxo) × scale = 0 to (max + midxo) × scale = w, so it spans the
            // full width. info.Height / 2 uses integer division, so a height of 41 puts the line
            // at y 20.
            var lines = new SKPath();
            lines.MoveTo((float)((zennetraLineMinValue + midxo) * WidthForEachValue), info.Height / 2);
            lines.LineTo((float)((zennetraLineMaxValue + midxo) * WidthForEachValue), info.Height / 2);
            canvas.DrawPath(lines, paintGrey);

            float parsedValue = 0f;
            // TryParse and Parse both use the current culture's number format. A value outside the
            // range puts the tick off the visible canvas.
            if (zennetraParameterCurrentValue != null && (float.TryParse(zennetraParameterCurrentValue, out parsedValue)))
                canvas.DrawLine(((float.Parse(zennetraParameterCurrentValue) + (float)midxo) * WidthForEachValue), (float)(info.Height / 2) - 10, ((float.Parse(zennetraParameterCurrentValue) + (float)midxo) * WidthForEachValue), (float)(info.Height / 2) + 10, paintLine);
            // The tick reaches 10 px above and 10 px below the baseline, using the same mapping as
            // the current value.
            if (zennetra_SP_FH_Value != null)
                canvas.DrawLine(((float)zennetra_SP_FH_Value.Value + (float)midxo) * WidthForEachValue, (float)(info.Height / 2) - 10, ((float)zennetra_SP_FH_Value.Value + (float)midxo) * WidthForEachValue, (float)(info.Height / 2) + 10, paintSP);
            if (zennetra_RP_FL_Value != null)
                canvas.DrawLine(((float)zennetra_RP_FL_Value.Value + (float)midxo) * WidthForEachValue, (float)(info.Height / 2) - 10, ((float)zennetra_RP_FL_Value.Value + (float)midxo) * WidthForEachValue, (float)(info.Height / 2) + 10, paintRP);

            lines.Dispose();
            paintLine.Dispose();
            paintGrey.Dispose();
            paintSP.Dispose();
            paintRP.Dispose();
        }

        /// <summary>
        /// Gives back a new stroke paint, 7 px wide and with no color. Each caller sets its own
        /// color, so the four paints never share state.
        /// </summary>
        SKPaint GetPaintColor()
        {
            return new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 7
            };
        }
    }
}
