using System.ComponentModel.DataAnnotations;

namespace DrateMex.Models
{
    /// <summary>
    /// WLAN connection data table
    /// </summary>
    public class WLANConnection
    {
        /// <summary>
        /// ID attribute, automatically increased value for each new added row
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// The Connection Name attribute for the device pairing
        /// </summary>
        public string SSID { get; set; }

        /// <summary>
        /// The passphrase for the connection name
        /// </summary> 
        public string PassPhrase { get; set; }
    }
}
