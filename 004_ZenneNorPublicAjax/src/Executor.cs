/*
 * Sends ZenneNor AJAX requests over an HttpClient built from one ConnectionSettings object and
 * turns the replies into typed response objects. ExecuteRequest and ExecuteRequestAsync build the
 * absolute URI and add session and timezone parameters (skipped for a LoginRequest) plus a
 * language parameter. They then dispatch on the request's RequestMethod and build the result with
 * a CreateResponse overload. Some WebException kinds and session-loss error codes cause the
 * request to be rebuilt and sent again. Session state lives in the settings: AddSessionId logs in
 * on demand through Login, which sends a LoginRequest back through this executor, and
 * CheckResponse renews a lost session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Threading.Tasks;

using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.Common;

namespace ZenneNor.Public.Ajax
{
    /// <summary>
    /// The task executor to request a connector server.
    /// </summary>
    public class Executor
    {
        #region members
        /// <summary>
        /// Our custom wrapper for http access.
        /// </summary>
        HttpClient httpClient;

        /// <summary>
        /// Our connection settings container instance.
        /// </summary>
        ConnectionSettings settings = null;

        #endregion

        #region ctor/dtor
        /// <summary>
        /// Uses ConnectionSettings.Default, whose properties read and write the static Settings, so
        /// the session ID this executor stores is shared with everything else using those settings.
        /// </summary>
        public Executor() : this(ConnectionSettings.Default)
        {
        }

        public Executor(ConnectionSettings settings)
        {
            this.settings = settings;
            httpClient = new HttpClient(settings);
        }

        /// <summary>
        /// Shares the other executor's ConnectionSettings instance, so session changes made by
        /// either are seen by both, but builds its own HttpClient from the other's.
        /// </summary>
        public Executor(Executor executor)
        {
            this.settings = executor.Settings;
            this.httpClient = new HttpClient(executor.httpClient);
        }

        #endregion

        #region properties

        /// <summary>
        /// The connector settings.
        /// </summary>
        public ConnectionSettings Settings
        {
            get { return this.settings; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Executes the request and processes the response. 
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="request">The request.</param>
        public TResponse ExecuteRequest<TResponse>(IAJAXRequest<TResponse> request) where TResponse : BaseResponse, new()
        {
            // Counts attempts, not retries: tries is 1 on the first pass and a retry is allowed
            // while tries <= maxRetries. With maxRetries 3 the request is sent at most four times;
            // attempts 1 to 3 may retry, and attempt 4 can only succeed or give up. This limit
            // covers both network retries and session retries.
            int tries = 0;
            const int maxRetries = 3;
            TResponse response;
            while (true)
            {
                tries++;
                response = null;
                string responseString = null;

                // The URI and parameters are rebuilt on every pass, so a retry after a fresh login
                // picks up the new session ID.
                string requestURI = GetRequestURI(request.RelativeURL);

                List<Parameter> urlParameters = request.URLParameters;

                // A LoginRequest gets no session or timezone parameters. This also keeps the login
                // started inside AddSessionId from trying to log in again, and it means its
                // parameter list may still be null here.
                if (!(request is LoginRequest))
                {
                    if (urlParameters == null)
                        urlParameters = new List<Parameter>();

                    AddSessionId(ref urlParameters);
                    AddTimezone(ref urlParameters);
                }

                // Runs for every request, logins included; AddLanguage creates the list itself
                // when it is still null.
                AddLanguage(ref urlParameters);

                // The session parameter was already added above, so the logout still carries the
                // current session while the stored ID is cleared before sending.
                if (request is LogoutRequest)
                {
                    settings.SessionId = null;
                }

                try
                {
                    // Each branch reads httpClient.HttpStatus right after its own call, so the
                    // status belongs to the reply just received. The CreateResponse overload is
                    // picked by what the call returns: text, bytes or a byte count.
                    switch (request.Method)
                    {
                        case RequestMethod.Post:
                            PostData postData = request.PostData;
                            // A non-null PostData takes precedence; PostParameters are only sent
                            // when PostData is null.
                            if (postData != null)
                                responseString = httpClient.Post(requestURI, postData, urlParameters);
                            else
                                responseString = httpClient.Post(requestURI, request.PostParameters, urlParameters);
                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.Get:
                            responseString = httpClient.Get(requestURI, urlParameters);
                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.Put:
                            string putData = request.PutData;
                            // The PutData string wins; InputStream is only read when PutData is
                            // null.
                            if (putData != null)
                                responseString = httpClient.Put(requestURI, urlParameters, putData);
                            else
                                responseString = httpClient.Put(requestURI, urlParameters, request.InputStream);
                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.GetData:
                            byte[] resultData = httpClient.GetData(requestURI, urlParameters);
                            response = this.CreateResponse<TResponse>(resultData, httpClient.HttpStatus);
                            break;
                        case RequestMethod.GetStream:
                            long bytesWritten = httpClient.GetStream(requestURI, urlParameters, request.OutputStream);
                            response = this.CreateResponse<TResponse>(bytesWritten, httpClient.HttpStatus);
                            break;
                        case RequestMethod.PutStream:
                            // Sends the PutData string and passes OutputStream; only a byte count
                            // comes back, so there is no JSON body to parse.
                            long peBytesWritten = httpClient.PutStream(requestURI, urlParameters, request.PutData, request.OutputStream);
                            response = this.CreateResponse<TResponse>(peBytesWritten, httpClient.HttpStatus);
                            break;
                        default:
                            // An unlisted RequestMethod is not a WebException, so this escapes the
                            // catch below and is never retried.
                            throw new NotImplementedException(String.Format("No request method for type {0} implemented.", request.Method));
                    }
                }
                catch (WebException e)
                {
                    // Only transport failures that may clear up on a new attempt are retried:
                    // keep-alive failure, closed connection, send or receive failure, and a
                    // client-side cancel. Any other status, or an exception on the fourth attempt,
                    // reaches the rethrow below.
                    if (tries <= maxRetries)
                    {
                        if (e.Status == WebExceptionStatus.KeepAliveFailure ||
                            e.Status == WebExceptionStatus.ConnectionClosed ||
                            e.Status == WebExceptionStatus.SendFailure ||
                            e.Status == WebExceptionStatus.ReceiveFailure)
                        {
                            Logger.Warning("Error executing request: {0}. Trying again ({1}/{2})...", e.Message, tries, maxRetries);
                            continue;
                        }
                        else if (e.Status == WebExceptionStatus.RequestCanceled)
                        {
                            Logger.Warning("Error executing request: {0}. Trying again ({1}/{2})... (Request canceled by client due to network issue)", e.Message, tries, maxRetries);
                            continue;
                        }
                    }

                    throw e;
                }

                // A server-side error is resent only when CheckResponse asks for it (after
                // renewing a lost session) and attempts remain. Otherwise the loop ends and the
                // error response is returned for the caller to judge; BaseRequest.GetResponse
                // turns it into an OXException.
                if (!CheckResponse(response, out bool retry))
                {
                    if (retry && tries <= maxRetries)
                    {
                        continue;
                    }
                }
                break;
            }

            // Reached only on a normal return; an exception leaves GlobalResponseString as the
            // HttpClient last set it.
            httpClient.GlobalResponseString = String.Empty;
            return response;
        }

        /// <summary>
        /// Same flow as ExecuteRequest, with awaited HttpClient calls and the same four-attempt
        /// limit. AddSessionId can still log in synchronously, because Login calls GetResponse
        /// rather than an async variant, so the first call without a session may block.
        /// </summary>
        public async Task<TResponse> ExecuteRequestAsync<TResponse>(IAJAXRequest<TResponse> request, CancellationToken ct) where TResponse : BaseResponse, new()
        {
            int retryCount = 0;
            const int maxRetries = 3;
            TResponse response;
            while (true)
            {
                retryCount++;

                string requestURI = GetRequestURI(request.RelativeURL);

                List<Parameter> urlParameters = request.URLParameters;

                if (!(request is LoginRequest))
                {
                    if (urlParameters == null)
                        urlParameters = new List<Parameter>();

                    AddSessionId(ref urlParameters);
                    AddTimezone(ref urlParameters);
                }

                AddLanguage(ref urlParameters);

                if (request is LogoutRequest)
                {
                    settings.SessionId = null;
                }

                try
                {
                    string responseString;
                    switch (request.Method)
                    {
                        case RequestMethod.Post:
                            PostData postData = request.PostData;
                            responseString = postData != null
                                ? await httpClient.PostAsync(requestURI, postData, urlParameters, ct)
                                : await httpClient.PostAsync(requestURI, request.PostParameters, urlParameters, ct);

                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.Get:
                            responseString = await httpClient.GetAsync(requestURI, urlParameters, ct);

                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.Put:
                            string putData = request.PutData;
                            responseString = putData != null
                                  ? await httpClient.PutAsync(requestURI, urlParameters, putData, ct)
                                  : await httpClient.PutAsync(requestURI, urlParameters, request.InputStream, ct);

                            response = this.CreateResponse<TResponse>(responseString, httpClient.HttpStatus);
                            break;
                        case RequestMethod.GetData:
                            byte[] resultData = await httpClient.GetDataAsync(requestURI, urlParameters, ct);

                            response = this.CreateResponse<TResponse>(resultData, httpClient.HttpStatus);
                            break;
                        case RequestMethod.GetStream:
                            var bytesWritten = await httpClient.GetStreamAsync(requestURI, urlParameters, request.OutputStream, ct);

                            response = this.CreateResponse<TResponse>(bytesWritten, httpClient.HttpStatus);
                            break;
                        case RequestMethod.PutStream:
                            long peBytesWritten = await httpClient.PutStreamAsync(requestURI, urlParameters, request.PutData, request.OutputStream, ct);

                            response = this.CreateResponse<TResponse>(peBytesWritten, httpClient.HttpStatus);
                            break;
                        default:
                            throw new NotImplementedException(String.Format("No request method for type {0} implemented.", request.Method));
                    }
                }
                catch (WebException e)
                {
                    // Same retry rules as the synchronous loop; retryCount holds the attempt
                    // number, starting at 1.
                    if (retryCount <= maxRetries)
                    {
                        if (e.Status == WebExceptionStatus.KeepAliveFailure ||
                            e.Status == WebExceptionStatus.ConnectionClosed ||
                            e.Status == WebExceptionStatus.SendFailure ||
                            e.Status == WebExceptionStatus.ReceiveFailure)
                        {
                            Logger.Warning("Error executing request: {0}. Trying again ({1}/{2})...", e.Message, retryCount, maxRetries);
                            continue;
                        }
                        else if (e.Status == WebExceptionStatus.RequestCanceled)
                        {
                            Logger.Warning("Error executing request: {0}. Trying again ({1}/{2})... (Request canceled by client due to network issue)", e.Message, retryCount, maxRetries);
                            continue;
                        }
                    }

                    throw e;
                }

                if (!CheckResponse(response, out bool retry))
                {
                    if (retry && retryCount <= maxRetries)
                    {
                        continue;
                    }
                }
                break;
            }

            httpClient.GlobalResponseString = String.Empty;
            return response;
        }
        /// <summary>
        /// Abort any request sent on the http client with the same connection settings.
        /// </summary>
        public void AbortSync()
        {
            // Delegates to this executor's own HttpClient; which requests get aborted is decided
            // there.
            httpClient.AbortRequests();
        }

        #endregion

        #region private helpers

        /// <summary>
        /// Creates a response instance for a stream operation from the transferred byte count and the HTTP status.
        /// </summary>
        /// <remarks>
        /// This is necessary because the OX connector does not send error description data for a bunch of responses, which would also break JSON deserialization.
        /// </remarks>
        /// <typeparam name="TResponse">The target response type for the request.</typeparam>
        /// <param name="bytesWritten">The amount of bytes transferred by the a stream operation from/to the server.</param>
        /// <param name="status">The status code sent from the server.</param>
        private TResponse CreateResponse<TResponse>(long bytesWritten, HttpStatusCode status) where TResponse : BaseResponse, new()
        {
            // Used for GetStream and PutStream, where the payload went to or came from a stream.
            // Only the byte count and status are recorded, and no body is parsed.
            var response = new TResponse();
            response.Length = bytesWritten;
            response.Status = status;
            return response;
        }

        private TResponse CreateResponse<TResponse>(byte[] responseData, HttpStatusCode status) where TResponse : BaseResponse, new()
        {
            // Used for GetData: the bytes are stored unparsed in RawData, so no JSON error object
            // is read and Status carries the outcome.
            var response = new TResponse();
            response.RawData = responseData;
            response.Status = status;
            return response;
        }

        /// <summary>
        /// Creates an instance of <typeparamref name="TResponse"/> from plain text response data.
        /// </summary>
        /// <remarks>
        /// If the response string could not get deserialized properly, because there's no
        /// type definition matching the response's data structure, this method returns a new
        /// default-ctored instance of type <typeparamref name="TResponse"/>.
        /// </remarks>
        /// <typeparam name="TResponse">The type to deserialize from JSon string data.</typeparam>
        /// <param name="responseString">A Json string.</param>
        /// <param name="status">The status code sent from the server.</param>
        private TResponse CreateResponse<TResponse>(string responseString, HttpStatusCode status) where TResponse : BaseResponse, new()
        {
            // catch json reader issues and return a default instance
            TResponse response = null;

            // Plain JSON is used as is, and JSONP-style callback wrappers are unwrapped. Anything
            // else, such as HTML or empty text, leaves json null and yields a default instance.
            string json = null;
            if (IsJson(responseString))
                json = responseString;
            else if (IsNestedJson(responseString))
                json = GetNestedJson(responseString);

            if (json != null)
            {
                try
                {
                    // A deserialization failure is logged and swallowed, so the caller still gets
                    // a response carrying ResponseString and Status.
                    response = JsonFx.Json.JsonReader.Deserialize<TResponse>(json);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error deserializing json response '{0}' to {1}: {2}", json, typeof(TResponse), ex.Message);
                }
            }

            if (response == null)
                response = new TResponse();

            // Set on every path, the fallback instance included, so HasErrors can still flag a
            // non-OK status even when no error fields were parsed.
            response.ResponseString = responseString;
            response.Status = status;
            return response;
        }

        private bool IsJson(string responseString)
        {
            // Only a body whose first character is '{' counts; leading whitespace or a JSON array
            // makes this false.
            return responseString != null && responseString.StartsWith("{");
        }

        private bool IsNestedJson(string responseString)
        {
            // Matches only the callback wrapper spellings listed here; the JSON inside is cut out
            // afterwards by GetNestedJson.
            return responseString != null &&
                (responseString.Contains("callback({") ||
                responseString.Contains("callback_new)({") ||
                responseString.Contains("callback_update)({") ||
                responseString.Contains("callback\"])({") ||
                responseString.Contains("callback_new\"])({") ||
                responseString.Contains("callback_update\"])({"));
        }

        private string GetNestedJson(string responseString)
        {
            try
            {
                // Takes the text from the first "({" to the last "})". Example: for
                // callback({"a":1}) jsonStart is 8 and jsonEnd is 15, so Substring(9, 7) yields
                // {"a":1}.
                int jsonStart = responseString.IndexOf("({");
                int jsonEnd = responseString.LastIndexOf("})");
                // If either marker is missing or they are out of order, null is returned and
                // CreateResponse falls back to a default instance.
                if (0 <= jsonStart && jsonStart < jsonEnd)
                {
                    return responseString.Substring(jsonStart + 1, jsonEnd - jsonStart);
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex, "Error getting nested json");
            }
            return null;
        }

        /// <summary>
        /// Returns true only for a response without errors. For an error it returns false and sets
        /// retry to say whether resending makes sense; the caller combines that with its attempt
        /// limit.
        /// </summary>
        private bool CheckResponse(BaseResponse response, out bool retry)
        {
            retry = false;
            if (response == null)
            {
                // if the response has no readable content the subsequent code would always fail
                return false;
            }
            else if (!response.HasErrors)
            {
                return true;
            }
            else
            {
                // error code can be empty for missing parameters
                if (String.IsNullOrEmpty(response.Code))
                {
                    return false;
                }

                // Codes not listed below end the check without a retry.
                switch (response.Code)
                {
                    // loss of session, let's retry with a new session
                    case "SES-203":
                    case "SES-0202":
                    case "SES-0203":
                    case "MAIL_FILTER-0200":
                    case "SES-0205":
                    case "SES-0206":
                        // The session ID, cookies and account session are cleared before logging
                        // in, so Login starts from an empty ID. The next pass of the executor loop
                        // then adds whatever session Login obtained.
                        settings.SessionId = String.Empty;
                        Tools.RemoveCookies();
                        Tools.RemoveAccountSession();
                        // retry is true only if Login stored a non-empty session; a failed login
                        // ends the loop and the error response is returned.
                        retry = Login();
                        break;
                    // LGI-0006 explicitly ends the check without a retry.
                    case "LGI-0006":
                        retry = false;
                        break;
                    default:
                        return false;
                }
            }
            // Reached after the session and LGI-0006 cases; returning false makes the caller look
            // at retry.
            return false;
        }

        /// <summary>
        /// Adds the <see cref="ConnectionSettings.SessionId"/> as url parameter tro every request.
        /// </summary>
        /// <remarks>Login a user if there's no valid session</remarks>
        private void AddSessionId(ref List<Parameter> parameters)
        {
            // Logs in lazily when no session is stored. Login's result is not checked here, so the
            // parameter gets whatever SessionId holds afterwards.
            if (String.IsNullOrEmpty(settings.SessionId))
                Login();

            parameters.Add(new Parameter("session", settings.SessionId));
        }

        private void AddTimezone(ref List<Parameter> parameters)
        {
            // A caller-supplied timezone parameter is kept; UTC is only added when none is
            // present.
            foreach (Parameter param in parameters)
            {
                if ("timezone" == param.Name)
                    return;
            }

            parameters.Add(new Parameter("timezone", "UTC"));
        }

        private void AddLanguage(ref List<Parameter> parameters)
        {
            // Added only when a language is configured in the static Settings, and an existing
            // language parameter is not checked for. The ref lets this replace a null list for
            // login requests.
            if (!String.IsNullOrEmpty(ZenneNor.Public.Ajax.Settings.Language))
            {
                if (parameters == null)
                    parameters = new List<Parameter>();
                parameters.Add(new Parameter("language", ZenneNor.Public.Ajax.Settings.Language));
            }
        }

        /// <summary>
        /// Performs a login request automatically.
        /// </summary>
        private bool Login()
        {
            // A missing server URL or missing credentials throw ApplicationException. Neither
            // AddSessionId nor CheckResponse catches it, so it surfaces from ExecuteRequest.
            if (String.IsNullOrEmpty(settings.ServerURL))
            {
                throw new ApplicationException("No server URL defined. Please check your configuration settings.");
            }
            else if (String.IsNullOrEmpty(settings.Username) || String.IsNullOrEmpty(settings.Password))
            {
                throw new ApplicationException("No credentials available. Please check your configuration settings.");
            }

            // Cleared first, so an old ID is not left in place if the login fails.
            settings.SessionId = String.Empty;

            LoginRequest request = new LoginRequest(settings);

            try
            {
                // Runs through this same executor; because the request is a LoginRequest,
                // ExecuteRequest adds no session and does not call Login again.
                LoginResponse response = request.GetResponse(this);
                if (response != null && !response.HasErrors)
                {
                    // Success means the server returned a non-empty session ID; an empty one
                    // counts as a failed login.
                    settings.SessionId = response.Session;
                    return !String.IsNullOrEmpty(settings.SessionId);
                }
                return false;
            }
            catch(OXException e)
            {
                // GetResponse throws OXException for a null or error response. It is logged here
                // and reported as a failed login instead of propagating.
                e.LogError();
                return false;
            }
        }

        private string GetRequestURI(string relativeURI)
        {
            string serverURL = settings.ServerURL;

            if (settings.ServerURL.EndsWith("/"))
            {
                serverURL = settings.ServerURL.Remove(serverURL.LastIndexOf("/", StringComparison.Ordinal));
            }

            return serverURL + (relativeURI.StartsWith("/") ? String.Empty : "/") + relativeURI;
        }
        #endregion
    }
}
