/*
 * Holds the client configuration for the whole process in static properties shared by every
 * caller: server address, credentials, session id, client identity, proxy and timeouts. The static
 * constructor starts Proxy from the system default proxy. Each Init overload funnels into the
 * seven-argument one, filling in defaults for the client name, version and timeouts when the
 * caller leaves them out.
 */
using System.Net;
using System.Reflection;
using System;

namespace ZenneNor.Public.Ajax
{
    public static class Settings
    {
        static Settings()
        {
            Proxy = WebRequest.DefaultWebProxy;
        }

        public static string ServerURL  { get; set; }

        public static string Username { get; set; }

        public static string Password { get; set; }

        public static string SessionId { get; set; }

        public static bool BypassInvalidCertificates { get; set; }

        public static string ClientName { get; set; }

        public static string ClientVersion { get; set; }

        public static bool LogPostData { get; set; }

        public static bool ForceHTTP10 { get; set; }

        public static IWebProxy Proxy { get; set; }

        public static int Timeout { get; set; }

        public static int ReadWriteTimeout { get; set; }

        public static string Language { get; set; }


        /// <summary>
        /// The defaults are the client name ZenneNor.HTTPClient plus the calling assembly's name,
        /// that assembly's version, and 1800000 for both timeouts.
        /// </summary>
        public static void Init(string serverURL, string username, string password)
        {
            // GetCallingAssembly is called inside this overload itself, so it names the caller's
            // assembly rather than this library.
            AssemblyName _callingAssembly = Assembly.GetCallingAssembly().GetName();
            Init(serverURL, username, password, string.Format("ZenneNor.HTTPClient.{0}", _callingAssembly.Name), _callingAssembly.Version.ToString(), 1800000, 1800000);
        }

        public static void Init(string serverURL, string username, string password, int timeout, int readWriteTimeout)
        {
            AssemblyName _callingAssembly = Assembly.GetCallingAssembly().GetName();
            Init(serverURL, username, password, string.Format("ZenneNor.HTTPClient.{0}", _callingAssembly.Name), _callingAssembly.Version.ToString(), timeout, readWriteTimeout);
        }

        public static void Init(string serverURL, string username, string password, string clientName, string clientVersion)
        {
            Init(serverURL, username, password, clientName, clientVersion, 1800000, 1800000);
        }

        public static void Init(string serverURL, string username, string password, string clientName, string clientVersion, int timeout, int readWriteTimeout)
        {
            // A stored session is dropped when the server URL, user name or password differs from
            // the stored value; an unchanged login keeps its session.
            if (SessionId != null && ((ServerURL != serverURL) || (Username != username) || (Password != password)))
            {
                //new session needed
                SessionId = null;
            }

            // The URL is parsed after the session check, so an invalid or relative URL throws with
            // SessionId perhaps already cleared and the other settings unchanged.
            Uri _uri = new Uri(serverURL);

            ServerURL = _uri.Scheme + "://" + Nunycode.Punycode.ToAscii(_uri.Host) + (_uri.IsDefaultPort ? string.Empty : ":" + _uri.Port) + ((_uri.AbsolutePath == "/") ? string.Empty : _uri.AbsolutePath.TrimEnd(new char[] { '/' }));
            Username = username;
            Password = password;
            ClientName = clientName;
            ClientVersion = clientVersion;
            Timeout = timeout;
            ReadWriteTimeout = readWriteTimeout;
        }
    }
}
