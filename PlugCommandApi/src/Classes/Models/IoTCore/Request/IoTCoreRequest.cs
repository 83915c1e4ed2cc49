/*
 * Describes one request, serialized as JSON with the fields code, adr, cid, data and auth. Its
 * Create methods set the address and payload and return the same instance for chaining. Properties
 * marked JsonIgnore, such as Port and CommandName, stay on the client side. IsIOLinkMasterRequest
 * rewrites the address whenever it is set, so it has to be set after the address is in place.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Interfaces;

namespace PlugCommandApi.Classes.Models.IoTCore.Request
{
    [DebuggerDisplay("cid = {CommandId}, data = {Data}, auth = {Auth}")]
    public class IoTCoreRequest : ICommandRequest, IDisposable
    {
        #region Properties


        private string url = null;

        /// <summary>
        /// Defaults to 10 for every request unless the caller changes it.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; } = 10;

        [JsonProperty("adr")]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private bool isIOLinkMasterRequest = false;

        [JsonProperty("cid")]
        public int CommandId { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("auth")]
        public Auth Auth { get; set; }

        [JsonIgnore]
        public bool IsIOLinkMasterRequest
        {
            get { return isIOLinkMasterRequest; }
            // Setting true prepends "/remotemaster" unconditionally, turning "/getdatamulti" into
            // "/remotemaster/getdatamulti", so it should be applied once per address. Setting
            // false removes the prefix and needs a non-null address.
            set
            {
                if (value)
                    url = "/remotemaster" + url;
                else
                {
                    if (url.ToLower().Contains("/remotemaster"))
                        url = url.Replace("/remotemaster", "");
                }

                isIOLinkMasterRequest = value;
            }
        }

        /// <summary>
        /// Command name is used to make the api user understand what is the use of the command
        /// when he is getting the response
        /// </summary>
        [JsonIgnore]
        public string CommandName { get; set; }

        /// <summary>
        /// Stores the status code that was received from the IoT Core response
        /// we do this so we can track an error that happened at the IoT core level
        /// </summary>
        [JsonIgnore]
        public IoTCoreResponseStatus IoTCoreStatusCode { get; set; }

        /// <summary>
        /// Store the port number in this property so that the reponse can show
        /// the port number on which the user fired the command
        /// </summary>
        [JsonIgnore]
        public int Port { get; set; }

        #endregion

        #region Constructors and other membwe methods

        /// <summary>
        /// Request for GetDataMulti API
        /// </summary>
        /// <param name="urlsToRequest"></param>
        /// <returns></returns>
        public IoTCoreRequest CreateGetDataMultiRequest(System.Collections.Generic.List<string> urlsToRequest)
        {
            // Sets the bare address. Sent through SendCommand with its default of true, it becomes
            // "/remotemaster/getdatamulti", matching MasterIoTUrls.GetDataMulti, and the list is
            // sent as {"data": [...]} inside the request's data field.
            url = "/getdatamulti";
            Data = new
            {
                data = urlsToRequest
            };
            return this;
        }
        public IoTCoreRequest CreateIoLinkWriteCommand(
            int portNumber,
            int index,
            int subindex,
            object value)
        {
            Port = portNumber;
            // The port goes into both the client-side Port property and the address: port 3 gives
            // "/iolinkmaster/port[3]/iolinkdevice/iolwriteacyclic".
            url = $"/iolinkmaster/port[{portNumber}]/iolinkdevice/iolwriteacyclic";

            // The anonymous object serializes with its member names as keys, giving
            // {"index":..,"subindex":..,"data":value}. The value keeps whatever JSON form its type
            // produces.
            Data = new
            {
                index = index,
                subindex = subindex,
                data = value
            };

            return this;
        }

        public IoTCoreRequest CreateIoLinkReadCommand(int portNumber, int index, int subindex)
        {
            Port = portNumber;
            url = $"/iolinkmaster/port[{portNumber}]/iolinkdevice/iolreadacyclic";

            // Same shape as the write command, minus the data member.
            Data = new
            {
                index = index,
                subindex = subindex
            };

            return this;
        }

        public IoTCoreRequest CreateIoLinkWritePDOutCommand(int portNumber, string newpassedvalue)
        {
            Port = portNumber;
            url = $"/iolinkmaster/port[{portNumber}]/iolinkdevice/pdout/setdata";

            Data = new
            {
                data = newpassedvalue
            };

            // Clearing the flag strips any /remotemaster. A later SendCommand sets the flag again
            // from its own argument, which defaults to true.
            IsIOLinkMasterRequest = false;

            return this;
        }

        public void Dispose()
        {
        }
        #endregion
    }
    /// <summary>
    /// The member names are lower case because they become the JSON keys "user" and "passwd".
    /// IoTCoreRequestExtensions.SendCommand fills or clears this object on each send.
    /// </summary>
    public class Auth
    {
        public string user { get; set; }

        public string passwd { get; set; }
    }
}
