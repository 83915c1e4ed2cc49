// Stand-in for the IO-Link master simulation service that MockApiClient (006) talks to: a SignalR
// hub at /device/provision that provisions simulated masters and serves their process values,
// events, acyclic parameters and BLOBs. Listens on http://127.0.0.1:5099 unless --urls or ASPNETCORE_URLS
// names another address. Start: IoLinkSimulator [<folder>] [--urls http://127.0.0.1:<port>]; a device
// whose IODD lies in the folder answers as the IODD describes it. Without a folder argument the setting
// IoddFolder (--IoddFolder, or the environment) names it; with neither, no device has an IODD.
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace IoLinkSimulator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            string folder = null;
            if (args.Length > 0 && !args[0].StartsWith("-"))
            {
                folder = args[0];
                args = args.Skip(1).ToArray();
            }
            var builder = WebApplication.CreateBuilder(args);
            folder = folder ?? builder.Configuration["IoddFolder"];
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5099");
            }
            // The client's (bool, string) replies are tuples, whose values are fields.
            builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.IncludeFields = true);
            builder.Services.AddSingleton(new SimState { IoddFolder = folder == null ? null : Path.GetFullPath(folder) });
            builder.Services.AddHostedService<SimTicker>();

            var app = builder.Build();
            app.MapHub<IoLinkSimulatorHub>("/device/provision");
            return app;
        }
    }
}
