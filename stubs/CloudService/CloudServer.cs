// Stand-in for the maker's cloud service: the HTTP side (listener, routes, cookies, JSON bodies, errors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.Helpers;
using Newtonsoft.Json;

namespace CloudService
{
    /// <summary>
    /// One request as the app's HTTP helper sends it: parameters in one Cookie header, a JSON body,
    /// the token in the Authorization header.
    /// </summary>
    internal sealed class Call
    {
        public string Method { get; set; }

        public string Path { get; set; }

        public IDictionary<string, string> Cookies { get; set; }

        public string Body { get; set; }

        public string Scheme { get; set; }

        public string Credentials { get; set; }

        /// <summary>The sign-in the token belongs to; null on the calls made before sign-in.</summary>
        public Session Session { get; set; }

        public string Cookie(string name) => Cookies.TryGetValue(name, out var value) && value.Length > 0 ? value : null;

        public T Read<T>()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Body ?? "") ?? throw CloudError.BadRequest("The request has no body");
            }
            catch (JsonException e)
            {
                throw CloudError.BadRequest("The body is not valid JSON: " + e.Message);
            }
        }
    }

    /// <summary>A refusal, sent as the service's error form: {"Messages":{"CODE":"text"}}.</summary>
    internal sealed class CloudError : Exception
    {
        public CloudError(HttpStatusCode status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public HttpStatusCode Status { get; }

        public string Code { get; }

        public static CloudError BadRequest(string message) => new CloudError(HttpStatusCode.BadRequest, "BadRequest", message);

        /// <summary>What the app reads as "no data" (its wrapper answers default for RT_2105).</summary>
        public static CloudError NotFound(string message) => new CloudError(HttpStatusCode.NotFound, "RT_2105", message);
    }

    internal sealed class CloudServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, (Func<Call, object> Handler, bool Anonymous)> _routes = new Dictionary<string, (Func<Call, object>, bool)>(StringComparer.OrdinalIgnoreCase);
        private readonly Store _store;
        private readonly SignIn _signIn;
        private readonly VideoService _video;

        public CloudServer(int port, string dataFolder)
        {
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _store = Store.Load(dataFolder);
            var clinic = new Clinic(dataFolder);
            _signIn = new SignIn(_store);
            _signIn.Map(this);
            var devices = new Devices(_store, clinic);
            devices.Map(this);
            new RemoteServices(_store, clinic, devices).Map(this);
            new Rendezvous(_store, clinic).Map(this);
            _video = new VideoService(_store, clinic);
            DataFolder = dataFolder;
        }

        public string Url { get; }

        public string DataFolder { get; }

        /// <summary>
        /// Adds a call. Every call but the anonymous ones needs a valid access token: "GNOS" on
        /// the gnos paths, "Bearer" on the others.
        /// </summary>
        public void Map(string method, string path, Func<Call, object> handler, bool anonymous = false)
        {
            _routes[method + " " + path] = (handler, anonymous);
        }

        public void Start()
        {
            _listener.Start();
            Console.WriteLine("Cloud service on {0}, data in {1}", Url, DataFolder);
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => AnswerAsync(context));
            }
        }

        private async Task AnswerAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.IsWebSocketRequest && request.Url.AbsolutePath.Trim('/') == VideoService.Path)
            {
                await _video.ServeAsync(context);
                return;
            }

            var call = new Call
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath.Trim('/'),
                Cookies = (request.Headers["Cookie"] ?? "")
                    .Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => c.Trim().Split('=', 2))
                    .GroupBy(c => c[0], StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(c => c.Key, c => Uri.UnescapeDataString(c.Last().Length > 1 ? c.Last()[1] : ""), StringComparer.OrdinalIgnoreCase),
            };
            var authorization = (request.Headers["Authorization"] ?? "").Split(' ', 2);
            call.Scheme = authorization[0];
            call.Credentials = authorization.Length > 1 ? authorization[1].Trim() : null;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                call.Body = await reader.ReadToEndAsync();
            }

            int status;
            string body;
            try
            {
                if (!_routes.TryGetValue(call.Method + " " + call.Path, out var route))
                {
                    throw new CloudError(HttpStatusCode.NotFound, "NotFound", $"No call {call.Method} {call.Path}");
                }

                object result;
                lock (_store)
                {
                    if (!route.Anonymous)
                    {
                        call.Session = _signIn.Authenticate(call);
                    }

                    result = route.Handler(call);
                    _store.Save();
                }

                status = result is ServiceResponse response ? response.Status : 200;
                body = JsonConvert.SerializeObject(result);
            }
            catch (CloudError e)
            {
                status = (int)e.Status;
                body = JsonConvert.SerializeObject(new ServiceResponse { Status = status, Messages = new Dictionary<string, string> { [e.Code] = e.Message } });
            }
            catch (Exception e)
            {
                status = 500;
                body = JsonConvert.SerializeObject(new ServiceResponse { Status = status, Messages = new Dictionary<string, string> { ["InternalError"] = e.Message } });
            }

            Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, call.Method, call.Path, status);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Ends the service: calls and sessions still under way write nothing more to its folder.
        /// </summary>
        public void Dispose()
        {
            _listener.Close();
            lock (_store)
            {
                _store.Close();
            }
        }
    }
}
