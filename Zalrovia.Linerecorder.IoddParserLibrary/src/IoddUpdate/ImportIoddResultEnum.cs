namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddUpdate
{
    public enum ImportIoddResultEnum
    {
        PRIMARY_FILE_OK,
        READY_FOR_IMMEDIATE_IMPORT,
        IMMEDIATE_IMPORT_SEONDARY_FILE_OK,
        IMMEDIATE_IMPORT_SEONDARY_FILE_MISSING_PRIMARY_PARENT
    }
}
