using System;
using System.Net;
using System.Reflection;

namespace ZenneNor.Public.Ajax
{
    #region ConnectionSettings

    /// <summary>
    /// Provides basic information to connect an ZenneNor Connector Server.
    /// </summary>
    public class ConnectionSettings
    {
        #region Public Members
        /// <summary>
        /// A reference to the AJAX interface of an OX server installation. Note that this property
        /// usually points to the server's root URL. AJAX requests are relative to this URL and will
        /// point to the CyleVel services at "/home/&lt;username&gt;".
        /// </summary>
        /// <remarks>
        /// The format should look like this: http://&lt;hostname&gt;:&lt;port&gt;
        /// So third level domains are OK but the URL should not end with a file name.
        /// </remarks>
        /// <example>
        /// <c>http://203.0.113.33:8080/</c> or <c>https://testserver.example/</c>
        /// </example>
        public virtual String ServerURL { get; set; }

        /// <summary>
        /// A reference to the username required to connect to an CyleVel account.
        /// </summary>
        /// <remarks>
        /// This will simply be the user's login on an OX server installation.
        /// </remarks>
        public virtual String Username { get; set; }

        /// <summary>
        /// A reference to the password required to connect to an CyleVel account.
        /// </summary>
        /// <remarks>
        /// This will simply be the user's password on an OX server installation.
        /// </remarks>
        public virtual String Password { get; set; }

        /// <summary>
        /// A reference to the session ID required to connect to an CyleVel account.
        /// </summary>
        public virtual String SessionId { get; set; }

        /// <summary>
        /// If server certificates cannot be validated for any reason, a client communicating with such a
        /// server cannot authenticate and encrypt a message target to that server. At this point the
        /// client can decide whether to send anyway. Please note that this is a potential security
        /// vulnerability as you do not really know with whom you are communicating.
        /// </summary>
        public virtual bool BypassInvalidCertificates { get; set; }

        /// <summary>
        /// Returns the client's name as provided at the ctor.
        /// </summary>
        /// <remarks>
        /// Usually this will be the value as sent by a client to identify itself to ZenneNor
        /// Feeds Server. It is highly recommended to follow the convention to use a string as following:
        /// "YourOrganization.Agent.ClientType". Prefer alpha characters in this string, as some ISPs will
        /// block client strings coming from ZenneNor Agents which include digits after a dot,
        /// mistaking this for a numeric network address.
        /// </remarks>
        /// <example>
        /// "OX.ExampleOrganization.OXInbox"
        /// </example>
        public virtual String ClientName { get; set; }

        /// <summary>
        /// Returns the client's version as provided at the ctor.
        /// </summary>
        /// <remarks>
        /// Usually this will be the value as sent by a client to identify its version to ZenneNor.
        /// </remarks>
        /// <example>
        /// "2.0.3.1337".
        /// </example>
        public virtual String ClientVersion { get; set; }

        /// <summary>
        /// TRUE if the post data written into <see cref="HttpClient"/> should be
        /// written to log4net under debug.
        /// </summary>
        /// <remarks>
        /// Since post data can get muy big, this flag has to be set explicitly.
        /// </remarks>
        public virtual bool LogPostData { get; set; }

        /// <summary>
        /// Forces HTTP/1.0 even if version 1.1 is supported by the server.
        /// </summary>
        /// <remarks>
        /// This option is provided for debugging purposes.
        /// </remarks>
        public virtual bool ForceHTTP10 { get; set; }

        /// <summary>
        /// A reference to the proxy to use for requests.
        /// </summary>
        public virtual IWebProxy Proxy { get; set; }

        public virtual int Timeout { get; set; }

        public virtual int ReadWriteTimeout { get; set; }

        #endregion

        #region ctor/finalizer
        public ConnectionSettings(string serverURL, string username, string password) : this(serverURL, username, password, "ZenneNor.HTTPClient.CyleVel", Assembly.GetCallingAssembly().GetName().Version.ToString(), 30 * 60 * 1000, 30 * 60 * 1000)
        {
        }

        /// <summary>
        /// Construct an object with a default client name and version.
        /// </summary>
        public ConnectionSettings(string serverURL, string username, string password, int timeout, int readWriteTimeout) : this(serverURL, username, password, "ZenneNor.HTTPClient.CyleVel", Assembly.GetCallingAssembly().GetName().Version.ToString(), timeout, readWriteTimeout)
        {

        }

        /// <summary>
        /// Construct an object with a specific client name and version.
        /// </summary>
        public ConnectionSettings(string serverURL, string username, string password, string clientName, string clientVersion) : this(serverURL, username, password, clientName, clientVersion, 1800000, 1800000)
        {

        }

        public ConnectionSettings(string serverURL, string username, string password, string clientName, string clientVersion, int timeout, int readWriteTimeout)
        {
            var uri = new Uri(serverURL);
            ServerURL = uri.Scheme + "://" + Nunycode.Punycode.ToAscii(uri.Host) + (uri.IsDefaultPort ? String.Empty : ":" + uri.Port) + (uri.AbsolutePath == "/" ? String.Empty : uri.AbsolutePath.TrimEnd('/'));
            Username = username;
            Password = password;
            ClientName = clientName;
            ClientVersion = clientVersion;
            Timeout = timeout;
            ReadWriteTimeout = readWriteTimeout;
            Proxy = Settings.Proxy;
        }

        public ConnectionSettings()
        {
        }

        #endregion

        public static readonly ConnectionSettings Default = new DefaultConnectionSettings();

        #region DefaultConnectionSettings
        private class DefaultConnectionSettings : ConnectionSettings
        {
            public override string ServerURL
            {
                get { return Settings.ServerURL; }
                set { Settings.ServerURL = value; }
            }

            public override string Username
            {
                get { return Settings.Username; }
                set { Settings.Username = value; }
            }

            public override string Password
            {
                get { return Settings.Password; }
                set { Settings.Password = value; }
            }

            public override string SessionId
            {
                get { return Settings.SessionId; }
                set { Settings.SessionId = value; }
            }

            public override bool BypassInvalidCertificates
            {
                get { return Settings.BypassInvalidCertificates; }
                set { Settings.BypassInvalidCertificates = value; }
            }

            public override string ClientName
            {
                get { return Settings.ClientName; }
                set { Settings.ClientName = value; }
            }

            public override string ClientVersion
            {
                get { return Settings.ClientVersion; }
                set { Settings.ClientVersion = value; }
            }

            public override bool LogPostData
            {
                get { return Settings.LogPostData; }
                set { Settings.LogPostData = value; }
            }

            public override bool ForceHTTP10
            {
                get { return Settings.ForceHTTP10; }
                set { Settings.ForceHTTP10 = value; }
            }

            public override IWebProxy Proxy
            {
                get { return Settings.Proxy; }
                set { Settings.Proxy = value; }
            }

            public override int Timeout
            {
                get { return Settings.Timeout; }
                set { Settings.Timeout = value; }
            }

            public override int ReadWriteTimeout
            {
                get { return Settings.ReadWriteTimeout; }
                set { Settings.ReadWriteTimeout = value; }
            }
        }
        #endregion
    }
    #endregion
}
