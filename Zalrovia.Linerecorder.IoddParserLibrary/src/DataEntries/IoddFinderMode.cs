namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    /// <summary>
    /// Mixed: offer updates for the given vendors and for the vendors of the installed IODDs.
    /// </summary>
    public enum IoddFinderMode
    {
        VendorsOnly,
        Mixed
    }
}
