// Stand-in for the cloud services: the HTTP listener that hands each request to the service
// that serves its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// One service of the backend: answers the requests whose path it serves.
    /// </summary>
    public interface IBackendService
    {
        /// <summary>
        /// Answers the request and returns true, or returns false when the path is not its own.
        /// </summary>
        bool Handle(HttpListenerContext context, string body);
    }

    /// <summary>
    /// HTTP server on 127.0.0.1 that routes requests to its services.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<IBackendService> _services;
        private Thread _thread;

        /// <summary>
        /// The data file's content; each service reads its own section.
        /// </summary>
        public JObject Data { get; }

        /// <summary>
        /// http://127.0.0.1:port/
        /// </summary>
        public string BaseUrl { get; }

        public BackendServer(int port, string dataFile)
        {
            Data = JObject.Parse(File.ReadAllText(dataFile));
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _services = new List<IBackendService>
            {
                new ProvisioningService(Data, Path.GetDirectoryName(Path.GetFullPath(dataFile)), BaseUrl),
                new MetricsService(Data),
                new OobeService(Data),
            };
        }

        /// <summary>
        /// Starts listening; requests are served on a background thread.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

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
                ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
            }
        }

        private void Dispatch(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                foreach (var service in _services)
                {
                    if (service.Handle(context, body))
                    {
                        return;
                    }
                }
                Reply(context, 404, "text/plain", "Not found");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Reply(context, 500, "text/plain", ex.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes a whole reply and closes it.
        /// </summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));
        }

        /// <summary>
        /// Writes a whole binary reply and closes it.
        /// </summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }
    }
}
