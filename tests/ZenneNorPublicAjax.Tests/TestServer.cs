/*
 * Provides the in-process HTTP endpoint the tests talk to. TestServer listens on a free loopback
 * port with HttpListener, records each request as a Received and asks the test's handler for a
 * Reply. Serve accepts connections in a background loop and hands each one to Answer on its own
 * task, so requests can overlap and are recorded in a concurrent queue. When the handler returns
 * null, Answer sends a login reply with session "S1" for a login and an empty 404 for anything
 * else. The assembly attribute turns off xUnit parallel runs for every test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ZenneNor.Public.Ajax;

// The library keeps its default settings and session in static state (Settings, HttpAPI).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// A request as the test server received it.
    /// </summary>
    public class Received
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public string ContentType;
        public byte[] Body;

        /// <summary>
        /// Null when the query has no action parameter.
        /// </summary>
        public string Action => Query["action"];

        public string BodyText => Encoding.UTF8.GetString(Body);

        /// <summary>
        /// Parses the body as urlencoded pairs, so it only makes sense for form posts.
        /// </summary>
        public NameValueCollection Form => HttpUtility.ParseQueryString(BodyText);
    }

    /// <summary>
    /// An answer of the test server.
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// With these defaults, a Reply that sets only Body is a successful JSON answer.
        /// </summary>
        public int Status = 200;
        public string Body = "{}";
        /// <summary>
        /// Sent as a Location header only when set.
        /// </summary>
        public string Location;

        public static Reply Json(string body) => new Reply { Body = body };
    }

    /// <summary>
    /// A tiny HTTP server on 127.0.0.1 (free port) answering by a handler; a login is answered with
    /// session "S1" unless the handler answers it. Every received request is recorded.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<Received, Reply> handler;

        /// <summary>
        /// Each request is queued before the handler runs, so it is recorded even if the handler
        /// throws. Overlapping requests may be queued in either order.
        /// </summary>
        public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();

        /// <summary>
        /// Counts only the logins that the built-in reply answers, incremented with Interlocked
        /// because answers run concurrently.
        /// </summary>
        public int Logins;

        public string Url { get; }

        public TestServer(Func<Received, Reply> handler)
        {
            this.handler = handler;
            // Binding to port 0 makes the operating system choose a free port. The probe is
            // stopped at once so HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in a slash.
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serve runs in the background, so the constructor returns once the listener has
            // started.
            Task.Run(Serve);
        }

        /// <summary>
        /// An executor for this server with user "ann" and short timeouts.
        /// </summary>
        public Executor NewExecutor()
        {
            return new Executor(new ConnectionSettings(Url, "ann", "secret", "TestClient", "1.0", 10000, 10000));
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // After Dispose stops the listener, this call throws, and the catch ends the
                    // loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Each request is answered on its own task without waiting, so the loop returns to
                // accepting connections right away.
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var body = new MemoryStream();
            // The whole body is copied before the handler runs, so Received.Body is complete.
            context.Request.InputStream.CopyTo(body);
            var received = new Received
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath,
                Query = HttpUtility.ParseQueryString(context.Request.Url.Query),
                ContentType = context.Request.ContentType,
                Body = body.ToArray()
            };
            Requests.Enqueue(received);

            Reply reply = handler(received);
            // The built-in login reply is used only for a login action that the handler left
            // unanswered.
            if (reply == null && received.Path == "/ajax/login" && received.Action == "login")
            {
                System.Threading.Interlocked.Increment(ref Logins);
                reply = Reply.Json("{\"session\":\"S1\",\"random\":\"R\"}");
            }
            reply = reply ?? new Reply { Status = 404, Body = "" };

            context.Response.StatusCode = reply.Status;
            if (reply.Location != null)
                context.Response.Headers["Location"] = reply.Location;
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
            // The content type is the same for every reply, JSON or not.
            context.Response.ContentType = "text/javascript; charset=UTF-8";
            // The length is set before writing, so the response is sent with a fixed length rather
            // than chunked.
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            // Stopping the listener makes IsListening false and faults the pending accept, which
            // ends Serve.
            listener.Stop();
            listener.Close();
        }
    }
}
