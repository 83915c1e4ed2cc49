/*
 * The connected IO-Link master as the master overview and the master parameter page show it:
 * its network settings, article number, application tag and one tile per port. A new port list
 * is announced, so the overview builds its tiles again.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DrateMex.POC_Area.Classes.IoTCoreClasses.Models
{
    public class MasterOverviewModel : INotifyPropertyChanged
    {
        private List<MasterOverviewTile> _portList = new List<MasterOverviewTile>();
        private string _appSpecTag;

        public event PropertyChangedEventHandler PropertyChanged;

        public string IpAddress { get; set; }

        public string SerialNumber { get; set; }

        public string MasterArticleNumber { get; set; }

        public string MacAddress { get; set; }

        public string HostName { get; set; }

        public string SubnetMask { get; set; }

        public string DefaultGateway { get; set; }

        public string DHCP { get; set; }

        public int TotalPortsAvailable { get; set; }

        public string AppSpecTag
        {
            get => _appSpecTag;
            set
            {
                if (_appSpecTag == value) return;
                _appSpecTag = value;
                OnPropertyChanged(nameof(AppSpecTag));
            }
        }

        public List<MasterOverviewTile> PortList
        {
            get => _portList;
            set
            {
                if (Equals(_portList, value)) return;
                _portList = value;
                OnPropertyChanged(nameof(PortList));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
