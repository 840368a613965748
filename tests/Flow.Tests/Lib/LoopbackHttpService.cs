using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Flow.Tests.Lib
{
    /// <summary>
    /// A web service for the tests on a free port of 127.0.0.1 (Root, without a closing slash):
    /// each request goes to Handle on a background thread, and its response is closed after.
    /// </summary>
    public abstract class LoopbackHttpService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Root;

        protected LoopbackHttpService()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        protected abstract void Handle(HttpListenerContext ctx);

        void Serve()
        {
            try
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    Handle(ctx);
                    ctx.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
