// Stands in for the outside servers (Shazam recognition, iTunes/Apple lookups, catalog searches, the MRA server): builds and starts the service.
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Services
{
    public static class ServiceHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5187";

        /// <summary>The catalog folder: env ELRIBEX_CATALOG, else the nearest "catalog" folder holding catalog.json above the program.</summary>
        public static string DefaultCatalogPath()
        {
            var env = Environment.GetEnvironmentVariable("ELRIBEX_CATALOG");
            if (!string.IsNullOrEmpty(env)) return env;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "catalog", "catalog.json")))
                    return Path.Combine(dir.FullName, "catalog");
            return Path.Combine(Directory.GetCurrentDirectory(), "catalog");
        }

        public static WebApplication Build(string url, string catalogPath, string[] args = null)
        {
            var builder = WebApplication.CreateBuilder(args ?? []);
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.DefaultIgnoreCondition = Catalog.Json.DefaultIgnoreCondition;
            });
            var app = builder.Build();
            var catalog = new Catalog(catalogPath, m => app.Logger.LogWarning("{m}", m));
            app.MapCatalog(catalog);
            app.MapRecognition(catalog);
            var mra = new MraServer(catalog, MraServer.DefaultSettingsPath(catalogPath));
            ((IApplicationBuilder)app).Properties["mra"] = mra;
            app.MapMra(mra);
            return app;
        }

        /// <summary>Starts the service (url may use port 0) and returns it; <see cref="Address"/> gives the bound base address.</summary>
        public static WebApplication Start(string url, string catalogPath)
        {
            var app = Build(url, catalogPath);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The MRA-server stand-in of a started service (analytics received, test-only supporter grants).</summary>
        public static MraServer Mra(WebApplication app) => (MraServer)((IApplicationBuilder)app).Properties["mra"];

        public static string Address(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
    }
}
