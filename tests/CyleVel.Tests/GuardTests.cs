using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Guard;
using ZenneNor.Public.Ajax.InfoStore;
using ZenneNor.Public.Ajax.Multiple;
using ZenneNorPublicAjax.Tests;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Encrypt and decrypt from the Explorer menu: what the menu reads before it offers them, and the
    /// requests GuardHelper and the decrypt password dialog send, against the stand-in server.
    /// </summary>
    public class GuardTests : IClassFixture<GroupwareFixture>
    {
        private const string Root = "40";
        private readonly GroupwareFixture server;

        public GuardTests(GroupwareFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void EncryptedCopyDecryptsBackWithTheRightPasswordOnly()
        {
            Executor ann = server.NewExecutor();
            File.WriteAllText(Path.Combine(server.Drive("ann"), "note.txt"), "plain text");
            var modules = new ConfigGetRequest("availableModules/").GetResponse(ann).Data as string[];

            MultipleResponse encrypted = CopyAndDelete(ann, "note.txt", "Encrypt", null);
            string wrong = new GuardLoginRequest("wrong", "en-US").GetResponse(ann).Auth;
            MultipleResponse refused = CopyAndDelete(ann, "note.txt.pgp", "Decrypt", wrong);
            string before = File.ReadAllText(Path.Combine(server.Drive("ann"), "note.txt.pgp"));
            MultipleResponse decrypted = CopyAndDelete(ann, "note.txt.pgp", "Decrypt", new GuardLoginRequest("secret", "en-US").GetResponse(ann).Auth);

            Assert.Contains(modules, m => m.Contains("oxguard"));
            Assert.True(GuardAccess.HasKeyRing(ann));
            Assert.False(encrypted.ResponseData.Single().ContainsKey("error"));
            Assert.DoesNotContain("plain text", before);
            Assert.Equal("Bad Password", wrong);
            Assert.True(refused.ResponseData.Single().ContainsKey("error"));
            Assert.False(decrypted.ResponseData.Single().ContainsKey("error"));
            Assert.Equal(new[] { "note.txt" }, Directory.GetFiles(server.Drive("ann")).Select(Path.GetFileName).ToArray());
            Assert.Equal("plain text", File.ReadAllText(Path.Combine(server.Drive("ann"), "note.txt")));
        }

        /// <summary>The copy GuardHelper.EncryptDecryptAction asks for, and the original deleted when it succeeded.</summary>
        private static MultipleResponse CopyAndDelete(Executor executor, string name, string action, string auth)
        {
            string id = (string)new InfoItemGetAllRequest("1,702,708", Root).GetResponse(executor).Data.Single(row => (string)row[1] == name)[0];
            var copy = new MultipleRequest(true);
            copy.Add(new InfoItemCopyRequest(id, Root, new InfoItem { FolderId = Root }, name, action, auth, false.ToString(), DateTime.Now.Ticks.ToString()));
            MultipleResponse response = copy.GetResponse(executor);
            if (!response.ResponseData.Any(x => x.ContainsKey("error")))
            {
                var delete = new MultipleRequest(true);
                delete.Add(new InfoItemDeleteRequest(new InfoItem { Id = id, FolderId = Root }, DateTime.Now.Ticks.ToString(), true));
                delete.GetResponse(executor);
            }
            return response;
        }
    }
}
