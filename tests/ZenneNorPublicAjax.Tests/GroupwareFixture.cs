using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ZenneNor.GroupwareServer;
using ZenneNor.Public.Ajax;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The stand-in groupware server, started in-process on a free 127.0.0.1 port with a fresh data
    /// folder and three users: ann, bob (both in group "Team") and carl; ann may invite users and groups.
    /// </summary>
    public sealed class GroupwareFixture : IDisposable
    {
        public GroupwareFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DataFolder = Path.Combine(Path.GetTempPath(), "groupware-tests-" + Guid.NewGuid().ToString("N"));
            var options = new ServerOptions { Port = port, DataFolder = DataFolder, ServerVersion = "2.3.4", ListenTimeoutMs = 5000 };
            options.Users.Add("ann:secret:Ann Lee:ann@example.org:Team::invite_users_and_groups");
            options.Users.Add("bob:pw:Bob Ray:bob@example.org:Team");
            options.Users.Add("carl:old:Carl Orr:carl@example.org");
            Server = new Server(options);
            Server.Start();
            Url = Server.BaseUrl + "/";
        }

        public Server Server { get; }

        public string Url { get; }

        public string DataFolder { get; }

        /// <summary>The user's Drive root on disk.</summary>
        public string Drive(string login)
        {
            return Path.Combine(DataFolder, "drive", login);
        }

        /// <summary>Points the library's default settings (used by HttpAPI) at the server, signed out.</summary>
        public void UseSettings(string user, string password)
        {
            Settings.SessionId = null;
            Settings.Init(Url, user, password, "Tests", "1.0", 10000, 10000);
        }

        public Executor NewExecutor(string user = "ann", string password = "secret")
        {
            return new Executor(new ConnectionSettings(Url, user, password, "Tests", "1.0", 10000, 10000));
        }

        public void Dispose()
        {
            Server.Stop();
            Settings.SessionId = null;
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
