namespace PlugCommandApi.Constants
{
    /// <summary>
    /// Specify the process data object we are interested in
    /// </summary>
    public enum IoLinkProcessDataType
    {
        /// <summary>
        /// This can be passed to the GetIolinkProcessData
        /// </summary>
        PDIn,
        /// <summary>
        /// This can be passed to the GetIolinkProcessData
        /// </summary>
        PDOut,
        /// <summary>
        /// If both, then we need an array to reference them [PDIn, PDOut]
        /// </summary>
        Both
    }
}
