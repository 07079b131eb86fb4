using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.CyleVel.Update.Check.XML;
using ZenneNor.CyleVel.Update.Download.HTTP;
using ZenneNorPublicAjax.Tests;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The update check against the update.xml the server serves from its update folder, and the
    /// download of the package it names.
    /// </summary>
    public class UpdateCheckTests : IClassFixture<GroupwareFixture>
    {
        private const string UpgradeCode = "{F51277C0-B198-4932-BCD5-D37DAFC1CEFF}";
        private readonly GroupwareFixture server;

        public UpdateCheckTests(GroupwareFixture server)
        {
            this.server = server;
        }

        [Theory]
        [InlineData("3.0.1", true)]
        [InlineData("2.17.1", false)]
        public async Task UpdateIsAvailableOnlyForANewerVersionOfTheProduct(string remoteVersion, bool expected)
        {
            var updates = Directory.CreateDirectory(Path.Combine(server.DataFolder, "updates")).FullName;
            var package = server.Url + "ajax/updater/CyleVel-" + remoteVersion + ".msi";
            File.WriteAllText(Path.Combine(updates, "update.xml"), "<Products>"
                + "<Product><UpgradeCode>{00000000-0000-0000-0000-000000000000}</UpgradeCode><Version>9.0.0</Version><MSIURL>" + server.Url + "ajax/updater/other.msi</MSIURL></Product>"
                + "<Product><UpgradeCode>" + UpgradeCode + "</UpgradeCode><Version>" + remoteVersion + "</Version><MSIURL>" + package + "</MSIURL></Product>"
                + "</Products>");
            File.WriteAllText(Path.Combine(updates, "CyleVel-" + remoteVersion + ".msi"), "package " + remoteVersion);

            var check = await new XmlUpdateChecker().UpdateAvailableAsync("ann", "secret", "CyleVel", UpgradeCode,
                new Uri(server.Url + "ajax/updater/update.xml"), new Version(2, 17, 1));

            Assert.Equal(expected, check.UpdateAvailable);
            if (expected)
            {
                Assert.Equal(new Version(remoteVersion), check.RemoteVersion);
                Assert.Equal(new Uri(package), check.UpdateLocation);
                var downloaded = Path.Combine(server.DataFolder, "downloaded.msi");
                await new HttpUpdateDownloader().DownloadUpdateAsync(check.UpdateLocation, downloaded, "ann", "secret");
                Assert.Equal("package " + remoteVersion, File.ReadAllText(downloaded));
            }
        }
    }
}
