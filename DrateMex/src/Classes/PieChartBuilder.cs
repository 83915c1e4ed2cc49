/*
 * Draws a circular gauge onto a SkiaSharp canvas: a gray rim and a background disc, then one wedge
 * per slice from PieDataPlottingLogic.GetPieDataPlotting, then dotted guide lines. Each wedge is
 * fully colored when CheckCurrentSSCSection finds its switch output active in pdlist, and faded
 * otherwise. A dotted line runs to the middle of each wedge, and a thicker dotted line marks
 * currentAngle. Every arc is drawn with the canvas turned -90 degrees, so angle 0 points up and
 * angles grow clockwise.
 */
using System;
using SkiaSharp;
using System.Collections.Generic;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using System.Linq;
using DrateMex.Models;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex;

namespace DrateMex.Classes
{
    /// <summary>
    /// Stateless helper, but it reads and rebuilds the static slice list in PieDataPlottingLogic on
    /// every call.
    /// </summary>
    public static class PieChartBuilder
    {
        /// <summary>
        /// Returns the same canvas it was given, drawn on. If anything throws, the catch returns it
        /// as drawn so far, so a partly drawn gauge is possible.
        /// </summary>
        public static SKCanvas CreateBasePieDesign(SKCanvas canvas, SKImageInfo info,float currentAngle,List<ProcessParameterModel> processParameterModels, List<DeviceProcessValueDto> pdlist)
        {
            try
            {
                // Null means building the slices failed; then only the two base circles are drawn.
                var datapielist = PieDataPlottingLogic.GetPieDataPlotting(processParameterModels);

                var center = new SKPoint(info.Width / 2, info.Height / 2);
                // Leaves a 50-pixel margin on each side for the smaller dimension, using integer
                // math because the sizes are ints: 400x300 gives (300 - 100) / 2 = 100.
                var radius = (Math.Min(info.Width, info.Height) - 100) / 2;


                var rect = new SKRect(center.X - radius, center.Y - radius,
                                    center.X + radius, center.Y + radius);

                var dottedlinepaint = PieDataPlottingLogic.DottedLinePaintCreator(1, 10, 3);

                using (var fillPaint = new SKPaint())
                {
                    fillPaint.Style = SKPaintStyle.Fill;
                    fillPaint.Color = Util.GetColor("GraySepratorLine").ToSKColor();
                    // Drawn 5 pixels larger than the disc so a gray ring shows around it.
                    canvas.DrawCircle(center.X, center.Y, radius + 5, fillPaint);
                }

                using (var pointPaint = new SKPaint())
                {
                    pointPaint.Style = SKPaintStyle.Fill;
                    pointPaint.Color = Util.GetColor("DialogBackgroundColor").ToSKColor();
                    canvas.DrawCircle(center.X, center.Y, radius, pointPaint);
                }

                if (datapielist != null && datapielist.Count > 0)
                {
                    foreach (PieDataModel datapie in datapielist)
                    {
                        using (var path = new SKPath())
                        {
                            using (var paint = new SKPaint())
                            {
                                path.MoveTo(center);
                                // forceMoveTo is false, so the arc joins the line from the center,
                                // and Close returns to the center, giving a filled wedge.
                                path.ArcTo(rect, datapie.StartAngle, datapie.SweepAngle, false);
                                path.Close();

                                paint.Style = SKPaintStyle.Fill;

                                // Full color marks the section whose output is currently true; the
                                // rest use the alpha version of the same code.
                                if (PieDataPlottingLogic.CheckCurrentSSCSection(datapie, pdlist))
                                {
                                    paint.Color = (Xamarin.Forms.Color.FromHex(Util.GetColorFromCode(datapie.ColorCode))).ToSKColor();
                                }
                                else
                                {
                                    paint.Color = (Xamarin.Forms.Color.FromHex(Util.GetAlphaColorFromCode(datapie.ColorCode))).ToSKColor();
                                }
                                canvas.Save();
                                // Skia measures 0 degrees at three o'clock, so turning by -90
                                // moves 0 to twelve o'clock. Restore undoes it so the next slice
                                // starts from the plain canvas.
                                canvas.RotateDegrees(-90, center.X, center.Y);
                                canvas.DrawPath(path, paint);
                                canvas.Restore();
                            }
                        }
                    }
                }

                if (datapielist != null && datapielist.Count > 0)
                {
                    foreach (PieDataModel datapie in datapielist)
                    {
                        using (var path = new SKPath())
                        {
                            path.MoveTo(center);
                            // A 1-degree arc at the slice midpoint makes the path a line from the
                            // center to the rim. For start 80 and sweep 20 it ends at 90.
                            path.ArcTo(rect, datapie.StartAngle + datapie.SweepAngle / 2, 1, false);
                            canvas.Save();
                            canvas.RotateDegrees(-90, center.X, center.Y);
                            canvas.DrawPath(path, dottedlinepaint);
                            canvas.Restore();
                        }
                    }

                    canvas.Save();
                    canvas.RotateDegrees(-90, center.X, center.Y);
                    // The same center-to-rim shape at currentAngle, with stroke width 4 against 1
                    // for the slice lines so the live position stands out.
                    using (var currentAnglePath = PieDataPlottingLogic.CreateDottedLinePath(center, rect, currentAngle, 1))
                    using (var currentAnglePaint = PieDataPlottingLogic.DottedLinePaintCreator(4, 10, 3))
                    {
                        canvas.DrawPath(currentAnglePath, currentAnglePaint);
                    }
                    canvas.Restore();
                }

                // The midline paint is made outside any using block, so it is released here, after
                // both loops.
                dottedlinepaint.Dispose();
                return canvas;
            }
            catch (Exception ex)
            {
                return canvas;
            }
        }

       
    }
}
