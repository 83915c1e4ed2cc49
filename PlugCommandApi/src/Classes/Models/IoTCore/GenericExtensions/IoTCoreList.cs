/*
 * Sends requests to the plug and looks them up by name. SendCommand sets the master flag and the
 * credentials from AuthConstants on the request and hands it to PlugCommandApi's shared instance.
 * It returns the reply content as a JObject, together with the response code and the whole
 * response serialized as text. Any exception is turned into (null, -1, "").
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Constants;
using PlugCommandApi.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlugCommandApi.Classes.Models.IoTCore.GenericExtensions
{
    public class IoTCoreList : List<IoTCoreRequest>
    {
        /// <summary>
        /// this method returns the command with the command name. 
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns></returns>
        public IoTCoreRequest this[string commandName]
        {
            get
            {
                // The match ignores case and the first hit wins when names repeat. A list entry
                // with a null CommandName makes the lookup throw, and no match gives null.
                var command = this.FirstOrDefault(x => x.CommandName.ToLower() == commandName.ToLower());

                if (command != null)
                    return command;

                return null;
            }
        }
    }

    /// <summary>
    /// Generic extensions to send IoT Core commands
    /// </summary>
    public static class IoTCoreRequestExtensions
    {
        /// <summary>
        /// Returns a JObject 
        /// </summary>
        /// <returns></returns>
        public static (JObject objectToReturn, int responseCode, string rawResponse) SendCommand(this IoTCoreRequest request, bool isIoLinkMasterRequest = true)
        {
            try
            {
                request.IsIOLinkMasterRequest = isIoLinkMasterRequest;
                // Credentials are read at send time, so a change to AuthConstants applies to every
                // following send. Auth is cleared when no password is required.
                if(global::PlugCommandApi.Constants.AuthConstants.IsPasswordRequired)
                {
                    request.Auth = new Auth()
                    {
                        passwd = global::PlugCommandApi.Constants.AuthConstants.Password,
                        user = global::PlugCommandApi.Constants.AuthConstants.Username,
                    };
                }
                else
                {
                    request.Auth = null;
                }

                var response = PlugCommandApi.GetInstance().SendCommand(BtPlugCommandEnum.IoTCoreRequest, request);
                // Content that is not a JObject gives null in the first item, while the code and
                // raw text are still returned.
                return (response.Content as JObject,response.ResponseCode, JsonConvert.SerializeObject(response));
            }
            catch (Exception)
            {
                return (null, -1, "");
            }
        }

        /// <summary>
        /// Method to send the given requests one after another
        /// </summary>
        /// <param name="requestsToQueue"></param>
        public static void SendCommands(this List<IoTCoreRequest> requestsToQueue)
        {
            // Sends in list order, each with the default master flag. Replies are discarded, and a
            // failing request does not stop the rest because SendCommand catches its exceptions.
            if (requestsToQueue == null)
                return;

            foreach (var request in requestsToQueue)
            {
                request.SendCommand();
            }
        }
    }
}
