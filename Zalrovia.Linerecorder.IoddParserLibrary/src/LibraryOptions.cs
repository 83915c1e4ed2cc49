namespace Zalrovia.Linerecorder.IoddParserLibrary
{
    /// <summary>
    /// Settings of the library, given through IoddServiceFactory.Configure.
    /// </summary>
    public class LibraryOptions
    {
        public string IoddPath { get; private set; }

        public bool DisableDeviceCatalog { get; private set; }

        public bool DisableParserCache { get; private set; }

        public string IoddFinderKey { get; private set; }

        public LibraryOptions(string ioddPath, bool disableDeviceCatalog, bool disableParserCache, string ioddFinderKey)
        {
            IoddPath = ioddPath;
            DisableDeviceCatalog = disableDeviceCatalog;
            DisableParserCache = disableParserCache;
            IoddFinderKey = ioddFinderKey;
        }
    }
}
