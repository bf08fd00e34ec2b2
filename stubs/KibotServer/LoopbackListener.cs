// Shared by the stand-in servers KibotServer and CalendarServer (linked into both): an HTTP listener
// on 127.0.0.1 that answers each request, one at a time on its own thread, with the text its owner
// gives for it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServers
{
    internal sealed class LoopbackListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerContext, string> _answer;

        /// <summary>Starts serving; port 0 takes a free one.</summary>
        public LoopbackListener(int port, Func<HttpListenerContext, string> answer)
        {
            _answer = answer;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Base address, e.g. "http://127.0.0.1:8080/".</summary>
        public string Address { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var bytes = Encoding.UTF8.GetBytes(_answer(context));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
