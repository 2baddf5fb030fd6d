// A plain stand-in for the player's backend server (a server that commands the players); it is not
// a rebuild of that server. It answers the player's POSTs by their db-uri-template header from JSON
// files in a data folder, serves media and update files from that folder, and records every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Backend
{
    public class BackendRequest
    {
        public string Method { get; set; }
        /// <summary>
        /// The path with its query string, as the client sent it.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The db-uri-template header value, or null when there is none.
        /// </summary>
        public string Template { get; set; }
        public string Body { get; set; }
    }

    public class BackendServer : IDisposable
    {
        private const string LicenceTemplate = "db_machinelicencegetbysso";
        private const string LicenceRefusal = "{\"DB_MachineLicenceGetBySSOResult\":{\"OmniAuthToken\":0,\"MachineName\":null,\"ErrorMessage\":\"LICENSE_NOT_EXIST_IN_OMNI\"}}";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly List<BackendRequest> _requests = new List<BackendRequest>();

        public BackendServer(int port, string dataFolder)
        {
            _dataFolder = dataFolder;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // The player's HttpClientHandler has UseDefaultCredentials; no challenge must be sent.
            _listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
        }

        /// <summary>
        /// A copy of every request received so far, oldest first.
        /// </summary>
        public List<BackendRequest> Requests
        {
            get { lock (_requests) { return new List<BackendRequest>(_requests); } }
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(ar);
                // Accept the next request at once, so a slow one does not hold up the rest.
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            try
            {
                Handle(context);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Backend: error answering " + context.Request.RawUrl + ": " + ex.Message);
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string template = request.Headers["db-uri-template"];
            lock (_requests)
            {
                _requests.Add(new BackendRequest { Method = request.HttpMethod, Path = request.RawUrl, Template = template, Body = body });
            }

            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && template != null)
            {
                if (template == LicenceTemplate)
                {
                    Answer(context.Response, Encoding.UTF8.GetBytes(LicenceRefusal), "application/json; charset=utf-8");
                }
                else
                {
                    Answer(context.Response, ReadData(Path.Combine(_dataFolder, template + ".json")), "application/json; charset=utf-8");
                }
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("downloadhandler.ashx", StringComparison.OrdinalIgnoreCase))
            {
                string mediaId = request.QueryString["ID"];
                Answer(context.Response, mediaId == null ? null : ReadData(Path.Combine(_dataFolder, "media", mediaId)), "application/octet-stream");
            }
            else if (request.HttpMethod == "GET")
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                Answer(context.Response, ReadData(Path.Combine(_dataFolder, "updates", name)), "application/octet-stream");
            }
            else
            {
                Answer(context.Response, null, null);
            }
        }

        private static byte[] ReadData(string file)
        {
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>
        /// Sends the bytes with status 200, or an empty 404 when they are null.
        /// </summary>
        private static void Answer(HttpListenerResponse response, byte[] data, string contentType)
        {
            if (data == null)
            {
                response.StatusCode = 404;
                response.ContentLength64 = 0;
            }
            else
            {
                response.StatusCode = 200;
                response.ContentType = contentType;
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            response.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Backend.exe <port> <data folder>");
                return;
            }
            using (var server = new BackendServer(int.Parse(args[0]), args[1]))
            {
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                // When stdin is closed (run in the background) it keeps running until killed.
                new Thread(() => { if (Console.ReadLine() != null) done.Set(); }) { IsBackground = true }.Start();
                server.Start();
                Console.WriteLine("Backend listening on http://127.0.0.1:" + args[0] + "/ with data from " + args[1] + "; Enter or Ctrl+C stops it.");
                done.WaitOne();
            }
        }
    }
}
