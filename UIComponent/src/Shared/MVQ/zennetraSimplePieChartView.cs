/*
 * Draws a circular pie chart on a Skia canvas with three wedges, for open, close and seat, each
 * built from a bindable angle, tolerance, hysteresis and color. Any property change on the view
 * refreshes pieDataModels, one entry per AngleId 1 to 3, and then invalidates the surface. The
 * repaint draws a border disc, a background disc, the wedges (full or dimmed color depending on
 * PdListValue), a dotted centre line per wedge and a thick dotted marker at CurrentProcessValue.
 * Separately, each CurrentProcessValue change pushes a sample into the static GraphPoints buffer,
 * which is shared by every instance and keeps a rolling window of recent values.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UIComponent.Shared.Common;
using UIComponent.Shared.Models;
using UIComponent.Shared.TN;
using Xamarin.Forms;
namespace UIComponent.Shared.MVQ
{
    /// <summary>
    /// The base class supplies the OnPaintSurface override point and the InvalidateSurface call
    /// used below.
    /// </summary>
    public class zennetraSimplePieChartView : zennetraParameterOverviewGraph
    {
        public zennetraPieChartUtility ZennetraPieChartUtility;
        /// <summary>
        /// SetPieModelData creates entries in the order open, close, seat and afterwards only
        /// updates them. OnPaintSurface draws them in list order, so a later wedge paints over an
        /// earlier one where they overlap.
        /// </summary>
        public List<PieDataModel> pieDataModels = new List<PieDataModel>();

        public zennetraSimplePieChartView()
        {
            ZennetraPieChartUtility = new zennetraPieChartUtility();
        }

        #region Open Speed 
        /// <summary>
        /// Angles bind two-way, so a value set on the view flows back to the bound source.
        /// Tolerance, hysteresis and color bind one-way, from source to view only.
        /// </summary>
        public static readonly BindableProperty OpenAngleProperty = BindableProperty.Create(nameof(OpenAngle), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.TwoWay);
        public static readonly BindableProperty OpenToleranceProperty = BindableProperty.Create(nameof(OpenTolerance), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty OpenHysteresisProperty = BindableProperty.Create(nameof(OpenHysteresis), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty OpenColorProperty = BindableProperty.Create(nameof(OpenColor), typeof(string), typeof(zennetraPieChartView), null, BindingMode.OneWay);


        public float OpenAngle
        {
            set { SetValue(OpenAngleProperty, value); }
            // The angle and tolerance getters return the stored value passed through ConvertValue,
            // while the bindable store keeps the raw value. SetPieModelData therefore builds
            // wedges from converted numbers.
            get { return (float)ConvertValue((float)GetValue(OpenAngleProperty)); ; }
        }

        public float OpenTolerance
        {
            set { SetValue(OpenToleranceProperty, value); }
            get { return (float)ConvertValue((float)GetValue(OpenToleranceProperty)); }
        }

        public float OpenHysteresis
        {
            set { SetValue(OpenHysteresisProperty, value); }
            // Hysteresis and color are returned unconverted and copied as-is into the wedge model.
            get { return (float)GetValue(OpenHysteresisProperty); }
        }
        public string OpenColor
        {
            set { SetValue(OpenColorProperty, value); }
            get { return (string)GetValue(OpenColorProperty); }
        }
        #endregion

        #region Seat Speed

        public static readonly BindableProperty SeatAngleProperty = BindableProperty.Create(nameof(SeatAngle), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.TwoWay);
        public static readonly BindableProperty SeatToleranceProperty = BindableProperty.Create(nameof(SeatTolerance), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty SeatHysteresisProperty = BindableProperty.Create(nameof(SeatHysteresis), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty SeatColorProperty = BindableProperty.Create(nameof(SeatColor), typeof(string), typeof(zennetraPieChartView), null, BindingMode.OneWay);


        public float SeatAngle
        {
            set { SetValue(SeatAngleProperty, value); }
            get { return (float)ConvertValue((float)GetValue(SeatAngleProperty)); }
        }

        public float SeatTolerance
        {
            set { SetValue(SeatToleranceProperty, value); }
            get { return (float)ConvertValue((float)GetValue(SeatToleranceProperty)); }
        }

        public float SeatHysteresis
        {
            set { SetValue(SeatHysteresisProperty, value); }
            get { return (float)GetValue(SeatHysteresisProperty); }
        }

        public string SeatColor
        {
            set { SetValue(SeatColorProperty, value); }
            get { return (string)GetValue(SeatColorProperty); }
        }
        #endregion

        #region  Close Speed 
        public static readonly BindableProperty CloseAngleProperty = BindableProperty.Create(nameof(CloseAngle), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.TwoWay);
        public static readonly BindableProperty CloseToleranceProperty = BindableProperty.Create(nameof(CloseTolerance), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty CloseHysteresisProperty = BindableProperty.Create(nameof(CloseHysteresis), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        /// <summary>
        /// Only the close group has a seal value; SetPieModelData stores it in Seal of the AngleId
        /// 2 wedge.
        /// </summary>
        public static readonly BindableProperty CloseSealWarningProperty = BindableProperty.Create(nameof(CloseSealWarning), typeof(float), typeof(zennetraPieChartView), default(float), BindingMode.OneWay);
        public static readonly BindableProperty CloseColorProperty = BindableProperty.Create(nameof(CloseColor), typeof(string), typeof(zennetraPieChartView), null, BindingMode.OneWay);



        public float CloseAngle
        {
            set { SetValue(CloseAngleProperty, value); }
            get { return (float)ConvertValue((float)GetValue(CloseAngleProperty)); }
        }
        public float CloseTolerance
        {
            set { SetValue(CloseToleranceProperty, value); }
            get { return (float)ConvertValue((float)GetValue(CloseToleranceProperty)); }
        }

        public float CloseHysteresis
        {
            set { SetValue(CloseHysteresisProperty, value); }
            get { return (float)GetValue(CloseHysteresisProperty); }
        }
        public float CloseSealWarning
        {
            set { SetValue(CloseSealWarningProperty, value); }
            get { return (float)GetValue(CloseSealWarningProperty); }
        }
        public string CloseColor
        {
            set { SetValue(CloseColorProperty, value); }
            get { return (string)GetValue(CloseColorProperty); }
        }
        #endregion

        #region Process CurrentPosition

        /// <summary>
        /// Static, so all instances of this view append to and shift the same list.
        /// </summary>
        public static List<LineChartData> GraphPoints = new List<LineChartData>();
        public static readonly BindableProperty CurrentProcessValueProperty = BindableProperty.Create(nameof(CurrentProcessValue), typeof(float), typeof(zennetraSimplePieChartView), default(float), BindingMode.TwoWay, propertyChanged: ProcessValueChanged);
        /// <summary>
        /// Every change adds a sample at X 60 whose Y is the new value, parsed back from its string
        /// form.
        /// </summary>
        private static void ProcessValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AddNewChartData(new LineChartData(60, float.Parse(newValue.ToString()), 0));
        }

        /// <summary>
        /// Shifts every existing sample one step left by decrementing XValue in place, then appends
        /// the new sample and drops any X below zero. Example: from empty, the first call leaves
        /// [60]. After 61 calls the X values run 0..60 (61 items), so the oldest is removed,
        /// leaving 1..60. Every later call returns to 60 items.
        /// </summary>
        public static void AddNewChartData(LineChartData chartitem)
        {
            try
            {
                foreach (LineChartData point in GraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    point.XValue -= 1;
                }
                GraphPoints.Add(chartitem);
                // Reassigns the static field to a filtered copy; list order stays oldest-first,
                // which the RemoveAt(0) below depends on.
                GraphPoints = GraphPoints.Where(a => a.XValue > -1).ToList();
                // With one sample per call, the count can only reach 61 here, and removing index 0
                // drops the oldest sample.
                if (GraphPoints.Count >= 61)
                {
                    GraphPoints.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so the caller never sees the failure.
                Console.WriteLine(ex.Message);
            }
        }
        public float CurrentProcessValue
        {
            set { SetValue(CurrentProcessValueProperty, value); }
            get { return (float)GetValue(CurrentProcessValueProperty); }
        }
        #endregion

        #region
        public static readonly BindableProperty PdListValueProperty = BindableProperty.Create(nameof(PdListValue), typeof(ObservableCollection<object>), typeof(zennetraSimplePieChartView), null, BindingMode.TwoWay);
     
        public ObservableCollection<object> PdListValue
        {
            set { SetValue(PdListValueProperty, value); }
            get { return (ObservableCollection<object>)GetValue(PdListValueProperty); }
        }
        #endregion
        /// <summary>
        /// Paints in layers: gray border disc, background disc, filled wedges, then dotted centre
        /// lines and the current-value marker on top. Later layers cover earlier ones.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;
            var canvas = e.Surface.Canvas;

            var centerPoint = new SKPoint(info.Width / 2, info.Height / 2);
            // Integer division on pixel sizes. Example: 500x400 gives (400-100)/2 = 150, leaving a
            // 50 px margin on the short side.
            var radius = (Math.Min(info.Width, info.Height) - 100) / 2;

            var rect = new SKRect(centerPoint.X - radius, centerPoint.Y - radius, centerPoint.X + radius, centerPoint.Y + radius);

            SKPaint innerLinePaint = zennetraUtility.DottedLinePaintCreator(1, 10, 3);
            using (SKPaint borderPaint = new SKPaint())
            {
                borderPaint.Style = SKPaintStyle.Fill;
                borderPaint.Color = ((Color)Application.Current.Resources["GraySepratorLine"]).ToSKColor();
                // The border disc is 5 px larger than the background disc drawn next, so only a 5
                // px gray ring stays visible.
                canvas.DrawCircle(centerPoint.X, centerPoint.Y, radius + 5, borderPaint);

            }

            using (SKPaint borderPaint = new SKPaint())
            {
                borderPaint.Style = SKPaintStyle.Fill;
                borderPaint.Color = ((Color)Application.Current.Resources["DialogBackgroundColor"]).ToSKColor();
                canvas.DrawCircle(centerPoint.X, centerPoint.Y, radius, borderPaint);
            }

            if(pieDataModels!=null && pieDataModels.Count> 0)
            {
                // A null PdListValue becomes an empty list, so the section check still gets a list
                // to test.
                List<object> processDataList = PdListValue != null ? PdListValue.ToList() : new List<object>();
                foreach (var item in pieDataModels)
                {
                    using (var arcPath = new SKPath())
                    {
                        using (var fillPaint = new SKPaint())
                        {
                            // Starting at the centre, ArcTo without a forced move adds a straight
                            // edge to the arc start. Close adds the edge back, forming a pie
                            // slice.
                            arcPath.MoveTo(centerPoint);
                            arcPath.ArcTo(rect, item.StartAngle, item.SweepAngle, false);
                            arcPath.Close();
                            fillPaint.Style = SKPaintStyle.Fill;
                            // The full color is used when zennetraUtility.CheckCurrentSSCSection
                            // matches this wedge against the process data; otherwise the alpha
                            // variant from the same color code is used.
                            if (zennetraUtility.CheckCurrentSSCSection(item, processDataList))
                            {
                                fillPaint.Color = Color.FromHex(zennetraUtility.GetColorFromCode(item.ColorCode)).ToSKColor();
                            }
                            else { fillPaint.Color = Color.FromHex(zennetraUtility.GetAlphaColorFromCode(item.ColorCode)).ToSKColor();}

                            canvas.Save();
                            // Skia measures angles clockwise from 3 o'clock; rotating -90 degrees
                            // about the centre makes angle 0 point to 12 o'clock. Save and Restore
                            // keep the rotation from stacking across wedges.
                            canvas.RotateDegrees(-90, centerPoint.X, centerPoint.Y);
                            canvas.DrawPath(arcPath, fillPaint);
                            canvas.Restore();
                        }
                    }
                }
            }
            // This runs as a second pass so that the lines are drawn over every wedge, not hidden
            // by later ones.
            if (pieDataModels != null && pieDataModels.Count > 0)
            {
                foreach (var item in pieDataModels)
                {
                    using (var sepratorPath = new SKPath())
                    {

                        sepratorPath.MoveTo(centerPoint);
                        // Draws a radius to the wedge's midpoint plus a 1-degree arc. Example:
                        // start 80 and sweep 20 give a line at 90 degrees.
                        sepratorPath.ArcTo(rect, item.StartAngle + item.SweepAngle / 2, 1, false);
                        canvas.Save();
                        canvas.RotateDegrees(-90, centerPoint.X, centerPoint.Y);
                        canvas.DrawPath(sepratorPath, innerLinePaint);
                        canvas.Restore();
                    }
                }
                canvas.Save();
                canvas.RotateDegrees(-90, centerPoint.X, centerPoint.Y);
                // The marker is drawn under the same -90 rotation as the wedges, so
                // CurrentProcessValue is read on the same angular scale as the wedge angles. It is
                // only drawn when wedges exist.
                using (var currentAnglePath = zennetraUtility.CreateDottedLinePath(centerPoint, rect, CurrentProcessValue, 1))
                using (var currentAnglePaint = zennetraUtility.DottedLinePaintCreator(4, 10, 3))
                {
                    canvas.DrawPath(currentAnglePath, currentAnglePaint);
                }
                canvas.Restore();
            }

            // This paint is used by every separator line, so it is released only after both loops
            // finish.
            innerLinePaint.Dispose();
        }

        /// <summary>
        /// Every property change, including inherited ones, rebuilds the wedge data and requests a
        /// repaint.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            CreatePieDataModel();
        }
        private void CreatePieDataModel()
        {
             // The models must be updated before invalidating, so the repaint reads the new
             // values.
             SetPieModelData();
            InvalidateSurface();
        }

        /// <summary>
        /// At most one entry per AngleId is ever added here; the update branches still apply to
        /// every matching entry.
        /// </summary>
        private void SetPieModelData()
        {
            // The creating branch passes the raw angle, which the PieDataModel constructor treats
            // as the wedge centre and shifts back by half the sweep.
            if(pieDataModels.Where(a=>a.AngleId==1).ToList().Count> 0)
            {
                pieDataModels.Where(w => w.AngleId == 1).ToList().ForEach(i =>
                {
                    // Example: OpenAngle 90 and OpenTolerance 10 give StartAngle 80; SweepAngle
                    // comes from zennetraUtility.GetSweepAngle(10).
                    i.StartAngle = (OpenAngle - OpenTolerance);
                    i.SweepAngle = zennetraUtility.GetSweepAngle(OpenTolerance);
                    i.Hysteresis = OpenHysteresis;
                    i.ColorCode = OpenColor;
                    i.Tolerance = OpenTolerance;   
                });
            }
            else { pieDataModels.Add(new PieDataModel(1,OpenAngle, zennetraUtility.GetSweepAngle(OpenTolerance),
               OpenHysteresis,OpenColor, null)); }

            if (pieDataModels.Where(a => a.AngleId == 2).ToList().Count > 0)
            {
                pieDataModels.Where(w => w.AngleId == 2).ToList().ForEach(i =>
                {
                    i.StartAngle = (CloseAngle - CloseTolerance);
                    i.SweepAngle = zennetraUtility.GetSweepAngle(CloseTolerance);
                    i.Hysteresis = CloseHysteresis;
                    i.ColorCode = CloseColor;
                    // Only the close wedge receives Seal on update; open and seat keep the value
                    // set when they were created, which is null.
                    i.Seal = CloseSealWarning;
                    i.Tolerance = CloseTolerance;
                });
            }
            else { pieDataModels.Add(new PieDataModel(2,CloseAngle, zennetraUtility.GetSweepAngle(CloseTolerance),
              CloseHysteresis,CloseColor, CloseSealWarning)); }
            // Seat is handled last, so it is the third entry and paints over open and close where
            // they overlap.
            if (pieDataModels.Where(a => a.AngleId == 3).ToList().Count > 0)
            {
                pieDataModels.Where(w => w.AngleId == 3).ToList().ForEach(i =>
                {
                    i.StartAngle = (SeatAngle - SeatTolerance);
                    i.SweepAngle = zennetraUtility.GetSweepAngle(SeatTolerance);
                    i.Hysteresis = SeatHysteresis;
                    i.ColorCode = SeatColor;
                    i.Tolerance = SeatTolerance;
                });
            }
            else { pieDataModels.Add(new PieDataModel(3,SeatAngle, zennetraUtility.GetSweepAngle(SeatTolerance),
               SeatHysteresis,SeatColor, null)); }
        }
    }

}
