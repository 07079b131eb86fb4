using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.CyleVel.Update.Check.XML;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The update check against an update.xml served by the server (here on loopback).
    /// </summary>
    public class UpdateCheckTests
    {
        private const string UpgradeCode = "{F51277C0-B198-4932-BCD5-D37DAFC1CEFF}";

        [Theory]
        [InlineData("3.0.1", true)]
        [InlineData("2.17.1", false)]
        public void UpdateIsAvailableOnlyForANewerVersionOfTheProduct(string remoteVersion, bool expected)
        {
            var xml = "<Products>"
                + "<Product><UpgradeCode>{00000000-0000-0000-0000-000000000000}</UpgradeCode><Version>9.0.0</Version><MSIURL>http://127.0.0.1/other.msi</MSIURL></Product>"
                + "<Product><UpgradeCode>" + UpgradeCode + "</UpgradeCode><Version>" + remoteVersion + "</Version><MSIURL>http://127.0.0.1/CyleVel.msi</MSIURL></Product>"
                + "</Products>";

            var port = GetFreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(xml);
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.Url.AbsolutePath;
                });

                var check = new XmlUpdateChecker().UpdateAvailableAsync("anna", "secret", "CyleVel", UpgradeCode,
                    new Uri(string.Format("http://127.0.0.1:{0}/ajax/updater/update.xml", port)), new Version(2, 17, 1));

                Assert.True(check.Wait(TimeSpan.FromSeconds(20)), "no answer in time");
                Assert.True(serve.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal("/ajax/updater/update.xml", serve.Result);
                Assert.Equal(expected, check.Result.UpdateAvailable);
                if (expected)
                {
                    Assert.Equal(new Version(remoteVersion), check.Result.RemoteVersion);
                    Assert.Equal(new Uri("http://127.0.0.1/CyleVel.msi"), check.Result.UpdateLocation);
                }
            }
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
