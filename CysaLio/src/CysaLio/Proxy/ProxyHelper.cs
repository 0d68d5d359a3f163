/*
 * Finds the system proxy for a URL and opens a TCP connection through it with an HTTP CONNECT
 * request, so the caller can layer TLS on top.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CysaLio.Proxy.Models;

namespace CysaLio.Proxy
{
    internal static class ProxyHelper
    {
        public static ProxyStatus GetProxyStatusFor(Uri uri)
        {
            var proxyUri = WebRequest.DefaultWebProxy?.GetProxy(uri);
            // GetProxy returns the destination itself when no proxy applies, so a matching host
            // means a direct connection.
            return new ProxyStatus { IsEnabled = proxyUri != null && proxyUri.Host != uri.Host, Uri = proxyUri };
        }

        public static TcpClient CreateProxiedTcpClient(Uri proxy, Uri destination)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(proxy.Host, proxy.Port);

            var bytes = Encoding.UTF8.GetBytes(string.Format("CONNECT {0}:{1} HTTP/1.1{2}{3}", destination.Host, destination.Port, Environment.NewLine, Environment.NewLine));
            socket.Send(bytes);

            var buffer = new byte[1024];
            var receivedBytes = socket.Receive(buffer);
            var response = Encoding.ASCII.GetString(buffer, 0, receivedBytes);

            // Only the first reply read, up to 1024 bytes, is checked for status 200. The socket
            // is then handed over as the tunnel.
            if (!response.Contains(" 200 ")) throw new Exception(string.Format("Error connecting to proxy server {0}:{1}. Response: {2}", destination.Host, destination.Port, response));
            return new TcpClient { Client = socket };
        }
    }
}
