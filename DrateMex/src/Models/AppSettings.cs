using System.ComponentModel.DataAnnotations;

namespace DrateMex.Models
{
    /// <summary>
    /// Represents the applications settings
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// ID of the entry. This value is the primary Key so EF Core automatically knows what this column is.
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// The last communication channel the user connected with, serial port 0 or wifi connection 1.
        /// Will be used as the default in the connection page
        /// </summary>
        public int LastConnectedDevice { get; set; }

        /// <summary>
        /// The last communication channel the user connected with IODD / PN /LR, MVQ, etc
        /// Will be used as the default in the connection page
        /// </summary>
        public int LastConnectedDeviceType { get; set; }

        /// <summary>
        /// User configurable ui culture info  "de-DE" , "en-US", "es", "fr"
        /// </summary>
        public string LastUILanguage { get; set; }

        /// <summary>
        /// User configurable last UI theme
        /// </summary>
        public int LastUITheme { get; set; }

        /// <summary>
        /// user configurable last Ip address
        /// </summary>
        public string LastIp { get; set; }

        /// <summary>
        /// user configurable last port number
        /// </summary>
        public int LastPort { get; set; }

        /// <summary>
        /// user configurable last master node id 
        /// </summary>
        public int LastNodeId { get; set; }

        /// <summary>
        /// user configurable last serial port baudrate 
        /// </summary>
        public int LastBaudrate { get; set; }

        /// <summary>
        /// user last configurable wlan connection name
        /// </summary>
        public string LastWLANConnectionName { get; set; }

        /// <summary>
        /// the last IODD update date. used to track new IODD files or any update being made in the cloud
        /// </summary>
        public string LastIODDUpdateDate { get; set; }

        /// <summary>
        /// successful downloads vs failed,  percentage indicator
        /// </summary>
        public double SuccessfulDownloadPercent { get; set; }

        public bool IsCurrentLocaleCommaSeprated
        {
            get
            {
                return LastUILanguage == "de-DE";
            }
        }
    }
}
