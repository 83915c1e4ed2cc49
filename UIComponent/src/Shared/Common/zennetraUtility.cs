/*
 * Supplies the small conversions that the gauge views share: zone codes become hex colour strings,
 * values and angles are trimmed or rescaled, and dotted arc outlines get their paths and paints.
 * Chart items are scanned by reflection for a TRUE flag. GetMultipleFactorForGraph is the one
 * method with shared state: it writes VVBDisplayFormat, so that property must be read after the
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using UIComponent.Shared.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;

namespace UIComponent.Shared.Common
{
    public static class zennetraUtility
    {
        /// <summary>
        /// Shared by every caller and overwritten on each GetMultipleFactorForGraph call.
        /// </summary>
        public static string VVBDisplayFormat { get; set; }
        /// <summary>
        /// The value goes through Convert.ToInt32, so numeric strings and boxed numbers work and
        /// null becomes 0. Codes outside the listed zones get the default entry, and input that
        /// cannot be converted gets the catch entry. Auto alone carries an alpha byte, in #AARRGGBB
        /// form.
        /// </summary>
        public static string GetColorFromCode(object value)
        {
            try
            {
                switch (Convert.ToInt32(value))
                {
                    case ((int)TemperatureZoneColor.Auto): return "#0dffffff";
                    case ((int)TemperatureZoneColor.Blue): return "#468CC7";
                    case ((int)TemperatureZoneColor.Green): return "#94B907";
                    case ((int)TemperatureZoneColor.LightBlue): return "#87C0EB";
                    case ((int)TemperatureZoneColor.Red): return "#DE010D";
                    case ((int)TemperatureZoneColor.Magenta): return "#DF378C";
                    case ((int)TemperatureZoneColor.Yellow): return "#FEC400";
                    case ((int)TemperatureZoneColor.White): return "#F4F4F4";
                    default: return "#E4E4DA";
                }
            }
            catch (Exception)
            {
                return "#A03833";
            }
        }

        /// <summary>
        /// Same codes as GetColorFromCode with a second palette; unknown codes give #EEEEEE.
        /// Unconvertible input gives an empty string, which callers must check before parsing it as
        /// a colour.
        /// </summary>
        public static string GetAlphaColorFromCode(object value)
        {
            try
            {
                switch (Convert.ToInt32(value))
                {
                    case ((int)TemperatureZoneColor.Auto): return "#0dffffff";
                    case ((int)TemperatureZoneColor.Blue): return "#50B0E8";
                    case ((int)TemperatureZoneColor.Green): return "#97FF66";
                    case ((int)TemperatureZoneColor.LightBlue): return "#CEE2F6";
                    case ((int)TemperatureZoneColor.Red): return "#DF2A29";
                    case ((int)TemperatureZoneColor.Magenta): return "#EE9EC2";
                    case ((int)TemperatureZoneColor.Yellow): return "#F9EF69";
                    case ((int)TemperatureZoneColor.White): return "#EEEEEE";
                    default: return "#EEEEEE";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// For example, a tolerance of 1.5 gives a 3 degree sweep.
        /// </summary>
        public static float GetSweepAngle(float ToleranceValue)
        {

            return (ToleranceValue * 2);
        }

        /// <summary>
        /// Truncates rather than rounds, by cutting the invariant text form: 12.37 becomes 12.3 and
        /// -12.37 becomes -12.3. Exponent text such as 1E-05 is parsed back unchanged.
        /// </summary>
        public static float GetAngleWithoutRounding(float currentangle)
        {
            string integerPart;
            string firstDecimal;
            string pointerCurrentAngle = currentangle.ToString(CultureInfo.InvariantCulture);
            if (pointerCurrentAngle.Contains(".") && !pointerCurrentAngle.Contains("E"))
            {
                integerPart = pointerCurrentAngle.Split('.')[0];
                var decimalDigits = pointerCurrentAngle.Split('.')[1];
                if (decimalDigits.Length > 1)
                    firstDecimal = decimalDigits.ToArray()[0].ToString();
                else
                    firstDecimal = decimalDigits;
                var Pointerangle = integerPart + "." + firstDecimal;
                return float.Parse(Pointerangle, CultureInfo.InvariantCulture);
            }

            return float.Parse(pointerCurrentAngle, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ArcTo is called without forcing a move, so a straight segment runs from center to the
        /// start of the arc, giving a radius-plus-arc outline.
        /// </summary>
        public static SKPath CreateDottedLinePath(SKPoint center, SKRect rect, float currentAngle, float widthAngle)
        {
            SKPath DottedLinePath = new SKPath();
            DottedLinePath.MoveTo(center);
            DottedLinePath.ArcTo(rect, currentAngle, widthAngle, false);
            return DottedLinePath;
        }


        /// <summary>
        /// The colour comes from the DefaultTextColor application resource, which must exist. The
        /// dash is gap on and gap off, and linegap is passed as the dash phase, which shifts where
        /// the pattern starts.
        /// </summary>
        public static SKPaint DottedLinePaintCreator(float strokewidth = 1, float gap = 10, float linegap = 3)
        {
            SKPaint mypaint = new SKPaint();
            mypaint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            mypaint.PathEffect = SKPathEffect.CreateDash(new float[] { gap, gap }, linegap);
            mypaint.StrokeWidth = strokewidth;
            mypaint.Style = SKPaintStyle.Stroke;
            return mypaint;
        }


        /// <summary>
        /// Rounds by formatting only for Dec.1 and Dec.2, so 3.456 with Dec.2 becomes 3.46. Any
        /// other setting, including Dec.3 and Dec.4 from GetMultipleFactorForGraph, returns the
        /// value as is.
        /// </summary>
        public static float GetDecimalPointValue(float value, string DecimalPoints)
        {
            switch (DecimalPoints)
            {

                case "Dec.1":
                    {
                        return float.Parse(value.ToString("0.0"));
                    }
                case "Dec.2":
                    {
                        return float.Parse(value.ToString("0.00"));
                    }
                default:
                    {
                        return value;
                    }

            }
        }

        /// <summary>
        /// Code to identify the active circumference as per the 
        /// parameter connected to avoid a jump in gauge angle.
        /// </summary>
        /// <param name="sscKey"></param>
        /// <returns>Integer i.e 0,1,2,3</returns>
        public static int GetCurrentSelectedArc(string sscKey)
        {
            // Any other key, including null, falls to Normal.
            switch (sscKey)
            {
                case "V_SSC1-Param" :
                    return (int)Circumference.CsseId1;
                case "V_SSC2-Param":
                    return (int)Circumference.CsseId2;
                case "V_SSC3-Param":
                    return (int)Circumference.CsseId3;
                default:
                    return (int)Circumference.Normal;
            }
        }

        /// <summary>
        /// Method to check new value of supply air flow is active for SSC.
        /// </summary>
        /// <param name="pieDataModel">Pie data model of the chart</param>
        /// <param name="pdlist">pass pie chart values </param>
        /// <returns>True when any value is TRUE</returns>
        public static bool CheckCurrentSSCSection(PieDataModel pieDataModel, List<object> pdlist)
        {
            // A null or empty list gives false; otherwise the first item whose StringValue reads
            // TRUE, in any letter case, returns true.
            if (pdlist != null && pdlist.Count > 0)
            {
                var list = CreateItemSourceForList(pdlist);
                foreach (var SSCSectionValue in list)
                {
                    if (SSCSectionValue.ToUpper().Equals("TRUE"))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Each item contributes the text of its property named exactly StringValue. Items without
        /// that property add nothing, while a null item or a null StringValue throws.
        /// </summary>
        private static List<string> CreateItemSourceForList(List<object> items)
        {
            var lstItemForPicker = new List<string>();
            foreach (var selecteditem in items)
            {
                ModelForPicker ResultPickerVal = new ModelForPicker();
                var result = GetItemProperties(selecteditem);
                foreach (var disVal in result)
                {
                    if (disVal.Name == "StringValue")
                    {
                        lstItemForPicker.Add(disVal.GetValue(selecteditem).ToString());
                    }
                }
            }
            return lstItemForPicker;
        }
        private static PropertyInfo[] GetItemProperties(object selecteditem)
        {
            return selecteditem.GetType().GetProperties();
        }

        public static float GetCordinateForAngle(float angle)
        {
            // Mirrors an angle across the vertical axis and wraps it into 0 to 360: 90 stays 90, 0
            // becomes 180, and 200 becomes 540 - 200 = 340.
            return angle > 180 ? (540 - angle) : (180 - angle);
        }

        /// <summary>
        /// Picks the smallest power of ten from 1 to 10000 that lifts the value to at least 60, and
        /// records a matching format. For example, 0.75 gives 7.5 and then 75, so the factor is 100
        /// with Dec.2, while exactly 60 fails the first test and gets 10. Zero, negatives and
        /// values too small even for 10000 fall back to 1 with Dec.1.
        /// </summary>
        public static int GetMultipleFactorForGraph(double value)
        {
            if(value > 60)
            {
                VVBDisplayFormat = "Dec.1";
                return 1;
            }
            else if((value*10) >= 60)
            {
                VVBDisplayFormat = "Dec.1";
                return 10;
            }
            else if((value*100) >= 60)
            {
                VVBDisplayFormat = "Dec.2";
                return 100;
            }
            else if((value*1000) >= 60)
            {
                VVBDisplayFormat = "Dec.3";
                return 1000;
            }
            else if((value*10000) >= 60)
            {
                VVBDisplayFormat = "Dec.4";
                return 10000;
            }
            else
            {
                VVBDisplayFormat = "Dec.1";
                return 1;
            }
        }

    }
}
