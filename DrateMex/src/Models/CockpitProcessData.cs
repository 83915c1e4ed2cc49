/*
 * Holds one process value reading with the numeric id of the device that sent it, and derives from
 * that id which sensor family the reading belongs to; Sensor is recomputed from DeviceId on every
 * read.
 */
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
                    case Classes.Constants.MVQ_DEVICE_ID:
                        return SensorName.MVQ;
                    case Classes.Constants.TCC_DEVICE_ID:
                        return SensorName.TCC;
                    case Classes.Constants.TN_DEVICE_ID:
                        return SensorName.TN;
                    // Both LR device ids map to the same LR sensor, and any id not matched here
                    // falls back to GENERIC.
                    case Classes.Constants.LR_2050_DEVICE_ID:
                        return SensorName.LR;
                    case Classes.Constants.LR_2750_DEVICE_ID:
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
