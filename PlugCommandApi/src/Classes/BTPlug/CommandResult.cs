using System.Linq;

namespace PlugCommandApi.Classes.BTPlug
{
    internal class CommandResult
    {
        /// <summary>
        /// Possible error encountered while writing to the plug
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The response from the plug, this is a byte array
        /// </summary>
        public byte[] ResponseBytes { get; set; }

        /// <summary>
        /// Whether the command to send to the bluetooth was successful or not
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
