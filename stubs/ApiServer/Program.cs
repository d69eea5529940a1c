// Stands in for the development's web API server that the app's services call (AppSettings.ApiUrl):
// api/v1, AssetsApi and v2 routes over a data folder, served by Kestrel on 127.0.0.1 only.
//
//   dotnet run --project stubs/ApiServer -- [PORT | URL] [--data FOLDER]
//     PORT           a port on 127.0.0.1; 0 or nothing picks a free one
//     URL            http://127.0.0.1:PORT/ or http://localhost:PORT/ (binds 127.0.0.1; other hosts refused)
//     --data FOLDER  the data folder, e.g. a test's copy (default: Data beside the program, a copy of
//                    stubs/ApiServer/Data)
//   Listening, it prints "ApiServer listening on http://127.0.0.1:PORT/ data FOLDER" and runs until
//   stopped (Ctrl+C, SIGTERM). Exit code 2 for a bad command line, 1 for no data. In-process:
//   await ApiServerHost.StartAsync(0, folder).
//
// Data: developments/<id>/development.json ("type" Development or DevelopmentGroup, "registrationKey",
// "lockStatus" 0 or 1, a group's "developments"), beside it settings, style, menu, plots,
// plot-containers, galleries, plot-listing-settings, local-area, siteplan-3d and gdpr .json, and
// assets/<file>. Read on each request: a test may lock a development or change a key in its copy.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var port = 0;
            string dataFolder = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
                else if (!TryParseAddress(args[i], out port))
                {
                    Console.Error.WriteLine($"ApiServer: cannot use '{args[i]}'.");
                    Console.Error.WriteLine("Usage: ApiServer [PORT | http://127.0.0.1:PORT/] [--data FOLDER]");
                    return 2;
                }
            }

            dataFolder = Path.GetFullPath(dataFolder ?? ApiServerHost.DefaultDataFolder);
            if (!Directory.Exists(Path.Combine(dataFolder, "developments")))
            {
                Console.Error.WriteLine($"ApiServer: no developments folder in {dataFolder}.");
                return 1;
            }

            await using var host = await ApiServerHost.StartAsync(port, dataFolder);
            Console.WriteLine($"ApiServer listening on {host.BaseUrl} data {dataFolder}");
            Console.Out.Flush();
            await host.WaitForShutdownAsync();
            return 0;
        }

        private static bool TryParseAddress(string arg, out int port)
        {
            if (int.TryParse(arg, out port))
            {
                return port >= 0 && port <= 65535;
            }

            return Uri.TryCreate(arg, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttp && uri.AbsolutePath == "/"
                && (uri.Host == "127.0.0.1" || uri.Host == "localhost") && (port = uri.Port) >= 0;
        }
    }

    public sealed class ApiServerHost : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private ApiServerHost(WebApplication app, DataStore store, ServerState state)
        {
            _app = app;
            Store = store;
            State = state;
        }

        // With its trailing slash, as AppSettings.ApiUrl wants it: http://127.0.0.1:PORT/
        public string BaseUrl => Store.BaseUrl;

        public DataStore Store { get; }

        public ServerState State { get; }

        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

        // Port 0 picks a free port.
        public static async Task<ApiServerHost> StartAsync(int port, string dataFolder = null)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders().AddConsole().SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            var store = new DataStore(dataFolder ?? DefaultDataFolder);
            var state = new ServerState();
            DevelopmentRoutes.Map(app, store);
            AssetRoutes.Map(app, store, state);
            CustomerRoutes.Map(app, store, state);

            await app.StartAsync();
            store.BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";
            return new ApiServerHost(app, store, state);
        }

        public Task WaitForShutdownAsync()
        {
            return _app.WaitForShutdownAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
