/*
 * The configuration of the sensor on an adapter channel: whether one is connected and whether it
 * measures temperature (1).
 */
namespace DrateMex.Base.MasterData
{
    public class SensorCurrentConfiguration
    {
        public bool IsConnected { get; set; }

        public int TemperatureSupported { get; set; }
    }
}
