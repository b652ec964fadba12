using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GameLauncher.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with one text and keeps the first request's body.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly TaskCompletionSource<string> body = new TaskCompletionSource<string>();

        public LocalServer(string answer)
        {
            Url = FreeUrl();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body.TrySetResult(context.Request.ContentType + "\n" + reader.ReadToEnd());
                    byte[] data = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; private set; }

        /// <summary>The content type, a line break, then the body of the first request.</summary>
        public string Received
        {
            get { return body.Task.Wait(5000) ? body.Task.Result : null; }
        }

        /// <summary>A URL on 127.0.0.1 whose port nothing listens on.</summary>
        public static string FreeUrl()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
