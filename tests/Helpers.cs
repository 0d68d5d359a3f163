using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;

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

    /// <summary>
    /// A web request as the ASP.NET host hands it in, made the current one. Mono's System.Web reads
    /// cookies and forms only inside an application, so the application's virtual path is set too.
    /// </summary>
    public class TestWorkerRequest : SimpleWorkerRequest
    {
        private readonly string _host, _cookie;
        private readonly string[][] _headers;

        private TestWorkerRequest(string host, string query, string cookie, string[][] headers)
            : base("/", Path.GetTempPath(), "page", query, new StringWriter())
        {
            _host = host;
            _cookie = cookie;
            _headers = headers;
        }

        public static void Enter(string host, string query, string cookie = null, params string[][] headers)
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new TestWorkerRequest(host, query, cookie, headers));
        }

        public override string GetServerName()
        {
            return _host;
        }

        public override string GetKnownRequestHeader(int index)
        {
            var known = _headers?.FirstOrDefault(h => h[0] == GetKnownRequestHeaderName(index));
            return index == HeaderCookie ? _cookie : known?[1];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return _headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        }

        public override string MapPath(string virtualPath)
        {
            return Path.Combine(Path.GetTempPath(), virtualPath.TrimStart('/'));
        }
    }
}
