using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.InfoStore;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.Multiple;
using Action = ZenneNor.Public.Ajax.Drive.Action;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The requests the sync client (006) adds to the library (Drive listening and quota, token
    /// login, batched document copies, the stored key ring) against the stand-in
    /// server.
    /// </summary>
    public class ClientRequestTests : IClassFixture<GroupwareFixture>
    {
        private const string Root = "40";
        private readonly GroupwareFixture server;

        public ClientRequestTests(GroupwareFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task DriveListen_AnswersWithASyncActionOnceAFileIsAdded()
        {
            Executor carl = server.NewExecutor("carl", "old");
            new DriveQuotaRequest(Root, 7).GetResponse(carl);

            Task<DriveListenResponse> listening = Task.Run(() => new DriveListenRequest(Root, "token", 7, "separate").GetResponse(new Executor(carl)));
            await Task.Delay(500);
            Directory.CreateDirectory(Path.Combine(server.Drive("carl"), "news"));
            File.WriteAllText(Path.Combine(server.Drive("carl"), "news", "a.txt"), "0123456789");

            DriveListenResponse response = await listening;
            Quota quota = new DriveQuotaRequest(Root, 7).GetResponse(carl).Result;

            DriveAction<DirectoryVersion> action = Assert.Single(response.Actions);
            Assert.Equal(new object[] { Action.Sync, Root }, new object[] { action.Action, action.Root });
            Assert.Equal(10L, quota.Restrictions.Single(r => r.Type == QuotaType.Storage).Use);
        }

        [Fact]
        public void TokenLogin_IsAnsweredWithTheWebInterfaceAddress()
        {
            Executor ann = server.NewExecutor();

            var redirect = Assert.Throws<OXRedirectWebException>(() => new TokenLoginRequest(ann.Settings, true, "client-token").GetResponse(ann));

            Assert.False(string.IsNullOrEmpty(redirect.Location));
            Assert.Null(ann.Settings.SessionId);
        }

        [Fact]
        public void Multiple_CopiesADocumentThenDeletesTheOriginal()
        {
            Executor bob = server.NewExecutor("bob", "pw");
            File.WriteAllText(Path.Combine(server.Drive("bob"), "plain.txt"), "text");
            string id = (string)new InfoItemGetAllRequest("1,702", Root).GetResponse(bob).Data.Single(row => (string)row[1] == "plain.txt")[0];

            var copy = new MultipleRequest(true);
            copy.Add(new InfoItemCopyRequest(id, Root, new InfoItem { FolderId = Root }, "copy.txt", null, null, false.ToString(), DateTime.Now.Ticks.ToString()));
            MultipleResponse copied = copy.GetResponse(bob);
            var delete = new MultipleRequest(true);
            delete.Add(new InfoItemDeleteRequest(new InfoItem { Id = id, FolderId = Root }, DateTime.Now.Ticks.ToString(), true));
            MultipleResponse deleted = delete.GetResponse(bob);

            Assert.True(copied.ResponseData.Single().ContainsKey("data"));
            Assert.False(deleted.ResponseData.Single().ContainsKey("error"));
            Assert.Equal(new[] { "copy.txt" }, new InfoItemGetAllRequest("1,702", Root).GetResponse(bob).Data.Select(row => (string)row[1]).ToArray());
            Assert.Equal("text", File.ReadAllText(Path.Combine(server.Drive("bob"), "copy.txt")));
        }

        [Fact]
        public void Guard_UploadedKeyRingComesBackForItsPasswordOnly()
        {
            Executor ann = server.NewExecutor();
            const string ring = "-----BEGIN PGP PRIVATE KEY BLOCK-----\n\nAAAA\n-----END PGP PRIVATE KEY BLOCK-----\n";

            new GuardUploadRequest(ring, "keypw", "keypw").GetResponse(ann);

            Assert.Equal(ring, GuardAccess.GetCurrentKeyRing("keypw", ann).PrivateRing.RingData);
            Assert.Null(GuardAccess.GetCurrentKeyRing("wrong", ann));
            Assert.NotEqual("Bad Password", new GuardLoginRequest("keypw", "en-US").GetResponse(ann).Auth);
        }
    }
}
