/*
 * Pairs a WifiConnection with an is-connected flag, both set at construction; Canceled is not set
 * there, so it stays false until assigned.
 */
namespace DrateMex.Models
{
    public class zennetraWifiDialogObject
    {
        public WifiConnection Connection { get; set; }
        public bool Canceled { get; set; }
        public bool IsConnected { get; set; }

        public zennetraWifiDialogObject(WifiConnection wifiConnection, bool isConnected)
        {
            Connection = wifiConnection;
            IsConnected = isConnected;
        }
    }
}
