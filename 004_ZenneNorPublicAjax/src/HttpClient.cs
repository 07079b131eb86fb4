/*
 * The HTTP access of the Executor, over HttpWebRequest: the URL parameters are appended to the
 * request URI as a query, bodies are sent as URL-encoded form, multipart form (the ready parts of
 * a PostData), JSON text or a binary stream, and answers are read as text, bytes or into a stream.
 * Redirects are not followed but raised as OXRedirectWebException with the Location header; HTTP
 * errors come as WebException (ProtocolError) from HttpWebRequest itself. Timeouts, proxy, the
 * HTTP/1.0 switch and the bypass of invalid certificates come from the ConnectionSettings, cookies
 * from one container shared by all clients (cleared by Tools.RemoveCookies). The HTTP status and
 * the raw answer of a call are kept per call flow (AsyncLocal), so parallel requests on one
 * Executor don't read each other's. Internal, so it does not clash with System.Net.Http.HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ZenneNor.Public.Ajax
{
    /// <summary>
    /// Our custom wrapper for http access.
    /// </summary>
    internal class HttpClient
    {
        #region members

        /// <summary>
        /// The cookies of all clients.
        /// </summary>
        private static CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// The connection settings.
        /// </summary>
        private readonly ConnectionSettings settings;

        /// <summary>
        /// The requests of this client now running, for <see cref="AbortRequests"/>.
        /// </summary>
        private readonly List<HttpWebRequest> running = new List<HttpWebRequest>();

        /// <summary>
        /// The state of the last call made in the current call flow.
        /// </summary>
        private readonly AsyncLocal<CallState> lastCall = new AsyncLocal<CallState>();

        private class CallState
        {
            public HttpStatusCode Status;
            public string ResponseString;
        }

        #endregion

        #region ctor

        public HttpClient(ConnectionSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// A client with the same settings (and cookies) but its own running requests.
        /// </summary>
        public HttpClient(HttpClient other) : this(other.settings)
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// The HTTP status of the last call made in the current call flow.
        /// </summary>
        public HttpStatusCode HttpStatus
        {
            get { return lastCall.Value != null ? lastCall.Value.Status : 0; }
        }

        /// <summary>
        /// The raw answer of the last text call made in the current call flow.
        /// </summary>
        public string GlobalResponseString
        {
            get { return lastCall.Value != null ? lastCall.Value.ResponseString : null; }
            set
            {
                if (lastCall.Value != null)
                    lastCall.Value.ResponseString = value;
            }
        }

        #endregion

        #region synchronous calls

        /// <summary>
        /// Posts a multipart form made of the parts of <paramref name="data"/>.
        /// </summary>
        public string Post(string uri, PostData data, List<Parameter> url)
        {
            string boundary;
            Stream body = Body(MultipartBody(data, out boundary));
            return ReadString(Send(NewCall(), CreateRequest("POST", uri, url), body, "multipart/form-data; boundary=" + boundary));
        }

        /// <summary>
        /// Posts a URL-encoded form; <paramref name="post"/> may be null.
        /// </summary>
        public string Post(string uri, List<Parameter> post, List<Parameter> url)
        {
            return ReadString(Send(NewCall(), CreateRequest("POST", uri, url), Body(FormBody(post)), "application/x-www-form-urlencoded"));
        }

        public string Get(string uri, List<Parameter> url)
        {
            return ReadString(Send(NewCall(), CreateRequest("GET", uri, url), null, null));
        }

        /// <summary>
        /// Puts JSON text.
        /// </summary>
        public string Put(string uri, List<Parameter> url, string body)
        {
            return ReadString(Send(NewCall(), CreateRequest("PUT", uri, url), Body(Encoding.UTF8.GetBytes(body)), JsonContentType));
        }

        /// <summary>
        /// Puts the rest of a stream from its current position; a null stream sends an empty body.
        /// </summary>
        public string Put(string uri, List<Parameter> url, Stream body)
        {
            return ReadString(Send(NewCall(), CreateRequest("PUT", uri, url), body ?? Body(new byte[0]), BinaryContentType));
        }

        public byte[] GetData(string uri, List<Parameter> url)
        {
            return ReadBytes(Send(NewCall(), CreateRequest("GET", uri, url), null, null));
        }

        /// <summary>
        /// Copies the answer of a GET into <paramref name="output"/> and returns the number of bytes.
        /// </summary>
        public long GetStream(string uri, List<Parameter> url, Stream output)
        {
            return ReadInto(Send(NewCall(), CreateRequest("GET", uri, url), null, null), output);
        }

        /// <summary>
        /// Puts JSON text and copies the answer into <paramref name="output"/>; returns the number of bytes.
        /// </summary>
        public long PutStream(string uri, List<Parameter> url, string jsonBody, Stream output)
        {
            Stream body = Body(jsonBody != null ? Encoding.UTF8.GetBytes(jsonBody) : new byte[0]);
            return ReadInto(Send(NewCall(), CreateRequest("PUT", uri, url), body, JsonContentType), output);
        }

        #endregion

        #region asynchronous calls

        // Not async methods themselves: the call state is set in the caller's flow before the
        // first await, so the caller reads the status of its own call afterwards.

        public Task<string> PostAsync(string uri, PostData data, List<Parameter> url, CancellationToken ct)
        {
            string boundary;
            Stream body = Body(MultipartBody(data, out boundary));
            return ReadStringAsync(SendAsync(NewCall(), CreateRequest("POST", uri, url), body, "multipart/form-data; boundary=" + boundary, ct), ct);
        }

        public Task<string> PostAsync(string uri, List<Parameter> post, List<Parameter> url, CancellationToken ct)
        {
            return ReadStringAsync(SendAsync(NewCall(), CreateRequest("POST", uri, url), Body(FormBody(post)), "application/x-www-form-urlencoded", ct), ct);
        }

        public Task<string> GetAsync(string uri, List<Parameter> url, CancellationToken ct)
        {
            return ReadStringAsync(SendAsync(NewCall(), CreateRequest("GET", uri, url), null, null, ct), ct);
        }

        public Task<string> PutAsync(string uri, List<Parameter> url, string body, CancellationToken ct)
        {
            return ReadStringAsync(SendAsync(NewCall(), CreateRequest("PUT", uri, url), Body(Encoding.UTF8.GetBytes(body)), JsonContentType, ct), ct);
        }

        public Task<string> PutAsync(string uri, List<Parameter> url, Stream body, CancellationToken ct)
        {
            return ReadStringAsync(SendAsync(NewCall(), CreateRequest("PUT", uri, url), body ?? Body(new byte[0]), BinaryContentType, ct), ct);
        }

        public Task<byte[]> GetDataAsync(string uri, List<Parameter> url, CancellationToken ct)
        {
            return ReadBytesAsync(SendAsync(NewCall(), CreateRequest("GET", uri, url), null, null, ct), ct);
        }

        public Task<long> GetStreamAsync(string uri, List<Parameter> url, Stream output, CancellationToken ct)
        {
            return ReadIntoAsync(SendAsync(NewCall(), CreateRequest("GET", uri, url), null, null, ct), output, ct);
        }

        public Task<long> PutStreamAsync(string uri, List<Parameter> url, string jsonBody, Stream output, CancellationToken ct)
        {
            Stream body = Body(jsonBody != null ? Encoding.UTF8.GetBytes(jsonBody) : new byte[0]);
            return ReadIntoAsync(SendAsync(NewCall(), CreateRequest("PUT", uri, url), body, JsonContentType, ct), output, ct);
        }

        #endregion

        #region other methods

        /// <summary>
        /// Aborts the requests of this client now running.
        /// </summary>
        public void AbortRequests()
        {
            HttpWebRequest[] requests;
            lock (running)
            {
                requests = running.ToArray();
            }
            foreach (HttpWebRequest request in requests)
                request.Abort();
        }

        /// <summary>
        /// Forgets the cookies of all clients.
        /// </summary>
        internal static void ClearCookies()
        {
            cookies = new CookieContainer();
        }

        #endregion

        #region private helpers

        private const string JsonContentType = "application/json; charset=UTF-8";

        private const string BinaryContentType = "application/octet-stream";

        /// <summary>
        /// An answer being read, with the request it belongs to and the state of its call.
        /// </summary>
        private sealed class Answer
        {
            public HttpWebRequest Request;
            public HttpWebResponse Response;
            public CallState State;
        }

        private CallState NewCall()
        {
            var state = new CallState();
            lastCall.Value = state;
            return state;
        }

        /// <summary>
        /// Appends the URL parameters (those with a value) to the URI as a query.
        /// </summary>
        private static string BuildUri(string uri, List<Parameter> url)
        {
            string query = EncodeParameters(url);
            if (query.Length == 0)
                return uri;
            return uri + (uri.Contains("?") ? "&" : "?") + query;
        }

        private static string EncodeParameters(List<Parameter> parameters)
        {
            if (parameters == null)
                return String.Empty;
            return String.Join("&", parameters
                .Where(parameter => parameter != null && parameter.Value != null)
                .Select(parameter => HttpUtility.UrlEncode(parameter.Name, Encoding.UTF8) + "=" + HttpUtility.UrlEncode(parameter.Value, Encoding.UTF8)));
        }

        private static byte[] FormBody(List<Parameter> post)
        {
            return Encoding.UTF8.GetBytes(EncodeParameters(post));
        }

        private static byte[] MultipartBody(PostData data, out string boundary)
        {
            boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary + MultiPartFormDataExtension.STR_CRLF);
            foreach (byte[] part in data)
            {
                body.Write(delimiter, 0, delimiter.Length);
                body.Write(part, 0, part.Length);
            }
            byte[] end = Encoding.ASCII.GetBytes("--" + boundary + "--" + MultiPartFormDataExtension.STR_CRLF);
            body.Write(end, 0, end.Length);
            return body.ToArray();
        }

        /// <summary>
        /// A body given as bytes, written to the log when the settings ask for it.
        /// </summary>
        private Stream Body(byte[] body)
        {
            if (settings.LogPostData)
                Logger.Verbose("Request body: {0}", Encoding.UTF8.GetString(body));
            return new MemoryStream(body, false);
        }

        /// <summary>
        /// Sets the length of a body (the rest of a seekable stream) or, for a stream of unknown
        /// length, sends it chunked; HTTP/1.0 knows no chunks, so there it is read into memory first.
        /// </summary>
        private Stream PrepareBody(HttpWebRequest request, Stream body, string contentType)
        {
            request.ContentType = contentType;
            if (!body.CanSeek && settings.ForceHTTP10)
            {
                var buffer = new MemoryStream();
                body.CopyTo(buffer);
                buffer.Position = 0;
                body = buffer;
            }
            if (body.CanSeek)
                request.ContentLength = body.Length - body.Position;
            else
                request.SendChunked = true;
            return body;
        }

        private HttpWebRequest CreateRequest(string method, string uri, List<Parameter> url)
        {
            var request = (HttpWebRequest)WebRequest.Create(BuildUri(uri, url));
            request.Method = method;
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            if (!String.IsNullOrEmpty(settings.ClientName))
                request.UserAgent = settings.ClientName + (String.IsNullOrEmpty(settings.ClientVersion) ? String.Empty : "/" + settings.ClientVersion);
            if (settings.Timeout > 0)
                request.Timeout = settings.Timeout;
            if (settings.ReadWriteTimeout > 0)
                request.ReadWriteTimeout = settings.ReadWriteTimeout;
            if (settings.ForceHTTP10)
                request.ProtocolVersion = HttpVersion.Version10;
            if (settings.Proxy != null)
                request.Proxy = settings.Proxy;
            request.ServicePoint.Expect100Continue = false;
            if (settings.BypassInvalidCertificates)
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            Logger.Verbose("{0} {1}", method, uri);
            return request;
        }

        private void Register(HttpWebRequest request, bool add)
        {
            lock (running)
            {
                if (add)
                    running.Add(request);
                else
                    running.Remove(request);
            }
        }

        private Answer Send(CallState state, HttpWebRequest request, Stream body, string contentType)
        {
            Register(request, true);
            try
            {
                if (body != null)
                {
                    body = PrepareBody(request, body, contentType);
                    using (Stream stream = request.GetRequestStream())
                        body.CopyTo(stream);
                }
                else if (request.Method != "GET")
                {
                    request.ContentLength = 0;
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    throw Failed(state, e);
                }
                return Accept(state, request, response);
            }
            catch
            {
                Register(request, false);
                throw;
            }
        }

        private async Task<Answer> SendAsync(CallState state, HttpWebRequest request, Stream body, string contentType, CancellationToken ct)
        {
            Register(request, true);
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                if (settings.Timeout > 0)
                    timeout.CancelAfter(settings.Timeout);
                using (timeout.Token.Register(request.Abort))
                {
                    try
                    {
                        if (body != null)
                        {
                            body = PrepareBody(request, body, contentType);
                            using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                                await body.CopyToAsync(stream, 81920, timeout.Token).ConfigureAwait(false);
                        }
                        else if (request.Method != "GET")
                        {
                            request.ContentLength = 0;
                        }

                        HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
                        return Accept(state, request, response);
                    }
                    catch (Exception e) when (!(e is OXRedirectWebException))
                    {
                        Register(request, false);
                        ct.ThrowIfCancellationRequested();
                        if (timeout.IsCancellationRequested)
                            throw new WebException("The request timed out.", e, WebExceptionStatus.Timeout, null);
                        var webException = e as WebException;
                        if (webException != null)
                            throw Failed(state, webException);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the status of an HTTP error answer and hands the exception on.
        /// </summary>
        private static WebException Failed(CallState state, WebException e)
        {
            var response = e.Response as HttpWebResponse;
            if (response != null)
                state.Status = response.StatusCode;
            return e;
        }

        /// <summary>
        /// Keeps the status of an answer; a redirect is raised as <see cref="OXRedirectWebException"/>.
        /// </summary>
        private Answer Accept(CallState state, HttpWebRequest request, HttpWebResponse response)
        {
            state.Status = response.StatusCode;
            string location = response.Headers[HttpResponseHeader.Location];
            if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && !String.IsNullOrEmpty(location))
            {
                response.Close();
                Register(request, false);
                throw new OXRedirectWebException(String.Format("The server redirected the request to {0}", location), request.RequestUri.Host, location);
            }
            return new Answer { Request = request, Response = response, State = state };
        }

        private string ReadString(Answer answer)
        {
            try
            {
                using (answer.Response)
                using (var reader = new StreamReader(answer.Response.GetResponseStream(), AnswerEncoding(answer.Response)))
                {
                    answer.State.ResponseString = reader.ReadToEnd();
                    return answer.State.ResponseString;
                }
            }
            finally
            {
                Register(answer.Request, false);
            }
        }

        private async Task<string> ReadStringAsync(Task<Answer> sent, CancellationToken ct)
        {
            Answer answer = await sent.ConfigureAwait(false);
            try
            {
                using (ct.Register(answer.Request.Abort))
                using (answer.Response)
                using (var reader = new StreamReader(answer.Response.GetResponseStream(), AnswerEncoding(answer.Response)))
                {
                    answer.State.ResponseString = await reader.ReadToEndAsync().ConfigureAwait(false);
                    return answer.State.ResponseString;
                }
            }
            finally
            {
                Register(answer.Request, false);
            }
        }

        private byte[] ReadBytes(Answer answer)
        {
            var output = new MemoryStream();
            ReadInto(answer, output);
            return output.ToArray();
        }

        private long ReadInto(Answer answer, Stream output)
        {
            try
            {
                using (answer.Response)
                using (Stream stream = answer.Response.GetResponseStream())
                {
                    long count = 0;
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        count += read;
                    }
                    return count;
                }
            }
            finally
            {
                Register(answer.Request, false);
            }
        }

        private async Task<byte[]> ReadBytesAsync(Task<Answer> sent, CancellationToken ct)
        {
            var output = new MemoryStream();
            await ReadIntoAsync(sent, output, ct).ConfigureAwait(false);
            return output.ToArray();
        }

        private async Task<long> ReadIntoAsync(Task<Answer> sent, Stream output, CancellationToken ct)
        {
            Answer answer = await sent.ConfigureAwait(false);
            using (answer.Response)
            using (Stream stream = answer.Response.GetResponseStream())
            using (ct.Register(answer.Request.Abort))
            {
                try
                {
                    long count = 0;
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                        count += read;
                    }
                    return count;
                }
                finally
                {
                    Register(answer.Request, false);
                }
            }
        }

        /// <summary>
        /// The charset named in the answer's Content-Type, UTF-8 when none.
        /// </summary>
        private static Encoding AnswerEncoding(HttpWebResponse response)
        {
            string contentType = response.ContentType ?? String.Empty;
            int index = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                string charset = contentType.Substring(index + 8).Split(';')[0].Trim().Trim('"');
                try
                {
                    return Encoding.GetEncoding(charset);
                }
                catch (ArgumentException)
                {
                }
            }
            return Encoding.UTF8;
        }

        #endregion
    }
}
