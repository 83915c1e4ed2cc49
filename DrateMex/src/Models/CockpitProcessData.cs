namespace DrateMex.Models
{
    public class CockpitProcessData
    {
        public SensorName Sensor
        {
            get
            {
                switch (DeviceId)
                {
                    case 595:
                        return SensorName.MVQ;
                    case 1129:
                        return SensorName.TCC;
                    case 706:
                        return SensorName.TN;
                    case 479:
                        return SensorName.LR;
                    case 478:
                        return SensorName.LR;
                    default:
                        return SensorName.GENERIC;
                }
            }
        }
        public string ProcessValue { get; set; }
        public int DeviceId { get; set; }
    }
}
