/*
 * Carries what a popup shows for one port event. PortEventType feeds both popup converters.
 */
using System;
using PlugCommandApi.Constants;


namespace DrateMex.Controls.Popup.Models
{
    public class PortChangeModelPopup
    {
        public string PortNo { get; set; }
        public string ProductName { get; set; }
        public DateTime PortEventTime { get; set; }

        public PortEventType PortEventType { get; set; }

    }
}
