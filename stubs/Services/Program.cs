// Stands in for the outside servers: `dotnet run --project stubs/Services` listens on ELRIBEX_SERVICES_URL (default http://127.0.0.1:5187).
var url = Environment.GetEnvironmentVariable("ELRIBEX_SERVICES_URL") ?? Services.ServiceHost.DefaultUrl;
var app = Services.ServiceHost.Build(url, Services.ServiceHost.DefaultCatalogPath(), args);
Console.WriteLine("ELRIBEX services on " + url);
app.Run();
