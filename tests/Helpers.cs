using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Starts the stand-in Dorvelix service once, in this process, where the Local environment points.
    /// </summary>
    public static class StandIn
    {
        static StandIn()
        {
            new DorvelixServer.Server("http://localhost:5080/").Start();
        }

        public static void Start()
        {
        }
    }

    /// <summary>
    /// A listener on a free port of this machine that answers every request with the given handler.
    /// </summary>
    public sealed class TestListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        public int Requests;

        public TestListener(Action<HttpListenerContext> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        Interlocked.Increment(ref Requests);
                        handler(context);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
