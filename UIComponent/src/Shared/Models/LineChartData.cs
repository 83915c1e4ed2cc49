/*
 * Holds one chart sample: an X position, a Y value, and a reference Y that defaults to zero.
 */
namespace UIComponent.Shared.Models
{
   public class LineChartData
    {
        public LineChartData(float xvalue, float yvalue, float refyvalue = 0)
        {
            XValue = xvalue;
            YValue = yvalue;
            RefYValue = refyvalue;
        }
        /// <summary>
        /// Settable, so AddNewChartData can shift samples left in place.
        /// </summary>
        public float XValue { set; get; }
        public float YValue { set; get; }
        public float RefYValue { set; get; }

    }
}
