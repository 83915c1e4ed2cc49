using System;
using System.Linq;
using Newtonsoft.Json;
using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Classes.Models.Enums;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Enums;

namespace PlugCommandApi.Classes.BTPlug
{
    public class CommandResponseEventArgs : EventArgs
    {

        /// <summary>
        /// The content returned from the plug, for commands which doesn't involve pid things.
        /// Sometimes it could be a serailized json that may require decoding to the right object, use
        /// the ContentType to specify eithe
        /// 1. Simple ( event content type)string or 
        /// 2. Complex (event content type) Serialized string that should be deserrialized into its appropriate object
        /// </summary>
        public object Content { get; set; }
        public BtPlugCommandEnum Command { get; set; }
        public EventContentType ContentType { get; set; }//What type of content should be in the payload of the eventArgs

        /// <summary>
        /// For certain cases in DeviceInformationViewModel, we want to track at which specific response we are on
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// Will have value if there were any errors
        /// 1. In connecting to the plug or commucating with the plug
        /// 2. If a deserialization was unable to happen
        /// 3. If the response was incorrect. 
        /// NOTE: If write fails no result is returned and this object ie CommandResponseEventArgs still returns null
        /// </summary>
        public bool HasError { get; set; }

        public int ResponseCode { get; set; }

        public string RequestAddress { get; set; }
        public int CommandId { get; set; }
    }

    public class IoTCommandResponseEventArgs : CommandResponseEventArgs
    {
        public IoTCoreRequest  Command { get; set; }
        public IoTCoreResponseStatus IoTCoreResponseStatus { get; set; }
        
    }
}
