using DrateMex.Classes;
using System;
using System.Net;

namespace DrateMex.Classes
{
    public class InternetConnection
    {
        #region Internet Check

        /// <summary>
        /// Check if the internet is available for usage.
        /// </summary>
        /// <returns>Return true if the internet is available.</returns>
        public static bool IsInternetAvailable()
        {
            try
            {
                Uri ioddFinderURI = new Uri(Constants.IoddFinderUrl);

                System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Constants.IoddFinderUrl);
                webRequest.Method = "HEAD";

                //Adding a timeout to the request.
                webRequest.AllowAutoRedirect = true;
                webRequest.Timeout = 5000; //5 seconds

                string locationHeader = null;

                using (System.Net.HttpWebResponse webResponse = webRequest.GetResponse() as System.Net.HttpWebResponse)
                {
                    locationHeader = webResponse.GetResponseHeader("Location");
                }

                if ((locationHeader) == ioddFinderURI.OriginalString)
                {
                    //Permanent redirection even if the internet connection is not available for us
                    return false;
                }
                else
                {
                    //Connection Successful.
                    return true;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole(false, nameof(IsInternetAvailable));
            }

            return false;
        }
        #endregion
    }
}
