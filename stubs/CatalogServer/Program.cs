// Stands in for the catalogue back end: runs the stand-in on 127.0.0.1, port from `--port N`,
// else CATALOG_PORT, else 5080, until Ctrl+C.
var at = Array.IndexOf(args, "--port");
var text = at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable("CATALOG_PORT");
using var server = CatalogServer.CatalogHost.Start(int.TryParse(text, out var port) ? port : 5080);
Console.WriteLine($"Catalogue stand-in listening; use HTTP_PROXY={server.ProxyUrl}");
server.WaitForShutdown();
