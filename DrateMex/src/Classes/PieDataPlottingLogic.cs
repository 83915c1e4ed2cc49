/*
 * Turns parameter models into slice data for the gauge and helps the charts around it.
 * GetPieDataPlotting groups parameters by IndexForSSC and reads each group's tolerance,
 * hysteresis, color and optional seal by CommandId order. It fills the shared pieDatas list with
 * PieDataModel entries that PieChartBuilder draws. Other helpers build and style the dotted paths,
 * format and trim angles, and turn the static process-data lists into line-chart points. The
 * static lists are read here and trimmed by ClearMOSCacheData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Models;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.Models;
using Xamarin.Forms;

namespace DrateMex.Classes
{
    public static class PieDataPlottingLogic
    {
        /// <summary>
        /// Source for GetLineChartData; it is read here but never assigned in these files.
        /// </summary>
        public static List<CockpitProcessData> _cockpitProcessData;
        /// <summary>
        /// Queue of new parameter readings for GetParamLineChartData; matching entries stay until
        /// ClearMOSCacheData removes them, so calling it again replays them.
        /// </summary>
        public static List<CockpitProcessData> _parameterProcessData;
        /// <summary>
        /// Replaced with a new list on each GetPieDataPlotting call, so earlier results are not
        /// changed by later calls.
        /// </summary>
        public static List<DrateMex.Models.PieDataModel> pieDatas;
        public static List<DrateMex.Models.PieDataModel> GetPieDataPlotting(List<ProcessParameterModel> processParameterModels)
        {
            try
            {
                pieDatas = new List<DrateMex.Models.PieDataModel>();
                // Only visible parameters with a value count. The group lookups below do not
                // filter on visibility.
                foreach (ProcessParameterModel processParameterModel in processParameterModels.Where(a => a.IsVisible && a.ParameterValue != null))
                {

                    var indexofitem = processParameterModel.IndexForSSC;

                    // Index 0 means the parameter is not part of any switch-point group.
                    if (indexofitem != 0)
                    {
                        var newProcessValue = float.Parse(processParameterModel.ParameterValue);
                        var newProcessValuePosition = processParameterModel.ParameterStatus;
                        // Group members are ordered by CommandId: position 1 is tolerance, 2 is
                        // hysteresis, 3 is color code, and 4 is seal only for group 2. A group
                        // that is too short, or a value that fails to parse, throws and makes the
                        // method return null.
                        var newSscTolerance = float.Parse((processParameterModels.Where(a => a.IndexForSSC == indexofitem).OrderBy(x => x.CommandId)).ToList()[1].ParameterValue);
                        var newHystresis = float.Parse((processParameterModels.Where(a => a.IndexForSSC == indexofitem).OrderBy(x => x.CommandId)).ToList()[2].ParameterValue);
                        var newColorCode = (processParameterModels.Where(a => a.IndexForSSC == indexofitem).OrderBy(x => x.CommandId)).ToList()[3].ParameterValue;
                        float? newSeal = indexofitem == 2 ? float.Parse((processParameterModels.Where(a => a.IndexForSSC == indexofitem).OrderBy(x => x.CommandId)).ToList()[4].ParameterValue) : default(float?);


                        // One slice is added for each qualifying parameter, using that parameter's
                        // own value as the angle.
                        AddPieChartData(pieDatas, (ConvertAngle(newProcessValue)), newSscTolerance, newHystresis, newColorCode, newProcessValuePosition, newSeal);
                    }
                }
                return pieDatas;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private static List<DrateMex.Models.PieDataModel> AddPieChartData(List<DrateMex.Models.PieDataModel> pieDatas, float sscAngle, float sscTolerance, float hysteresis, string colorCode, string processValuePosition, float? seal = default)
        {
            // addseal is left false, so the seal is stored but does not widen the sweep: a
            // tolerance of 5 gives a sweep of 10.
            var angle = GetSwipeAngle(seal, sscTolerance);
            var pieDataModel = new DrateMex.Models.PieDataModel(sscAngle, angle, hysteresis, colorCode, processValuePosition, seal);
            pieDatas.Add(pieDataModel);

            return pieDatas;
        }

        private static float ConvertAngle(float sscAngle)
        {
            // Maps a negative angle to its positive equivalent: -30 becomes 330. Only one turn is
            // added, so -400 becomes -40.
            return sscAngle < 0 ? 360f + sscAngle : sscAngle;
        }


        /// <summary>
        /// The sweep covers the tolerance on both sides, plus the seal on both sides when addseal
        /// is set. Tolerance 5 with seal 2 gives 14.
        /// </summary>
        public static float GetSwipeAngle(float? seal, float tolerance, bool addseal = false)
        {
            float swipeAngle;
            if (addseal)
            {
                swipeAngle = (seal.HasValue ? ((tolerance * 2) + (seal.Value * 2)) : (tolerance * 2));
            }
            else
            {
                swipeAngle = (tolerance * 2);
            }
            return swipeAngle;
        }

        /// <summary>
        /// The caller owns the returned path and must dispose it; PieChartBuilder does so with a
        /// using block.
        /// </summary>
        public static SKPath CreateDottedLinePath(SKPoint center, SKRect rect, float currentAngle, float widthAngle)
        {
            SKPath path = new SKPath();
            path.MoveTo(center);
            path.ArcTo(rect, currentAngle, widthAngle, false);
            return path;
        }

        public static SKPaint DottedLinePaintCreator(float strokewidth = 1, float gap = 10, float linegap = 3)
        {
            SKPaint paint = new SKPaint();
            paint.Color = Util.GetColor("DefaultTextColor").ToSKColor();
            // Dashes and gaps are both gap long, and linegap shifts the dash pattern along the
            // line.
            paint.PathEffect = SKPathEffect.CreateDash(new float[] { gap, gap }, linegap);
            paint.StrokeWidth = strokewidth;
            paint.Style = SKPaintStyle.Stroke;
            return paint;
        }

        public static bool CheckCurrentSSCSection(DrateMex.Models.PieDataModel pieDataModel, List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto> pdlist)
        {
            if (pdlist != null && pdlist.Count > 0)
            {
                foreach (var pd in pdlist)
                {
                    // The match ignores case on both the name and the "TRUE" value. A null or
                    // empty pdlist returns false.
                    if (pd.Name.ToUpper().Equals(pieDataModel.ProcessValuePosition.ToUpper()) && pd.StringValue.ToUpper().Equals("TRUE"))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
        public static string GetDisplayAngle(float currentangle)
        {
            // Shows angles above 180 as negative: 270 displays as "-90.0º", while 180 stays
            // "180.0º".
            float item = currentangle > 180 ? currentangle - 360 : currentangle;

            return item.ToString("0.0") + "º";
        }

        public static float GetStartAngle(float angle, float tolerance, float? seal)
        {

            if (seal.HasValue)
            {
                // Moves back from the center angle by the tolerance and any seal: 90, 5 and 2 give
                // 83.
                return angle - tolerance - (seal.Value);
            }
            else
            {
                return angle - tolerance;
            }
        }

        /// <summary>
        /// Cuts the text form after one decimal digit instead of rounding: 12.37 gives 12.3 and
        /// -1.27 gives -1.2.
        /// </summary>
        public static float GetAngleWithoutRounding(float currentangle)
        {
            string rightAngle;
            string angle2 = currentangle.ToString();
            // Only '.' is treated as the decimal mark. Text without it, such as a whole number, is
            // parsed back unchanged.
            if (angle2.Contains("."))
            {
                string leftAngle = angle2.Split('.')[0];
                string righttAngle_t = angle2.Split('.')[1];
                if (righttAngle_t.Length > 1)
                {
                    rightAngle = righttAngle_t.ToArray()[0].ToString();
                }
                else
                {
                    rightAngle = righttAngle_t;
                }

                return float.Parse(leftAngle + "." + rightAngle);
            }
            return float.Parse(angle2);
        }
        public static IEnumerable<LineChartData> GetLineChartData(int deviceId)
        {
            List<LineChartData> chartData = new List<LineChartData>();
            // Takes at most 60 matching readings in list order; this query is re-enumerated on
            // each ToList below.
            var processvaluelist = _cockpitProcessData.Where(a => a.DeviceId == deviceId && a.ProcessValue != null).Take(60);
            for (int i = 0; i < processvaluelist.ToList().Count; i++)
            {
                var itemocc = processvaluelist.ToList()[i];
                // The last reading goes to X = 60: with 3 readings, i = 0, 1, 2 map to 58, 59, 60.
                // The second value copies the reading only for the TCC device and is 0 otherwise.
                LineChartData lineChartData = new LineChartData(60 - ((processvaluelist.ToList().Count) - 1 - i), float.Parse(itemocc.ProcessValue), deviceId == Constants.TCC_DEVICE_ID ? float.Parse(itemocc.ProcessValue) : 0);
                chartData.Add(lineChartData);
            }

            return chartData;
        }

        /// <summary>
        /// Updates pastlineChart in place and returns that same list. A null list, or a null queue,
        /// returns the input unchanged.
        /// </summary>
        public static IEnumerable<LineChartData> GetParamLineChartData(int deviceId, List<LineChartData> pastlineChart)
        {

            if (_parameterProcessData != null)
            {
                if (pastlineChart != null)
                {
                    List<LineChartData> chartData = new List<LineChartData>();
                    var processvaluelist = _parameterProcessData.Where(a => a.DeviceId == deviceId && a.ProcessValue != null).Take(60);

                    foreach (CockpitProcessData processitem in processvaluelist)
                    {
                        foreach (LineChartData item in pastlineChart.OrderByDescending(a => a.XValue).ToList())
                        {
                            // Each new reading shifts every existing point one step left so that
                            // the newest one can take X = 60.
                            item.XValue = item.XValue - 1;
                        }
                        pastlineChart.Add(new LineChartData(60, float.Parse(processitem.ProcessValue), deviceId == Constants.TCC_DEVICE_ID ? float.Parse(processitem.ProcessValue) : 0));
                        // Once a 62nd point is added, the first point is dropped, so the list
                        // holds at most 61 points.
                        if (pastlineChart.Count >= 62)
                        {
                            pastlineChart.RemoveAt(0);
                        }
                    }
                }
            }
            return pastlineChart;
        }
        public static void ClearMOSCacheData(int deviceId)
        {
            if (_parameterProcessData != null)
            {
                List<LineChartData> chartData = new List<LineChartData>();
                // The matches are copied to a list first, so removing them does not change the
                // collection being looped over.
                foreach (CockpitProcessData processitem in _parameterProcessData.Where(a => a.DeviceId == deviceId && a.ProcessValue != null).ToList().ToList())
                {
                    _parameterProcessData.Remove(processitem);
                }
            }

        }
    }
}
