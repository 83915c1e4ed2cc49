using System.Net;
using Microsoft.Extensions.Logging;
using Zalrovia.Linerecorder.IoddParserLibrary.Exceptions;

namespace Zalrovia.Linerecorder.IoddParserLibrary.Utilities
{
    /// <summary>
    /// Proxy of the IODD downloads: the system proxy.
    /// </summary>
    internal class ProxyDownloadHelper
    {
        public static readonly ProxyDownloadHelper INSTANCE = new ProxyDownloadHelper();

        public IWebProxy Proxy { get; set; } = WebRequest.DefaultWebProxy;

        /// <summary>
        /// Returns true if the download should be tried again; a proxy that asks for authentication ends it.
        /// </summary>
        public bool HandleProxyAuthentificationError(WebException exception, string url, ILogger logger)
        {
            HttpWebResponse response = exception.Response as HttpWebResponse;
            if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                logger.LogError("Proxy authentication required, URL=" + url);
                throw new IoddOnlineUpdateProxyAuthenticationException();
            }
            return false;
        }
    }
}
