/*
 * Fluent HTTP layer: DorrolixHttpClient wraps an HttpClient and hands out
 * DorrolixHttpRequestMessage objects bound to it; each builder method changes the request and
 * returns the same instance so calls chain. Send or SendAsync passes the request to the static
 * DorrolixHttp sender, falling back to the shared client when no parent was set. A per-request
 * timeout is stored on the request and applied as a cancellation token only at send time. Results
 * come back as DorrolixHttpResponseMessage, which mirrors the real response or, on failure, holds
 * the exception and an internet-error flag; string extensions read bodies and edit URL query
 * strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GarmeTo
{

    public static class DorrolixHttpResponseExtension
    {
        private const int MaxLogContentLength = 100; // Max chars to log

        /// <summary>
        /// Extracts the response content as a string.
        /// </summary>
        public static string Read(this HttpResponseMessage response)
        {
            try
            {
                // StreamReader picks the encoding from a byte order mark and otherwise assumes
                // UTF-8, ignoring any charset in the Content-Type header; disposing it also
                // disposes the content stream.
                using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    string content = reader.ReadToEnd();

                    return content;
                }
            }
            catch (Exception)
            {
            }

            // Reached when reading throws for any reason, so callers cannot tell a failed read
            // from an empty body.
            return string.Empty;
        }

        /// <summary>
        /// Extracts the response content asynchronously as a string.
        /// </summary>
        public static async Task<string> ReadAsync(this HttpResponseMessage response)
        {
            try
            {
                Stream stream = await response.Content.ReadAsStreamAsync();
                using (StreamReader reader = new StreamReader(stream))
                {
                    string content = await reader.ReadToEndAsync();

                    return content;
                }
            }
            catch (Exception)
            {
            }

            // Same contract as Read: any failure while reading yields an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Adds one or more query parameters to the request URL.
        /// Existing parameters with the same key will be overridden.
        /// </summary>
        public static string AppendQueryParam(this string url, params (string paramName, string paramValue)[] parameters)
        {
            // Parse the existing query string
            var uriBuilder = new UriBuilder(url);
            // UriBuilder treats a url without a scheme as http; the parsed collection URL-decodes
            // values and its ToString encodes them again.
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            // Add or override the parameters
            foreach (var (paramName, paramValue) in parameters)
            {
                if (!string.IsNullOrEmpty(paramValue)) // Skip empty values
                    query[paramName] = paramValue;
            }

            // Reconstruct the URL with the updated query string
            uriBuilder.Query = query.ToString();
            string updatedUrl = uriBuilder.Uri.ToString();
            return updatedUrl;
        }

        public static string RemoveQueryParam(this string url, string keyToRemove)
        {
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            // Removing a key that is not present changes nothing, but the URL is still rebuilt
            // through UriBuilder.
            query.Remove(keyToRemove);

            uriBuilder.Query = query.ToString();
            string modifiedUrl = uriBuilder.Uri.ToString();
            
            return modifiedUrl;
        }
    }

    /// <summary>
    /// Response type that either mirrors a real HttpResponseMessage or, as the status-0 placeholder
    /// from Empty, carries a send failure.
    /// </summary>
    public class DorrolixHttpResponseMessage : HttpResponseMessage
    {

        /// <summary>
        /// Null unless SetException was called, which the static senders do only when sending
        /// throws.
        /// </summary>
        public Exception exception { get; private set; }

        /// <summary>
        /// Sets the exception and checks if it's an internet-related issue.
        /// </summary>
        internal void SetException(Exception exception)
        {
            this.exception = exception;
            // Runs on every call, so a later exception replaces both the stored exception and the
            // flag.
            CheckExceptions(exception);
        }

        /// <summary>
        /// Checks through the ex and any inner exception for a host-not-found socket error or 443.
        /// </summary>
        private void CheckExceptions(Exception ex)
        {
            bool hasInternetFault = false;
            while (ex != null)
            {
                // Once one exception in the chain qualifies, later ones are only logged; the walk
                // still goes down to the innermost exception.
                if (!hasInternetFault)
                {
                    if (ex is System.Net.Sockets.SocketException socketException)
                    {
                        // Only SocketException levels are tested, so an HttpRequestException
                        // counts only through a socket error nested inside it; a host lookup
                        // failure or a message mentioning 443 sets the flag.
                        hasInternetFault = socketException.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || ex.Message.Contains("443");
                    }
                }

                DorrolixHttp.DebugWriteLine($"[DorrolixHttp] Exceptions: {ex.Message}");
                ex = ex.InnerException;
            }

            // Assigned after the walk, so a chain with no matching socket error leaves it false.
            this.IsInternetError = hasInternetFault;
        }

        /// <summary>
        /// Returns the same instance so the flag can be captured inline, e.g. var r =
        /// req.Send().OutInternetError(out bool offline);
        /// </summary>
        public DorrolixHttpResponseMessage OutInternetError(out bool isInternetError)
        {
            isInternetError = IsInternetError;
            return this;
        }

        public bool IsInternetError { get; private set; }

        /// <summary>
        /// Hides rather than overrides the base property, so it applies only when the object is
        /// typed as DorrolixHttpResponseMessage; through an HttpResponseMessage reference the
        /// exception is not considered.
        /// </summary>
        public bool IsSuccessStatusCode { get
            {
                return base.IsSuccessStatusCode && this.exception == null;
            } 
        }

        public DorrolixHttpResponseMessage() {
            // Status 0 lies outside 200–299, so a placeholder never reports success even before an
            // exception is attached.
            this.StatusCode = (HttpStatusCode)0;
        }

        /// <summary>
        /// Takes over the source's content object itself, so disposing this response or the source
        /// disposes the shared body; the source is not disposed here.
        /// </summary>
        public DorrolixHttpResponseMessage(HttpResponseMessage source) : base(source.StatusCode)
        {
            // Copy Status Code
            this.StatusCode = source.StatusCode;
            this.ReasonPhrase = source.ReasonPhrase;
            this.Version = source.Version;

            // Copy Request Message
            this.RequestMessage = source.RequestMessage;

            // Copy Content (if any)
            this.Content = source.Content;

            // Copy Headers
            foreach (var header in source.Headers)
                this.Headers.TryAddWithoutValidation(header.Key, header.Value);

            // Copy Trailing Headers (Only if the source message has them)
            foreach (var trailingHeader in source.TrailingHeaders)
                this.TrailingHeaders.TryAddWithoutValidation(trailingHeader.Key, trailingHeader.Value);
        }

        /// <summary>
        /// Builds a new placeholder on every access, so failure state set on one never carries into
        /// another send.
        /// </summary>
        public static DorrolixHttpResponseMessage Empty { get { return new DorrolixHttpResponseMessage(); } }
    }

    public class DorrolixHttpRequestMessage : HttpRequestMessage
    {
        /// <summary>
        /// Set by SetParent or filled in on first send with the shared client; once set, later
        /// sends keep using it.
        /// </summary>
        private DorrolixHttpClient? _parent;
        /// <summary>
        /// Stays null unless WithTimeout is called; only the client's own timeout applies then.
        /// </summary>
        private TimeSpan? _timeout;
        /// <summary>
        /// Private constructors force creation through the static factories or a
        /// DorrolixHttpClient.
        /// </summary>
        private DorrolixHttpRequestMessage() : base() { }
        private DorrolixHttpRequestMessage(HttpMethod method, Uri requestUri) : base(method, requestUri)  { }
        private DorrolixHttpRequestMessage(HttpMethod method, string requestUri) : base(method, requestUri) { }


        #region Request Message Constructors
        public static DorrolixHttpRequestMessage Request(HttpMethod method, string url)
        {
            return new DorrolixHttpRequestMessage(method, url);
        }
        /// <summary>
        /// These factories leave the parent unset, so the request goes over the shared DorrolixHttp
        /// client unless SetParent is called.
        /// </summary>
        public static DorrolixHttpRequestMessage GET(string url)
        {
            return new DorrolixHttpRequestMessage(HttpMethod.Get, url);
        }
        public static DorrolixHttpRequestMessage POST(string url)
        {
            return new DorrolixHttpRequestMessage(HttpMethod.Post, url);
        }
        public static DorrolixHttpRequestMessage PUT(string url)
        {
            return new DorrolixHttpRequestMessage(HttpMethod.Put, url);
        }
        public static DorrolixHttpRequestMessage DELETE(string url)
        {
            return new DorrolixHttpRequestMessage(HttpMethod.Delete, url);
        }
        public DorrolixHttpRequestMessage SetParent(DorrolixHttpClient parent)
        {
            this._parent = parent;
            return this;
        }
        #endregion

        public DorrolixHttpRequestMessage AddHeader(string name, string value)
        {
            // Headers.Add validates the name, so content headers such as Content-Type throw here;
            // they belong on the Content set by WithContent or WithJsonContent.
            this.Headers.Add(name, value);
            return this;
        }

        public DorrolixHttpRequestMessage WithHeaders(Dictionary<string, string> headers)
        {
            foreach (var header in headers)
            {
                // Same validation as AddHeader; adding a name already present adds another value
                // instead of replacing the first.
                this.Headers.Add(header.Key, header.Value);
            }
            return this;
        }

        public DorrolixHttpRequestMessage WithUserAgent(string value)
        {
            // ParseAdd appends product tokens to any existing User-Agent and throws on text it
            // cannot parse.
            this.Headers.UserAgent.ParseAdd(value);
            return this;
        }

        /// <summary>
        /// Example: 2000 lets the send run for at most two seconds before it is cancelled; the
        /// cancellation then surfaces as the response's exception, not as a thrown error.
        /// </summary>
        public DorrolixHttpRequestMessage WithTimeout(int milliseconds)
        {
            // Stored only; it is applied to this request at send time.
            this._timeout = TimeSpan.FromMilliseconds(milliseconds);
            return this;
        }

        public DorrolixHttpRequestMessage WithHeaders(params (string name, string value)[] headers)
        {
            foreach (var header in headers)
            {
                this.Headers.Add(header.name, header.value);
            }
            return this;
        }

        // 🔹 Set authorization token (Bearer, Custom)
        public DorrolixHttpRequestMessage WithBearerToken(string token)
        {
            return WithAuthorizationToken("Bearer", token);
        }

        public DorrolixHttpRequestMessage WithAuthorizationToken(string scheme, string token)
        {
            // Replaces any Authorization header set earlier, so only the last scheme and token are
            // sent.
            this.Headers.Authorization = new AuthenticationHeaderValue(scheme, token);
            return this;
        }

        // 🔹 Add JSON content
        public DorrolixHttpRequestMessage WithJsonContent(string json)
        {
            // Replaces any earlier content; the body is sent as UTF-8 with Content-Type
            // application/json; charset=utf-8.
            this.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return this;
        }

        // 🔹 Set request content
        public DorrolixHttpRequestMessage WithContent(HttpContent content)
        {
            this.Content = content;
            return this;
        }

        private void SetOrAddQueryParameters(Dictionary<string, string> parameters)
        {
            // Throws before any change, so a request with no address is left untouched.
            if (this.RequestUri == null)
                throw new InvalidOperationException("RequestUri must be set before adding search parameters.");

            var uriBuilder = new UriBuilder(this.RequestUri);

            // Extract existing query parameters (if any)
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            // Override or add new parameters
            foreach (var param in parameters)
            {
                query[param.Key] = param.Value;
            }

            // Reconstruct the query string and update the RequestUri
            uriBuilder.Query = query.ToString();
            this.RequestUri = uriBuilder.Uri;
        }

        /// <summary>
        /// Adds multiple search parameters to the URL.
        /// If a parameter already exists, it is overridden.
        /// </summary>
        /// <param name="parameters">Dictionary containing key-value pairs.</param>
        /// <returns>The updated DorrolixHttpRequestMessage.</returns>
        public DorrolixHttpRequestMessage WithSearchParameters(Dictionary<string, string> parameters)
        {
            SetOrAddQueryParameters(parameters);
            return this;
        }

        /// <summary>
        /// Adds a single search parameter to the URL.
        /// If the parameter already exists, it is overridden.
        /// </summary>
        /// <param name="key">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>The updated DorrolixHttpRequestMessage.</returns>
        public DorrolixHttpRequestMessage AddSearchParameter(string key, string value)
        {
            SetOrAddQueryParameters(new Dictionary<string, string>() { { key, value } });
            return this;
        }





        /// <summary>
        /// Null until the first send; each send overwrites it, and only the latest one is disposed
        /// along with the request.
        /// </summary>
        public DorrolixHttpResponseMessage? LastResponse { get; private set; }
        /// <summary>
        /// All requests without a parent share one static client; a timeout set here applies to
        /// this request alone.
        /// </summary>
        public DorrolixHttpResponseMessage Send()
        {
            if (this._parent == null)
            {
                this._parent = DorrolixHttp.GetClient();
            }

            // Without a timeout this token is never cancelled; the using disposes it once the send
            // has returned.
            using var timeoutSource = new CancellationTokenSource();
            if (_timeout.HasValue)
            {
                // Cancels this request only; the parent HttpClient's Timeout cannot change after
                // its first request.
                timeoutSource.CancelAfter(this._timeout.Value);
            }
            LastResponse = this._parent.Send(this, timeoutSource.Token);
            return LastResponse;
        }

        public async Task<DorrolixHttpResponseMessage> SendAsync()
        {
            if (this._parent == null)
            {
                this._parent = DorrolixHttp.GetClient();
            }

            // In an async method the using keeps the source alive across the await, until the send
            // completes.
            using var timeoutSource = new CancellationTokenSource();
            if (_timeout.HasValue)
            {
                timeoutSource.CancelAfter(this._timeout.Value);
            }
            LastResponse = await this._parent.SendAsync(this, timeoutSource.Token);
            return LastResponse;
        }

        public string SendAndRead()
        {
            // Unlike DorrolixHttpClient.SendAndRead, this goes through Send, so a WithTimeout
            // limit still applies; failures read as an empty string.
            return Send().Read();
        }

        public async Task<string> SendAndReadAsync()
        {
            return await (await SendAsync()).ReadAsync();
        }

        protected override void Dispose(bool disposing)
        {
            // The base disposes this request's Content; LastResponse is then disposed, which also
            // disposes the body it shares with the original response.
            base.Dispose(disposing);
            if (disposing)
            {
                LastResponse?.Dispose();
            }
        }
    }

    /// <summary>
    /// Owns the wrapped HttpClient: Dispose disposes it, whether it was created here or passed in.
    /// </summary>
    public class DorrolixHttpClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        public static DorrolixHttpClient New() { return new DorrolixHttpClient(); }
        public static DorrolixHttpClient New(HttpClient httpClient) { return new DorrolixHttpClient(httpClient); }

        public DorrolixHttpClient(HttpClient httpClient)
        {
            this._httpClient = httpClient;
        }
        public DorrolixHttpClient()
        {
            // A plain HttpClient with framework defaults, including its 100-second timeout, not
            // the settings of DorrolixHttp.NewHttpClient.
            this._httpClient = new HttpClient();
        }

        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }


        #region Create Request
        public DorrolixHttpRequestMessage CreateRequest(HttpMethod method, string url)
        {
            // Binds the request to this client, so its Send and SendAsync use this HttpClient.
            return DorrolixHttpRequestMessage.Request(method, url).SetParent(this);
        }

        public DorrolixHttpRequestMessage GET(string url)
        {
            return CreateRequest(HttpMethod.Get, url);
        }
        public DorrolixHttpRequestMessage POST(string url)
        {
            return CreateRequest(HttpMethod.Post, url);
        }
        public DorrolixHttpRequestMessage POST(string url, HttpContent httpContent)
        {
            return CreateRequest(HttpMethod.Post, url).WithContent(httpContent);
        }
        public DorrolixHttpRequestMessage PUT(string url)
        {
            return CreateRequest(HttpMethod.Put, url);
        }
        public DorrolixHttpRequestMessage DELETE(string url)
        {
            return CreateRequest(HttpMethod.Delete, url);
        }
        #endregion

        public void Dispose()
        {
            // Disposing the shared client from DorrolixHttp breaks every request that falls back to
            // it.
            this._httpClient?.Dispose();
        }

        public void SetTimeout(TimeSpan timeout)
        {
            // Applies to every request on this client and throws once the HttpClient has started
            // sending; per-request limits go through WithTimeout.
            _httpClient.Timeout = timeout;
        }

        #region Send
        internal DorrolixHttpResponseMessage Send(DorrolixHttpRequestMessage dorrolixHttpRequestMessage, CancellationToken cancellationToken = default)
        {
            // The token comes from the request's timeout source, so this is the path that honours
            // WithTimeout.
            return DorrolixHttp.Send(_httpClient, dorrolixHttpRequestMessage, cancellationToken);
        }
        
        internal Task<DorrolixHttpResponseMessage> SendAsync(DorrolixHttpRequestMessage dorrolixHttpRequestMessage, CancellationToken cancellationToken = default)
        {
            return DorrolixHttp.SendAsync(_httpClient, dorrolixHttpRequestMessage, cancellationToken);
        }
        #endregion
        #region Send And Read
        internal string SendAndRead(DorrolixHttpRequestMessage dorrolixHttpRequestMessage)
        {
            // No token is passed, so a timeout stored on the request is ignored here.
            return DorrolixHttp.SendAndRead(_httpClient, dorrolixHttpRequestMessage);
        }

        internal Task<string> SendAndReadAsync(DorrolixHttpRequestMessage dorrolixHttpRequestMessage)
        {
            return DorrolixHttp.SendAndReadAsync(_httpClient, dorrolixHttpRequestMessage);
        }
        #endregion
    }
}
