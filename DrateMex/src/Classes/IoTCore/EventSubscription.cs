/*
 * Pairs a subscription URL with a command ID. The parameterless constructor leaves the URL null
 * and the ID zero for later assignment.
 */
namespace DrateMex.Classes.IoTCore
{
    /// <summary>
    /// Subscription info for events.
    /// </summary>
    class EventSubscription
    {
        public string SubscriptionUrl { get; set; }
        public int CommandId { get; set; }
        public EventSubscription() { }
        public EventSubscription(string url, int commandid)
        {
            SubscriptionUrl = url;
            CommandId = commandid;
        }
    }

}
