using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// JSON over HTTP against the cloud service at <see cref="BaseURI"/>. A non-success status does
    /// not throw here: it becomes a <see cref="ServiceException"/> that goes to
    /// <see cref="ErrorHandler"/> and is kept as the last service response, which
    /// <see cref="ValidateAndThrow{T}"/> then throws. A call that expects a
    /// <see cref="ServiceResponse"/> gets the failed response itself.
    /// </summary>
    public static class HttpHelperMethods
    {
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseCookies = false });

        private static IDictionary<string, string> _headers;

        /// <summary>
        /// The error of the last exchange; null after a successful one or after
        /// <see cref="ClearLastServiceResponse"/>.
        /// </summary>
        private static ServiceException _lastError;

        /// <summary>The cloud service URL that relative paths are resolved against.</summary>
        public static string BaseURI { get; private set; }

        /// <summary>
        /// Asked before each GNOS or Standard request for the access token to send, so that an
        /// expired token can be renewed first.
        /// </summary>
        public static Func<Task<string>> ValidateToken { get; set; }

        /// <summary>Told of every exchange that ends with a non-success status.</summary>
        public static Action<ServiceException> ErrorHandler { get; set; }

        public static void SetBaseURI(string baseURI)
        {
            SetBaseURI(baseURI, null);
        }

        /// <summary>Sets the service URL and the headers sent with every request to it.</summary>
        public static void SetBaseURI(string baseURI, IDictionary<string, string> headers)
        {
            BaseURI = baseURI;
            _headers = headers;
        }

        public static void ClearLastServiceResponse()
        {
            _lastError = null;
        }

        /// <summary>
        /// Throws the error of the last exchange, if it failed; otherwise returns the value.
        /// </summary>
        public static T ValidateAndThrow<T>(this T value)
        {
            var error = _lastError;
            if (error != null)
            {
                throw error;
            }

            return value;
        }

        public static Task<T> GetDataAsync<T>(string token, AuthenticationType authenticationType, string path, IDictionary<string, string> cookie = null)
        {
            return SendAsync<T>(HttpMethod.Get, token, authenticationType, BaseURI, path, _headers, cookie, null);
        }

        public static Task<TResult> PostDataAsync<TData, TResult>(string token, AuthenticationType authenticationType, string path, TData data)
        {
            return SendAsync<TResult>(HttpMethod.Post, token, authenticationType, BaseURI, path, _headers, null, JsonConvert.SerializeObject(data));
        }

        public static Task<TResult> PutDataAsync<TData, TResult>(string token, AuthenticationType authenticationType, string path, TData data)
        {
            return SendAsync<TResult>(HttpMethod.Put, token, authenticationType, BaseURI, path, _headers, null, JsonConvert.SerializeObject(data));
        }

        public static Task<T> DeleteDataAsync<T>(string token, AuthenticationType authenticationType, string path, IDictionary<string, string> cookie = null)
        {
            return SendAsync<T>(HttpMethod.Delete, token, authenticationType, BaseURI, path, _headers, cookie, null);
        }

        /// <summary>
        /// Asks the endpoint discovery service at <paramref name="discoveryURL"/> (not the base
        /// URI) for the endpoints under <paramref name="path"/>.
        /// </summary>
        public static Task<T> GetRegionalEndpointsAsync<T>(string discoveryURL, string path, string environment, string apiVersion)
        {
            if (string.IsNullOrWhiteSpace(discoveryURL))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "A discovery URL is needed to look up the regional endpoints");
            }

            if (!string.IsNullOrEmpty(environment))
            {
                path += "?environment=" + Uri.EscapeDataString(environment);
            }

            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(apiVersion))
            {
                headers["X-GN-API-Version"] = apiVersion;
            }

            return SendAsync<T>(HttpMethod.Get, null, AuthenticationType.None, discoveryURL, path, headers, null, null);
        }

        private static async Task<T> SendAsync<T>(HttpMethod method, string token, AuthenticationType authenticationType, string baseUri, string path, IDictionary<string, string> headers, IDictionary<string, string> cookie, string body)
        {
            if ((authenticationType == AuthenticationType.GNOS || authenticationType == AuthenticationType.Standard) && ValidateToken != null)
            {
                token = await ValidateToken();
            }

            var address = new Uri(new Uri(baseUri.EndsWith("/", StringComparison.Ordinal) ? baseUri : baseUri + "/"), path);
            using (var request = new HttpRequestMessage(method, address))
            {
                if (authenticationType != AuthenticationType.None && token != null)
                {
                    var scheme = authenticationType == AuthenticationType.Basic ? "Basic"
                        : authenticationType == AuthenticationType.Standard ? "Bearer" : "GNOS";
                    request.Headers.Authorization = new AuthenticationHeaderValue(scheme, token);
                }

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? string.Empty);
                    }
                }

                if (cookie != null && cookie.Count > 0)
                {
                    request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", cookie.Select(c => c.Key + "=" + Uri.EscapeDataString(c.Value ?? string.Empty))));
                }

                if (body != null)
                {
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                using (var response = await _client.SendAsync(request))
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var status = (int)response.StatusCode;

                    if (response.IsSuccessStatusCode)
                    {
                        _lastError = null;
                        var result = string.IsNullOrWhiteSpace(content) ? default(T) : JsonConvert.DeserializeObject<T>(content);
                        if (result is ServiceResponse ok && ok.Status == 0)
                        {
                            ok.Status = status;
                        }

                        return result;
                    }

                    var failed = ReadServiceResponse(content) ?? new ServiceResponse();
                    failed.Status = status;
                    var error = new ServiceException(response.StatusCode, response.ReasonPhrase ?? response.StatusCode.ToString(), failed.Messages);
                    _lastError = error;
                    ErrorHandler?.Invoke(error);

                    return failed is T failedResult ? failedResult : default(T);
                }
            }
        }

        private static ServiceResponse ReadServiceResponse(string content)
        {
            try
            {
                return string.IsNullOrWhiteSpace(content) ? null : JsonConvert.DeserializeObject<ServiceResponse>(content);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
