/*
 * Sends HTTP requests through one shared HttpClient and turns each answer into a Response that
 * holds the status code, a connection status, the raw body and, on success, the body read as the
 * caller's type. A call builds its URL (BuildUrl, then WithData), adds the session cookie or
 * bearer header from App.JSESSION (CreateRequest), and goes through Send or the download path.
 * Those paths check connectivity, apply the per-call timeout and turn cancellations and other
 * exceptions into ConnectionStatus values. GetJsessionId and RefreshJssesionID store the new
 * session in App.JSESSION, and every later request reads it there; until one of them succeeds,
 * calls go out without the cookie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using altavel.Data;
using altavel.Models.Cloud;
using altavel.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace altavel.Services.Implementations
{
    /// <summary>
    /// Calls the portal's routes (relative endpoints), the documents API (isSecondApi) and absolute
    /// API addresses, with the session cookie, and reads the answers into Response objects.
    /// </summary>
    public class RestService : IRestService
    {
        /// <summary>
        /// Connected is the default and stays set for any answer, successful or not. The other
        /// values are set only when no answer was read.
        /// </summary>
        public enum ConnectionStatus
        {
            Connected,
            NoInternetConnection,
            Timeout,
            Error
        }

        /// <summary>
        /// Added as the Token header only when GetResponse gets useHardcodedValue.
        /// </summary>
        private const string FixedApiToken = "<TOKEN>";

        /// <summary>
        /// UseCookies is off, so the handler uses no cookie container and sends the Cookie header
        /// from CreateRequest as written. The client is static, so every instance shares it.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false })
        {
            // The client never times out on its own; each call's CancellationTokenSource sets the
            // limit.
            Timeout = Timeout.InfiniteTimeSpan
        };

        /// <summary>
        /// Keyed by the full URL, data query included, and holds raw bodies. It lives in memory per
        /// instance and is never trimmed.
        /// </summary>
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>
        /// Read on every call, so a change to App.TestEnvironment applies from the next request on.
        /// </summary>
        private static string PortalBase => App.TestEnvironment ? "https://stage.portal.example/" : "https://portal.example/";

        private static string DocumentsBase => App.TestEnvironment ? "https://documents.vendor.example/stage/" : "https://documents.vendor.example/";

        /// <summary>
        /// Any network access other than Internet, such as constrained or local access, counts as
        /// offline.
        /// </summary>
        private static bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        #region IRestService

        public Task<Response> GetBasic<T>(string endpoint, string data = "")
        {
            // The basic calls skip the session cookie and allow 20 seconds.
            return GetResponse<T>(endpoint, 20000, false, data);
        }

        public Task<Response> PostBasic<T>(string endpoint, HttpContent content = null)
        {
            return PostResponse<T>(endpoint, 20000, false, content);
        }

        public async Task<Response> GetResponse<T>(string endpoint, int timeOut = 20000, bool JSessionIdAdded = true, string data = "", bool isSecondApi = false, bool withoutBase = false, bool isRoute = false, bool cache = false, bool useHardcodedValue = false, bool customTokenUrl = false)
        {
            // Example: endpoint "a/b" with data "x y" becomes PortalBase + "a/b?data=x%20y".
            var url = WithData(BuildUrl(endpoint, isSecondApi, withoutBase), data);
            var request = CreateRequest(HttpMethod.Get, url, JSessionIdAdded, customTokenUrl, null);
            if (useHardcodedValue)
            {
                request.Headers.Add("Token", FixedApiToken);
            }

            var response = await Send<T>(request, timeOut, false);

            // A remembered answer stands in for a call that could not be made.
            if (cache)
            {
                if (response.Object != null)
                {
                    _cache[url] = response.HttpResponse.ResponseMsg;
                }
                else if (_cache.TryGetValue(url, out var body))
                {
                    // Any null Object (offline, timeout, failed status or unreadable body) falls
                    // back to the cached body. StatusCode and RestStatus still describe the failed
                    // attempt.
                    response.HttpResponse.ResponseMsg = body;
                    response.Object = Read<T>(body);
                }
            }

            return response;
        }

        public Task<Response> PostResponse<T>(string endpoint, int timeOut = 20000, bool JSessionIdAdded = true, HttpContent content = null, bool isSecondApi = false, bool withoutBase = false, bool withHeaders = false, Dictionary<string, string> HeadersValue = null, bool isRoute = false, HttpContent httpContent = null, bool errorResp = false, bool customTokenUrl = false)
        {
            // content wins over httpContent when both are given; if both are null, no body is
            // sent.
            var request = CreateRequest(HttpMethod.Post, BuildUrl(endpoint, isSecondApi, withoutBase), JSessionIdAdded, customTokenUrl, content ?? httpContent);
            if (withHeaders && HeadersValue != null)
            {
                foreach (var header in HeadersValue)
                {
                    // The typed header checks are skipped here, and a name that is already present
                    // gets the value appended.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            // Only POST passes errorResp, so only POST callers can read the body of a failed
            // answer.
            return Send<T>(request, timeOut, errorResp);
        }

        /// <summary>
        /// Works like Send but keeps the body as bytes. The bytes are copied into a MemoryStream
        /// before the answer is disposed, so the stream stays readable afterward.
        /// </summary>
        public async Task<Response> GetDownloadResponse<T>(string endpoint, int timeOut, bool JSessionIdAdded, string data = "", bool isSecondApi = false, bool withoutBase = false, bool isRoute = false)
        {
            var response = new Response();
            if (!IsOnline)
            {
                response.HttpResponse.RestStatus = ConnectionStatus.NoInternetConnection;
                return response;
            }

            var request = CreateRequest(HttpMethod.Get, WithData(BuildUrl(endpoint, isSecondApi, withoutBase), data), JSessionIdAdded, false, null);
            try
            {
                using (var cancellation = new CancellationTokenSource(timeOut))
                using (var answer = await Client.SendAsync(request, cancellation.Token))
                {
                    response.HttpResponse.StatusCode = answer.StatusCode;
                    if (answer.IsSuccessStatusCode)
                    {
                        // A failed status leaves Object null and keeps no body.
                        response.Object = new MemoryStream(await answer.Content.ReadAsByteArrayAsync());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                response.HttpResponse.RestStatus = ConnectionStatus.Timeout;
            }
            catch (Exception)
            {
                response.HttpResponse.RestStatus = ConnectionStatus.Error;
            }

            return response;
        }

        public HttpContent CreateHttpContent(object dataObject)
        {
            // Form fields named as the object serializes to JSON; nested values are sent as JSON.
            var fields = JObject.FromObject(dataObject).Properties()
                .Where(x => x.Value.Type != JTokenType.Null)
                .Select(x => new KeyValuePair<string, string>(x.Name, x.Value is JValue value ? Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) : x.Value.ToString(Formatting.None)));
            // Example: { Name = "A", Count = 2, Tags = null } gives Name=A&Count=2, and Tags is
            // dropped. Numbers use the invariant culture, so 1.5 is sent as "1.5" on any device.
            return new FormUrlEncodedContent(fields);
        }

        public HttpContent CreateHttpJsonContent(object dataObject)
        {
            // Default Newtonsoft settings write null properties as null instead of leaving them
            // out, unlike the form version.
            return new StringContent(JsonConvert.SerializeObject(dataObject), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Exchanges a sign-in access token for a portal session, which becomes App.JSESSION.
        /// </summary>
        public async Task<Response> GetJsessionId(int timeOut, string token)
        {
            // Sent without the cookie, because the access token is the credential. This skips
            // BuildUrl, so it always goes to the portal base.
            var request = CreateRequest(HttpMethod.Post, PortalBase + "GetJsessionId", false, false, null);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // ReadSession replaces Object with the stored SessionInfo, or with null when no
            // session id came back.
            return ReadSession(await Send<SessionAnswer>(request, timeOut, false));
        }

        public async Task<bool> RefreshJssesionID()
        {
            // Sends the current session cookie; on success, App.JSESSION is replaced with the new
            // id.
            var request = CreateRequest(HttpMethod.Post, PortalBase + "RefreshJssesionID", true, false, null);
            var response = ReadSession(await Send<SessionAnswer>(request, 20000, false));
            return response.Object != null;
        }

        public async Task<bool> IsServerConnetion(string userEmail)
        {
            // A 10-second probe. Offline, a timeout or any status other than OK reads as no
            // connection.
            var response = await GetResponse<object>("myib-route?url=/User.svc/details/" + userEmail, 10000);
            return response.HttpResponse.StatusCode == HttpStatusCode.OK;
        }

        public async Task<string> GetUserResponse(string endpoint, int timeOut)
        {
            // With T as string, Read returns the raw body, so this is null whenever Send got no
            // success status.
            var response = await GetResponse<string>(endpoint, timeOut);
            return response.Object as string;
        }

        #endregion

        #region Private

        private static string BuildUrl(string endpoint, bool isSecondApi, bool withoutBase)
        {
            // Absolute addresses skip the base, whatever isSecondApi says.
            if (withoutBase || endpoint.StartsWith("http://") || endpoint.StartsWith("https://"))
            {
                return endpoint;
            }

            return (isSecondApi ? DocumentsBase : PortalBase) + endpoint;
        }

        private static string WithData(string url, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return url;
            }

            // Appends with "&" when the URL already has a query.
            return url + (url.Contains("?") ? "&" : "?") + "data=" + Uri.EscapeDataString(data);
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string url, bool jSessionIdAdded, bool customTokenUrl, HttpContent content)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            // A null App.JSESSION or an empty id means neither the cookie nor the bearer header is
            // added.
            var sessionId = App.JSESSION?.JSessionId;
            if (jSessionIdAdded && !string.IsNullOrEmpty(sessionId))
            {
                request.Headers.Add("Cookie", "JSESSIONID=" + sessionId);
            }

            if (customTokenUrl && !string.IsNullOrEmpty(sessionId))
            {
                // When both flags are set, the session id goes out as a cookie and as a bearer
                // token.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sessionId);
            }

            return request;
        }

        private static async Task<Response> Send<T>(HttpRequestMessage request, int timeOut, bool errorResp)
        {
            var response = new Response();
            if (!IsOnline)
            {
                // Returns before any request is made; StatusCode stays at its default of 0.
                response.HttpResponse.RestStatus = ConnectionStatus.NoInternetConnection;
                return response;
            }

            try
            {
                // SendAsync buffers the whole body by default, so this token limits receiving as
                // well as sending.
                using (var cancellation = new CancellationTokenSource(timeOut))
                using (var answer = await Client.SendAsync(request, cancellation.Token))
                {
                    // Read before the status check, so a failed body can still be handed back when
                    // errorResp is set.
                    var body = await answer.Content.ReadAsStringAsync();
                    response.HttpResponse.StatusCode = answer.StatusCode;
                    if (answer.IsSuccessStatusCode)
                    {
                        response.HttpResponse.ResponseMsg = body;
                        response.Object = Read<T>(body);
                    }
                    else if (errorResp)
                    {
                        response.HttpResponse.ResponseMsg = body;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Timeouts surface as OperationCanceledException (TaskCanceledException derives
                // from it), which is how they are told apart from other failures.
                response.HttpResponse.RestStatus = ConnectionStatus.Timeout;
            }
            catch (Exception)
            {
                // Every other exception becomes Error, with no body and StatusCode left at 0.
                response.HttpResponse.RestStatus = ConnectionStatus.Error;
            }

            return response;
        }

        private static object Read<T>(string body)
        {
            if (typeof(T) == typeof(string))
            {
                // The body is returned unparsed, so a JSON string literal keeps its quotes.
                return body;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException)
            {
                // Only JsonException is caught. Malformed JSON gives a null Object while
                // StatusCode still shows success.
                return null;
            }
        }

        private static Response ReadSession(Response response)
        {
            // An empty session id counts as failure, as does a body that failed to deserialize.
            if (response.Object is SessionAnswer answer && !string.IsNullOrEmpty(answer.JSessionId))
            {
                // ExpiresIn is in seconds: 3600 becomes a one-hour TimeSpan.
                App.JSESSION = new SessionInfo { JSessionId = answer.JSessionId, sessionExpiresAt = TimeSpan.FromSeconds(answer.ExpiresIn) };
                response.Object = App.JSESSION;
            }
            else
            {
                response.Object = null;
            }

            return response;
        }

        /// <summary>
        /// Private shape of the session endpoints' JSON. Newtonsoft matches these names to the JSON
        /// keys, ignoring case.
        /// </summary>
        private class SessionAnswer
        {
            public string JSessionId { get; set; }

            public int ExpiresIn { get; set; }
        }

        #endregion
    }
}
