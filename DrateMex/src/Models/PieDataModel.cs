/*
 * Holds one pie segment's angles, color, hysteresis and optional seal. The constructor centers the
 * segment on the given angle and fills a second set of Old values that starts equal to the current
 * ones.
 */
using System;

namespace DrateMex.Models
{
    public class PieDataModel
    {
        public PieDataModel(float startAngle, float sweepAngle, float hysteresis, string colorCode,string processValuePoistion,float? seal)
        {
            // The given startAngle is the segment's center: with startAngle 90 and sweepAngle 40,
            // StartAngle becomes 70 and Tolerance 20.
            StartAngle = startAngle - sweepAngle / 2;
            SweepAngle = sweepAngle;
            Tolerance = sweepAngle /2;
            Hysteresis = hysteresis;
            ColorCode = colorCode;
            Seal = seal;
            // Strips every parenthesis, so "(12.5)" becomes "12.5"; a null position throws here.
            ProcessValuePosition = processValuePoistion.Replace("(", "").Replace(")", "");

            OldStartAngle = startAngle - sweepAngle / 2;           
            OldTolerance = sweepAngle / 2;
            OldHysteresis = hysteresis;
            OldColorCode = colorCode;
            OldSeal = seal;
        }

        public float StartAngle { get; set; }
        public float SweepAngle { get; set; }
        public string ColorCode { get; set; }
        public float Hysteresis { get; set; }
        public float Tolerance { get; set; }
        public float? Seal { get; set; }
        public string ProcessValuePosition { get; set; }


        /// <summary>
        /// SweepAngle and ProcessValuePosition have no Old counterpart.
        /// </summary>
        public float OldStartAngle { get;  set; }
        public string OldColorCode { get; set; }
        public float OldHysteresis { get; set; }
        public float OldTolerance { get; set; }
        public float? OldSeal { get; set; }
    }
}
