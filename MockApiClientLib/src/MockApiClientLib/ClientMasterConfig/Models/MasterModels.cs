/*
 * Client-side models for device identity, devices per port, port events and event subscription
 * results. IDs are strings here, while provisioning's Device uses ints. GetDefaultConfiguration
 * bridges the two with ToString. Events pair a port number with a string event code.
 */
namespace MockApiClientLib.ClientMasterConfig.Models
{
    public class DeviceIdentity
    {
        public string VendorId { get; set; }
        public string DeviceId { get; set; }
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
    }

    public class IoLinkDevice
    {
        public int PortNo { get; set; }
        public string DeviceId { get; set; }
        public string VendorId { get; set; }

        public string ApplicationTag { get; set; }
        public string ArticleNumber { get; set; }

        public string SerialNumber { get; set; }
    }

    public class IoLinkEvent
    {
        public int PortNo { get; set; }
        /// <summary>
        /// Held as a string, while ParameterDependencyRule.EventCodeToTrigger is an int.
        /// </summary>
        public string EventCode { get; set; }
    }

    public class IoLinkEventSubscriptionResponse
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
    public class IoLinkEventUnsubscriptionResponse
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }
}
