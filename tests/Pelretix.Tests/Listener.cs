/*
 * Two loopback servers for tests. Listener answers each request with its method, content type,
 * query and body, so a test can compare what the app sent. ClosingProxy accepts TCP connections
 * and drops each one at once, only counting them. Each serves from a background task and stops
 * when disposed, which ends that task.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Pelretix.Tests;

// A listener on 127.0.0.1 that answers "METHOD query|body" with 200, or 500 on /fail.
public sealed class Listener : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public string Url { get; }

    public Listener()
    {
        Url = "http://127.0.0.1:" + FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws and the loop ends here.
                try { context = await listener.GetContextAsync(); } catch { return; }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                // Example: a GET to /get?a=1 with no body echoes "GET  ?a=1|", with an empty
                // content type.
                byte[] reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.ContentType + " " + context.Request.Url.Query + "|" + body);
                context.Response.OutputStream.Write(reply);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Port 0 lets the OS choose an unused port. It is released before returning so the caller can
    /// bind it.
    /// </summary>
    public static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    public void Dispose() => listener.Close();
}

// A proxy on 127.0.0.1 that counts the connections it takes and closes each at once.
public sealed class ClosingProxy : IDisposable
{
    private readonly TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
    private int connections;
    public string Url { get; }
    public int Connections => Volatile.Read(ref connections);

    public ClosingProxy()
    {
        socket.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
        Task.Run(() =>
        {
            // Dispose stops the listener, so AcceptTcpClient throws and the catch ends the task.
            try
            {
                while (true)
                {
                    socket.AcceptTcpClient().Close();
                    Interlocked.Increment(ref connections);
                }
            }
            catch (Exception) { }
        });
    }

    public void Dispose() => socket.Stop();
}
