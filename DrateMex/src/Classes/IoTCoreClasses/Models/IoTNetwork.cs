/*
 * Holds an IP address, subnet mask and default gateway, with the DHCP setting stored as an
 * integer.
 */
namespace DrateMex.Classes.IoTCoreClasses.Models
{
    public class IoTNetwork
    {
        public string ipaddress { get; set; }

        public string subnetmask { get; set; }

        public string ipdefaultgateway { get; set; }

        public int dhcp { get; set; }
    }
}
