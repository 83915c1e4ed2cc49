using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Enums;

namespace PlugCommandApi.Interfaces
{
    /// <summary>
    /// Implements this Interface to have access to the CommandApi methods
    /// </summary>
    public interface IPlugCommandApi
    {

        /// <summary>
        /// Initialise the CommandAPI, passing in ICrossBluetooth, and RuntimePlatform, e.g ANdroid or iOS.
        /// CommandApi  uses ICrossBluetooth to send commands to the plug, and reads response from the plug.
        /// It also depends on RuntimePlatform, because Android and iOS have different plugins for ICrossBluetooth, which creates a requirement.
        /// </summary>
        bool InitCommandApi(Plugin.CrossBluetooth.ICrossBluetooth bluetooth, RuntimePlatform platform, Classes.Enums.DeviceType deviceType);
        /// <summary>
        /// Use this method to require the Api to send a command to the Bluetooth Plug device.
        /// </summary>
        /// <param name="btPlugCommand">The details of the command to send to the plug</param>
        /// <param name="data">The data to send to the plug</param>
        /// <param name="portNumber">The port no. This cannot be valid for InLine plugs, so it only matter to the multiPlug</param>
        /// <param name="returnBytesOnly">Specifies whether to return the object containing the response bytes or the json response stting containing the response from the plug</param>
        CommandResponseEventArgs SendCommand(BtPlugCommandEnum btPlugCommand,object data, int portNumber = 0, bool returnBytesOnly = false);
        /// <summary>
        /// Use this method to require the Api to send a command to the Bluetooth Plug device.
        /// </summary>
        /// <param name="btPlugCommand">The details of the command to send to the plug</param>
        /// <param name="portNumber">The port no. This cannot be valid for InLine plugs, so it only matter to the multiPlug</param>
        CommandResponseEventArgs SendCommand(BtPlugCommandEnum btPlugCommand, int portNumber = 0);

        void Dispose();

    }
}
