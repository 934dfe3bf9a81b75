/*
 * Stand-in for the licence server, for tests: an HTTP listener on 127.0.0.1 that answers every
 * request with the server's refusal "serial number not registered" (<error><errorcode>4</errorcode>).
 * It keeps each request line and body. UseAsProxy makes HttpWebRequest send every request here
 * (the setting WebRequest.DefaultWebProxy), so LicenseServer's named URLs are never contacted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SELVEREN.Tests.Part005
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const string Refusal = "<error><errorcode>4</errorcode></error>";

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread _thread;
        private IWebProxy _previousProxy;

        public RefusingLicenseServer()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public List<string> Requests { get; } = new List<string>();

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

                        lock (Requests)
                        {
                            Requests.Add(requestLine + "\n" + new string(body));
                        }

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
}
