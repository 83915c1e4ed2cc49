namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    public enum BackendErrorCode
    {
        NoError,
        AccessDenied,
        IoddUnknownDevice,
        IoddFileInvalid,
        IoddInvalidParameterIsEmpty,
        IoddInvalidParameterInvalidChoice,
        IoddInvalidParameterNoNumber,
        IoddInvalidParameterTooHigh,
        IoddInvalidParameterTooLong,
        IoddInvalidParameterTooLow,
        IoddInvalidParameterFormat,
        IoddParameterImportFileIncompatibleDevice,
        IoddParameterImportFileInvalidFormat,
        IoddParameterImportFileLessVersion,
        IoddUpdateOnlineNoInternet,
        IoddOnlineUpdateIODDNotFoundException,
        IoddOnlineUpdateIODDDownloadFailureException,
        IoddOnlineUpdateProxyAuthenticationException
    }
}
