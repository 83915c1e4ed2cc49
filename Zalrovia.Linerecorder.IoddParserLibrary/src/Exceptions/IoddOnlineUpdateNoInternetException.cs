namespace Zalrovia.Linerecorder.IoddParserLibrary.Exceptions
{
    /// <summary>
    /// throw this exception if there is no internet 
    /// </summary>
    public class IoddOnlineUpdateNoInternetException : ZennetraDefaultException {
        public IoddOnlineUpdateNoInternetException() : base(BackendErrorCode.IoddUpdateOnlineNoInternet) { }
    }

    /// <summary>
    /// throw this exception if a requested IODD file in this session was not found
    /// </summary>
    public class IoddOnlineUpdateIODDNotFoundException : ZennetraDefaultException {
        public IoddOnlineUpdateIODDNotFoundException() : base(BackendErrorCode.IoddOnlineUpdateIODDNotFoundException) { }
    }

    /// <summary>
    /// throw this exception if a requested IODD file in this session could not be download
    /// </summary>
    public class IoddOnlineUpdateIODDDownloadFailureException : ZennetraDefaultException {
        public IoddOnlineUpdateIODDDownloadFailureException() : base(BackendErrorCode.IoddOnlineUpdateIODDDownloadFailureException) { }
    }

    /// <summary>
    /// throw this exception if authentication failed
    /// </summary>
    internal class IoddOnlineUpdateProxyAuthenticationException : ZennetraDefaultException {
        public IoddOnlineUpdateProxyAuthenticationException() : base(BackendErrorCode.IoddOnlineUpdateProxyAuthenticationException) { }
    }
}
