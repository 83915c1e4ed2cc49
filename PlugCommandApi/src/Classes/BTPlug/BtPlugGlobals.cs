namespace PlugCommandApi.Classes.BTPlug
{
    internal class BtPlugGlobals
    {
        /// <summary>
        /// The Bluetooth name of the plug should be 7 characters long and should begin with E.g E30XXXX
        /// </summary>
        public const string PlugIoTName  ="E30XXXX";
    }
}
