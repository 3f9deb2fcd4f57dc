/*
 * Serves HTTP through an HttpListener on a free loopback port, with one background loop that takes
 * requests one at a time. For each request the loop parses cookies, reads the body, records the
 * request under a lock, asks the handler for a status and body, and writes the answer. Requests
 * returns a copy of the record. Dispose closes the listener, which ends the loop's wait and so
 * ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Gandalf.Tests.Cloud
{
    /// <summary>
    /// Plays the cloud service on 127.0.0.1: records each request with its body and answers it
    /// with the status and JSON body the test's handler gives.
    /// </summary>
    internal sealed class TestCloudServer : IDisposable
    {
        public sealed record Request(string Method, string Path, NameValueCollection Headers, IReadOnlyDictionary<string, string> Cookies, string Body);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, (int Status, string Body)> _handler;
        private readonly List<Request> _requests = new List<Request>();

        public TestCloudServer(Func<Request, (int Status, string Body)> handler)
        {
            // Port 0 lets the OS pick a free port. The probe is stopped before HttpListener claims
            // the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            _handler = handler;
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public string Url { get; }

        public List<Request> Requests
        {
            // Returning a copy taken under the lock lets a test enumerate requests while the loop
            // is still adding new ones.
            get { lock (_requests) return _requests.ToList(); }
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once the listener is closed, this wait ends with an exception and the loop
                    // returns.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // The Cookie header is split into name/value pairs at the first '=' only, and
                // values are unescaped. For example "a=1; b=x%20y" gives { a: "1", b: "x y" }.
                var cookies = (context.Request.Headers["Cookie"] ?? "")
                    .Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => c.Trim().Split('=', 2))
                    .ToDictionary(c => c[0], c => Uri.UnescapeDataString(c[1]));
                string requestBody;
                using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                {
                    requestBody = await reader.ReadToEndAsync();
                }
                // The leading slash is trimmed from the path, so "/gnos/api/ros" becomes
                // "gnos/api/ros", which is the form the handlers switch on.
                var request = new Request(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Headers, cookies, requestBody);
                lock (_requests) _requests.Add(request);

                var (status, body) = _handler(request);
                context.Response.StatusCode = status;
                // A null body sends the status alone, with no content type.
                if (body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }

                // Closing the response sends it. Requests are handled one after another, so each
                // is answered before the next is read.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
