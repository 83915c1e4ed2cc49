namespace Plugin.CrossBluetooth.Shared.Classes.Models
{
    public class ApiRequest
    {
        public byte[] DataToWrite { get; set; }

        /// <summary>
        /// Gets or sets the commandid.
        /// </summary>
        /// <value>The commandid.</value>
        public string Commandid { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout { get; set; }
    }
}
