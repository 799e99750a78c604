// Stand-in for the web sites the scrapers read (Amazon, eBay, hotel sites, ...), which can't be
// reached here. A small HTTP server on 127.0.0.1 that answers proxy-style requests
// ("GET http://host/path HTTP/1.1") with pages from a folder, so the scrapers run unchanged through
// the default proxy (WebRequest.DefaultWebProxy, or http_proxy for the program).
//
// The folder holds urls.txt, one page a line:  URL <TAB> file [<TAB> content-type]
//   - URL is the full request URL; "POST URL" matches a POST, "POST URL|body" only that body.
//   - a URL ending in '*' matches every URL that starts with the rest.
//   - the content type defaults from the file's extension (.html text/html, .xml text/xml,
//     .js text/javascript, .json application/json, .jpg/.png/.gif image/*).
//   - a content type "redirect:LOCATION" answers 302 Found with that Location (relative or
//     absolute, sent as given); the file column is then unused (write "-").
// A URL it lacks gets 404 and a line in Missing (and on the console). A subclass (PaApiServer)
// answers its own URLs through Respond and hands the rest to the folder (none: 404).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SiteServer : IDisposable
    {
        private readonly string _folder;
        private readonly TcpListener _listener;
        private readonly List<string[]> _pages = new List<string[]>();
        private volatile bool _stopped;

        /// <summary>URLs asked for that the folder does not hold.</summary>
        public readonly List<string> Missing = new List<string>();

        /// <summary>Every request line served or refused, in order ("GET http://...").</summary>
        public readonly List<string> Requests = new List<string>();

        /// <param name="folder">the pages and their urls.txt; null for none</param>
        public SiteServer(string folder, int port = 0)
        {
            _folder = folder;
            foreach (string line in folder == null ? new string[0] : System.IO.File.ReadAllLines(Path.Combine(folder, "urls.txt")))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                {
                    _pages.Add(line.Split('\t'));
                }
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>A proxy pointing at this server.</summary>
        public WebProxy Proxy
        {
            get { return new WebProxy("127.0.0.1", Port); }
        }

        /// <summary>Starts serving; the server stops by itself after maxSeconds.</summary>
        public SiteServer Start(int maxSeconds = 600)
        {
            _listener.Start();
            new Thread(() => Serve(DateTime.Now.AddSeconds(maxSeconds))) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void Serve(DateTime until)
        {
            while (!_stopped && DateTime.Now < until)
            {
                TcpClient client;
                try
                {
                    // Dispose may stop the listener at any moment, so Pending can throw too.
                    if (!_listener.Pending())
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
            Dispose();
        }

        private void Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    while (Answer(stream))
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Answers one request; false when the connection ends.</summary>
        private bool Answer(NetworkStream stream)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
            {
                return false;
            }
            int length = 0;
            bool close = false;
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                if (colon < 0) continue;
                string name = header.Substring(0, colon).Trim().ToLowerInvariant();
                string value = header.Substring(colon + 1).Trim();
                if (name == "content-length") int.TryParse(value, out length);
                if (name == "connection" || name == "proxy-connection") close = value.Equals("close", StringComparison.OrdinalIgnoreCase);
            }
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) return false;
                read += n;
            }

            string[] parts = requestLine.Split(' ');
            string method = parts[0];
            string url = parts.Length > 1 ? parts[1] : string.Empty;
            lock (Requests) Requests.Add(method + " " + url);
            string status, type;
            byte[] content = Respond(method, url, Encoding.UTF8.GetString(body), out status, out type);
            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + content.Length
                          + "\r\nConnection: " + (close ? "close" : "keep-alive") + "\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            if (method != "HEAD")
            {
                stream.Write(content, 0, content.Length);
            }
            stream.Flush();
            return !close;
        }

        /// <summary>The content of the answer to one request, with its status line and type.</summary>
        protected virtual byte[] Respond(string method, string url, string body, out string status, out string type)
        {
            string[] page = Find(method, url, body);
            byte[] content;
            if (page == null)
            {
                lock (Missing) Missing.Add(method + " " + url);
                Console.WriteLine("[SiteServer] missing: " + method + " " + url);
                status = "404 Not Found";
                type = "text/plain";
                content = Encoding.ASCII.GetBytes("not found");
            }
            else if (page.Length > 2 && page[2].StartsWith("redirect:"))
            {
                status = "302 Found\r\nLocation: " + page[2].Substring("redirect:".Length);
                type = "text/plain";
                content = new byte[0];
            }
            else
            {
                status = "200 OK";
                type = page.Length > 2 ? page[2] : TypeOf(page[1]);
                content = System.IO.File.ReadAllBytes(Path.Combine(_folder, page[1]));
            }
            return content;
        }

        private string[] Find(string method, string url, string body)
        {
            string key = method == "POST" ? "POST " + url : url;
            return _pages.FirstOrDefault(p => method == "POST" && p[0] == key + "|" + body)
                   ?? _pages.FirstOrDefault(p => p[0] == key)
                   ?? _pages.FirstOrDefault(p => p[0].EndsWith("*") && key.StartsWith(p[0].TrimEnd('*')));
        }

        private static string TypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml": return "text/xml; charset=utf-8";
                case ".js": return "text/javascript; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".jpg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                default: return "text/html; charset=utf-8";
            }
        }

        private static string ReadLine(NetworkStream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') line.Add((byte)b);
            }
            if (b < 0 && line.Count == 0) return null;
            return Encoding.ASCII.GetString(line.ToArray());
        }

        /// <summary>
        /// Runs the stand-in as a program: stubs.exe FOLDER PORT [SECONDS [ITEMS ACCESSKEY SECRET]];
        /// with ITEMS it also answers the PA-API (PaApiServer) on the same port.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args[1]);
            SiteServer site = args.Length > 5 ? new PaApiServer(args[3], args[4], args[5], port, args[0]) : new SiteServer(args[0], port);
            using (var server = site.Start(args.Length > 2 ? int.Parse(args[2]) : 3600))
            {
                Console.WriteLine("[SiteServer] serving " + args[0] + " on 127.0.0.1:" + server.Port);
                while (!server._stopped) Thread.Sleep(500);
            }
        }
    }
}
