// Stand-in servers for this machine: the HTTP loop that the update server replacement and the
// account server stand-in share. Each listens on the address it is given, 127.0.0.1 in runs and tests.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Servers
{
    public abstract class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected StubServer(string url)
        {
            Url = url.TrimEnd('/');
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>
        /// A free port on 127.0.0.1, for tests that start their own server.
        /// </summary>
        public static string FreeLocalUrl()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Answers one request: the path without the query, the query and form values together,
        /// and the response to fill.
        /// </summary>
        protected abstract void Handle(string path, NameValueCollection values, HttpListenerResponse response);

        private void Serve()
        {
            while (_listener.IsListening)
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

                var request = context.Request;
                var values = new NameValueCollection(request.QueryString);
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        values.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }

                try
                {
                    lock (this)
                        Handle(request.Url.AbsolutePath, values, context.Response);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Write(context.Response, e.Message);
                }
                context.Response.Close();
            }
        }

        protected static void Write(HttpListenerResponse response, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
