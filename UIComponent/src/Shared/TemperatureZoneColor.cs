namespace UIComponent.Shared
{
    /// <summary>
    /// Zone colour codes of the sensor, in the order zennetraUtility lists their colours.
    /// </summary>
    public enum TemperatureZoneColor
    {
        Auto,
        Blue,
        Green,
        LightBlue,
        Red,
        Magenta,
        Yellow,
        White
    }
}
