/*
 * Draws a time-versus-angle line chart on a SkiaSharp canvas. Coloured horizontal bands come from
 * pieDataModels, then grid lines with labels, then two axes, then a line through GraphPoints. The
 * x axis spans 60 seconds labelled 60 down to 0 from left to right. The y axis spans 180° at the
 * top to -180° at the bottom. Every property change invalidates the surface, so each repaint
 * recomputes the layout from the current surface size.
 */
using System.Linq;
using UIComponent.Shared.Common;
using UIComponent.Shared.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.MVQ
{
    public class zennetraMVQGraphView : zennetraSimplePieChartView
    {
        public zennetraMVQGraphView()
        {
        }
        /// <summary>
        /// Layout values shared by the drawing steps in a single paint pass; they are overwritten
        /// at the start of every paint.
        /// </summary>
        int Widthofbar;

        float HeightofBar;

        float widthForEachValue;

        float heightForEachValue;

     
        #region "--- Event ---"
        /// <summary>
        /// This method draws the graph on the canvas.
        /// </summary>
        /// <param name="e">Paint surface event arguments.</param>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
           
                // With no points nothing is drawn, not even Clear, so the chart stays empty until
                // points exist.
                if (GraphPoints != null && GraphPoints.Count > 0)
                {
                    SKImageInfo info = e.Info;
                    SKCanvas canvas = e.Surface.Canvas;
                    // Leaves a 100-pixel left margin for the y labels and room for the x labels
                    // below. On a 1080×600 surface: Widthofbar 930, integer division gives 15 px
                    // per second, HeightofBar 550, and 500/360 ≈ 1.389 px per degree.
                    Widthofbar = info.Width - 150;
                    HeightofBar = info.Height - 50;
                    widthForEachValue = Widthofbar / 60;
                    heightForEachValue = (HeightofBar - 50) / 360;

                    float strokewidth = .5f;

                    canvas.Clear();
                    if (widthForEachValue <= 0) return;
                    var linePencil = new SKPaint();
                    linePencil.Color = ((Color) (Application.Current.Resources["DefaultTextColor"])).ToSKColor();
                    linePencil.Style = SKPaintStyle.Stroke;
                    linePencil.StrokeWidth = 5;

             
                    // Space not covered by the 60 seconds: 1080 − 900 = 180 in the example. Bands,
                    // grid lines and the x axis therefore end at x = 100 + 900 = 1000.
                    float widthToBefilled = info.Width - 60 * widthForEachValue;

                    SKPaint paint = new SKPaint();
                    paint.Style = SKPaintStyle.Fill;

                    if (pieDataModels != null)
                    {
                        foreach (PieDataModel data in pieDataModels)
                        {
                            // Bands for which CheckCurrentSSCSection returns true are drawn in
                            // full colour; the others use the alpha variant of the same colour
                            // code.
                            if (zennetraUtility.CheckCurrentSSCSection(data, PdListValue.ToList()))
                            {
                                paint.Color = Color.FromHex(zennetraUtility.GetColorFromCode(data.ColorCode))
                                    .ToSKColor();
                            }
                            else
                            {
                                paint.Color = Color.FromHex(zennetraUtility.GetAlphaColorFromCode(data.ColorCode)).ToSKColor();
                            }

                            // A band that crosses 180° is split in two rectangles. StartAngle 150
                            // with sweep 60 gives 30° drawn up to 180 and the remaining 30° drawn
                            // from -150.
                            if (data.StartAngle < 180 && data.StartAngle + data.SweepAngle > 180)
                            {
                                float forFirstCoordinate = 180 - data.StartAngle;

                                float forSecondCoordinate = data.SweepAngle - forFirstCoordinate;
                                canvas.DrawRect(100,
                                    zennetraUtility.GetCordinateForAngle(180) * heightForEachValue + 50,
                                    info.Width - widthToBefilled, forFirstCoordinate * heightForEachValue, paint);
                                canvas.DrawRect(100,
                                    zennetraUtility.GetCordinateForAngle((-180 + forSecondCoordinate)) *
                                    heightForEachValue + 50, info.Width - widthToBefilled,
                                    forSecondCoordinate * heightForEachValue, paint);
                            }
                            else
                            {
                                // Positioned by the band's end angle, with its height proportional
                                // to the sweep.
                                canvas.DrawRect(100,
                                    zennetraUtility.GetCordinateForAngle(data.StartAngle + data.SweepAngle) *
                                    heightForEachValue + 50, info.Width - widthToBefilled,
                                    data.SweepAngle * heightForEachValue, paint);
                            }
                        }
                    }

                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = ((Color) (Application.Current.Resources["GraphScaleValuesTextColor"]))
                        .ToSKColor();
                    paint.StrokeWidth = 1;
                    SKPaint textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        Color = ((Color) (Application.Current.Resources["GraphScaleValuesTextColor"]))
                            .ToSKColor(),
                        TextSize = 20,
                        StrokeWidth = 1,
                        Typeface = _sKTypeface
                    };
                    int j = 0;

                    // Steps one second at a time but only marks every tenth second. Labels are 60
                    // − j, so x = 100 reads 60 and x = 1000 reads 0.
                    for (float i = 100; i < info.Width; i = i + widthForEachValue)
                    {
                        if (j <= 60 && j % 10 == 0)
                        {
                            canvas.DrawLine(i, 50, i, HeightofBar, paint);
                            canvas.DrawText((60 - j).ToString(), i, info.Height - 30, textPaint);
                        }

                        j++;
                    }

                    int k = 0;
                    // Steps one degree at a time and marks every 30°, labelled 180 − k from the
                    // top. The half-pixel allowance keeps float rounding from dropping the bottom
                    // line at −180.
                    for (float i = 50; heightForEachValue > 0 && i < HeightofBar + strokewidth; i = i + heightForEachValue)
                    {
                        if (k <= 360 && k % 30 == 0)
                        {
                            canvas.DrawLine(100, i, info.Width - (widthToBefilled - 100), i, paint);
                            canvas.DrawText((180 - k).ToString(), 30, i, textPaint);
                        }

                        k++;
                    }

                    SKPaint textLabelPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        Color = ((Color) (Application.Current.Resources["DefaultTextColor"])).ToSKColor(),
                        TextSize = 25,
                        StrokeWidth = 8,
                        Typeface = _sKTypeface
                    };
                    canvas.DrawText("Sec", info.Width - 50, info.Height - 40, textLabelPaint);
                    canvas.DrawText("º", 80, 30, textLabelPaint);
                    // Both axes share the bottom-left origin at (100, HeightofBar). They are drawn
                    // after the grid so they sit on top of it.
                    SKPoint p1 = new SKPoint(100, HeightofBar);

                    var yPath = new SKPath();
                    yPath.MoveTo(p1);
                    yPath.LineTo(100, 50);
                    canvas.DrawPath(yPath, linePencil);

                    var xPath = new SKPath();
                    xPath.MoveTo(p1);
                    xPath.LineTo(info.Width - (widthToBefilled - 100), HeightofBar);
                    canvas.DrawPath(xPath, linePencil);

                    var path = new SKPath();
                    LineChartData chartData = GraphPoints[0];
                    // Points map as x = XValue × px-per-second + 100 and y = (180 − YValue) ×
                    // px-per-degree + 50. In the example, YValue 90 lands at y ≈ 175.
                    path.MoveTo(chartData.XValue * widthForEachValue + 100,
                        ((180 - chartData.YValue) * heightForEachValue) + 50);
                    // The list is copied before iterating. The path grows one segment per point
                    // and is stroked after each addition, so the final stroke covers the whole
                    // line.
                    foreach (LineChartData data in GraphPoints.ToList())
                    {
                        paint.Color = ((Color)(Application.Current.Resources["DefaultTextColor"])).ToSKColor();
                        paint.StrokeWidth = 2;
                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeJoin = SKStrokeJoin.Round;
                        paint.IsAntialias = true;
                        float yValue = 0;

                        yValue = 180 - data.YValue;
                        path.LineTo(data.XValue * widthForEachValue + 100, yValue * heightForEachValue + 50);
                        canvas.DrawPath(path, paint);
                    }
                }
            
        }
        /// <summary>
        /// This method useful for Update canvas
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Every property change, including those unrelated to drawing, triggers a repaint
            // through InvalidateSurface.
            base.OnPropertyChanged(propertyName);
            RefreshTheCanvas();
        }
        #endregion

        #region "--- Private Method ---"

        private void RefreshTheCanvas()
        {
            InvalidateSurface();
        }
        #endregion

    }
}
