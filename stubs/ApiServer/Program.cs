// Starts the stand-in of the service's API on 127.0.0.1 (port from the first argument, default 8080).
using Pelretix.ApiServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
using var server = ApiServer.Start(port);
Console.WriteLine("API stand-in listening on " + server.ProxyUrl + " (use it as the HTTP proxy)");
server.WaitForShutdown();
