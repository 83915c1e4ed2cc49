namespace PlugCommandApi.Interfaces
{
    /// <summary>
    /// A request that is serialized as JSON and sent to the plug
    /// </summary>
    public interface ICommandRequest
    {
    }
}
