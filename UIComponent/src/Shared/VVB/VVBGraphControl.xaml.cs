/*
 * Draws a live two-trace line chart over a 60-second window with SkiaSharp. Each value set through
 * zennetraFirstProcessValue or zennetraSecondProcessValue is scaled by that side's multiplication
 * factor and added at the right edge, and older points move one step left with each new value. The
 * left and right traces each keep their own Y limits, threshold lines, unit and display format.
 * These come from the ProcessDataModel chosen by index out of lists that arrive as bindable
 * List<object> values and are converted through JSON. Changing a list or an index recomputes that
 * side's scale and clears its points. Each paint rebuilds the threshold-crossing intervals from
 * the current points, then draws bands, threshold lines, grid, labels, axes and the two polylines.
 */
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using UIComponent.Shared.Common;
using UIComponent.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace UIComponent.Shared.VVB
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVBGraphControl : ContentView
    {
        /// <summary>
        /// Font family looked up once and cached in _sKTypeface on the first paint.
        /// </summary>
        protected const string RobotoText = "Roboto";
        protected SKTypeface _sKTypeface;
        /// <summary>
        /// Total horizontal margin: PaddingWidth (100) on the left plus 50 on the right, so the
        /// plot spans from x = 100 to info.Width - 50.
        /// </summary>
        public const int WidthOffset = 150;
        /// <summary>
        /// Top margin of the plot area, also subtracted from the canvas height to leave room below
        /// the X axis for the seconds labels.
        /// </summary>
        public const int HeightOffset = 50;
        public const int PaddingWidth = 100;
        /// <summary>
        /// Subtracted again from the reduced height, so the vertical scale maps the full Y range
        /// onto y = 50 down to y = info.Height - 50.
        /// </summary>
        public const int PaddingHight = 50;
        /// <summary>
        /// Seconds between labelled vertical grid lines; also the multiplier in the Y label spacing
        /// formulas.
        /// </summary>
        public const int GapInXAxis = 10;
        /// <summary>
        /// Static, so both lists are shared by every instance of this control. They are also
        /// replaced, not just mutated, by the add methods.
        /// </summary>
        public static List<LineChartData> LeftGraphPoints = new List<LineChartData>();
        public static List<LineChartData> RightGraphPoints = new List<LineChartData>();
        /// <summary>
        /// Scan state for the threshold-interval builders. The left and right builders share these
        /// flags, so each builder resets them before it starts.
        /// </summary>
        private bool starthnoFound;
        private bool endhnoFound;
        private bool startresethnoFound;
        private bool endresethnoFound;

        /// <summary>
        /// Typed copies of the bound lists, built by SetItemSource and SetOut2ItemSource; null
        /// until the matching bindable list is first set.
        /// </summary>
        public List<ProcessDataModel> ItemSourceOut1 { get; set; }
        public List<ProcessDataModel> ItemSourceOut2 { get; set; }
        /// <summary>
        /// Scale applied to raw values, limits and thresholds before plotting. Labels divide by it
        /// again to show raw values.
        /// </summary>
        public int LeftGraphMultiplicationFactor { get; set; }
        public int RightGraphMultiplicationFactor { get; set; }
        /// <summary>
        /// Decimal format key read by ToFormatedDisplay for the left axis labels; anything
        /// unrecognised falls back to two decimals.
        /// </summary>
        public string zennetraLeftDisplayFormat { get; set; }
        public string zennetraRightDisplayFormat { get; set; }

        public VVBGraphControl()
        {
            InitializeComponent();
            // Units start empty and are filled in by FillFirstGraphValues and
            // FillSecondGraphValues. The 60-second window width is fixed here.
            LeftGraphYAxisUnit = string.Empty;
            RightGraphYAxisUnit = string.Empty;
            XMaxValue = 60;
        }

        /// <summary>
        /// Raw list for the left trace. A change triggers conversion and reselection in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty zennetraItemSourceOut1Property = BindableProperty.Create(nameof(zennetraItemSourceOut1), typeof(List<object>), typeof(VVBGraphControl), default(List<object>), BindingMode.OneWay, null, null);
        public List<object> zennetraItemSourceOut1
        {
            get { return (List<object>)GetValue(zennetraItemSourceOut1Property); }
            set { SetValue(zennetraItemSourceOut1Property, value); }
        }

        public static readonly BindableProperty zennetraItemSourceOut2Property = BindableProperty.Create(nameof(zennetraItemSourceOut2), typeof(List<object>), typeof(VVBGraphControl), default(List<object>), BindingMode.OneWay, null, null);
        public List<object> zennetraItemSourceOut2
        {
            get { return (List<object>)GetValue(zennetraItemSourceOut2Property); }
            set { SetValue(zennetraItemSourceOut2Property, value); }
        }

        /// <summary>
        /// Index into ItemSourceOut1 of the model that sets the left scale. It is two-way, so
        /// selections made in firstTemplate flow back to the binding source.
        /// </summary>
        public static readonly BindableProperty zennetraFirstItemIndexProperty = BindableProperty.Create(nameof(zennetraFirstItemIndex), typeof(int), typeof(VVBGraphControl), default(int), BindingMode.TwoWay, null, null);
        public int zennetraFirstItemIndex
        {
            get { return (int)GetValue(zennetraFirstItemIndexProperty); }
            set { SetValue(zennetraFirstItemIndexProperty, value); }
        }

        /// <summary>
        /// Defaults to 1, so the right side starts on the second entry of its list.
        /// </summary>
        public static readonly BindableProperty zennetraSecondItemIndexProperty = BindableProperty.Create(nameof(zennetraSecondItemIndex), typeof(int), typeof(VVBGraphControl), 1, BindingMode.TwoWay, null, null);
        public int zennetraSecondItemIndex
        {
            get { return (int)GetValue(zennetraSecondItemIndexProperty); }
            set { SetValue(zennetraSecondItemIndexProperty, value); }
        }

        public static readonly BindableProperty zennetraFirstProcessValueProperty = BindableProperty.Create(nameof(zennetraFirstProcessValue), typeof(float), typeof(VVBGraphControl), default(float), BindingMode.OneWay);
        public float zennetraFirstProcessValue
        {
            get { return (float)GetValue(zennetraFirstProcessValueProperty); }
            // This body runs only when the CLR setter is called. A value that arrives through
            // SetValue updates the property without adding a chart point.
            set
            {
                SetValue(zennetraFirstProcessValueProperty, value);
                // Shows the raw value with the left unit; only the plotted point is scaled.
                firstTemplate.zennetraCurrentProcessValue = value.ToString() + LeftGraphYAxisUnit;
                // X = 60 places the point at the right edge (XMaxValue). For example, with factor
                // 10 a value of 2.5 is stored as Y = 25.
                AddNewChartData(new LineChartData(60, float.Parse(value.ToString()) * LeftGraphMultiplicationFactor, 0));
            }
        }

        public static readonly BindableProperty zennetraSecondProcessValueProperty = BindableProperty.Create(nameof(zennetraSecondProcessValue), typeof(float), typeof(VVBGraphControl), default(float), BindingMode.OneWay);
        public float zennetraSecondProcessValue
        {
            get { return (float)GetValue(zennetraSecondProcessValueProperty); }
            set
            {
                SetValue(zennetraSecondProcessValueProperty, value);
                secondTemplate.zennetraCurrentProcessValue = value.ToString() + RightGraphYAxisUnit;
                // Same flow as the left setter, using the right unit, factor and point list.
                AddRightChartData(new LineChartData(60, float.Parse(value.ToString()) * RightGraphMultiplicationFactor, 0));
            }
        }
        #region  Binding Values Set
        /// <summary>
        /// Routes property changes to the matching side. A list change converts the list and then
        /// reapplies the current index; an index change only reapplies the selection.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == zennetraItemSourceOut1Property.PropertyName)
            {
                SetItemSource();
                SetFirstSelectedItem();
            }

            if (propertyName == zennetraItemSourceOut2Property.PropertyName)
            {
                SetOut2ItemSource();
                SetSecondSelectedItem();
            }
            if (propertyName == zennetraFirstItemIndexProperty.PropertyName)
                SetFirstSelectedItem();
            if (propertyName == zennetraSecondItemIndexProperty.PropertyName)
                SetSecondSelectedItem();
        }

        private void SetItemSource()
        {
            try
            {
                // A JSON round trip turns the loosely typed List<object> into ProcessDataModel
                // instances whose property names match.
                var t = JsonConvert.SerializeObject(zennetraItemSourceOut1);
                ItemSourceOut1 = JsonConvert.DeserializeObject<List<ProcessDataModel>>(t);
                foreach (var item in ItemSourceOut1)
                {
                    // Each item is tagged with the colour of the left trace (#A243C9) before the
                    // list is handed to the template.
                    item.CircleColor = "#A243C9";
                }

                // If no item matches, FirstOrDefault returns null and reading SPFHValue throws.
                // The catch then logs it, leaving ItemSourceOut1 set but the template's OutText
                // and item source unchanged.
                firstTemplate.OutText = ItemSourceOut1.Where(a => !a.IsOut2Value && a.ShowInOutputConfig).FirstOrDefault().SPFHValue;
                // The template list holds only the items not flagged for output configuration.
                firstTemplate.zennetraItemSource = ItemSourceOut1.Where(a => !a.ShowInOutputConfig).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Mirror of SetItemSource for the right side, with the right trace colour. It matches
        /// items where IsOut2Value is true instead of false.
        /// </summary>
        private void SetOut2ItemSource()
        {
            try
            {
                var t = JsonConvert.SerializeObject(zennetraItemSourceOut2);
                ItemSourceOut2 = JsonConvert.DeserializeObject<List<ProcessDataModel>>(t);
                foreach (var item in ItemSourceOut2)
                {
                    item.CircleColor = "#7CA7E0";
                }
                secondTemplate.OutText = ItemSourceOut2.Where(a => a.IsOut2Value && a.ShowInOutputConfig).FirstOrDefault().SPFHValue;
                secondTemplate.zennetraItemSource = ItemSourceOut2.Where(a => !a.ShowInOutputConfig).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Does nothing until ItemSourceOut1 exists. After that, zennetraFirstItemIndex must be a
        /// valid index and the selected HighValue must be non-null, or this throws outside any
        /// catch.
        /// </summary>
        private void SetFirstSelectedItem()
        {
            if (ItemSourceOut1 != null)
            {
                var selectedItem = ItemSourceOut1[zennetraFirstItemIndex];
                // The factor is derived from the item's upper limit by zennetraUtility. All stored
                // and compared Y values on this side use it.
                LeftGraphMultiplicationFactor = zennetraUtility.GetMultipleFactorForGraph(selectedItem.HighValue.Value);
                zennetraLeftDisplayFormat = zennetraUtility.VVBDisplayFormat;
                firstTemplate.zennetraCurrentSelectedItem = selectedItem;
                // Removing before adding keeps exactly one handler attached, however often the
                // selection is reapplied.
                firstTemplate.SelectedIndexChanged -= SelectedIndexChangedFirst;
                firstTemplate.SelectedIndexChanged += SelectedIndexChangedFirst;
                // Runs last so the limits use the factor computed above.
                FillFirstGraphValues(selectedItem);
            }
        }

        private void FillFirstGraphValues(ProcessDataModel processDataModel)
        {
            // Limits are stored scaled. For example, a high value of 10 with factor 10 gives a top
            // of 100 on the internal scale.
            LeftGraphYAxisHighLimit = processDataModel.HighValue.Value * LeftGraphMultiplicationFactor;
            LeftGraphYAxisLowLimit = processDataModel.LowValue.Value * LeftGraphMultiplicationFactor;
            // Switch and reset points are updated only when SPFHValue is present; otherwise the
            // previous item's values stay in place. RPFLValue is then parsed as well and must be
            // numeric.
            if (!string.IsNullOrEmpty(processDataModel.SPFHValue))
            {
                LeftGraphHNOSwitchPointValue = double.Parse(processDataModel.SPFHValue) * LeftGraphMultiplicationFactor;
                LeftGraphHNOResetPointValue = double.Parse(processDataModel.RPFLValue) * LeftGraphMultiplicationFactor;
            }
            // The unit is the second space-separated token. "4.5 bar" gives "bar"; a value with no
            // space throws IndexOutOfRangeException.
            LeftGraphYAxisUnit = processDataModel.ParameterValue.Split(new Char[] { ' ' })[1].ToString();
            // Points recorded on the old scale are dropped so they are not drawn against the new
            // limits.
            LeftGraphPoints.Clear();
        }

        private void SelectedIndexChangedFirst(object sender, System.EventArgs e)
        {
            // Assigning the bindable index reruns the selection through OnPropertyChanged when the
            // index changes. The direct call below also covers an unchanged index.
            zennetraFirstItemIndex = firstTemplate.ChangedSelectedIndex;
            SetFirstSelectedItem();
        }
        private void SelectedIndexChangedSecond(object sender, System.EventArgs e)
        {
            // Same as SelectedIndexChangedFirst, for the right template and index.
            zennetraSecondItemIndex = secondTemplate.ChangedSelectedIndex;
            SetSecondSelectedItem();
        }
        /// <summary>
        /// Right-side counterpart of SetFirstSelectedItem, with the same preconditions on index and
        /// HighValue.
        /// </summary>
        private void SetSecondSelectedItem()
        {
            if (ItemSourceOut2 != null)
            {
                var selectedItem = ItemSourceOut2[zennetraSecondItemIndex];
                RightGraphMultiplicationFactor = zennetraUtility.GetMultipleFactorForGraph(selectedItem.HighValue.Value);
                zennetraRightDisplayFormat = zennetraUtility.VVBDisplayFormat;
                secondTemplate.zennetraCurrentSelectedItem = selectedItem;
                secondTemplate.SelectedIndexChanged -= SelectedIndexChangedSecond;
                secondTemplate.SelectedIndexChanged += SelectedIndexChangedSecond;
                FillSecondGraphValues(selectedItem);
            }
        }

        private void FillSecondGraphValues(ProcessDataModel processDataModel)
        {
            // Same scaling as FillFirstGraphValues, using the right factor and clearing
            // RightGraphPoints.
            RightGraphYAxisHighLimit = processDataModel.HighValue.Value * RightGraphMultiplicationFactor;
            RightGraphYAxisLowLimit = processDataModel.LowValue.Value * RightGraphMultiplicationFactor;
            if (!string.IsNullOrEmpty(processDataModel.SPFHValue))
            {
                RightGraphHNOSwitchPointValue = double.Parse(processDataModel.SPFHValue) * RightGraphMultiplicationFactor;
                RightGraphHNOResetPointValue = double.Parse(processDataModel.RPFLValue) * RightGraphMultiplicationFactor;
            }
            RightGraphYAxisUnit = processDataModel.ParameterValue.Split(new Char[] { ' ' })[1].ToString();
            RightGraphPoints.Clear();
        }
        #endregion

        #region  Left Graph
        /// <summary>
        /// Advances the left window by one step and adds the new point. Each call is one tick, so a
        /// point's X equals 60 minus the number of later calls.
        /// </summary>
        public void AddNewChartData(LineChartData chartitem)
        {
            try
            {
                foreach (var item in LeftGraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    // Order does not matter here; every stored point moves one unit left.
                    item.XValue -= 1;
                }
                // A point added at X = 60 reaches 0 after 60 more calls and is removed on the
                // 61st, when it reaches -1.
                LeftGraphPoints = LeftGraphPoints.Where(a => a.XValue >= 0).ToList();
                // Values outside the scaled limits are not stored. The drawn line then runs
                // straight between the neighbouring kept points, while the rest still shift.
                if (chartitem.YValue <= LeftGraphYAxisHighLimit && chartitem.YValue >= LeftGraphYAxisLowLimit)
                {
                    LeftGraphPoints.Add(chartitem);
                }
                // Caps storage by removing the first, oldest, point once 62 are held.
                if (LeftGraphPoints.Count >= 62)
                {
                    LeftGraphPoints.RemoveAt(0);
                }
                // Repaint is posted to the main thread because values may arrive from other
                // threads. It runs even when the new value was rejected.
                Device.BeginInvokeOnMainThread(() =>
                {
                    chartGraph.InvalidateSurface();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Pixels per second on the X axis, recomputed on every paint.
        /// </summary>
        public float WidthForEachValue { get; set; }
        public float XMaxValue { get; set; }
        /// <summary>
        /// Pixels per scaled Y unit for the left trace, recomputed on every paint.
        /// </summary>
        public float LeftGraphHeightForEachValue { get; set; }
        /// <summary>
        /// Scaled units between left Y labels. A range of 600 gives (int)(10) * 10 = 100, a range
        /// of 100 gives 1 * 10 = 10, and a range of 50 gives 0, which is raised to 1. A range of 6
        /// or less also uses 1.
        /// </summary>
        public int LeftGraphGapInYAxis => LeftGraphYMaxValue > 6 ? Math.Max(1, (int)(LeftGraphYMaxValue / 60) * GapInXAxis) : 1;
        /// <summary>
        /// Scaled height of the left axis: high limit minus low limit.
        /// </summary>
        public double LeftGraphYMaxValue => LeftGraphYAxisHighLimit - LeftGraphYAxisLowLimit;
        public double LeftGraphYAxisHighLimit { get; set; }
        public double LeftGraphYAxisLowLimit { get; set; }
        /// <summary>
        /// The FNO band is drawn only when one of these two values is non-zero.
        /// </summary>
        public double LeftGraphFNOSwitchPointValue { get; set; }
        public double LeftGraphFNOResetPointValue { get; set; }
        public double LeftGraphHNOSwitchPointValue { get; set; }
        public double LeftGraphHNOResetPointValue { get; set; }
        public string LeftGraphYAxisUnit { get; set; }
        #endregion

        #region  Right Graph
        /// <summary>
        /// Right-side counterpart of AddNewChartData: it shifts, trims, range-checks and caps
        /// RightGraphPoints, then requests a repaint.
        /// </summary>
        public void AddRightChartData(LineChartData chartitem)
        {
            try
            {
                foreach (var item in RightGraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    item.XValue -= 1;
                }
                RightGraphPoints = RightGraphPoints.Where(a => a.XValue >= 0).ToList();
                if (chartitem.YValue <= RightGraphYAxisHighLimit && chartitem.YValue >= RightGraphYAxisLowLimit)
                {
                    RightGraphPoints.Add(chartitem);
                }
                if (RightGraphPoints.Count >= 62)
                {
                    RightGraphPoints.RemoveAt(0);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    chartGraph.InvalidateSurface();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Pixels per scaled Y unit for the right trace, recomputed on every paint.
        /// </summary>
        public float RightGraphHeightForEachValue { get; set; }
        /// <summary>
        /// Same label spacing rule as LeftGraphGapInYAxis, applied to the right range.
        /// </summary>
        public int RightGraphGapInYAxis => RightGraphYMaxValue > 6 ? Math.Max(1, (int)(RightGraphYMaxValue / 60) * GapInXAxis) : 1;
        public double RightGraphYMaxValue => RightGraphYAxisHighLimit - RightGraphYAxisLowLimit;
        public double RightGraphYAxisHighLimit { get; set; }
        public double RightGraphYAxisLowLimit { get; set; }
        public double RightGraphFNOSwitchPointValue { get; set; }
        public double RightGraphFNOResetPointValue { get; set; }
        public double RightGraphHNOSwitchPointValue { get; set; }
        public double RightGraphHNOResetPointValue { get; set; }
        public string RightGraphYAxisUnit { get; set; }
        #endregion

        /// <summary>
        /// Redraws the whole chart from the current state on every invalidation. The coordinates
        /// follow one mapping: x = X * WidthForEachValue + 100 and y = (high - Y) *
        /// HeightForEachValue + 50.
        /// </summary>
        private void chartGraph_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;
            // On an 750 x 450 canvas this gives width 600 and height 400. The bottom axis sits at
            // y = 400.
            int width = info.Width - WidthOffset;
            int height = info.Height - HeightOffset;
            // With width 600 and XMaxValue 60, each second spans 10 px, so X = 60 lands at 100 +
            // 600 = info.Width - 50.
            WidthForEachValue = width / XMaxValue;
            // With height 400, the 350 px plot height is divided by the Y range. A range of 70
            // gives 5 px per unit, so the high limit maps to y = 50 and the low limit to y = 400.
            LeftGraphHeightForEachValue = (height - PaddingHight) / (float)LeftGraphYMaxValue;
            RightGraphHeightForEachValue = (height - PaddingHight) / (float)RightGraphYMaxValue;
            if (_sKTypeface == null) _sKTypeface = SKTypeface.FromFamilyName(RobotoText);

            canvas.Clear();
            // Stops after clearing when the canvas is no wider than WidthOffset, because no usable
            // X scale exists.
            if (WidthForEachValue <= 0) return;

            // Bottom-left corner of the plot, where both axes start.
            SKPoint origin = new SKPoint(PaddingWidth, height);
            SKPaint shapePaint = new SKPaint();
            //Text Paint
            SKPaint TextPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 1
            };
            // The crossing intervals are rebuilt from the current points before the threshold
            // lines are drawn.
            CreateLeftGraphHNOandFNOIndex(LeftGraphPoints);
            CreateRightGraphHNOandFNOIndex(RightGraphPoints);
            //Left
            if (LeftGraphFNOSwitchPointValue == 0 && LeftGraphFNOResetPointValue == 0)
            {
                Console.WriteLine("No FNO value define");
            }
            else
            {
                shapePaint.Color = Color.FromHex("#7CA8E1").ToSKColor();
                // Thresholds are scaled values, so they go through the same Y mapping as data
                // points.
                var leftFnoSwitchY = (float)(LeftGraphYAxisHighLimit - LeftGraphFNOSwitchPointValue) * LeftGraphHeightForEachValue + HeightOffset;
                canvas.DrawLine(PaddingWidth, leftFnoSwitchY, info.Width - 50, leftFnoSwitchY, shapePaint);
                var leftFnoResetY = (float)(LeftGraphYAxisHighLimit - LeftGraphFNOResetPointValue) * LeftGraphHeightForEachValue + HeightOffset;
                canvas.DrawLine(PaddingWidth, leftFnoResetY, info.Width - 50, leftFnoResetY, shapePaint);
                shapePaint.Style = SKPaintStyle.Fill;
                shapePaint.Color = Color.FromHex("#ABECFF").ToSKColor();
                // SKCanvas.DrawRect takes x, y, width and height, so the fill spans from the reset
                // line down to the switch line.
                canvas.DrawRect(PaddingWidth, leftFnoResetY, info.Width - WidthOffset, leftFnoSwitchY - leftFnoResetY, shapePaint);
            }

            //Right
            if (RightGraphFNOSwitchPointValue == 0 && RightGraphFNOResetPointValue == 0)
            {
                Console.WriteLine("No FNO value define");
            }
            else
            {
                shapePaint.Color = Color.FromHex("#7CA8E1").ToSKColor();
                var rightFnoSwitchY = (float)(RightGraphYAxisHighLimit - RightGraphFNOSwitchPointValue) * RightGraphHeightForEachValue + HeightOffset;
                canvas.DrawLine(PaddingWidth, rightFnoSwitchY, info.Width - 50, rightFnoSwitchY, shapePaint);
                var rightFnoResetY = (float)(RightGraphYAxisHighLimit - RightGraphFNOResetPointValue) * RightGraphHeightForEachValue + HeightOffset;
                canvas.DrawLine(PaddingWidth, rightFnoResetY, info.Width - 50, rightFnoResetY, shapePaint);
                shapePaint.Style = SKPaintStyle.Fill;
                shapePaint.Color = Color.FromHex("#ABECFF").ToSKColor();
                canvas.DrawRect(PaddingWidth, rightFnoResetY, info.Width - WidthOffset, rightFnoSwitchY - rightFnoResetY, shapePaint);
            }
            // Dashed purple pen for the full-width HNO threshold lines.
            shapePaint.Style = SKPaintStyle.Stroke;
            shapePaint.Color = Color.FromHex("#A343CA").ToSKColor();
            shapePaint.StrokeWidth = 3;
            shapePaint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            // Solid overlay pen used to mark the stretches where the trace is at or below a
            // threshold.
            SKPaint SKPaint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex("#A343CA").ToSKColor(),
                StrokeWidth = 3,
                BlendMode = SKBlendMode.Overlay
            };
            //Left
            var lineY1 = (float)(LeftGraphYAxisHighLimit - LeftGraphHNOSwitchPointValue) * LeftGraphHeightForEachValue + HeightOffset;
            // Dashed switch line across the whole plot; the solid segments are drawn on top of it.
            canvas.DrawLine(PaddingWidth, lineY1, info.Width - 50, lineY1, shapePaint);
            if (LeftGraphHNOSwitchIndex.Count > 0)
            {
                SKPath skpath = new SKPath();
                var firstSwitch = LeftGraphHNOSwitchIndex.ElementAt(0);
                skpath.MoveTo(((int)firstSwitch.Key) * WidthForEachValue + PaddingWidth, lineY1 * LeftGraphHeightForEachValue + HeightOffset);
                for (int t = 0; t < LeftGraphHNOSwitchIndex.Count; t++)
                {
                    // A non-null value means the trace rose back above the threshold. The segment
                    // runs from that X back to the X where it dropped.
                    if (LeftGraphHNOSwitchIndex.ElementAt(t).Value != null)
                    {
                        canvas.DrawLine((int)LeftGraphHNOSwitchIndex.ElementAt(t).Value * WidthForEachValue + PaddingWidth, lineY1, (int)LeftGraphHNOSwitchIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, lineY1, SKPaint);
                    }
                    else
                    {
                        // A null value means the trace was still at or below the threshold at the
                        // newest point, so the segment extends to the right edge.
                        canvas.DrawLine(info.Width - 50, lineY1, (int)LeftGraphHNOSwitchIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, lineY1, SKPaint);
                    }
                }
                skpath.Dispose();
            }
            // The dash effect is disposed and recreated before the next dashed line.
            shapePaint.PathEffect.Dispose();
            shapePaint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            //Left
            var lineY2 = (float)(LeftGraphYAxisHighLimit - LeftGraphHNOResetPointValue) * LeftGraphHeightForEachValue + HeightOffset;
            canvas.DrawLine(PaddingWidth, lineY2, info.Width - 50, lineY2, shapePaint);
            // Reset-point segments follow the same rule as the switch segments, at the reset
            // level.
            if (LeftGraphHNOResetIndex.Count > 0)
            {
                for (int t = 0; t < LeftGraphHNOResetIndex.Count; t++)
                {
                    if (LeftGraphHNOResetIndex.ElementAt(t).Value != null)
                    {
                        canvas.DrawLine((int)LeftGraphHNOResetIndex.ElementAt(t).Value * WidthForEachValue + PaddingWidth, lineY2, (int)LeftGraphHNOResetIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, lineY2, SKPaint);
                    }
                    else
                    {
                        canvas.DrawLine(info.Width - 50, lineY2, (int)LeftGraphHNOResetIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, lineY2, SKPaint);
                    }
                }
            }
            //Right
            var rightLineY1 = (float)(RightGraphYAxisHighLimit - RightGraphHNOSwitchPointValue) * RightGraphHeightForEachValue + HeightOffset;
            // Right-side switch line and segments, mapped with the right limits and scale.
            canvas.DrawLine(PaddingWidth, rightLineY1, info.Width - 50, rightLineY1, shapePaint);
            if (RightGraphHNOSwitchIndex.Count > 0)
            {
                SKPath skpath = new SKPath();
                var firstSwitch = RightGraphHNOSwitchIndex.ElementAt(0);
                skpath.MoveTo(((int)firstSwitch.Key) * WidthForEachValue + PaddingWidth, rightLineY1 * RightGraphHeightForEachValue + HeightOffset);
                for (int t = 0; t < RightGraphHNOSwitchIndex.Count; t++)
                {
                    if (RightGraphHNOSwitchIndex.ElementAt(t).Value != null)
                    {
                        canvas.DrawLine((int)RightGraphHNOSwitchIndex.ElementAt(t).Value * WidthForEachValue + PaddingWidth, rightLineY1, (int)RightGraphHNOSwitchIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, rightLineY1, SKPaint);
                    }
                    else
                    {
                        canvas.DrawLine(info.Width - 50, rightLineY1, (int)RightGraphHNOSwitchIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, rightLineY1, SKPaint);
                    }
                }
                skpath.Dispose();
            }
            shapePaint.PathEffect.Dispose();
            shapePaint.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            //Right
            var rightLineY2 = (float)(RightGraphYAxisHighLimit - RightGraphHNOResetPointValue) * RightGraphHeightForEachValue + HeightOffset;
            // Right-side reset line and segments, mapped with the right limits and scale.
            canvas.DrawLine(PaddingWidth, rightLineY2, info.Width - 50, rightLineY2, shapePaint);
            if (RightGraphHNOResetIndex.Count > 0)
            {
                for (int t = 0; t < RightGraphHNOResetIndex.Count; t++)
                {
                    if (RightGraphHNOResetIndex.ElementAt(t).Value != null)
                    {
                        canvas.DrawLine((int)RightGraphHNOResetIndex.ElementAt(t).Value * WidthForEachValue + PaddingWidth, rightLineY2, (int)RightGraphHNOResetIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, rightLineY2, SKPaint);
                    }
                    else
                    {
                        canvas.DrawLine(info.Width - 50, rightLineY2, (int)RightGraphHNOResetIndex.ElementAt(t).Key * WidthForEachValue + PaddingWidth, rightLineY2, SKPaint);
                    }
                }
            }
            SKPaint shapeBackground = new SKPaint();
            // The axis colour comes from the application resources at 76/255 alpha; the key must
            // exist or the lookup throws.
            shapeBackground.Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76);
            shapeBackground.Style = SKPaintStyle.Stroke;
            shapeBackground.StrokeWidth = 5;

            //Grid
            int x = 0;
            TextPaint.Style = SKPaintStyle.Stroke;
            shapePaint.PathEffect.Dispose();
            shapePaint.PathEffect = null;
            shapePaint.StrokeWidth = 1;
            // The grid uses a faint, solid version of the axis colour once the dash effect is
            // removed.
            shapePaint.Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(25);

            SKPaint onTextPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                TextSize = 20,
                StrokeWidth = 8,
                Typeface = _sKTypeface
            };
            // Steps one second at a time across the canvas, but only drawing on every tenth step.
            for (float g = PaddingWidth; g < info.Width; g = g + WidthForEachValue)
            {
                if (x <= XMaxValue && x % GapInXAxis == 0)
                {
                    canvas.DrawLine(g, HeightOffset, g, height, shapePaint);
                    // Labels count seconds back from now. The step x = 0 at the left is labelled
                    // "60", and x = 60 at the right edge is labelled "0".
                    canvas.DrawText((XMaxValue - x).ToString(), g, info.Height - 30, onTextPaint);
                }
                x++;
            }

            //Left Y Axis
            x = 0;
            // Steps one scaled unit at a time from the top (the high limit) downward.
            for (float gl = HeightOffset; gl < height; gl = gl + LeftGraphHeightForEachValue)
            {
                if (x <= LeftGraphYMaxValue && x % LeftGraphGapInYAxis == 0)
                {
                    canvas.DrawLine(PaddingWidth, gl, info.Width - 50, gl, shapePaint);
                    // The label divides out the factor to show the raw value. With high 100,
                    // factor 10 and gap 10, labels read 10.0, 9.0 and so on under "Dec.1".
                    canvas.DrawText(ToFormatedDisplay((LeftGraphYAxisHighLimit - x) / LeftGraphMultiplicationFactor, zennetraLeftDisplayFormat), 20, gl, onTextPaint);
                }
                x++;
            }
            //Right Y Axis
            x = 0;
            // The right axis draws only labels, since the left loop already drew the horizontal
            // grid lines.
            for (float gl = HeightOffset; gl < height; gl = gl + RightGraphHeightForEachValue)
            {
                if (x <= RightGraphYMaxValue && x % RightGraphGapInYAxis == 0)
                {
                    canvas.DrawText(ToFormatedDisplay((RightGraphYAxisHighLimit - x) / RightGraphMultiplicationFactor, zennetraRightDisplayFormat), info.Width - HeightOffset, gl, onTextPaint);
                }
                x++;
            }
            shapePaint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            canvas.DrawText("Sec", info.Width - 40, info.Height - 40, onTextPaint);
            // Unit captions sit above each Y axis, and "Sec" sits at the end of the X axis.
            canvas.DrawText(LeftGraphYAxisUnit, 80, 30, onTextPaint);
            canvas.DrawText(RightGraphYAxisUnit, info.Width - 40, 30, onTextPaint);

            // The Y axis runs from the origin up to (100, 50), the top of the plot.
            SKPath path = new SKPath();
            path.MoveTo(origin);
            path.LineTo(100, 50);

            // Draw Y Axis
            canvas.DrawPath(path, shapeBackground);

            // The X axis runs from the origin to the right edge of the plot.
            SKPath xpath = new SKPath();
            xpath.MoveTo(origin);
            xpath.LineTo(info.Width - 50, height);

            //Draw the X Axsis
            canvas.DrawPath(xpath, shapeBackground);

            SKPaint mypaint = new SKPaint();
            // The left trace starts at its oldest point, which has the smallest X, so the path
            // runs left to right.
            if (LeftGraphPoints != null && LeftGraphPoints.Count > 0)
            {
                var skpath = new SKPath();

                var firstPoint = LeftGraphPoints[0];
                skpath.MoveTo(firstPoint.XValue * WidthForEachValue + PaddingWidth, ((float)LeftGraphYAxisHighLimit - firstPoint.YValue) * LeftGraphHeightForEachValue + HeightOffset);

                // ToList iterates a snapshot, so a point added during the paint does not break the
                // loop.
                foreach (var LeftChartPoint in LeftGraphPoints.ToList())
                {
                    if (LeftChartPoint != null)
                    {
                        mypaint.Color = Color.FromHex("#A243C9").ToSKColor();
                        mypaint.StrokeWidth = 2;
                        mypaint.Style = SKPaintStyle.Stroke;
                        mypaint.StrokeJoin = SKStrokeJoin.Round;
                        mypaint.IsAntialias = true;
                        mypaint.BlendMode = SKBlendMode.HardLight;
                        float DataPoint = 0;
                        DataPoint = (float)LeftGraphYAxisHighLimit - LeftChartPoint.YValue;
                        var pointOfData = new SKPoint(LeftChartPoint.XValue * WidthForEachValue + PaddingWidth, DataPoint * LeftGraphHeightForEachValue + HeightOffset);
                        skpath.LineTo(LeftChartPoint.XValue * WidthForEachValue + PaddingWidth, DataPoint * LeftGraphHeightForEachValue + HeightOffset);

                        // The growing path is stroked after each LineTo, so the last stroke covers
                        // the whole polyline.
                        canvas.DrawPath(skpath, mypaint);
                    }
                }
                skpath.Dispose();
            }
            SKPaint columnPaint = new SKPaint();
            // The right trace is built the same way, using the right limits, scale and colour.
            if (RightGraphPoints != null && RightGraphPoints.Count > 0)
            {
                var skpath = new SKPath();

                var firstPoint = RightGraphPoints[0];
                skpath.MoveTo(firstPoint.XValue * WidthForEachValue + PaddingWidth, ((float)RightGraphYAxisHighLimit - firstPoint.YValue) * RightGraphHeightForEachValue + HeightOffset);

                foreach (var rightChartPoint in RightGraphPoints.ToList())
                {
                    if (rightChartPoint != null)
                    {
                        columnPaint.Color = Color.FromHex("#7CA7E0").ToSKColor();
                        columnPaint.StrokeWidth = 2;
                        columnPaint.Style = SKPaintStyle.Stroke;
                        columnPaint.StrokeJoin = SKStrokeJoin.Round;
                        columnPaint.IsAntialias = true;
                        columnPaint.BlendMode = SKBlendMode.HardLight;
                        float DataPoint = 0;
                        DataPoint = (float)RightGraphYAxisHighLimit - rightChartPoint.YValue;
                        var pointOfData = new SKPoint(rightChartPoint.XValue * WidthForEachValue + PaddingWidth, DataPoint * RightGraphHeightForEachValue + HeightOffset);
                        skpath.LineTo(rightChartPoint.XValue * WidthForEachValue + PaddingWidth, DataPoint * RightGraphHeightForEachValue + HeightOffset);
                        canvas.DrawPath(skpath, columnPaint);
                    }
                }
                skpath.Dispose();
            }
            // Every paint object and path created in this paint is disposed here.
            shapePaint.Dispose();
            TextPaint.Dispose();
            SKPaint.Dispose();
            shapeBackground.Dispose();
            onTextPaint.Dispose();
            path.Dispose();
            xpath.Dispose();
            mypaint.Dispose();
            columnPaint.Dispose();
        }

        /// <summary>
        /// Maps the X where the trace first drops to or below a threshold to the X where it next
        /// rises above it. The value stays null while the trace is still at or below it.
        /// </summary>
        private Dictionary<int?, int?> LeftGraphHNOSwitchIndex { get; set; }
        private Dictionary<int?, int?> LeftGraphHNOResetIndex { get; set; }
        private Dictionary<int?, int?> RightGraphHNOSwitchIndex { get; set; }
        private Dictionary<int?, int?> RightGraphHNOResetIndex { get; set; }

        /// <summary>
        /// Walks the left points oldest to newest and records switch and reset intervals as a
        /// two-state scan per threshold.
        /// </summary>
        private void CreateLeftGraphHNOandFNOIndex(List<LineChartData> lineCharts)
        {
            // These flags are shared with the right builder, so they must be cleared before every
            // scan.
            starthnoFound = false;
            endhnoFound = false;
            startresethnoFound = false;
            endresethnoFound = false;
            LeftGraphHNOSwitchIndex = new Dictionary<int?, int?>();
            LeftGraphHNOResetIndex = new Dictionary<int?, int?>();
            foreach (var temp in lineCharts.ToList())
            {
                if (temp != null)
                {
                    // Entering the at-or-below state opens a new interval keyed by the point's X,
                    // truncated to int.
                    if (temp.YValue <= LeftGraphHNOSwitchPointValue && starthnoFound is false && endhnoFound is false)
                    {
                        LeftGraphHNOSwitchIndex.Add((int)temp.XValue, null);
                        starthnoFound = true;
                    }
                    // Leaving it closes the most recently opened interval. For Y = 5, 3, 2, 6, 7,
                    // 1 at X = 10 to 15 with threshold 4, this gives {11: 13, 15: null}.
                    if (temp.YValue > LeftGraphHNOSwitchPointValue && starthnoFound is true && endhnoFound is false)
                    {
                        LeftGraphHNOSwitchIndex[LeftGraphHNOSwitchIndex.LastOrDefault().Key] = (int)temp.XValue;
                        starthnoFound = false;
                    }
                    // The reset threshold is tracked independently of the switch threshold, with
                    // its own flags.
                    if (temp.YValue <= LeftGraphHNOResetPointValue && startresethnoFound is false && endresethnoFound is false)
                    {
                        LeftGraphHNOResetIndex.Add((int)temp.XValue, null);
                        startresethnoFound = true;
                    }
                    if (temp.YValue > LeftGraphHNOResetPointValue && startresethnoFound is true && endresethnoFound is false)
                    {
                        LeftGraphHNOResetIndex[LeftGraphHNOResetIndex.LastOrDefault().Key] = (int)temp.XValue;
                        startresethnoFound = false;
                    }
                }
            }
        }
        /// <summary>
        /// Right-side counterpart of CreateLeftGraphHNOandFNOIndex, using the right thresholds and
        /// dictionaries.
        /// </summary>
        private void CreateRightGraphHNOandFNOIndex(List<LineChartData> lineCharts)
        {
            starthnoFound = false;
            endhnoFound = false;
            startresethnoFound = false;
            endresethnoFound = false;
            RightGraphHNOSwitchIndex = new Dictionary<int?, int?>();
            RightGraphHNOResetIndex = new Dictionary<int?, int?>();
            foreach (var temp in lineCharts.ToList())
            {
                if (temp != null)
                {
                    if (temp.YValue <= RightGraphHNOSwitchPointValue && starthnoFound is false && endhnoFound is false)
                    {
                        RightGraphHNOSwitchIndex.Add((int)temp.XValue, null);
                        starthnoFound = true;
                    }
                    if (temp.YValue > RightGraphHNOSwitchPointValue && starthnoFound is true && endhnoFound is false)
                    {
                        RightGraphHNOSwitchIndex[RightGraphHNOSwitchIndex.LastOrDefault().Key] = (int)temp.XValue;
                        starthnoFound = false;
                    }
                    if (temp.YValue <= RightGraphHNOResetPointValue && startresethnoFound is false && endresethnoFound is false)
                    {
                        RightGraphHNOResetIndex.Add((int)temp.XValue, null);
                        startresethnoFound = true;
                    }
                    if (temp.YValue > RightGraphHNOResetPointValue && startresethnoFound is true && endresethnoFound is false)
                    {
                        RightGraphHNOResetIndex[RightGraphHNOResetIndex.LastOrDefault().Key] = (int)temp.XValue;
                        startresethnoFound = false;
                    }
                }
            }
        }
        /// <summary>
        /// Each access builds a new SKPaint that the caller owns. Inside chartGraph_PaintSurface a
        /// local of the same name hides this property.
        /// </summary>
        public SKPaint TextPaint => new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
            TextSize = 20,
            StrokeWidth = 1
        };

        /// <summary>
        /// Maps the display format keys to fixed decimal places using the current culture; for
        /// example 12.36 with "Dec.1" becomes "12.4".
        /// </summary>
        private string ToFormatedDisplay(double value, string ifmdisplayformat)
        {
            switch (ifmdisplayformat)
            {
                case "Dec.1": return value.ToString("0.0");
                case "Dec.2": return value.ToString("0.00");
                case "Dec.3": return value.ToString("0.000");
                case "Dec.4": return value.ToString("0.0000");
                // Null or unrecognised keys fall back to two decimals.
                default: return value.ToString("0.00");
            };
        }
    }
}
