/*
 * Stand-in for the licence server (see README): an HTTP listener on 127.0.0.1 that answers every
 * request with the server's refusal "serial number not registered" (<error><errorcode>4</errorcode>).
 * It never answers with a licence. It keeps each request line and body. A caller reaches it through
 * the proxy setting (WebRequest.DefaultWebProxy; UseAsProxy sets it in this process), so
 * LicenseServer's named URLs are never contacted.
 * Usage: LicenseServer.exe [port]   (prints its URL, then each request)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LicenseServerStandIn
{
    /// <summary>
    /// The constructor starts the loopback listener and a background thread running Serve. Serve
    /// handles one connection at a time: it reads the request line, the headers and a body of the
    /// Content-Length size (none without that header), then records the request under a lock. It
    /// then sends the fixed refusal and closes the connection. Dispose stops the listener, and
    /// Serve ends on the exception this causes.
    /// </summary>
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const string Refusal = "<error><errorcode>4</errorcode></error>";

        private readonly TcpListener _listener;
        private readonly Thread _thread;
        private IWebProxy _previousProxy;

        public RefusingLicenseServer(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public List<string> Requests { get; } = new List<string>();

        public Action<string> RequestReceived { get; set; }

        public Uri Url => new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/");

        public void UseAsProxy()
        {
            _previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(Url);
        }

        public void Dispose()
        {
            if (_previousProxy != null)
            {
                WebRequest.DefaultWebProxy = _previousProxy;
            }

            _listener.Stop();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string requestLine = reader.ReadLine();
                        int length = 0;
                        string header;
                        while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                        {
                            if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            {
                                length = int.Parse(header.Substring(15).Trim());
                            }
                        }

                        var body = new char[length];
                        for (int read = 0; read < length;)
                        {
                            read += reader.Read(body, read, length - read);
                        }

                        string request = requestLine + "\n" + new string(body);
                        lock (Requests)
                        {
                            Requests.Add(request);
                        }

                        RequestReceived?.Invoke(request);

                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " +
                                                               Refusal.Length + "\r\nConnection: close\r\n\r\n" + Refusal);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new RefusingLicenseServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            server.RequestReceived = request => Console.WriteLine(request + "\n-> refused");
            Console.WriteLine("Licence server stand-in on " + server.Url + ", refusing every request");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
