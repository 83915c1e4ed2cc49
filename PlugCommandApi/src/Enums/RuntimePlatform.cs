namespace PlugCommandApi.Enums
{
    /// <summary>
    /// The mobile platform the api runs on
    /// </summary>
    public enum RuntimePlatform
    {
        Android,
        iOS
    }
}
