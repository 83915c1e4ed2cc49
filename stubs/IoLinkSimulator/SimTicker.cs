// Part of the IO-Link simulation stand-in (see Program.cs): sends the timed pushes, each port's
// process values on its interval and its events on its events interval.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IoLinkSimulator.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using MockApiClientLib.ClientMasterConfig.Models;

namespace IoLinkSimulator
{
    public class SimTicker : BackgroundService
    {
        private readonly SimState state;
        private readonly IHubContext<IoLinkSimulatorHub> hub;

        public SimTicker(SimState state, IHubContext<IoLinkSimulatorHub> hub)
        {
            this.state = state;
            this.hub = hub;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(50, stoppingToken);
                    var now = DateTime.UtcNow;
                    foreach (var master in state.Masters.Values)
                    {
                        await Tick(master, now);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                    // A connection gone while sending: the next tick goes on.
                }
            }
        }

        private async Task Tick(SimMaster master, DateTime now)
        {
            master.Adapter.Recorder.Sample(now);
            var due = master.Ports.Values.Where(x => x.NextProcessValue <= now).ToList();
            if (due.Count > 0)
            {
                var update = due.Select(x => new MasterProcessValueResponse
                {
                    PortNo = x.Config.PortNo,
                    ProcessValues = new ProcessValues { PDIN = master.ProcessValue(x, now), PDOUT = string.Empty }
                }).ToList();
                foreach (var port in due)
                {
                    port.NextProcessValue = now + master.ProcessValueInterval(port);
                }
                foreach (var subscriber in state.ProcessValueSubscribers.Where(x => x.Value == master.Id))
                {
                    await hub.Clients.Client(subscriber.Key).SendAsync("processValueUpdate", update);
                }
            }

            foreach (var port in master.Ports.Values.Where(x => x.Config.EventsTimerInterval > 0 && x.NextEvent <= now))
            {
                port.NextEvent = now + TimeSpan.FromMilliseconds(port.Config.EventsTimerInterval);
                port.TimedEventActive = !port.TimedEventActive;
                await SendEvent(hub.Clients, state, master.Id, port.Config.PortNo, SimMaster.TimedEventCode, port.TimedEventActive);
            }
        }

        /// <summary>
        /// Sends an IO-Link event as the master's iolinkevent data that the app reads: byte 1 the
        /// qualifier's mode (appears or disappears) and byte 2 its type (warning), bytes 5 and 6
        /// the event code, low byte first.
        /// </summary>
        public static async Task SendEvent(IHubClients<IClientProxy> clients, SimState state, string masterId, int portNo, int eventCode, bool appears = true)
        {
            var qualifier = (appears ? 0xC0 : 0x80) | 0x20;
            var data = new byte[] { 0, (byte)qualifier, (byte)qualifier, 0, 0, (byte)eventCode, (byte)(eventCode >> 8) };
            var ioLinkEvent = new IoLinkEvent { PortNo = portNo, EventCode = Convert.ToHexString(data) };
            state.Master(masterId)?.Adapter.Recorder.Event(portNo, eventCode, qualifier);
            foreach (var key in state.EventSubscribers.Keys.Where(x => x.MasterId == masterId && x.PortNo == portNo))
            {
                await clients.Client(key.ConnectionId).SendAsync("IoLinkEventUpdate", ioLinkEvent);
            }
        }
    }
}
