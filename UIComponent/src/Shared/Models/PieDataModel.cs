/*
 * Describes one pie wedge: its current start, sweep, tolerance, color, hysteresis and optional
 * seal, plus Old* copies of those values taken at construction.
 */
namespace UIComponent.Shared.Models
{
    public class PieDataModel
    {
        /// <summary>
        /// startAngle is treated as the wedge centre. Example: centre 90 with sweep 20 stores
        /// StartAngle 80 and Tolerance 10. The Old* copies get the same values, and nothing shown
        /// afterwards changes them.
        /// </summary>
        public PieDataModel(int id, float startAngle, float sweepAngle, float hysteresis, string colorCode, float? seal)
        {
            StartAngle = startAngle - sweepAngle / 2;
            SweepAngle = sweepAngle;
            Tolerance = sweepAngle / 2;
            Hysteresis = hysteresis;
            ColorCode = colorCode;
            Seal = seal;

            OldStartAngle = startAngle - sweepAngle / 2;
            OldTolerance = sweepAngle / 2;
            OldHysteresis = hysteresis;
            OldColorCode = colorCode;
            OldSeal = seal;
            AngleId = id;           
        }
        public float StartAngle { get; set; }
        public float SweepAngle { get; set; }
        public string ColorCode { get; set; }
        public float Hysteresis { get; set; }
        public float Tolerance { get; set; }
        public float? Seal { get; set; }
        public float OldStartAngle { get; set; }
        public string OldColorCode { get; set; }
        public float OldHysteresis { get; set; }
        public float OldTolerance { get; set; }
        public float? OldSeal { get; set; }
        public int AngleId { get; set; }

    }
}
