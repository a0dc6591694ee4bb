// Stand-in for the app's backend, which can't be had: the Azure Mobile Apps tables that the app
// syncs, its custom api calls (login, OTP, password, consumer lookup, item rates, surveys) and the
// CRM's QR code lookup. Data lives in memory, seeded from seed.json, while the server runs.
// Start: dotnet run --project stubs/Server [http://127.0.0.1:5080]
using WelvaNia.Server;

var app = Backend.Create(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
app.Run();
