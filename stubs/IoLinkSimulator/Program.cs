// Stand-in for the IO-Link master simulation service that MockApiClient (006) talks to: a SignalR
// hub at /device/provision that provisions simulated masters and serves their process values,
// events and acyclic parameters. Listens on http://127.0.0.1:5099 unless --urls or ASPNETCORE_URLS
// names another address.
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
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5099");
            }
            // The client's (bool, string) replies are tuples, whose values are fields.
            builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.IncludeFields = true);
            builder.Services.AddSingleton<SimState>();
            builder.Services.AddHostedService<SimTicker>();

            var app = builder.Build();
            app.MapHub<IoLinkSimulatorHub>("/device/provision");
            return app;
        }
    }
}
