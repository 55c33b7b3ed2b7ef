/*
 * Static HTTP entry point: it keeps one shared DorrolixHttpClient, builds requests bound to it,
 * and runs the actual send for every DorrolixHttpClient. Send and SendAsync turn any failure while
 * sending into a DorrolixHttpResponseMessage that carries the exception, so callers check
 * IsSuccessStatusCode or IsInternetError instead of catching. The read variants chain a send with
 * the Read extensions, which give an empty string on failure.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeTo
{
    public static class DorrolixHttp
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every request without its own
        /// parent; it wraps a plain HttpClient, so NewHttpClient's TLS and size settings do not
        /// apply to it.
        /// </summary>
        private static readonly DorrolixHttpClient _httpClient = new DorrolixHttpClient();

        /// <summary>
        /// Returns a new client on each call; the caller owns and disposes it, for example after
        /// wrapping it with DorrolixHttpClient.New(httpClient).
        /// </summary>
        public static HttpClient NewHttpClient()
        {
            HttpClientHandler handler = new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13 // support tls1.3 (.NET 8+) and tls1.2 old platforms
            };

            // 10 * 1024 * 1024 is 10,485,760 bytes; a buffered body larger than that makes the
            // send fail, which Send reports through the response's exception.
            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30), // Prevents long delays
                MaxResponseContentBufferSize = 10 * 1024 * 1024 // 10MB
            };
        }

        /// <summary>
        /// Empty body, so every message routed here, including the exception chain logged by
        /// CheckExceptions, is discarded.
        /// </summary>
        internal static void DebugWriteLine(string message)
        {
        }

        public static DorrolixHttpClient GetClient()
        {
            return _httpClient;
        }

        public static HttpClient GetHttpClient()
        {
            return GetClient().GetHttpClient();
        }

        #region Send
        internal static DorrolixHttpResponseMessage Send(HttpClient _httpClient, HttpRequestMessage requestMessage, CancellationToken cancellationToken = default)
        {
            // Checked before the try, so a null request throws to the caller instead of becoming
            // an error response.
            if (requestMessage == null) throw new ArgumentNullException(nameof(requestMessage));

            // Stays this placeholder, with status code 0, when sending fails, so the returned
            // object is never null.
            DorrolixHttpResponseMessage responseMessage = DorrolixHttpResponseMessage.Empty;
            DebugWriteLine($"[DorrolixHttp] Sending: " + requestMessage.RequestUri);

            try
            {
                // Execute request
                responseMessage = new DorrolixHttpResponseMessage(_httpClient.Send(requestMessage, cancellationToken));
            }
            catch (HttpRequestException ex)
            {
                responseMessage.SetException(ex);
            }
            catch (Exception ex)
            {
                // Also catches cancellation, so a request stopped by WithTimeout or by
                // HttpClient.Timeout comes back with its exception set rather than throwing.
                responseMessage.SetException(ex);
            }

            return responseMessage;
        }

        internal static async Task<DorrolixHttpResponseMessage> SendAsync(HttpClient _httpClient, HttpRequestMessage requestMessage, CancellationToken cancellationToken = default)
        {
            if (requestMessage == null) throw new ArgumentNullException(nameof(requestMessage));

            DorrolixHttpResponseMessage responseMessage = DorrolixHttpResponseMessage.Empty;
            DebugWriteLine($"[DorrolixHttp] Sending: " + requestMessage.RequestUri);

            try
            {
                // Execute request asynchronously
                HttpResponseMessage resp = await _httpClient.SendAsync(requestMessage, cancellationToken);
                responseMessage = new DorrolixHttpResponseMessage(resp);
            }
            catch (HttpRequestException ex)
            {
                responseMessage.SetException(ex);
            }
            catch (Exception ex)
            {
                responseMessage.SetException(ex);
            }

            return responseMessage;
        }
        #endregion
        #region Send And Read
        internal static string SendAndRead(HttpClient _httpClient, HttpRequestMessage requestMessage)
        {
            // No cancellation token is passed here, so a timeout stored with WithTimeout is not
            // applied on this path.
            return Send(_httpClient, requestMessage).Read();
        }

        internal static async Task<string> SendAndReadAsync(HttpClient _httpClient, HttpRequestMessage requestMessage)
        {
            return await (await SendAsync(_httpClient, requestMessage)).ReadAsync();
        }
        #endregion



        #region Create Request
        /// <summary>
        /// Goes through the shared client, so the returned request already has it as parent.
        /// </summary>
        public static DorrolixHttpRequestMessage Request(HttpMethod method, string url)
        {
            return _httpClient.CreateRequest(method, url);
        }

        public static DorrolixHttpRequestMessage GET(string url)
        {
            return Request(HttpMethod.Get, url);
        }

        public static DorrolixHttpRequestMessage POST(string url)
        {
            return Request(HttpMethod.Post, url);
        }
        public static DorrolixHttpRequestMessage POST(string url, HttpContent httpContent)
        {
            return Request(HttpMethod.Post, url).WithContent(httpContent);
        }

        public static DorrolixHttpRequestMessage PUT(string url)
        {
            return Request(HttpMethod.Put, url);
        }

        public static DorrolixHttpRequestMessage DELETE(string url)
        {
            return Request(HttpMethod.Delete, url);
        }
        #endregion
    }
}
