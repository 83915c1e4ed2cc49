/*
 * Holds one chart point: an x value, a y value and an optional reference y value that defaults to
 * 0.
 */
namespace DrateMex.POC_Area.PageModels
{
    public class LineChartData
    {
        public LineChartData(float xvalue, float yvalue, float refyvalue=0)
        {
            XValue = xvalue;
            YValue = yvalue;
            RefYValue = refyvalue;
        }
        public float XValue { get; set; }
        public float YValue { get; set; }

        public float RefYValue { get; set; }
    }

}
