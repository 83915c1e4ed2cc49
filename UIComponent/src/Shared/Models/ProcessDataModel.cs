/*
 * Plain data holder for one process parameter: name, status, one or two string values, command and
 * parameter ids, optional numeric high and low limits with string forms, and display flags. It has
 * no behavior; every property is settable and starts at its type default.
 */
namespace UIComponent.Shared.Models
{
    public class ProcessDataModel
    {
        public string ParameterName { set; get; }
        public string ParameterStatus { set; get; }
        public string ParameterValue { set; get; }
        public string SecondParameterValue { set; get; }
        public int CommandId { get; set; }
        public bool IsVisible { get; set; }
        public string ParameterId { get; set; }
        public double? HighValue { get; set; }
        public double? LowValue { get; set; }
        public string HighValueString { get; set; }
        public string LowValueString { get; set; }
        public string LowValueParameterId { get; set; }
        public string SPFHValue { get; set; }
        public string RPFLValue { get; set; }
        public string OutValue { get; set; }
        public string CircleColor { get; set; }
        public bool IsOut2Value { get; set; }
        public bool ShowInOutputConfig { set; get; }
    }
}
