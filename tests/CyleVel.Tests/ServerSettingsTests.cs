/*
 * Logs accounts in to the server that GroupwareFixture provides and reads what that server keeps
 * for the user, through the client's own code. The constructor resets the configuration and
 * registers the client's default contracts with RecordingErrorManager in place of the error
 * manager, so the tests resolve the same services the client uses. Dispose clears the container.
 * LoggedIn builds a credential account and asserts that the login succeeds before a test uses it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Legal;
using ZenneNor.CyleVel.Resources.Intellibox;
using ZenneNorPublicAjax.Tests;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// What the server keeps for a user, read by the logged-in client: its capabilities (whom the user
    /// can invite) and its stored settings trees (the legal notice).
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class ServerSettingsTests : IClassFixture<GroupwareFixture>, IDisposable
    {
        private readonly GroupwareFixture server;

        public ServerSettingsTests(GroupwareFixture server)
        {
            this.server = server;
            ConfigurationCollection.StartClean();
            // The client's contracts, but an error manager that needs no WPF.
            var contracts = new CyleVelDefaultIoCContracts().Contracts;
            // Single throws unless exactly one default contract is for IErrorManager; the contract
            // object is changed in place before it is registered.
            contracts.Single(c => c.Contract == typeof(IErrorManager)).Implementation = typeof(RecordingErrorManager);
            IocContainer.Clear();
            IocContainer.Register(contracts);
        }

        public void Dispose()
        {
            IocContainer.Clear();
        }

        [Theory]
        [InlineData("ann", "secret", new[] { "Bob Ray" })]
        [InlineData("carl", "old", new string[0])]
        public void UserSearchFindsOtherUsersForAUserWhoMayInviteThem(string login, string password, string[] expected)
        {
            var account = LoggedIn(login, password);
            var settings = RemoteSettingsCache.GetSettings(account);
            var search = new SearchProvider(settings.CanInviteUsersAndGroups, settings.CanInviteGuests)
            {
                Executor = IocContainer.Get<IConnectionManager>().GetExecutor(account)
            };

            // Searches "Bo" for at most 10 results; which names come back depends on the invite
            // capabilities read for each login, and the cases expect ann to find one user and carl
            // none.
            var found = search.DoSearch("Bo", 10, null).Cast<Recipient>().Select(r => r.DisplayName);

            Assert.Equal(expected, found);
        }

        [Fact]
        public async Task LegalCheckStoresThePrivacyPolicyOfTheStoredTree()
        {
            // Writes a jslob settings tree whose privacy policy has url-version 3 and a URL
            // pointing at policy-3.html, and then writes that page under updates, so the legal
            // check has a version and a page to fetch.
            var folder = Directory.CreateDirectory(Path.Combine(server.DataFolder, "jslob", "io.ox", "drive")).FullName;
            File.WriteAllText(Path.Combine(folder, "apps.json"), "{\"privacypolicy\": {\"url\": {\"en_US\": \"" + server.Url + "ajax/updater/policy-3.html\"},"
                + " \"url-version\": 3, \"update-texts\": {\"en_US\": \"New policy\"}, \"fallback-lang\": \"en_US\"}}");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(server.DataFolder, "updates")).FullName, "policy-3.html"), "<p>policy</p>");
            var account = LoggedIn("ann", "secret");
            var configuration = IocContainer.Get<IConfiguration>();
            configuration.AddAccounts(account);
            DirectoryManager.Instance.ConsolidateFolders();
            // Deleting any earlier Policies folder under the install directory means the stored
            // legal file can only come from this run.
            if (Directory.Exists(Path.Combine(configuration.InstallDir, "Policies")))
            {
                Directory.Delete(Path.Combine(configuration.InstallDir, "Policies"), true);
            }

            LegalPageAccess.CheckLegalPage();
            // Polls up to 100 times at 100 ms, about 10 seconds, until the stored LegalUrlVersion
            // leaves 0; if time runs out, the test fails on the version assertion below and not on
            // a wait.
            for (int i = 0; i < 100 && configuration.GetLegalData(account).LegalUrlVersion == 0; i++)
            {
                await Task.Delay(100);
            }

            var stored = configuration.GetLegalData(account);
            Assert.Equal(3, stored.LegalUrlVersion);
            Assert.Equal("<p>policy</p>", File.ReadAllText(stored.LegalFile));
        }

        private Account LoggedIn(string login, string password)
        {
            var url = server.Url.TrimEnd('/');
            // The server URL loses its trailing slash before it goes to both the handler and the
            // account; Login must return true, or the test stops here.
            var account = new Account(Guid.NewGuid().ToString(), null, "", int.MinValue, true,
                new CredentialAuthenticationHandler(url, login, password), "", false, url, null, false);
            Assert.True(IocContainer.Get<ILoginManager>().Login(account));
            return account;
        }
    }
}
