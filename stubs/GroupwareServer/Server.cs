/*
 * Stand-in for the groupware server: the HTTP side. One HttpListener on 127.0.0.1, one dispatcher
 * keyed by path and "action" (handlers run one at a time on the store, long polls aside), the
 * session check (unknown session -> SES-0203) and the answer shapes the library reads: HTTP 200
 * with a JSON object, errors as error/code fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenneNor.GroupwareServer
{
    /// <summary>
    /// What the server is started with.
    /// </summary>
    public class ServerOptions
    {
        public int Port { get; set; }
        public string DataFolder { get; set; } = "groupware-data";
        public List<string> Users { get; } = new List<string>();
        public long QuotaLimit { get; set; } = 100L * 1024 * 1024;
        public int ListenTimeoutMs { get; set; } = 60000;
        public string ServerVersion { get; set; } = "1.0.0";
    }

    /// <summary>
    /// A logical error: answered as HTTP 200 with error/code fields.
    /// </summary>
    public class ServerError : Exception
    {
        public ServerError(string code, string message, params object[] args) : base(message)
        {
            Code = code;
            Args = args;
        }

        public string Code { get; }

        public object[] Args { get; }
    }

    /// <summary>
    /// An answer with another HTTP status (redirects, missing binary content).
    /// </summary>
    public class HttpAnswer
    {
        public int Status { get; set; } = 200;
        public string Location { get; set; }
        public byte[] Body { get; set; }
        public string ContentType { get; set; } = "application/octet-stream";
        public Cookie Cookie { get; set; }
    }

    /// <summary>
    /// One request as the handlers see it.
    /// </summary>
    public class Call
    {
        public HttpListenerRequest Request;
        public NameValueCollection Query;
        public byte[] Body;
        public Account Account;
        public string Session;
        public string SubPath;

        public string this[string name] => Query[name];

        public string Need(string name)
        {
            string value = Query[name];
            if (value == null)
                throw new ServerError("SVL-0002", "Missing the following request parameter: %s", name);
            return value;
        }

        public string Text => Encoding.UTF8.GetString(Body);

        public JToken Json
        {
            get
            {
                using (var reader = new JsonTextReader(new StringReader(Text)) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(reader);
            }
        }

        public NameValueCollection Form => HttpUtility.ParseQueryString(Text, Encoding.UTF8);

        /// <summary>The parts of a multipart/form-data body: name, file name (or null) and content.</summary>
        public List<Tuple<string, string, byte[]>> Parts()
        {
            var result = new List<Tuple<string, string, byte[]>>();
            string type = Request.ContentType ?? "";
            int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
                return result;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + type.Substring(at + 9).Trim('"'));
            List<int> starts = new List<int>();
            for (int i = IndexOf(Body, delimiter, 0); i >= 0; i = IndexOf(Body, delimiter, i + delimiter.Length))
                starts.Add(i);
            for (int k = 0; k + 1 < starts.Count; k++)
            {
                int begin = starts[k] + delimiter.Length + 2;
                int end = starts[k + 1] - 2;
                int headerEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), begin);
                if (headerEnd < 0 || headerEnd > end)
                    continue;
                string headers = Encoding.UTF8.GetString(Body, begin, headerEnd - begin);
                byte[] content = Body.Skip(headerEnd + 4).Take(Math.Max(0, end - headerEnd - 4)).ToArray();
                string name = Between(headers, "name=\"", "\"");
                string fileName = Between(headers, "filename=\"", "\"");
                if (fileName != null)
                    fileName = Path.GetFileName(HttpUtility.UrlDecode(fileName).Replace('\\', '/'));
                result.Add(Tuple.Create(name, fileName, content));
            }
            return result;
        }

        private static string Between(string text, string start, string end)
        {
            int i = text.IndexOf(start, StringComparison.Ordinal);
            if (i < 0)
                return null;
            i += start.Length;
            int j = text.IndexOf(end, i, StringComparison.Ordinal);
            return j < 0 ? null : text.Substring(i, j - i);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// The listener and the dispatcher.
    /// </summary>
    public partial class Server
    {
        private readonly ServerOptions options;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<Call, object>> routes = new Dictionary<string, Func<Call, object>>();
        private readonly HashSet<string> withoutSession = new HashSet<string>();
        private readonly HashSet<string> unlocked = new HashSet<string>();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        private readonly List<JObject> groups = new List<JObject>();
        private readonly object store = new object();

        public Server(ServerOptions options)
        {
            this.options = options;
            Directory.CreateDirectory(options.DataFolder);
            int nextUserId = 3;
            foreach (string line in options.Users)
            {
                string[] fields = line.Split(':');
                if (fields.Length < 2)
                    throw new ArgumentException("A user is given as login:password[:display name[:email[:groups[:TOTP secret[:capabilities]]]]]: " + line);
                var account = new Account(this, nextUserId++, fields[0], fields[1],
                    fields.Length > 2 ? fields[2] : fields[0], fields.Length > 3 ? fields[3] : fields[0] + "@localhost",
                    Path.Combine(options.DataFolder, "drive", fields[0]));
                accounts[account.Login] = account;
                if (fields.Length > 5 && fields[5].Length > 0)
                    account.TotpSecret = fields[5];
                foreach (string group in (fields.Length > 4 ? fields[4] : "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    JoinGroup(group.Trim(), account.UserId);
                foreach (string capability in (fields.Length > 6 ? fields[6] : "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    account.Capabilities.Add(capability.Trim());
            }
            JoinGroup("All users", 0);
            groups.Last()["id"] = "0";
            groups.Last()["members"] = new JArray(accounts.Values.Select(a => a.UserId));
            RegisterRoutes();
            RegisterClientRoutes();
        }

        public string BaseUrl => "http://127.0.0.1:" + options.Port;

        public IEnumerable<string> UserLogins => accounts.Keys;

        internal ServerOptions Options => options;

        internal IEnumerable<Account> Accounts => accounts.Values;

        internal IEnumerable<JObject> Groups => groups;

        public void Start()
        {
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "GroupwareServer" }.Start();
        }

        public void Stop()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Ends every session, as a server restart or a session timeout does.</summary>
        public void EndSessions()
        {
            lock (sessions)
                sessions.Clear();
        }

        private void JoinGroup(string name, int userId)
        {
            JObject group = groups.FirstOrDefault(g => (string)g["name"] == name);
            if (group == null)
            {
                group = new JObject { ["id"] = (groups.Count + 1).ToString(), ["name"] = name, ["display_name"] = name, ["members"] = new JArray() };
                groups.Add(group);
            }
            if (userId > 0)
                ((JArray)group["members"]).Add(userId);
        }

        private void Route(string path, string action, Func<Call, object> handler, bool sessionFree = false, bool noLock = false)
        {
            string key = path + "?" + action;
            routes[key] = handler;
            if (sessionFree)
                withoutSession.Add(key);
            if (noLock)
                unlocked.Add(key);
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            object answer;
            try
            {
                answer = Dispatch(context.Request);
            }
            catch (ServerError e)
            {
                answer = Error(e.Code, e.Message, e.Args);
            }
            catch (Exception e)
            {
                answer = Error("SVL-0001", "Internal server error: %s", e.Message);
            }
            try
            {
                Write(context.Response, answer);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private object Dispatch(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            // the web interface's API path, which the client's wizard asks for the manifests
            if (path.StartsWith("/appsuite/api/", StringComparison.Ordinal))
            {
                path = "/ajax/" + path.Substring("/appsuite/api/".Length);
            }
            string action = request.QueryString["action"] ?? "";
            var call = new Call { Request = request, Query = request.QueryString, Body = ReadBody(request) };
            string key = path + "?" + action;
            foreach (string prefix in new[] { "/ajax/config", "/ajax/image", "/ajax/updater", "/ajax/drive/client/windows/v1" })
            {
                if (path.StartsWith(prefix + "/", StringComparison.Ordinal))
                {
                    call.SubPath = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(prefix.Length + 1));
                    key = prefix + "?";
                }
            }
            Func<Call, object> handler;
            if (!routes.TryGetValue(key, out handler))
                throw new ServerError("SVL-0010", "Unknown module or action: %s", key);
            if (!withoutSession.Contains(key))
            {
                call.Session = request.QueryString["session"];
                lock (sessions)
                {
                    if (call.Session == null || !sessions.TryGetValue(call.Session, out call.Account))
                        throw new ServerError("SES-0203", "Your session %s expired. Please start a new browser session.", call.Session ?? "");
                }
                if (!path.StartsWith("/ajax/multifactor", StringComparison.Ordinal) && AwaitsMultifactor(call.Session))
                    throw new ServerError("MFA-0001", "Multi-factor authentication is required for this session.");
            }
            else if ((call.Session = request.QueryString["session"]) != null)
            {
                // a request that needs no session still answers for the user of a given one
                lock (sessions)
                    sessions.TryGetValue(call.Session, out call.Account);
            }
            if (call.Account == null || unlocked.Contains(key))
                return handler(call);
            lock (store)
                return handler(call);
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            var buffer = new MemoryStream();
            if (request.HasEntityBody)
                request.InputStream.CopyTo(buffer);
            return buffer.ToArray();
        }

        private static void Write(HttpListenerResponse response, object answer)
        {
            var http = answer as HttpAnswer;
            if (http == null)
            {
                string json = answer is JToken ? ((JToken)answer).ToString(Formatting.None) : JsonConvert.SerializeObject(answer);
                http = new HttpAnswer { Body = Encoding.UTF8.GetBytes(json), ContentType = "application/json; charset=UTF-8" };
            }
            response.StatusCode = http.Status;
            if (http.Location != null)
                response.RedirectLocation = http.Location;
            response.ContentType = http.ContentType;
            if (http.Cookie != null)
                response.SetCookie(http.Cookie);
            byte[] body = http.Body ?? new byte[0];
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        internal static JObject Error(string code, string message, params object[] args)
        {
            return new JObject
            {
                ["error"] = message,
                ["error_params"] = new JArray(args ?? new object[0]),
                ["code"] = code,
                ["error_desc"] = message
            };
        }

        /// <summary>The usual answer: {"data": value[, "timestamp": ms]}.</summary>
        internal static JObject Data(object value, long? timestamp = null)
        {
            var result = new JObject { ["data"] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
            if (timestamp != null)
                result["timestamp"] = timestamp.Value;
            return result;
        }

        internal static long Now => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        internal Account Authenticate(string login, string password)
        {
            Account account;
            if (login == null || !accounts.TryGetValue(login, out account) || account.Password != password)
                throw new ServerError("LGI-0006", "The user name or password is incorrect.");
            return account;
        }

        internal string OpenSession(Account account)
        {
            string session = Guid.NewGuid().ToString("N");
            lock (sessions)
                sessions[session] = account;
            return session;
        }

        internal void CloseSession(string session)
        {
            lock (sessions)
                sessions.Remove(session);
        }

        internal Account SessionAccount(string session)
        {
            Account account = null;
            lock (sessions)
            {
                if (session != null)
                    sessions.TryGetValue(session, out account);
            }
            return account;
        }

        internal Account AccountById(int userId)
        {
            return accounts.Values.FirstOrDefault(a => a.UserId == userId);
        }
    }
}
