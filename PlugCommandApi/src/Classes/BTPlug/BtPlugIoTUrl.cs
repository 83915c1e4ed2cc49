using PlugCommandApi.Classes.Enums;
using PlugCommandApi.Enums;

namespace PlugCommandApi.Classes.BTPlug
{
    public class BtPlugIoTUrl
    {
        /// <summary>
        /// Use to identify which model of Plug (InlinePlug or MultiPlug) is supposed to be used
        /// </summary>
        public BtPlugIoTUrl(BtPlugCommandEnum cmd, string url, DeviceType deviceType, bool isPortNoRequired = false)
        {
            this.BtPlugCommand = cmd;
            this.Url = url;
            DeviceType = deviceType;
            IsPortNoRequired = isPortNoRequired;
        }

        public BtPlugCommandEnum BtPlugCommand { get; set; }
        public string Url { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool IsPortNoRequired { get; set; }

    }
}
