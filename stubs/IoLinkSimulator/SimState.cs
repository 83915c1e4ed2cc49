// Part of the IO-Link simulation stand-in (see Program.cs): the masters by id and who listens to
// what. Masters outlive connections; subscriptions end with their connection.
using System.Collections.Concurrent;

namespace IoLinkSimulator
{
    public class SimState
    {
        /// <summary>
        /// The folder of the devices' IODD files (none: no device has one).
        /// </summary>
        public string IoddFolder { get; set; }
        public ConcurrentDictionary<string, SimMaster> Masters { get; } = new ConcurrentDictionary<string, SimMaster>();
        /// <summary>
        /// Connection id → id of the master whose process values it receives.
        /// </summary>
        public ConcurrentDictionary<string, string> ProcessValueSubscribers { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// (connection id, master id, port) of each event subscription.
        /// </summary>
        public ConcurrentDictionary<(string ConnectionId, string MasterId, int PortNo), bool> EventSubscribers { get; } = new ConcurrentDictionary<(string, string, int), bool>();

        public SimMaster Master(string masterId)
        {
            return masterId != null && Masters.TryGetValue(masterId, out var master) ? master : null;
        }

        public void Forget(string connectionId)
        {
            ProcessValueSubscribers.TryRemove(connectionId, out _);
            foreach (var key in EventSubscribers.Keys)
            {
                if (key.ConnectionId == connectionId)
                {
                    EventSubscribers.TryRemove(key, out _);
                }
            }
        }
    }
}
