// Stands in for the author's notice server that MiroLix.WinForm.ServerContact polls: an HTTP
// responder on 127.0.0.1 that answers every GET with the notice it was given (a SecureXml
// document, encrypted by the caller with its own key). It serves no licence or activation.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public sealed class NoticeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _notice;

        /// <summary>Starts serving notice at Uri on a free port of 127.0.0.1.</summary>
        public NoticeServer(byte[] notice)
        {
            _notice = notice;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri = new Uri("http://127.0.0.1:" + port + "/notice.xml");
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public Uri Uri { get; }

        private void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                using (HttpListenerResponse response = context.Response)
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = _notice.Length;
                    response.OutputStream.Write(_notice, 0, _notice.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
