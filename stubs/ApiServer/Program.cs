// Starts the stand-in of the service's API on 127.0.0.1 (port from the first argument, default 8080).
using Pelretix.ApiServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
using var server = ApiServer.Start(port);
// the certificate of the API's https host names, to install on the phone (emulator) that uses the stand-in
File.WriteAllBytes("ApiServer.cer", ApiServer.Certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert));
Console.WriteLine("API stand-in listening on " + server.ProxyUrl + " (use it as the HTTP proxy; its certificate: ApiServer.cer)");
server.WaitForShutdown();
