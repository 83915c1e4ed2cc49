namespace PlugCommandApi.Enums
{
    /// <summary>
    /// Enumeration specifying the type of content in an event
    /// </summary>
    public enum EventContentType
    {
        /// <summary>
        /// A simple JSON Type
        /// </summary>
        Unit,
        /// <summary>
        /// Complext of nested JSON Types
        /// </summary>
        Complex
    }
}
