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
        Complex,

        // Names the app uses for the same content types
        Response = Unit,
        StringEventContent = Unit,
        StringCmd = Unit,
        Success = Unit,
        Command = Complex,
        ValueObject = Complex,
        Header = Complex
    }
}
