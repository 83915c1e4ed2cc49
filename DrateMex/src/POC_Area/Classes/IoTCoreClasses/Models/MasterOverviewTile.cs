/*
 * One port of the connected IO-Link master as a master-overview tile shows it: the port, the
 * device on it (ids, application tag, article number, first process value) and whether a device
 * is there. The fields are those of the master's details; the values a tile shows update in place.
 */
using System.ComponentModel;

namespace DrateMex.POC_Area.Classes.IoTCoreClasses.Models
{
    public class MasterOverviewTile : INotifyPropertyChanged
    {
        private string _applicationTag;
        private string _articleNumber;
        private string _processValueIn;
        private bool _isDeviceAvailable;
        private bool _isCurrentSelectedPort;

        public event PropertyChangedEventHandler PropertyChanged;

        public int PortNo { get; set; }

        public int DeviceId { get; set; }

        public string DeviceIdString { get; set; }

        public int VendorId { get; set; }

        public string VendorIdString { get; set; }

        public string PortNumber { get; set; }

        public bool IsMultiConnectedToThisPort { get; set; }

        public bool IsIoDDFileAvailable { get; set; }

        public string ApplicationTag
        {
            get => _applicationTag;
            set
            {
                if (_applicationTag == value) return;
                _applicationTag = value;
                OnPropertyChanged(nameof(ApplicationTag));
            }
        }

        public string ArticleNumber
        {
            get => _articleNumber;
            set
            {
                if (_articleNumber == value) return;
                _articleNumber = value;
                OnPropertyChanged(nameof(ArticleNumber));
            }
        }

        public string ProcessValueIn
        {
            get => _processValueIn;
            set
            {
                if (_processValueIn == value) return;
                _processValueIn = value;
                OnPropertyChanged(nameof(ProcessValueIn));
            }
        }

        public bool IsDeviceAvailable
        {
            get => _isDeviceAvailable;
            set
            {
                if (_isDeviceAvailable == value) return;
                _isDeviceAvailable = value;
                OnPropertyChanged(nameof(IsDeviceAvailable));
            }
        }

        public bool IsCurrentSelectedPort
        {
            get => _isCurrentSelectedPort;
            set
            {
                if (_isCurrentSelectedPort == value) return;
                _isCurrentSelectedPort = value;
                OnPropertyChanged(nameof(IsCurrentSelectedPort));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
