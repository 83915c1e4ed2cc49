namespace PlugCommandApi.Constants
{
    /// <summary>
    /// These are commands specific to the IoLink device
    /// </summary>
    internal enum DeviceServiceCommands
    {
        AllAttributes, //Gives a js response with all objects as keys, with their respective values
        IoLinkEvent //Works, but returns a non js response
    }
}
