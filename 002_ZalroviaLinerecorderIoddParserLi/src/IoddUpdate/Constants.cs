namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate
{
    static class Constants
    {
        #region "IoddUpdater structure variables"

        public const string DIRECTORY_PATH_TEMP_IODD_UPDATE = "zennetraIoddTemp";
        public const string DIRECTORY_PATH_PRIVATE_IODD_UPDATE = "zennetraIoddUpdate";
        #endregion
    }
}
